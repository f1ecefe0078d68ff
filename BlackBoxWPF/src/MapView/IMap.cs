/*
 * Declares a map contract that turns a latitude and longitude into a local WPF point.
 */
using System.Windows;

namespace BlackBoxWPF.MapView {
    public interface IMap {
        Point FromLatLngToLocal ( double lat, double lng );
    }
}
