/*
 * Implements a numeric text box whose increase and decrease repeat buttons come from its template.
 * Typing accepts only digits and '.', and text is parsed with the invariant culture and committed
 * to Value on Tab, Return or focus loss. The buttons, arrow keys and mouse wheel step Value by
 * Step. Value is rounded to DecimalPlaces on coercion, and every change rewrites Text and raises
 * ValueChanged. Toggling InvertPhase raises ValueChanged again with the unchanged Value. Unlike
 * NumericTextBox, stepping here has no timing throttle.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Controls
{
    public class NumericUpDownMixer : System.Windows.Controls.TextBox
    {


        public delegate void NumericValueChangedEventHandler(object sender, Double value);


        public event NumericValueChangedEventHandler ValueChanged;


        /// <summary>
        /// Resolved by name from the template in OnApplyTemplate; the template must contain
        /// RepeatButtons named PART_IncreaseButton and PART_DecreaseButton.
        /// </summary>
        private RepeatButton PART_IncreaseButton;

        private RepeatButton PART_DecreaseButton;



        /// <summary>
        /// Applies the same rounding as NumericTextBox: with DecimalPlaces 2, 0.125 becomes 0.13.
        /// </summary>
        private static object OnCoerceValue(DependencyObject d, object baseValue)
        {
            var numtxt = d as NumericUpDownMixer;
            return Math.Round((double)baseValue, numtxt.DecimalPlaces, MidpointRounding.AwayFromZero);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var numtxt = d as NumericUpDownMixer;
            double value = (double)e.NewValue;

            numtxt.SetText(value);
            numtxt.ValueChanged?.Invoke(numtxt, value);
        }

        [Description("the value displayed by the textbox"), Category("Value")]
        public Double Value
        {
            get { return (Double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(Double), typeof(NumericUpDownMixer), new PropertyMetadata(0d, OnValueChanged, OnCoerceValue));



        private static void OnMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        [Description("the minimum allowed value"), Category("Value")]
        public Double Minimum
        {
            get { return (Double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(Double), typeof(NumericUpDownMixer), new PropertyMetadata(Double.MinValue, OnMinimumChanged));



        private static void OnMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        [Description("the maximum allowed value"), Category("Value")]
        public Double Maximum
        {
            get { return (Double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(Double), typeof(NumericUpDownMixer), new PropertyMetadata(Double.MaxValue, OnMaximumChanged));

        [Description("increments / decrements step"), Category("Value")]
        public Double Step
        {
            get { return (Double)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }

        public static readonly DependencyProperty StepProperty =
            DependencyProperty.Register("Step", typeof(Double), typeof(NumericUpDownMixer), new PropertyMetadata(1d));

        [Description("decimal places"), Category("Value")]
        public int DecimalPlaces
        {
            get { return (int)GetValue(DecimalPlacesProperty); }
            set { SetValue(DecimalPlacesProperty, value); }
        }

        public static readonly DependencyProperty DecimalPlacesProperty =
            DependencyProperty.Register("DecimalPlaces", typeof(int), typeof(NumericUpDownMixer), new PropertyMetadata(0));



        public bool InvertPhase
        {
            get { return (bool)GetValue(InvertPhaseProperty); }
            set { SetValue(InvertPhaseProperty, value); }
        }

        public static readonly DependencyProperty InvertPhaseProperty =
            DependencyProperty.Register("InvertPhase", typeof(bool), typeof(NumericUpDownMixer), new PropertyMetadata(false, OnInvertPhaseChanged));

        /// <summary>
        /// Re-raises ValueChanged with the current Value, so a subscriber that combines Value with
        /// InvertPhase is notified when only the phase changes.
        /// </summary>
        private static void OnInvertPhaseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var numtxt = d as NumericUpDownMixer;
            bool value = (bool)e.NewValue;

            numtxt.ValueChanged?.Invoke(numtxt, numtxt.Value);
        }





        static NumericUpDownMixer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpDownMixer), new FrameworkPropertyMetadata(typeof(NumericUpDownMixer)));
        }



        public NumericUpDownMixer()
        {
        }



        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // FindName returns null when the template lacks the part, and the Click subscriptions
            // below then have no button to attach to, so both named parts are required.
            this.PART_IncreaseButton = (RepeatButton)this.Template.FindName("PART_IncreaseButton", this);
            this.PART_DecreaseButton = (RepeatButton)this.Template.FindName("PART_DecreaseButton", this);

            PART_IncreaseButton.Click += PART_IncreaseButton_Click;
            PART_DecreaseButton.Click += PART_DecreaseButton_Click;



            Cursor = System.Windows.Input.Cursors.Arrow;

            FocusableChanged += OnFocusableChanged;
            LostFocus += OnLostFocus;
            GotFocus += OnGotFocus;
            PreviewTextInput += OnPreviewTextInput;
            GotKeyboardFocus += OnGotKeyboardFocus;
            LostKeyboardFocus += OnLostKeyboardFocus;
            PreviewKeyDown += OnPreviewKeyDown;
            MouseWheel += OnMouseWheel;
            DataObject.AddPastingHandler(this, OnPasting);

            // Sets the initial text here because a Value left at its default never triggers
            // OnValueChanged.
            SetText(Value);
        }

        /// <summary>
        /// Steps only when the result stays within range and otherwise leaves Value unchanged. With
        /// Value 0.5, Step 1 and Minimum 0, Value stays 0.5, whereas the wheel and the Down key
        /// would clamp it to 0.
        /// </summary>
        private void PART_DecreaseButton_Click(object sender, RoutedEventArgs e)
        {
            if ((Value - Step) >= Minimum)
            {
                Value -= Step;
            }
        }

        private void PART_IncreaseButton_Click(object sender, RoutedEventArgs e)
        {
            if ((Value + Step) <= Maximum)
            {
                Value += Step;
            }
        }



        /// <summary>
        /// Follows the same contract as NumericTextBox.Validate. In-range invariant-culture numbers
        /// return true and update Value, empty text returns true with Text set to "0" and Value
        /// untouched, and anything else returns false.
        /// </summary>
        private bool Validate()
        {
            if (string.IsNullOrEmpty(Text))
            {
                this.Text = "0";
                return true;
            }

            var nfi = System.Globalization.CultureInfo.InvariantCulture.NumberFormat;
            if (double.TryParse(Text, System.Globalization.NumberStyles.Float, nfi, out double value))
            {
                if (Minimum <= value && value <= Maximum)
                {
                    Value = value;
                    return true;
                }
            }

            return false;
        }

        private void SetText(double value)
        {
            var nfi = System.Globalization.CultureInfo.InvariantCulture.NumberFormat;
            Text = value.ToString(nfi);
        }




        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!IsTextAllowed(e.Text)) e.Handled = true;
        }

        /// <summary>
        /// Only digits and '.' are accepted, so a sign cannot be typed or pasted; negative values
        /// can still come from stepping when Minimum allows them.
        /// </summary>
        private bool IsTextAllowed(string text)
        {
            string[] allowedInput = new string[] { ".", "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };
            if (allowedInput.Contains(text)) return true;

            return false;
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {

            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (text == null || !text.All(c => IsTextAllowed(c.ToString()))) e.CancelCommand();
            }
            else e.CancelCommand();
        }




        /// <summary>
        /// Steps with no throttle and clamps at the limits; the inclusive comparison lets a step
        /// land exactly on Maximum or Minimum.
        /// </summary>
        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                if (Value + Step <= Maximum)
                {
                    Value = Value + Step;
                }
                else
                {
                    Value = Maximum;
                }
            }
            else if (e.Delta < 0)
            {
                if (Value - Step >= Minimum)
                {
                    Value = Value - Step;
                }
                else
                {
                    Value = Minimum;
                }
            }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {

            switch (e.Key)
            {




                case Key.Escape:

                    SetText(Value);
                    Keyboard.ClearFocus();

                    break;



                // Each key-down, including auto-repeat, steps once.
                case Key.Up:


                    if (Value + Step <= Maximum)
                    {
                        Value = Value + Step;
                    }
                    else
                    {
                        Value = Maximum;
                    }


                    break;


                case Key.Down:

                    if (Value - Step >= Minimum)
                    {
                        Value = Value - Step;
                    }

                    else
                    {
                        Value = Minimum;
                    }
                    break;



                // Commits as in NumericTextBox: the key is handled only when Validate succeeds,
                // then Text is reset from Value and focus is cleared. When the box is not focused,
                // the key focuses it and moves the caret to the end.
                case Key.Tab:
                case Key.Return:


                    if (IsFocused)
                    {
                        if (Validate()) e.Handled = true;
                        else e.Handled = false;

                        SetText(Value);
                        Keyboard.ClearFocus();
                    }
                    else
                    {
                        Focus();
                        CaretIndex = Text.Length;
                    }

                    break;

            }
        }





        private void OnGotKeyboardFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Commits typed text on focus loss and always rewrites Text from Value, so text that
        /// Validate rejected is replaced.
        /// </summary>
        private void OnLostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            if (Validate()) e.Handled = true;
            else e.Handled = false;

            SetText(Value);
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void OnFocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Cursor = IsFocused ? Cursors.IBeam : Cursors.Arrow;
        }


        /// <summary>
        /// Searches the visual tree under parent depth-first for the first T. With a name, only a
        /// FrameworkElement with that Name matches, and a T child with another name is skipped
        /// without searching below it. Returns null for a null parent or when nothing matches.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string name)
            where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            T foundChild = null;

            int numberOfChildren = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numberOfChildren; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (!(child is T))
                {
                    foundChild = FindChild<T>(child, name);
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(name))
                {
                    if (!(child is FrameworkElement frameworkElement) || frameworkElement.Name != name) continue;

                    foundChild = (T)child;
                    break;
                }
                else
                {
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }


    }
}
