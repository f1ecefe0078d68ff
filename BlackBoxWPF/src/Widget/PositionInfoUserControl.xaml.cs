/*
 * Shows one flight path node in a WPF user control's text blocks: GPS fix and satellite count,
 * current position and height, horizontal and vertical speed, and home position. GetFixName
 * supplies the fix label.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace BlackBoxWPF.Widget {
    /// <summary>
    /// PositionInfoUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class PositionInfoUserControl : System.Windows.Controls.UserControl {
        public PositionInfoUserControl () {
            InitializeComponent ();
        }

        internal void Update ( SuperXBlackBox.Lib.v107.Flight flight ) {
        }

        internal void Update ( SuperXBlackBox.Lib.v107.Flight.PathNode node ) {
            this.tbFix.Text = GetFixName ( node.GPS_Fix );
            this.tbSat.Text = node.GPS_NumSV.ToString ();
            this.tbLat1.Text = node.GPS_Latitude.ToString ();
            this.tbLng1.Text = node.GPS_Longitude.ToString ();
            this.tbHeight1.Text = String.Format ( "{0:F2}m", node.GPS_Height );

            // The north and east velocities combine into one ground speed, scaled by 3.6 for the
            // km/h label; for example, north 3 and east 4 give 5, shown as 18.00km/h.
            this.tbHSpeed.Text = String.Format ( "{0:F2}km/h",
                Math.Sqrt ( node.NorthVelocity * node.NorthVelocity +
                    node.EastVelocity * node.EastVelocity ) * 3600.0 / 1000.0 );
            this.tbVSpeed.Text = String.Format ( "{0:F2}m/s", node.VerticalVelocity );

            // Home values carry an H: prefix. Only the height is rounded to two decimals.
            this.tbLat2.Text = String.Format ( "H:{0}", node.Home_Latitude );
            this.tbLng2.Text = String.Format ( "H:{0}", node.Home_Longitude );
            this.tbHeight2.Text = String.Format ( "H:{0:F2}m", node.Home_Height );
        }

        /// <summary>
        /// Fix codes 1, 2 and 3 get labels. Every other value, including 0 and negatives, shows as
        /// None.
        /// </summary>
        private string GetFixName ( int fix ) {
            switch ( fix ) {
                case 1: return "2D";
                case 2: return "2DFix";
                case 3: return "3D";
                default: return "None";
            }
        }
    }
}
