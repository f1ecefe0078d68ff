/*
 * Draws the flight path up to a moving index as small red dots painted in OnRender, not as child
 * markers. Refresh only invalidates, so the next render re-projects every point through the
 * current map view.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using SuperXBlackBox.Lib.v107;

namespace BlackBoxWPF.MapView.Layer
{
    public class TrackLayer : MapLayer
	{
        public List<Flight.PathNode> Nodes { get; set; }

        /// <summary>
        /// Number of leading nodes drawn; it must not exceed Nodes.Count, or Nodes[i] throws.
        /// </summary>
        public int Index;

        private Brush _pointBrush;

        public TrackLayer()
        {
            _pointBrush = new SolidColorBrush(Colors.Red);
            // A frozen brush cannot change and is reused on every render.
            _pointBrush.Freeze();
        }

        public override void Refresh()
        {
            this.InvalidateVisual();
        }
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (Nodes == null)
            {
                return;
            }

            // Index 0 draws nothing; with Index 3, nodes 0, 1 and 2 become dots of radius 2.
            for (int i = 0; i < this.Index; i++)
            {
                Flight.PathNode node = Nodes[i];

                Point pos = this.Map.FromLatLngToLocal(node.GPS_Latitude, node.GPS_Longitude);
                dc.DrawEllipse(_pointBrush, null, pos, 2.0, 2.0);
            }
        }
    }
}
