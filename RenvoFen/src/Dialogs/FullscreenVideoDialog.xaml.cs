/*
 * A fullscreen video dialog window whose code-behind only loads its XAML layout through
 * InitializeComponent; it adds no fields, handlers or behaviour of its own.
 */
using Microsoft.Maps.MapControl.WPF;
using System.Windows;
using Unosquare.FFME.Common;
using MediaElement = Unosquare.FFME.MediaElement;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MediaToolkit.Model;
using MediaToolkit;
using MediaToolkit.Options;
using System.Windows.Forms;
using RenvoFen.Model;
using MaterialDesignThemes.Wpf;
using System.Windows.Threading;
using System.Timers;

namespace RenvoFen.Dialogs {
    public partial class FullscreenVideoDialog : Window {
        public FullscreenVideoDialog() {
            this.InitializeComponent();

        }
    }
}
