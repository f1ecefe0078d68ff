/*
 * Declares a map marker that belongs to a layer, holds a center offset and a latitude/longitude
 * packed in a Point, and exposes its position, WPF element, refresh and visibility.
 */
using System.Windows;

namespace BlackBoxWPF.MapView {
    public interface IMapMarker {
        IMapLayer GetLayer ();
        void SetLayer ( IMapLayer layer );
        Point GetCenterOffset ();
        void SetCenterOffset ( Point center );
        Point GetLatLng ();
        void SetLatLng ( Point latlng );
        Point GetPosition ();
        UIElement GetUIElement ();
        void Refresh ();
        void SetVisible ( bool visible );
    }
}
