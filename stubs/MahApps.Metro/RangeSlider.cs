// Stand-in for MahApps.Metro's RangeSlider (package not served here): two sliders, one per thumb, over one range.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MahApps.Metro.Controls
{
    public class RangeSlider : ContentControl
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RangeSlider));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeSlider), new PropertyMetadata(10.0));
        public static readonly DependencyProperty TickFrequencyProperty = DependencyProperty.Register("TickFrequency", typeof(double), typeof(RangeSlider), new PropertyMetadata(1.0));
        public static readonly DependencyProperty IsSnapToTickEnabledProperty = DependencyProperty.Register("IsSnapToTickEnabled", typeof(bool), typeof(RangeSlider));
        public static readonly DependencyProperty LowerValueProperty = DependencyProperty.Register("LowerValue", typeof(double), typeof(RangeSlider),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((RangeSlider)d).LowerValueChanged?.Invoke(d, new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue)),
                (d, v) => System.Math.Min((double)v, ((RangeSlider)d).UpperValue)));
        public static readonly DependencyProperty UpperValueProperty = DependencyProperty.Register("UpperValue", typeof(double), typeof(RangeSlider),
            new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((RangeSlider)d).UpperValueChanged?.Invoke(d, new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue)),
                (d, v) => System.Math.Max((double)v, ((RangeSlider)d).LowerValue)));

        public event RoutedPropertyChangedEventHandler<double> LowerValueChanged;
        public event RoutedPropertyChangedEventHandler<double> UpperValueChanged;

        /// <summary>
        /// Draws two separate Slider controls stacked one above the other, each bound two-way to
        /// one of the values, unlike MahApps.Metro's RangeSlider, which puts both thumbs on a
        /// single track.
        /// </summary>
        public RangeSlider()
        {
            var panel = new StackPanel();
            panel.Children.Add(Thumb("LowerValue"));
            panel.Children.Add(Thumb("UpperValue"));
            Content = panel;
        }

        private Slider Thumb(string valuePath)
        {
            var slider = new Slider();
            slider.SetBinding(Slider.MinimumProperty, new Binding("Minimum") { Source = this });
            slider.SetBinding(Slider.MaximumProperty, new Binding("Maximum") { Source = this });
            slider.SetBinding(Slider.TickFrequencyProperty, new Binding("TickFrequency") { Source = this });
            slider.SetBinding(Slider.IsSnapToTickEnabledProperty, new Binding("IsSnapToTickEnabled") { Source = this });
            slider.SetBinding(Slider.ValueProperty, new Binding(valuePath) { Source = this, Mode = BindingMode.TwoWay });
            return slider;
        }

        public double Minimum { get { return (double)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
        public double Maximum { get { return (double)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
        public double TickFrequency { get { return (double)GetValue(TickFrequencyProperty); } set { SetValue(TickFrequencyProperty, value); } }
        public bool IsSnapToTickEnabled { get { return (bool)GetValue(IsSnapToTickEnabledProperty); } set { SetValue(IsSnapToTickEnabledProperty, value); } }
        public double LowerValue { get { return (double)GetValue(LowerValueProperty); } set { SetValue(LowerValueProperty, value); } }
        public double UpperValue { get { return (double)GetValue(UpperValueProperty); } set { SetValue(UpperValueProperty, value); } }
    }
}
