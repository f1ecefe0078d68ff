/*
 * Adapts a GMapControl to IMap, turning latitude and longitude into the control's local pixel
 * coordinates.
 */
using System.Windows;
using GMap.NET;
using GMap.NET.WindowsPresentation;

namespace BlackBoxWPF.MapView
{
    public class Map : IMap
    {
        private GMapControl map;

        public Map(object map)
	    {
            // The argument is cast directly, so anything other than a GMapControl throws
            // InvalidCastException.
            this.map = (GMapControl)map;
        }

        public Point FromLatLngToLocal(double lat, double lng)
        {
            GPoint p = map.FromLatLngToLocal(new PointLatLng(lat, lng));
            return new Point(p.X, p.Y);
        }
    }
}
