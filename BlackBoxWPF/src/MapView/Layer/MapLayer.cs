/*
 * Canvas base for map overlays. It holds the IMap adapter that children use to project
 * coordinates, and Refresh re-positions each child that is both an IMapMarker and a
 * FrameworkElement.
 */
using System.Windows.Controls;

namespace BlackBoxWPF.MapView.Layer
{
    public class MapLayer : Canvas, IMapLayer
    {
        protected IMap _map;

        public IMap Map
        {
            get { return _map; }
            set
            {
                // Null or repeated assignments are ignored, so once a map is set it cannot be
                // cleared.
                if (value != null && _map != value)
                {
                    this._map = value;
                }
            }
        }

        public virtual void Refresh()
        {
            foreach (var item in this.Children)
            {
                if (item is IMapMarker && item is System.Windows.FrameworkElement)
                {
                    RefreshMarker(item as IMapMarker);
                }
            }
        }

        /// <summary>
        /// Virtual per-marker hook, so subclasses can change how one marker is refreshed without
        /// rewriting the loop.
        /// </summary>
        public virtual void RefreshMarker(IMapMarker marker)
        {
            marker.Refresh();
        }
    }
}
