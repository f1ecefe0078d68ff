/*
 * Computes average, maximum and minimum over a flight's path for throttle, pitch, roll, horizontal
 * speed and vertical speed, and writes them to text blocks. Each statistic comes from a per-node
 * function in a fixed-order array. The text-block code reads the result arrays by position, so
 * reordering the functions changes which label shows which value.
 */
using System;
using SuperXBlackBox.Lib.v107;

namespace BlackBoxWPF.Widget
{
    public partial class FlightReportUserControl
    {
        public FlightReportUserControl()
        {
            InitializeComponent();
        }

        public void Update(Flight flight)
        {
            // An empty path returns early, so the previous text is left in place. This also avoids
            // reading Path[0] and dividing by zero below.
            if (flight.Path.Count == 0) {
                return;
            }

            // node to float func
            Func<Flight.PathNode, float>[] functions = new Func<Flight.PathNode, float>[] {
                (p) => p.RC_T,
                (p) => p.ATT_Pitch < 0 ? -p.ATT_Pitch : 0,
                (p) => p.ATT_Pitch >= 0 ? p.ATT_Pitch : 0,
                (p) => p.ATT_Roll < 0 ? -p.ATT_Roll : 0,
                (p) => p.ATT_Roll >= 0 ? p.ATT_Roll : 0,
                (p) => (float)(Math.Sqrt(p.EastVelocity * p.EastVelocity + p.NorthVelocity * p.NorthVelocity)) * 3600 / 1000,
                (p) => p.VerticalVelocity};

            // store max, min for all the items
            int count = functions.Length;
            // Slot i matches functions[i]: 0 throttle, 1 and 2 pitch below and above zero, 3 and 4
            // roll below and above zero, 5 horizontal speed, 6 vertical speed. Nodes on the other
            // side of zero count as 0, so a split average covers every node: pitches -4, 0 and 6
            // give 4/3≈1.3 and 2.
            float[] maxValues = new float[count];
            float[] minValues = new float[count];
            float[] avgValues = new float[count];

            // find max, min in the flight
            for (int i = 0; i < count; i++) {
                // min, max value
                int c = flight.Path.Count;
                float sum = 0.0f;

                var function = functions[i];
                // Seeding with the first node keeps max and min drawn from real data, not from 0.
                float maxValue = function(flight.Path[0]);
                float minValue = function(flight.Path[0]);
                for (int j = 0; j < c; j++) {
                    Flight.PathNode node = flight.Path[j];
                    float n = function(node);
                    if (n > maxValue) {
                        maxValue = n;
                    }
                    if (n < minValue) {
                        minValue = n;
                    }
                    sum += n;
                }
                maxValues[i] = maxValue;
                minValues[i] = minValue;
                // c is at least 1 here because of the early return.
                avgValues[i] = sum / c;
            }

            // transfer to UI
            tbAvgThro.Text = String.Format("{0:F0}", avgValues[0]);
            tbMaxThro.Text = String.Format("{0:F0}", maxValues[0]);
            tbMinThro.Text = String.Format("{0:F0}", minValues[0]);

            // Each cell shows the below-zero value, then the above-zero value, to one decimal.
            tbAvgPitch.Text = String.Format("{0:F1} / {1:F1}", avgValues[1], avgValues[2]);
            tbMaxPitch.Text = String.Format("{0:F1} / {1:F1}", maxValues[1], maxValues[2]);
            tbMinPitch.Text = String.Format("{0:F1} / {1:F1}", minValues[1], minValues[2]);

            tbAvgRoll.Text = String.Format("{0:F1} / {1:F1}", avgValues[3], avgValues[4]);
            tbMaxRoll.Text = String.Format("{0:F1} / {1:F1}", maxValues[3], maxValues[4]);
            tbMinRoll.Text = String.Format("{0:F1} / {1:F1}", minValues[3], minValues[4]);

            // Speed is sqrt(east²+north²)×3.6; east 3 and north 4 give 5, shown as 18.00km/h.
            tbAvgHSpeed.Text = String.Format("{0:F2}km/h", avgValues[5]);
            tbMaxHSpeed.Text = String.Format("{0:F2}km/h", maxValues[5]);
            tbMinHSpeed.Text = String.Format("{0:F2}km/h", minValues[5]);

            tbAvgVSpeed.Text = String.Format("{0:F2}m/s", avgValues[6]);
            tbMaxVSpeed.Text = String.Format("{0:F2}m/s", maxValues[6]);
            tbMinVSpeed.Text = String.Format("{0:F2}m/s", minValues[6]);
        }
    }
}
