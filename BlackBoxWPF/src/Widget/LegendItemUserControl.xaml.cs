/*
 * Legend entry whose write-only properties push a swatch colour and a name straight into named
 * elements.
 */
using System.Windows.Media;

namespace BlackBoxWPF.Widget
{
    public partial class LegendItemUserControl
    {
        public LegendItemUserControl()
        {
            InitializeComponent();
        }

        public Color LegendColor
        {
            // Each assignment creates a new brush, since only a Color is given.
            set { legendColor.Fill = new SolidColorBrush(value); }
        }

        public string LegendName
        {
            set { legendName.Text = value; }
        }
    }
}
