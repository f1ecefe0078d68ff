/*
 * Summarises a flight's power readings: for the supply voltage and each of eight motor values M1
 * to M8 it finds the average, maximum and minimum over every node of the flight path and writes
 * them into the grid's text blocks. Each selector in a list pulls one reading from a node, and its
 * index lines up with the three result arrays, so index 0 is voltage and indices 1 to 8 are M1 to
 * M8.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using SuperXBlackBox.Lib.v107;

namespace BlackBoxWPF.Widget
{
    public partial class PowerReportGridUserControl : UserControl
    {
        public PowerReportGridUserControl()
        {
            InitializeComponent();
        }
        public void Update(Flight flight)
        {
            List<Flight.PathNode> path = flight.Path;

            // Order matters: the text block assignments below read the result arrays by these
            // positions.
            var loadheader =new List< Func<Flight.PathNode, float> >(){
                p=>p.Voltage,
                p=>p.M1,
                p=>p.M2,
                p=>p.M3,
                p=>p.M4,
                p=>p.M5,
                p=>p.M6,
                p=>p.M7,
                p=>p.M8,
            };

            int count = loadheader.Count;
            float[] max_values = new float[count];
            float[] min_values = new float[count];
            float[] avg_values = new float[count];
            // One pass over the whole path per selector, nine passes in all.
            for (int j = 0; j < count; j++)
            {
                int nodeCount = path.Count;
                float tempSum = 0;
                var func = loadheader[j];
                // Seeding max and min from the first node needs a non-empty path; an empty list
                // makes path[0] throw ArgumentOutOfRangeException.
                float tempMax = func(path[0]);
                float tempMin = func(path[0]);
                for (int i = 0; i < nodeCount; ++i)
                {
                    var p = path[i];
                    float tempValue = func(p);
                    // Index 7 is M7; its values are also written to the console, which does not
                    // change the results.
                    if (j == 7)
                    {
                        Console.Write(tempValue + " ");
                    }
                    if (tempValue > tempMax)
                    {
                        tempMax = tempValue;
                    }
                    if (tempValue < tempMin)
                    {
                        tempMin = tempValue;
                    }
                    tempSum += tempValue;
                }
                max_values[j] = tempMax;
                min_values[j] = tempMin;
                // Mean of the node values, e.g. readings 10, 20 and 30 sum to 60 and give 60 / 3 =
                // 20.
                avg_values[j] = tempSum / nodeCount;
            }

            // Voltage is shown with two decimals, so 11.456 becomes "11.46V".
            tbAvgVol.Text = string.Format("{0:F2}V",avg_values[0]);
            tbMaxVol.Text = string.Format("{0:F2}V", max_values[0]);
            tbMinVol.Text = string.Format("{0:F2}V", min_values[0]);

            // Motor values are rounded to whole numbers with a percent sign appended, so 49.6
            // shows as "50%".
            tbAvgM1.Text = string.Format("{0:F0}%", avg_values[1]);
            tbMaxM1.Text = string.Format("{0:F0}%", max_values[1]);
            tbMinM1.Text = string.Format("{0:F0}%", min_values[1]);
            tbAvgM2.Text = string.Format("{0:F0}%", avg_values[2]);
            tbMaxM2.Text = string.Format("{0:F0}%", max_values[2]);
            tbMinM2.Text = string.Format("{0:F0}%", min_values[2]);
            tbAvgM3.Text = string.Format("{0:F0}%", avg_values[3]);
            tbMaxM3.Text = string.Format("{0:F0}%", max_values[3]);
            tbMinM3.Text = string.Format("{0:F0}%", min_values[3]);
            tbAvgM4.Text = string.Format("{0:F0}%", avg_values[4]);
            tbMaxM4.Text = string.Format("{0:F0}%", max_values[4]);
            tbMinM4.Text = string.Format("{0:F0}%", min_values[4]);
            tbAvgM5.Text = string.Format("{0:F0}%", avg_values[5]);
            tbMaxM5.Text = string.Format("{0:F0}%", max_values[5]);
            tbMinM5.Text = string.Format("{0:F0}%", min_values[5]);
            tbAvgM6.Text = string.Format("{0:F0}%", avg_values[6]);
            tbMaxM6.Text = string.Format("{0:F0}%", max_values[6]);
            tbMinM6.Text = string.Format("{0:F0}%", min_values[6]);
            tbAvgM7.Text = string.Format("{0:F0}%", avg_values[7]);
            tbMaxM7.Text = string.Format("{0:F0}%", max_values[7]);
            tbMinM7.Text = string.Format("{0:F0}%", min_values[7]);
            tbAvgM8.Text = string.Format("{0:F0}%", avg_values[8]);
            tbMaxM8.Text = string.Format("{0:F0}%", max_values[8]);
            tbMinM8.Text = string.Format("{0:F0}%", min_values[8]);
        }
    }
}
