using System;
using System.Windows;

namespace Controls
{
    /// <summary>
    /// The level slider of an output. While IsRangeEnabled is set, Value is held between RangeMin
    /// and RangeMax (in dB, whichever end is lower) and that span is shown as the slider's
    /// selection range; this keeps linked outputs within the limits they share.
    /// </summary>
    public class LevelSlider : Slider
    {
        public static readonly DependencyProperty IsRangeEnabledProperty = DependencyProperty.Register(nameof(IsRangeEnabled), typeof(bool), typeof(LevelSlider), new FrameworkPropertyMetadata(false, OnRangeChanged));
        public bool IsRangeEnabled
        {
            get => (bool)GetValue(IsRangeEnabledProperty);
            set => SetValue(IsRangeEnabledProperty, value);
        }

        public static readonly DependencyProperty RangeMinProperty = DependencyProperty.Register(nameof(RangeMin), typeof(double), typeof(LevelSlider), new FrameworkPropertyMetadata(0d, OnRangeChanged));
        public double RangeMin
        {
            get => (double)GetValue(RangeMinProperty);
            set => SetValue(RangeMinProperty, value);
        }

        public static readonly DependencyProperty RangeMaxProperty = DependencyProperty.Register(nameof(RangeMax), typeof(double), typeof(LevelSlider), new FrameworkPropertyMetadata(0d, OnRangeChanged));
        public double RangeMax
        {
            get => (double)GetValue(RangeMaxProperty);
            set => SetValue(RangeMaxProperty, value);
        }

        static LevelSlider()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LevelSlider), new FrameworkPropertyMetadata(typeof(LevelSlider)));
            // This coercion replaces the slider's own clamp to Minimum..Maximum, so it clamps to
            // both.
            ValueProperty.OverrideMetadata(typeof(LevelSlider), new FrameworkPropertyMetadata(null, CoerceLevel));
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LevelSlider slider = (LevelSlider)d;
            slider.SelectionStart = Math.Min(slider.RangeMin, slider.RangeMax);
            slider.SelectionEnd = Math.Max(slider.RangeMin, slider.RangeMax);
            slider.IsSelectionRangeEnabled = slider.IsRangeEnabled;
            slider.CoerceValue(ValueProperty);
        }

        private static object CoerceLevel(DependencyObject d, object baseValue)
        {
            LevelSlider slider = (LevelSlider)d;
            double value = (double)baseValue;
            double min = slider.Minimum;
            double max = slider.Maximum;
            if (slider.IsRangeEnabled)
            {
                min = Math.Max(min, Math.Min(slider.RangeMin, slider.RangeMax));
                max = Math.Min(max, Math.Max(slider.RangeMin, slider.RangeMax));
            }
            if (value < min)
            {
                value = min;
            }
            if (value > max)
            {
                value = max;
            }
            return value;
        }
    }
}
