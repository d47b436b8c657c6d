/*
 * Extends the standard WPF slider with brush and threshold dependency properties for its XAML and
 * with mouse-wheel stepping. The wheel handler moves Value by one SmallChange per wheel event,
 * whatever the size of the delta, and clamps it at Minimum and Maximum. It acts only while the
 * slider itself holds keyboard focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Controls
{
    /// <summary>
    /// Interaction logic for Slider.xaml
    /// </summary>
    public partial class Slider : System.Windows.Controls.Slider
    {
        public static readonly DependencyProperty ColorFilterProperty = DependencyProperty.Register(nameof(ColorFilter), typeof(SolidColorBrush), typeof(Slider), new FrameworkPropertyMetadata(Brushes.Transparent));
        public SolidColorBrush ColorFilter
        {
            get => (SolidColorBrush)GetValue(ColorFilterProperty);
            set => SetValue(ColorFilterProperty, value);
        }

        public static readonly DependencyProperty ColorFilterDisabledProperty = DependencyProperty.Register(nameof(ColorFilterDisabled), typeof(SolidColorBrush), typeof(Slider), new FrameworkPropertyMetadata(Brushes.Black));
        public SolidColorBrush ColorFilterDisabled
        {
            get => (SolidColorBrush)GetValue(ColorFilterDisabledProperty);
            set => SetValue(ColorFilterDisabledProperty, value);
        }

        public static readonly DependencyProperty ColorFilterOverSupValueProperty = DependencyProperty.Register(nameof(ColorFilterOverSupValue), typeof(SolidColorBrush), typeof(Slider), new FrameworkPropertyMetadata(Brushes.Transparent));
        public SolidColorBrush ColorFilterOverSupValue
        {
            get => (SolidColorBrush)GetValue(ColorFilterOverSupValueProperty);
            set => SetValue(ColorFilterOverSupValueProperty, value);
        }

        public static readonly DependencyProperty ColorFilterUnderInfValueProperty = DependencyProperty.Register(nameof(ColorFilterUnderInfValue), typeof(SolidColorBrush), typeof(Slider), new FrameworkPropertyMetadata(Brushes.Transparent));
        public SolidColorBrush ColorFilterUnderInfValue
        {
            get => (SolidColorBrush)GetValue(ColorFilterUnderInfValueProperty);
            set => SetValue(ColorFilterUnderInfValueProperty, value);
        }

        /// <summary>
        /// Thresholds default to positive and negative infinity, so no finite value lies above
        /// SupValue or below InfValue until they are set.
        /// </summary>
        public static readonly DependencyProperty SupValueProperty = DependencyProperty.Register(nameof(SupValue), typeof(Double), typeof(Slider), new FrameworkPropertyMetadata(Double.PositiveInfinity));
        public double SupValue
        {
            get => (double)GetValue(SupValueProperty);
            set => SetValue(SupValueProperty, value);
        }

        public static readonly DependencyProperty InfValueProperty = DependencyProperty.Register(nameof(InfValue), typeof(Double), typeof(Slider), new FrameworkPropertyMetadata(Double.NegativeInfinity));
        public double InfValue
        {
            get => (double)GetValue(InfValueProperty);
            set => SetValue(InfValueProperty, value);
        }

        #region Constructors

        public Slider()
        {
            InitializeComponent();

            // The handler never sets e.Handled, so the wheel event keeps routing and an enclosing
            // scroll viewer can still react to it.
            this.PreviewMouseWheel += Slider_PreviewMouseWheel;
        }

        private void Slider_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Compares against this slider only, so focus on an element inside its template blocks
            // the step.
            if (Keyboard.FocusedElement == this)
            {
                if (e.Delta > 0)
                {
                    // Clamped step: with Value 9.5, SmallChange 1 and Maximum 10, 10.5 is not
                    // below 10, so Value becomes 10. A step landing exactly on Maximum also takes
                    // the else branch, with the same result.
                    if (this.Value + this.SmallChange < this.Maximum)
                    {
                        this.Value += this.SmallChange;
                    }
                    else
                    {
                        this.Value = this.Maximum;
                    }
                }
                else if (e.Delta < 0)
                {
                    // Mirror case for scrolling down: with Value 0.4, SmallChange 1 and Minimum 0,
                    // the step would give -0.6, so Value becomes 0. A zero delta changes nothing.
                    if (this.Value - this.SmallChange > this.Minimum)
                    {
                        this.Value -= this.SmallChange;
                    }
                    else
                    {
                        this.Value = this.Minimum;
                    }
                }
            }
        }

        #endregion
    }
}
