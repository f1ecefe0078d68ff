/*
 * Hosts a GMap satellite map with two overlay layers, one holding a single plane marker and one
 * drawing the flown track as dots. On Loaded the map is configured and both layers get a shared
 * Map adapter. setup, Update and UpdateTrack depend on that, because markers turn coordinates into
 * pixels through it. setup points the track at a flight's path and centres on its first node, and
 * callers then advance playback with Update and UpdateTrack. Dragging the map re-projects the
 * marker and the track so they stay on their geographic spots.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using BlackBoxWPF.MapView;
using BlackBoxWPF.MapView.Layer;
using BlackBoxWPF.MapView.Marker;
using GMap.NET.MapProviders;
using GMap.NET.WindowsPresentation;
using GMap.NET;
using SuperXBlackBox.Lib.v107;

namespace BlackBoxWPF
{
    public partial class BlackBoxMapView : UserControl
    {
        public BlackBoxMapView()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(BlackBoxMapView_Loaded);
        }

        private void BlackBoxMapView_Loaded(object sender, RoutedEventArgs e)
        {
            //GMapControl  Init
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            // In design mode the method returns before this point, so the map stays unconfigured
            // and the layers get no Map. Zoom is limited to 4..21 and starts at 19 over a preset
            // coordinate until a flight is loaded.
            gmap.MaxZoom = 21;
            gmap.MinZoom = 4;
            gmap.MapProvider = GMapProviders.GoogleSatelliteMap;
            gmap.Position = new PointLatLng(23.172747, 113.416899);
            gmap.Zoom = 19;
            gmap.OnMapDrag += new MapDrag(gmap_OnMapDragMoved);

            // One adapter is shared by both layers. A marker's SetLatLng and Refresh read
            // layer.Map, so it must be assigned before any position update.
            IMap map = new Map(gmap);

            // layer and marker init
            layerPlane.Map = map;
            // PlaneLayer creates the marker hidden, and it is shown only once a map exists to
            // place it.
            PlaneMarker planeMarker = layerPlane.GetPlaneMarker();
            planeMarker.SetVisible(true);

            layerTrack.Map = map;
        }

        public void setup(Flight flight)
        {
            // On an empty path the marker and map view stay as they are, and the track still gets
            // the empty list with Index 0, so it draws nothing.
            if (flight.Path.Count > 0) {
                Flight.PathNode node = flight.Path[0];
                Update(node);

                updateMapPosition(node.GPS_Latitude, node.GPS_Longitude);
            }

            layerTrack.Nodes = flight.Path;
            layerTrack.Index = 0;
            gmap.InvalidateVisual();
        }

        public void updateMapPosition(double lat, double lng)
        {
            // Moves the map before placing the marker, then redraws the marker on the new view.
            gmap.Position = new PointLatLng(lat, lng);
            PlaneMarker planeMarker = layerPlane.GetPlaneMarker();
            planeMarker.SetLatLng(new Point(lat, lng));
            planeMarker.Refresh();
        }

        public void Update(Flight.PathNode node)
        {
            PlaneMarker planeMarker = layerPlane.GetPlaneMarker();
            planeMarker.SetLatLng(new Point(node.GPS_Latitude, node.GPS_Longitude));
            planeMarker.Heading = node.HeadingAngle;

            planeMarker.Refresh();
        }

        public void UpdateTrack(int index)
        {
            // Index is a count, not the last index: 5 draws nodes 0..4.
            layerTrack.Index = index;
            layerTrack.Refresh();
        }

        /// <summary>
        /// Panning changes every local pixel position, so both the marker and the track must be
        /// recomputed.
        /// </summary>
        private void gmap_OnMapDragMoved()
        {
            PlaneMarker planeMarker = layerPlane.GetPlaneMarker();
            planeMarker.Refresh();

            layerTrack.Refresh();
        }
    }
}
