/*
 * Layer that owns exactly one plane marker, created hidden in the constructor and reached through
 * GetPlaneMarker.
 */
using BlackBoxWPF.MapView.Marker;

namespace BlackBoxWPF.MapView.Layer
{
    public class PlaneLayer : MapLayer
    {
        private PlaneMarker _planeMarker;

        public PlaneLayer()
        {
            _planeMarker = new PlaneMarker();
            _planeMarker.SetLayer(this);
            // Refresh subtracts this offset, so the control's point (18,18) lands on the projected
            // coordinate.
            _planeMarker.SetCenterOffset(new System.Windows.Point(18.0, 18.0));
            _planeMarker.SetVisible(false);
            this.Children.Add(_planeMarker);
        }

        public PlaneMarker GetPlaneMarker()
        {
            return _planeMarker;
        }
    }
}
