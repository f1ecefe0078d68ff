/*
 * Base overlay control that stores a marker's latitude and longitude and places itself on its
 * parent Canvas. SetLatLng caches the projected pixel position, and Refresh re-projects through
 * the layer's map and subtracts the centre offset, so the offset point sits on the coordinate. A
 * layer with a Map must be set before SetLatLng or Refresh, since both dereference it.
 */
using System.Windows.Controls;
using System.Windows;

namespace BlackBoxWPF.MapView.Marker
{
    public class MapMarker: UserControl, IMapMarker
    {
        protected IMapLayer _layer;

        protected Point _center;

        protected Point _position;

        /// <summary>
        /// X holds latitude and Y longitude, in the order passed to FromLatLngToLocal.
        /// </summary>
        protected Point _latlng;

        public MapMarker()
        {
        }

        public MapMarker(IMapLayer layer)
        {
            this._layer = layer;
        }

        public virtual IMapLayer GetLayer()
        {
            return _layer;
        }

        public virtual void SetLayer(IMapLayer layer)
        {
            if (layer != null && _layer != layer)
            {
                this._layer = layer;
            }
        }

        public virtual Point GetCenterOffset()
        {
            return _center;
        }

        public virtual void SetCenterOffset(Point center)
        {
            if (_center != center)
            {
                this._center = center;
            }
        }

        public virtual Point GetLatLng()
        {
            return _latlng;
        }

        public virtual void SetLatLng(Point latlng)
        {
            if (_latlng != latlng)
            {
                _latlng = latlng;
                // The cached position is recomputed only when the coordinate changes; Refresh does
                // not update it, so after a pan GetPosition may be stale.
                _position = _layer.Map.FromLatLngToLocal(_latlng.X, _latlng.Y);
            }
        }

        public virtual Point GetPosition()
        {
            return _position;
        }

        public virtual UIElement GetUIElement()
        {
            return this;
        }

        public virtual void Refresh()
        {
            Point pos = _layer.Map.FromLatLngToLocal(_latlng.X, _latlng.Y);
            // Example: projected (200,150) with offset (18,18) gives Left 182 and Top 132.
            Canvas.SetLeft(this, pos.X - _center.X);
            Canvas.SetTop(this, pos.Y - _center.Y);
        }

        public void SetVisible(bool visible)
        {
            // Hidden keeps the control's layout space, unlike Collapsed.
            this.Visibility = (visible) ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
