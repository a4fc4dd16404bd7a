// Stand-in for the MaterialDesignThemes package (not served here): only the members RenvoFen calls,
// drawn with plain WPF controls.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        Alert, AlertCircleOutline, AlertDecagram, AlertOctagram, Dangerous, ExclamationThick,
        Fullscreen, Information, Play, PlayPause, WarningCircle
    }

    /// <summary>Shows the icon's name as text.</summary>
    public class PackIcon : ContentControl
    {
        /// <summary>
        /// MaterialDesignThemes draws each kind as a vector glyph; this stub only sets Content to
        /// the enum name, so any Content the caller sets is replaced whenever Kind changes.
        /// </summary>
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register("Kind", typeof(PackIconKind), typeof(PackIcon),
            new PropertyMetadata(PackIconKind.Information, (d, e) => ((PackIcon)d).Content = e.NewValue.ToString()));

        public PackIconKind Kind
        {
            get { return (PackIconKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }
    }

    public enum PopupBoxPlacementMode { BottomAndAlignRightEdges }

    /// <summary>A toggle button that opens its content in a popup below it.</summary>
    [ContentProperty("PopupContent")]
    public class PopupBox : ContentControl
    {
        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register("IsPopupOpen", typeof(bool), typeof(PopupBox),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty StaysOpenProperty = DependencyProperty.Register("StaysOpen", typeof(bool), typeof(PopupBox));

        private readonly ContentPresenter presenter = new ContentPresenter();

        public PopupBox()
        {
            var toggle = new ToggleButton { Content = "▾" };
            toggle.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsPopupOpen") { Source = this, Mode = BindingMode.TwoWay });
            var popup = new Popup
            {
                PlacementTarget = toggle,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                Child = new Border { Background = SystemColors.ControlBrush, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = presenter }
            };
            popup.SetBinding(Popup.IsOpenProperty, new Binding("IsPopupOpen") { Source = this, Mode = BindingMode.TwoWay });
            popup.SetBinding(Popup.StaysOpenProperty, new Binding("StaysOpen") { Source = this });
            var grid = new Grid();
            grid.Children.Add(toggle);
            grid.Children.Add(popup);
            Content = grid;
        }

        public object PopupContent
        {
            get { return presenter.Content; }
            set { presenter.Content = value; }
        }

        /// <summary>
        /// This property is stored but never read. The popup always opens below the toggle with
        /// Placement Bottom, so BottomAndAlignRightEdges does not line up the right edges as it
        /// does in MaterialDesignThemes.
        /// </summary>
        public PopupBoxPlacementMode PlacementMode { get; set; }

        public bool IsPopupOpen
        {
            get { return (bool)GetValue(IsPopupOpenProperty); }
            set { SetValue(IsPopupOpenProperty, value); }
        }

        public bool StaysOpen
        {
            get { return (bool)GetValue(StaysOpenProperty); }
            set { SetValue(StaysOpenProperty, value); }
        }
    }

    /// <summary>Shows each enqueued message for a few seconds, one after another.</summary>
    public class SnackbarMessageQueue
    {
        private readonly Queue<object> messages = new Queue<object>();
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
        internal event Action<object> MessageChanged;

        public SnackbarMessageQueue()
        {
            timer.Tick += (s, e) => ShowNext();
        }

        public void Enqueue(object message)
        {
            timer.Dispatcher.BeginInvoke(new Action(() =>
            {
                messages.Enqueue(message);
                if (!timer.IsEnabled) ShowNext();
            }));
        }

        private void ShowNext()
        {
            object message = messages.Count > 0 ? messages.Dequeue() : null;
            timer.IsEnabled = message != null;
            MessageChanged?.Invoke(message);
        }
    }

    public class MessageQueueExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new SnackbarMessageQueue();
        }
    }

    public class Snackbar : ContentControl
    {
        public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register("MessageQueue", typeof(SnackbarMessageQueue), typeof(Snackbar),
            new PropertyMetadata(null, (d, e) => ((SnackbarMessageQueue)e.NewValue).MessageChanged += ((Snackbar)d).Show));

        private readonly TextBlock text = new TextBlock { Foreground = Brushes.White, Margin = new Thickness(16, 8, 16, 8) };

        public Snackbar()
        {
            VerticalAlignment = VerticalAlignment.Bottom;
            HorizontalAlignment = HorizontalAlignment.Center;
            Visibility = Visibility.Collapsed;
            Content = new Border { Background = new SolidColorBrush(Color.FromRgb(50, 50, 50)), Child = text };
        }

        public SnackbarMessageQueue MessageQueue
        {
            get { return (SnackbarMessageQueue)GetValue(MessageQueueProperty); }
            set { SetValue(MessageQueueProperty, value); }
        }

        private void Show(object message)
        {
            text.Text = message?.ToString();
            Visibility = message == null ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    /// <summary>The hint is shown as the control's tooltip.</summary>
    public static class HintAssist
    {
        /// <summary>
        /// MaterialDesignThemes shows the hint as placeholder text inside the field. This stub
        /// replaces the element's ToolTip with the hint, so any ToolTip set before is lost.
        /// </summary>
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached("Hint", typeof(object), typeof(HintAssist),
            new PropertyMetadata(null, (d, e) => ((FrameworkElement)d).ToolTip = e.NewValue));

        public static object GetHint(DependencyObject element) { return element.GetValue(HintProperty); }
        public static void SetHint(DependencyObject element, object value) { element.SetValue(HintProperty, value); }
    }

    /// <summary>Holds a button's progress state; the stand-in draws no indicator.</summary>
    public static class ButtonProgressAssist
    {
        public static readonly DependencyProperty IsIndicatorVisibleProperty = DependencyProperty.RegisterAttached("IsIndicatorVisible", typeof(bool), typeof(ButtonProgressAssist));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.RegisterAttached("Value", typeof(double), typeof(ButtonProgressAssist));

        public static bool GetIsIndicatorVisible(DependencyObject element) { return (bool)element.GetValue(IsIndicatorVisibleProperty); }
        public static void SetIsIndicatorVisible(DependencyObject element, bool value) { element.SetValue(IsIndicatorVisibleProperty, value); }
        public static void SetValue(DependencyObject element, double value) { element.SetValue(ValueProperty, value); }
    }
}
