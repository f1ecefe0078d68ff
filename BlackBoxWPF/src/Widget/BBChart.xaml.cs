/*
 * Chart widget that plots flight-path series as lines and keeps its own legend panel. The built-in
 * legend is collapsed in the constructor, and AddLine adds one legend entry for each series it
 * plots.
 */
using System;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay;
using SuperXBlackBox.Lib.v107;

namespace BlackBoxWPF.Widget
{
    public partial class BBChart
    {
        public BBChart()
        {
            InitializeComponent();
            chart.Legend.Visibility = System.Windows.Visibility.Collapsed;
            chart.AxisGrid.DrawHorizontalMinorTicks = false;
            chart.AxisGrid.DrawHorizontalTicks = true;
            chart.AxisGrid.DrawVerticalMinorTicks = false;
            chart.AxisGrid.DrawVerticalTicks = true;
        }

        public void AddLine(string name, Color color, System.Collections.Generic.IEnumerable<Flight.PathNode> path, Func<Flight.PathNode, double> xMapping, Func<Flight.PathNode, double> yMapping)
        {
            // Each node becomes the point (xMapping(node), yMapping(node)); the source reads the
            // path through these mappings and does not copy the values up front.
            EnumerableDataSource<Flight.PathNode> dataSource = new EnumerableDataSource<Flight.PathNode>(path);
            dataSource.SetXMapping(xMapping);
            dataSource.SetYMapping(yMapping);

            // Line thickness is 1.
            chart.AddLineGraph(dataSource, color, 1, name);

            LegendItemUserControl legendItem = new LegendItemUserControl {
                LegendColor = color,
                LegendName = name
            };
            // Legend entries are appended in call order, and nothing here removes them.
            spLegends.Children.Add(legendItem);
        }

        public void SetTitle(string title)
        {
            tvChartTitle.Text = title;
        }

        public void SetAxis(string xTitle, string yTitle)
        {
            this.xaxis.Content = xTitle;
            this.yaxis.Content = yTitle;
        }
    }
}
