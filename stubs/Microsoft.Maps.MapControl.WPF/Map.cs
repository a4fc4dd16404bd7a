// Stand-in for the Microsoft.Maps.MapControl.WPF map renderer (not served here): no tiles and no network. The map is a
// plain panel that places its pins and lines by a Web Mercator projection of their locations around Center.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Maps.MapControl.WPF
{
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class LocationCollection : ObservableCollection<Location>
    {
    }

    public class LocationRect
    {
        public LocationRect(Location corner1, Location corner2)
        {
            North = Math.Max(corner1.Latitude, corner2.Latitude);
            South = Math.Min(corner1.Latitude, corner2.Latitude);
            East = Math.Max(corner1.Longitude, corner2.Longitude);
            West = Math.Min(corner1.Longitude, corner2.Longitude);
        }

        public double North { get; }
        public double South { get; }
        public double East { get; }
        public double West { get; }
    }

    public class MapEventArgs : EventArgs
    {
    }

    public class Pushpin : ContentControl
    {
        public static readonly DependencyProperty LocationProperty = DependencyProperty.Register("Location", typeof(Location), typeof(Pushpin),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public Pushpin()
        {
            MinWidth = 24;
            MinHeight = 24;
            HorizontalContentAlignment = HorizontalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
        }

        public Location Location
        {
            get { return (Location)GetValue(LocationProperty); }
            set { SetValue(LocationProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawEllipse(Brushes.DarkOrange, new Pen(Brushes.White, 2), new Point(ActualWidth / 2, ActualHeight / 2), ActualWidth / 2, ActualHeight / 2);
        }
    }

    /// <summary>A line through its locations, drawn by the map it lies on.</summary>
    public class MapPolyline : FrameworkElement
    {
        /// <summary>
        /// These are plain CLR properties, not dependency properties as in the Bing Maps control,
        /// so they cannot be binding targets. Changing them, or the Locations collection, does not
        /// redraw the line; it is redrawn only when the map's view changes.
        /// </summary>
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
        public LocationCollection Locations { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var map = VisualParent as Map;
            if (map == null || Locations == null || Locations.Count < 2) return;
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(map.LocationToViewportPoint(Locations[0]), false, false);
                context.PolyLineTo(Locations.Skip(1).Select(map.LocationToViewportPoint).ToList(), true, true);
            }
            drawingContext.DrawGeometry(null, new Pen(Stroke, StrokeThickness), geometry);
        }
    }

    public class Map : Panel
    {
        private const double TileSize = 256;
        private Location center = new Location(0, 0);
        private double zoomLevel = 1;

        public event EventHandler<MapEventArgs> ViewChangeOnFrame;

        public Map()
        {
            Background = Brushes.LightGray;
            ClipToBounds = true;
        }

        public Location Center
        {
            get { return center; }
            set { center = value; ViewChanged(); }
        }

        public double ZoomLevel
        {
            get { return zoomLevel; }
            set { zoomLevel = Math.Max(1, Math.Min(21, value)); ViewChanged(); }
        }

        /// <summary>Centres the rectangle and takes the deepest zoom at which it fits the panel.</summary>
        public void SetView(LocationRect rect)
        {
            center = new Location((rect.North + rect.South) / 2, (rect.East + rect.West) / 2);
            Point northWest = Project(new Location(rect.North, rect.West), 0);
            Point southEast = Project(new Location(rect.South, rect.East), 0);
            double width = Math.Max(southEast.X - northWest.X, 1e-9);
            double height = Math.Max(southEast.Y - northWest.Y, 1e-9);
            ZoomLevel = Math.Floor(Math.Log(Math.Min(ActualWidth / width, ActualHeight / height), 2));
        }

        public Point LocationToViewportPoint(Location location)
        {
            Point point = Project(location, zoomLevel);
            Point middle = Project(center, zoomLevel);
            return new Point(point.X - middle.X + ActualWidth / 2, point.Y - middle.Y + ActualHeight / 2);
        }

        private static Point Project(Location location, double zoom)
        {
            double size = TileSize * Math.Pow(2, zoom);
            double latitude = location.Latitude * Math.PI / 180;
            return new Point((location.Longitude + 180) / 360 * size,
                (1 - Math.Log(Math.Tan(latitude) + 1 / Math.Cos(latitude)) / Math.PI) / 2 * size);
        }

        private void ViewChanged()
        {
            InvalidateArrange();
            foreach (UIElement child in Children) child.InvalidateVisual();
            // This fires once, synchronously, for each set of Center or ZoomLevel, and SetView
            // raises it only once. The Bing Maps control instead raises it on every animation
            // frame while the view moves.
            ViewChangeOnFrame?.Invoke(this, new MapEventArgs());
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in Children) child.Measure(availableSize);
            return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width, double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in Children)
            {
                var pin = child as Pushpin;
                if (pin?.Location == null)
                {
                    child.Arrange(new Rect(finalSize));
                    continue;
                }
                Point point = LocationToViewportPoint(pin.Location);
                child.Arrange(new Rect(new Point(point.X - pin.DesiredSize.Width / 2, point.Y - pin.DesiredSize.Height / 2), pin.DesiredSize));
            }
            return finalSize;
        }
    }
}
