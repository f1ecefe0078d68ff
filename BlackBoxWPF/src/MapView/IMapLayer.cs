/*
 * Declares a layer attached to an IMap that can refresh itself or one given marker.
 */
namespace BlackBoxWPF.MapView {
    public interface IMapLayer {
        IMap Map { get; set; }
        void Refresh ();
        void RefreshMarker ( IMapMarker marker );
    }
}
