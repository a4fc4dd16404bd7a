/*
 * Shows a recorded track from a MediaFileExtended on a Bing Maps control. Each LatLongs entry
 * holds a latitude and a longitude as strings, parsed with the invariant culture so that a dot is
 * the decimal separator. On load only a start pin is placed. MyDispatcherTimer_Tick draws the
 * whole track as a blue polyline with S and E pins at its first and last points. getCustomMarker
 * builds a labelled, pointed marker as a Canvas.
 */
using RenvoFen.Managers.FFMPEG;
using RenvoFen.Model;
using System;
using System.Globalization;
using System.Windows;
using MaterialDesignThemes.Wpf;
using System.Windows.Shapes;
using System.Windows.Media;
using Microsoft.Maps.MapControl.WPF;

namespace RenvoFen.Dialogs {
    /// <summary>
    /// MapWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MapWindow : Window {
        RenvoFen.Model.MediaFileExtended mediaFile;
        double mapZoomLevel = 15;
        public MapWindow(RenvoFen.Model.MediaFileExtended mediaFile, double zoomLevel=15) {
            InitializeComponent();

            if (mediaFile != null) {
                this.mediaFile = mediaFile;

            }
            mapZoomLevel = zoomLevel;
        }
        
        
        private void BingMap_Loaded(object sender, RoutedEventArgs e) {

            // Reads the first and last entries, so LatLongs must hold at least one point; with a
            // single point, start and end are the same entry.
            var lastIndex = mediaFile.LatLongs.Count - 1;

            var startLat = mediaFile.LatLongs[0][0];
            var startLon = mediaFile.LatLongs[0][1];
            var endLat = mediaFile.LatLongs[lastIndex][0];
            var endLon = mediaFile.LatLongs[lastIndex][1];

            // A FontSize of 66 makes this S label much larger than the pins drawn by the tick
            // handler, which use the default size.
            var sPin = new Pushpin {
                Location = new Location(double.Parse(startLat, CultureInfo.InvariantCulture), double.Parse(startLon, CultureInfo.InvariantCulture)),
                Content = "S",
                FontSize = 66,
                Foreground = new SolidColorBrush(Colors.Black)
        };
            BingMap.Children.Add(sPin);
        }

        /// <summary>
        /// Adds new children on every call; nothing added earlier is removed here.
        /// </summary>
        private void MyDispatcherTimer_Tick(object sender, EventArgs e) {
            var lastIndex = mediaFile.LatLongs.Count - 1;

            var startLat = mediaFile.LatLongs[0][0];
            var startLon = mediaFile.LatLongs[0][1];
            var endLat = mediaFile.LatLongs[lastIndex][0];
            var endLon = mediaFile.LatLongs[lastIndex][1];

            var sPin = new Pushpin {
                Location = new Location(double.Parse(startLat, CultureInfo.InvariantCulture), double.Parse(startLon, CultureInfo.InvariantCulture)),
                Content = "S",
                Foreground = new SolidColorBrush(Colors.Black)
            };
            var ePin = new Pushpin {
                Location = new Location(double.Parse(endLat, CultureInfo.InvariantCulture), double.Parse(endLon, CultureInfo.InvariantCulture)),
                Content = "E",
                Foreground = new SolidColorBrush(Colors.Black)
            };

            var line = new MapPolyline {
                Stroke = new SolidColorBrush(Colors.Blue),
                StrokeThickness = 4,
                Opacity = 0.7,
                Locations = new LocationCollection()
            };
            

            // Points are added in list order, so the line follows the track from start to end.
            foreach(var latLong in mediaFile.LatLongs) {
                line.Locations.Add(new Location(double.Parse(latLong[0], CultureInfo.InvariantCulture), double.Parse(latLong[1], CultureInfo.InvariantCulture)));
            }
            // The line is added before the pins, so the pins are drawn on top of it.
            BingMap.Children.Add(line);
            BingMap.Children.Add(sPin);
            BingMap.Children.Add(ePin);
        }
        
        private System.Windows.Controls.Canvas getCustomMarker(string markerText) {
            var canvas = new System.Windows.Controls.Canvas {
                Width = 50,
                Height = 50
            };

            var path = new System.Windows.Shapes.Path();
            // Outlines a 50 by 50 square with a point reaching down to y=80, so the shape extends
            // below the 50-pixel-high canvas, which does not clip by default.
            path.Data = Geometry.Parse("M 0,0 L 50,0 50,50 25,80 0,50 0,0");
            path.Fill = new SolidColorBrush(Colors.Red);
            path.Stroke = new SolidColorBrush(Colors.Wheat);
            path.StrokeThickness = 2;

            var tb = new System.Windows.Controls.TextBlock();
            tb.FontSize = 10;
            tb.Foreground = new SolidColorBrush(Colors.White);
            // The text sits in the square part with a 5-pixel margin, white on the red fill.
            tb.Margin = new System.Windows.Thickness(5);
            tb.TextAlignment = System.Windows.TextAlignment.Center;
            tb.Text = markerText;

            canvas.Children.Add(path);
            canvas.Children.Add(tb);

            return canvas;
        }

    }
}
