using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using MediaToolkit;
using MediaToolkit.Model;
using MediaToolkit.Options;
using CYRITRA.WPF.SimpleImageEditor.UserControls;
using RenvoFen.Model;

namespace RenvoFen.Dialogs {
    public partial class BlurAndExportWindow : Window {
        private bool result { get; set; }
        private MediaFileExtended videoInfo { get; set; }
        public TimeSpan thumbnailSecond { get; set; }
        private string TmpThumbFile { get; set; }
        public string MaskFile { get; set; }

        public BlurAndExportWindow(MediaFileExtended videoInfo, TimeSpan thumbnailSecond) {
            this.videoInfo = videoInfo;
            this.thumbnailSecond = thumbnailSecond;
            // Random names in the temp folder; no file is made until the thumbnail and the mask are
            // written.
            TmpThumbFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
            MaskFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");



            InitializeComponent();
            using (var engine = new Engine()) {
                // Grabs the frame at thumbnailSecond as a PNG; if the engine writes nothing, the
                // drawing area below is left without an image.
                engine.GetThumbnail(videoInfo, new MediaFile { Filename = this.TmpThumbFile }, new ConversionOptions() { Seek = thumbnailSecond });
            }

            if (File.Exists(TmpThumbFile)) {
                DrawArea.ImageManager.Open(new FileInfo(TmpThumbFile));
                // A black background layer is moved to the end of the stack and a fresh layer is
                // added on top for painting; the order gives the layer indices that Window_Closing
                // relies on.
                DrawArea.ImageManager.AddLayerWithBackground(Color.FromRgb(0, 0, 0));
                DrawArea.ImageManager.MoveLayerLast();
                DrawArea.ImageManager.AddLayer();
            }
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e) {
            this.result = true;
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Runs for every close, including the title-bar button, so result stays false unless
            // Export was pressed, yet the mask is saved either way.
            DialogResult = result;
            // Hides the layer at index 1 so it is left out of the saved mask; this assumes the
            // layer order built in the constructor, so without a thumbnail no mask is saved.
            if (File.Exists(TmpThumbFile)) {
                DrawArea.ImageManager.CurrentImage.Layers[1].Visible = false;
                DrawArea.ImageManager.Save(new FileInfo(MaskFile));
            }
        }
    }
}
