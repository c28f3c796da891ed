// Stands in for Syncfusion's SfRangeSlider (single value, as LanraVel.Client.Common uses it): a Xamarin.Forms slider
// whose Value (two-way) stays between Minimum and Maximum and, with SnapsTo.Ticks, lands on the
// ticks every TickFrequency from Minimum. The stand-in lays the slider out horizontally only.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfRangeSlider.XForms
{
    public enum SnapsTo
    {
        None,
        Ticks
    }

    public enum Orientation
    {
        Horizontal,
        Vertical
    }

    public class SfRangeSlider : ContentView
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(SfRangeSlider), 0d,
            BindingMode.TwoWay, coerceValue: (bindable, value) => ((SfRangeSlider)bindable).Snap((double)value),
            propertyChanged: (bindable, oldValue, newValue) => ((SfRangeSlider)bindable).Refresh());
        public static readonly BindableProperty MinimumProperty = CreateLimit(nameof(Minimum), 0d);
        public static readonly BindableProperty MaximumProperty = CreateLimit(nameof(Maximum), 100d);
        public static readonly BindableProperty StepFrequencyProperty = CreateLimit(nameof(StepFrequency), 1d);
        public static readonly BindableProperty TickFrequencyProperty = CreateLimit(nameof(TickFrequency), 1d);
        public static readonly BindableProperty SnapsToProperty = CreateLimit(nameof(SnapsTo), SnapsTo.None);
        public static readonly BindableProperty ShowRangeProperty = Create(nameof(ShowRange), typeof(bool), true);
        public static readonly BindableProperty OrientationProperty = Create(nameof(Orientation), typeof(Orientation), Orientation.Horizontal);
        /// <summary>
        /// TickColor is stored and refreshes the slider, but this stub draws no tick marks, unlike
        /// Syncfusion's SfRangeSlider, which paints its ticks in this color.
        /// </summary>
        public static readonly BindableProperty TickColorProperty = Create(nameof(TickColor), typeof(Color), Color.Default);
        public static readonly BindableProperty KnobColorProperty = Create(nameof(KnobColor), typeof(Color), Color.Default);
        public static readonly BindableProperty TrackSelectionColorProperty = Create(nameof(TrackSelectionColor), typeof(Color), Color.Default);
        public static readonly BindableProperty TrackColorProperty = Create(nameof(TrackColor), typeof(Color), Color.Default);

        private readonly Slider _slider = new Slider();
        private bool _refreshing;

        public SfRangeSlider()
        {
            _slider.ValueChanged += (sender, e) =>
            {
                if (!_refreshing)
                    Value = e.NewValue;
            };
            Content = _slider;
            Refresh();
        }

        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double StepFrequency { get => (double)GetValue(StepFrequencyProperty); set => SetValue(StepFrequencyProperty, value); }
        public double TickFrequency { get => (double)GetValue(TickFrequencyProperty); set => SetValue(TickFrequencyProperty, value); }
        public SnapsTo SnapsTo { get => (SnapsTo)GetValue(SnapsToProperty); set => SetValue(SnapsToProperty, value); }
        /// <summary>Kept as set: the stand-in shows no range labels.</summary>
        public bool ShowRange { get => (bool)GetValue(ShowRangeProperty); set => SetValue(ShowRangeProperty, value); }
        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public Color TickColor { get => (Color)GetValue(TickColorProperty); set => SetValue(TickColorProperty, value); }
        public Color KnobColor { get => (Color)GetValue(KnobColorProperty); set => SetValue(KnobColorProperty, value); }
        public Color TrackSelectionColor { get => (Color)GetValue(TrackSelectionColorProperty); set => SetValue(TrackSelectionColorProperty, value); }
        public Color TrackColor { get => (Color)GetValue(TrackColorProperty); set => SetValue(TrackColorProperty, value); }

        private static BindableProperty Create(string name, Type type, object defaultValue) =>
            BindableProperty.Create(name, type, typeof(SfRangeSlider), defaultValue,
                propertyChanged: (bindable, oldValue, newValue) => ((SfRangeSlider)bindable).Refresh());

        // A new limit or step brings the current value back onto the range and its ticks.
        private static BindableProperty CreateLimit(string name, object defaultValue) =>
            BindableProperty.Create(name, defaultValue.GetType(), typeof(SfRangeSlider), defaultValue,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // Setting the value again runs it through Snap (BindableObject.CoerceValue drops the result).
                    var slider = (SfRangeSlider)bindable;
                    slider.Value = slider.Value;
                    slider.Refresh();
                });

        private double Snap(double value)
        {
            if (Minimum > Maximum)
                return value;
            if (SnapsTo == SnapsTo.Ticks && TickFrequency > 0)
                value = Minimum + Math.Round((value - Minimum) / TickFrequency) * TickFrequency;
            else if (StepFrequency > 0)
                value = Minimum + Math.Round((value - Minimum) / StepFrequency) * StepFrequency;
            return Math.Max(Minimum, Math.Min(Maximum, value));
        }

        private void Refresh()
        {
            _refreshing = true;
            // Xamarin.Forms' slider needs its minimum below its maximum at every step, so the order
            // of the two assignments depends on the move.
            double low = Math.Min(Minimum, Maximum), high = Math.Max(Minimum, Maximum);
            if (low < high && high > _slider.Minimum)
            {
                _slider.Maximum = high;
                _slider.Minimum = low;
            }
            else if (low < high)
            {
                _slider.Minimum = low;
                _slider.Maximum = high;
            }
            _slider.Value = Value;
            _slider.MinimumTrackColor = TrackSelectionColor;
            _slider.MaximumTrackColor = TrackColor;
            _slider.ThumbColor = KnobColor;
            _refreshing = false;
        }
    }
}
