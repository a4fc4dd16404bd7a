/*
 * Shows a recorded route from a media file on a Bing map and a pin that can follow playback along
 * it. When the map loads, it parses the file's latitude/longitude string pairs into a blue
 * polyline with start and stop pins, and adds a device pin at the start. UpdateMarkerPosition then
 * moves that pin and recenters the map on it. The view is fitted to the start and stop points,
 * pulled out one zoom level, and the zoom is then held fixed. The close button raises
 * MapCloseRequested.
 */
using Microsoft.Maps.MapControl.WPF;
using RenvoFen.Model;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RenvoFen.Controls
{
    /// <summary>
    /// Interaction logic for ElvidorMapControl.xaml
    /// </summary>
    public partial class ElvidorMapControl : UserControl
    {
        MediaFileExtended mediaFile;

        /// <summary>
        /// Null until BingMap_Loaded runs, so UpdateMarkerPosition calls made before the map has
        /// loaded are ignored.
        /// </summary>
        public Pushpin deviceMarker;

        public event EventHandler MapCloseRequested;

        public ElvidorMapControl(MediaFileExtended mediaFile, double zoomLevel = 15)
        {
            this.InitializeComponent();
            if (mediaFile != null)
            {
                this.mediaFile = mediaFile;
            }
        }

        public void UpdateMarkerPosition(double latitude, double longitude)
        {
            if (deviceMarker != null)
            {
                // Moving the pin also recenters the map, so the map follows the device rather than
                // staying on the fitted route view.
                deviceMarker.Location = new Location(latitude, longitude);
                BingMap.Center = new Location(latitude, longitude);
            }
        }

        private void BingMap_Loaded(object sender, RoutedEventArgs e)
        {
            // Needs a non-null mediaFile whose LatLongs has at least one entry; with one entry,
            // index 0 and last are the same point, so both pins overlap.
            int last = mediaFile.LatLongs.Count - 1;

            var latFirst = mediaFile.LatLongs[0][0];
            var longFirst = mediaFile.LatLongs[0][1];
            var latLast = mediaFile.LatLongs[last][0];
            var longLast = mediaFile.LatLongs[last][1];

            var startMarker = new Pushpin
            {
                Location = new Location(double.Parse(latFirst, CultureInfo.InvariantCulture), double.Parse(longFirst, CultureInfo.InvariantCulture)),
                Content = "▶",
                Foreground = new SolidColorBrush(Colors.White)
            };
            var stopMarker = new Pushpin
            {
                Location = new Location(double.Parse(latLast, CultureInfo.InvariantCulture), double.Parse(longLast, CultureInfo.InvariantCulture)),
                Content = "■",
                Foreground = new SolidColorBrush(Colors.White)
            };
            deviceMarker = new Pushpin
            {
                Location = startMarker.Location,
                Foreground = new SolidColorBrush(Colors.White)
            };

            MapPolyline line = new MapPolyline();
            line.Stroke = new SolidColorBrush(Colors.Blue);
            line.StrokeThickness = 4.0;
            line.Opacity = 0.7;
            line.Locations = new LocationCollection();

            foreach (var latLong in mediaFile.LatLongs)
            {
                line.Locations.Add(new Location(double.Parse(latLong[0], CultureInfo.InvariantCulture), double.Parse(latLong[1], CultureInfo.InvariantCulture)));
            }

            BingMap.Children.Add(line);
            BingMap.Children.Add(startMarker);
            BingMap.Children.Add(stopMarker);
            BingMap.Children.Add(deviceMarker);
            // The view fits the rectangle spanned by the first and last points only, so a route
            // that loops far from both ends can run off-screen.
            BingMap.SetView(new LocationRect(startMarker.Location, stopMarker.Location));
            // Going one level farther out than the fitted view keeps the start and stop pins away
            // from the map edge.
            BingMap.ZoomLevel--;

            var center = BingMap.Center;
            // Captured after the fit so the handler below restores this level.
            var zoom = BingMap.ZoomLevel;

            // Runs on every animation frame and undoes any zoom change at once, so the user can
            // pan but not zoom.
            BingMap.ViewChangeOnFrame += (object ss, MapEventArgs ee) =>
            {
                if (BingMap.ZoomLevel != zoom)
                {
                    BingMap.ZoomLevel = zoom;
                }
            };
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Notifies subscribers, with this control as sender, that the map should be closed.
            this.MapCloseRequested(this, EventArgs.Empty);
        }
    }
}
