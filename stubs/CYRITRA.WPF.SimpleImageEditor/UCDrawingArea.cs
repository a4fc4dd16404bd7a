// Stand-in for the maker's CYRITRA.WPF.SimpleImageEditor library (not to be fetched): a drawing area of stacked layers,
// a picture, a colour fill or a transparent layer painted in white with the mouse, saved as one PNG.
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace CYRITRA.WPF.SimpleImageEditor.UserControls
{
    public class UCDrawingArea : UserControl
    {
        public UCDrawingArea()
        {
            var canvas = new Grid { ClipToBounds = true };
            ImageManager = new ImageManager(canvas);
            Content = new Viewbox { Child = canvas };
        }

        public ImageManager ImageManager { get; }
    }

    public class Layer
    {
        internal Layer(UIElement element)
        {
            Element = element;
        }

        internal UIElement Element { get; }

        public bool Visible
        {
            get { return Element.Visibility == Visibility.Visible; }
            set { Element.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }
    }

    public class EditorImage
    {
        /// <summary>Top layer first.</summary>
        public List<Layer> Layers { get; } = new List<Layer>();
    }

    public class ImageManager
    {
        private readonly Grid canvas;
        private Layer currentLayer;

        internal ImageManager(Grid canvas)
        {
            this.canvas = canvas;
        }

        public EditorImage CurrentImage { get; private set; } = new EditorImage();

        /// <summary>Starts a new image, sized in pixels like the picture, with the picture as its only layer.</summary>
        public void Open(FileInfo file)
        {
            var picture = new BitmapImage();
            picture.BeginInit();
            picture.CacheOption = BitmapCacheOption.OnLoad;
            picture.UriSource = new System.Uri(file.FullName);
            picture.EndInit();
            canvas.Children.Clear();
            canvas.Width = picture.PixelWidth;
            canvas.Height = picture.PixelHeight;
            CurrentImage = new EditorImage();
            Push(new Image { Source = picture, Stretch = Stretch.Fill });
        }

        public void AddLayerWithBackground(Color color)
        {
            Push(new Rectangle { Fill = new SolidColorBrush(color) });
        }

        public void AddLayer()
        {
            var ink = new InkCanvas { Background = Brushes.Transparent };
            ink.DefaultDrawingAttributes = new DrawingAttributes { Color = Colors.White, Width = 40, Height = 40 };
            Push(ink);
        }

        /// <summary>Moves the current layer to the bottom of the stack.</summary>
        public void MoveLayerLast()
        {
            CurrentImage.Layers.Remove(currentLayer);
            CurrentImage.Layers.Add(currentLayer);
            canvas.Children.Remove(currentLayer.Element);
            canvas.Children.Insert(0, currentLayer.Element);
        }

        /// <summary>Renders the visible layers, bottom to top, into a PNG of the picture's pixel size.</summary>
        public void Save(FileInfo file)
        {
            int width = (int)canvas.Width, height = (int)canvas.Height;
            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                var brush = new VisualBrush(canvas) { Viewbox = new Rect(0, 0, width, height), ViewboxUnits = BrushMappingMode.Absolute };
                context.DrawRectangle(brush, null, new Rect(0, 0, width, height));
            }
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = file.Create())
            {
                encoder.Save(stream);
            }
        }

        /// <summary>Puts a new layer on top and makes it the current one.</summary>
        private void Push(UIElement element)
        {
            currentLayer = new Layer(element);
            CurrentImage.Layers.Insert(0, currentLayer);
            canvas.Children.Add(element);
        }
    }
}
