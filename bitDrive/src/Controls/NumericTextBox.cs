/*
 * Implements a text box that edits a double. Typing is filtered to digits, a point and signs, and
 * the text is parsed with the invariant culture and committed to Value on Tab, Return or loss of
 * focus. Arrow keys and the mouse wheel step Value by Step within Minimum and Maximum. Value is
 * rounded to DecimalPlaces on coercion, and each accepted change rewrites Text through SetText and
 * raises ValueChanged. Event handlers, the key stopwatch and the wheel timer are created in
 * OnApplyTemplate, and DelayOnRepeatedKeypress and DelayOnWheel throttle held keys and wheel
 * rotation.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Controls
{

    /// <summary>
    /// Numeric Text Box control
    /// </summary>
    public class NumericTextBox : TextBox
    {

        /// <summary>
        /// Numeric value changed event handler
        /// </summary>
        public delegate void NumericValueChangedEventHandler(object sender, Double value);

        public event NumericValueChangedEventHandler ValueChanged;

        public event NumericValueChangedEventHandler MinimumChanged;

        public event NumericValueChangedEventHandler MaximumChanged;


        /// <summary>
        /// Rounds every incoming Value to DecimalPlaces, moving halves away from zero; with
        /// DecimalPlaces 1, 2.25 becomes 2.3 and -2.25 becomes -2.3. Range limits are applied by
        /// the code that sets Value, not here.
        /// </summary>
        private static object OnCoerceValue(DependencyObject d, object baseValue)
        {
            var numtxt = d as NumericTextBox;
            return Math.Round((double)baseValue, numtxt.DecimalPlaces, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Runs after coercion, so the text shows the rounded number. Because Text is rewritten
        /// first, ValueChanged subscribers see the box already updated.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var numtxt = d as NumericTextBox;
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
            DependencyProperty.Register("Value", typeof(Double), typeof(NumericTextBox), new PropertyMetadata(0d, OnValueChanged, OnCoerceValue));



        /// <summary>
        /// Raises MinimumChanged with the control's current Value as the argument.
        /// </summary>
        private static void OnMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var numtxt = d as NumericTextBox;

            numtxt.MinimumChanged?.Invoke(numtxt, numtxt.Value);
        }

        [Description("the minimum allowed value"), Category("Value")]
        public Double Minimum
        {
            get { return (Double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// The default is Double.MinValue, and Maximum's is Double.MaxValue, so the box has no
        /// practical range limit until limits are set.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(Double), typeof(NumericTextBox), new PropertyMetadata(Double.MinValue, OnMinimumChanged));



        private static void OnMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var numtxt = d as NumericTextBox;

            numtxt.MaximumChanged?.Invoke(numtxt, numtxt.Maximum);
        }

        [Description("the maximum allowed value"), Category("Value")]
        public Double Maximum
        {
            get { return (Double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(Double), typeof(NumericTextBox), new PropertyMetadata(Double.MaxValue, OnMaximumChanged));

        [Description("increments / decrements step"), Category("Value")]
        public Double Step
        {
            get { return (Double)GetValue(StepProperty); }
            set { SetValue(StepProperty, value); }
        }

        public static readonly DependencyProperty StepProperty =
            DependencyProperty.Register("Step", typeof(Double), typeof(NumericTextBox), new PropertyMetadata(1d));

        [Description("decimal places"), Category("Value")]
        public int DecimalPlaces
        {
            get { return (int)GetValue(DecimalPlacesProperty); }
            set { SetValue(DecimalPlacesProperty, value); }
        }

        public static readonly DependencyProperty DecimalPlacesProperty =
            DependencyProperty.Register("DecimalPlaces", typeof(int), typeof(NumericTextBox), new PropertyMetadata(0));



        /// <summary>
        /// This is a plain CLR property, not a dependency property, so it cannot be bound or
        /// styled; when it is false, OnMouseWheel returns before any stepping.
        /// </summary>
        public bool AllowMouseWheel { get; set; } = true;


        [Description("IsLogarithmic"), Category("Value")]
        public bool IsLogarithmic
        {
            get => (bool)GetValue(IsLogarithmicProperty);
            set => SetValue(IsLogarithmicProperty, value);
        }

        public static readonly DependencyProperty IsLogarithmicProperty =
            DependencyProperty.Register("IsLogarithmic", typeof(bool), typeof(NumericTextBox), new PropertyMetadata());



        [Description("the delay between consecutive value changed event when key is pressed"), Category("Value")]
        public int DelayOnRepeatedKeypress
        {
            get { return (int)GetValue(DelayOnRepeatedKeypressProperty); }
            set { SetValue(DelayOnRepeatedKeypressProperty, value); }
        }

        /// <summary>
        /// Milliseconds between steps while an arrow key is held; OnPreviewKeyDown compares it
        /// against keypressStopwatch.
        /// </summary>
        public static readonly DependencyProperty DelayOnRepeatedKeypressProperty =
            DependencyProperty.Register("DelayOnRepeatedKeypress", typeof(int), typeof(NumericTextBox), new PropertyMetadata(250));

        [Description("the delay between consecutive value changed event by wheel rotation"), Category("Value")]
        public int DelayOnWheel
        {
            get { return (int)GetValue(DelayOnWheelProperty); }
            set { SetValue(DelayOnWheelProperty, value); }
        }

        /// <summary>
        /// Milliseconds during which the wheel is ignored after a step. It is read only when
        /// OnApplyTemplate builds wheelDispatcherTimer, so later changes do not alter that timer's
        /// interval.
        /// </summary>
        public static readonly DependencyProperty DelayOnWheelProperty =
            DependencyProperty.Register("DelayOnWheel", typeof(int), typeof(NumericTextBox), new PropertyMetadata(50));




        /// <summary>
        /// Measures the time since the last auto-repeat step; pressedKey records which arrow key
        /// started it, so OnPreviewKeyUp stops only that key's timing.
        /// </summary>
        private Stopwatch keypressStopwatch;

        private Key pressedKey;

        private DispatcherTimer wheelDispatcherTimer;

        /// <summary>
        /// True when the wheel may step again; OnMouseWheel clears it after each step and
        /// OnWheelTimeoutElapsed sets it back.
        /// </summary>
        private bool isWheelTimeoutElapsed;


        static NumericTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericTextBox), new FrameworkPropertyMetadata(typeof(NumericTextBox)));
        }

        public NumericTextBox()
        {

        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Cursor = System.Windows.Input.Cursors.Arrow;

            FocusableChanged += OnFocusableChanged;
            PreviewTextInput += OnPreviewTextInput;
            LostKeyboardFocus += OnLostKeyboardFocus;
            PreviewKeyDown += OnPreviewKeyDown;
            PreviewKeyUp += OnPreviewKeyUp;
            MouseWheel += OnMouseWheel;
            // These handlers are registered with handledEventsToo set to true, so they run even
            // when the base TextBox has already handled the mouse or focus event.
            AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SelectivelyIgnoreMouseButton), true);
            AddHandler(UIElement.GotKeyboardFocusEvent, new RoutedEventHandler(SelectAllText), true);
            AddHandler(Control.MouseDoubleClickEvent, new RoutedEventHandler(SelectAllText), true);
            DataObject.AddPastingHandler(this, OnPasting);

            keypressStopwatch = new Stopwatch();
            pressedKey = Key.None;

            // Acts as a one-shot throttle: it is started after each wheel step and stopped by its
            // own tick, and runs at Render priority on the current dispatcher.
            wheelDispatcherTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, DelayOnWheel), DispatcherPriority.Render, OnWheelTimeoutElapsed, Dispatcher.CurrentDispatcher);
            isWheelTimeoutElapsed = true;

            // Parses any Text present when the template is applied and adopts it as Value if it is
            // in range; empty Text becomes "0".
            Validate();
        }

        /// <summary>
        /// Walks from the clicked element up the visual tree to the nearest TextBox. If that box
        /// lacks keyboard focus, it is focused and the click is marked handled, so the text box
        /// does not place the caret and the select-all done on focus stays in place.
        /// </summary>
        private static void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            // Find the TextBox
            DependencyObject parent = e.OriginalSource as UIElement;
            while (parent != null && !(parent is TextBox))
                parent = VisualTreeHelper.GetParent(parent);

            if (parent != null)
            {
                var textBox = (TextBox)parent;
                if (!textBox.IsKeyboardFocusWithin)
                {
                    // If the text box is not yet focused, give it the focus and
                    // stop further processing of this click event.
                    textBox.Focus();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Selects all text when focus arrives or on a double-click, but only when the event
        /// originated on a TextBox itself.
        /// </summary>
        private static void SelectAllText(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is TextBox textBox)
            {
                textBox.SelectAll();
            }
        }




        /// <summary>
        /// Returns true and stores the number in Value when Text parses as a float in the invariant
        /// culture and lies within [Minimum, Maximum]. Empty text is set to "0" and returns true
        /// without changing Value. Unparsable or out-of-range text returns false and leaves Value
        /// alone; with Maximum 100, "150" returns false and the caller's SetText(Value) restores
        /// the previous number.
        /// </summary>
        private bool Validate()
        {
            if (string.IsNullOrEmpty(Text))
            {
                this.Text = "0";
                return true;
            }

            var nfi = CultureInfo.InvariantCulture.NumberFormat;
            if (double.TryParse(Text, NumberStyles.Float, nfi, out double value))
            {
                if (Minimum <= value && value <= Maximum)
                {
                    Value = value;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Formats with the invariant culture so the decimal separator is always '.', matching what
        /// Validate parses and IsTextAllowed accepts.
        /// </summary>
        private void SetText(double value)
        {
            var nfi = CultureInfo.InvariantCulture.NumberFormat;
            Text = value.ToString(nfi);
        }


        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!IsTextAllowed(e.Text)) e.Handled = true;
        }

        /// <summary>
        /// Compares the whole input string against single characters, so only one-character inputs
        /// of a digit, '.', '+' or '-' pass. Positions are not checked, so text such as "1-2" can
        /// be typed; Validate then fails to parse it and returns false.
        /// </summary>
        private bool IsTextAllowed(string text)
        {
            string[] allowedInput = new string[] { ".", "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "+", "-" };
            if (allowedInput.Contains(text)) return true;

            return false;
        }


        /// <summary>
        /// Cancels a paste unless the data is a string whose every character passes IsTextAllowed;
        /// non-text clipboard data is always cancelled.
        /// </summary>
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
        /// Steps Value by Step in the wheel's direction and clamps at the limit; with Value 9.5,
        /// Step 1 and Maximum 10 the result is 10. Further wheel events are dropped until the timer
        /// fires, so fast rotation gives at most one step per DelayOnWheel.
        /// </summary>
        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!AllowMouseWheel)
            {
                return;
            }

            if (!isWheelTimeoutElapsed)
            {
                return;
            }

            if (e.Delta > 0)
            {
                if (Value + Step < Maximum)
                {
                    double value = Value + Step;
                    Value = value;
                }
                else Value = Maximum;
            }
            else if (e.Delta < 0)
            {
                if (Value - Step > Minimum)
                {
                    double value = Value - Step;
                    Value = value;
                }
                else Value = Minimum;
            }

            wheelDispatcherTimer.Start();
            isWheelTimeoutElapsed = false;
        }

        private void OnWheelTimeoutElapsed(object sender, EventArgs e)
        {
            wheelDispatcherTimer.Stop();
            isWheelTimeoutElapsed = true;
        }


        /// <summary>
        /// Ends auto-repeat timing only when the released key is the one that started it.
        /// </summary>
        private void OnPreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == pressedKey)
            {
                keypressStopwatch.Stop();
                pressedKey = Key.None;
            }
        }




        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {

            switch (e.Key)
            {




                // Discards typed text by rewriting it from Value and then drops focus; the
                // LostKeyboardFocus that follows validates the restored text.
                case Key.Escape:

                    SetText(Value);
                    Keyboard.ClearFocus();

                    break;



                // A first, non-repeat press steps once. On auto-repeat, the first repeat only
                // starts the stopwatch, and later repeats step only after DelayOnRepeatedKeypress
                // has passed, then restart it; at 250 ms a held key steps about four times a
                // second.
                case Key.Up:

                    if (e.IsRepeat)
                    {
                        if (keypressStopwatch.IsRunning)
                        {
                            if (keypressStopwatch.ElapsedMilliseconds < DelayOnRepeatedKeypress)
                            {
                                break;
                            }

                            // Uses a strict comparison, so when Value + Step equals Maximum the
                            // else branch assigns Maximum, which is the same number.
                            if (Value + Step < Maximum)
                            {
                                double next = Value + Step;
                                Value = next;
                            }
                            else Value = Maximum;

                            keypressStopwatch.Restart();
                        }
                        else
                        {
                            keypressStopwatch.Start();
                            pressedKey = Key.Up;
                        }
                    }
                    else
                    {
                        if (Value + Step < Maximum)
                        {
                            double next = Value + Step;
                            Value = next;
                        }
                        else Value = Maximum;
                    }


                    break;


                case Key.Down:

                    if (e.IsRepeat)
                    {
                        if (keypressStopwatch.IsRunning)
                        {
                            if (keypressStopwatch.ElapsedMilliseconds < DelayOnRepeatedKeypress)
                            {
                                break;
                            }

                            if (Value - Step > Minimum)
                            {
                                double next = Value - Step;
                                Value = next;
                            }
                            else Value = Minimum;

                            keypressStopwatch.Restart();
                        }
                        else
                        {
                            keypressStopwatch.Start();
                            pressedKey = Key.Down;
                        }
                    }
                    else
                    {
                        if (Value - Step > Minimum)
                        {
                            double next = Value - Step;
                            Value = next;
                        }
                        else Value = Minimum;
                    }

                    break;



                case Key.Tab:
                case Key.Return:


                    // When the box itself has focus, the key commits the text. On success it is
                    // marked handled, so Tab does not move focus by itself; in either case Text is
                    // reset from Value and focus is cleared. Otherwise the key focuses the box and
                    // puts the caret at the end.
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



        /// <summary>
        /// Commits on focus loss the same way as Tab and Return, and always rewrites Text from
        /// Value, so rejected text does not stay displayed.
        /// </summary>
        private void OnLostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            if (Validate()) e.Handled = true;
            else e.Handled = false;

            SetText(Value);
        }

        private void OnFocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Cursor = IsFocused ? Cursors.IBeam : Cursors.Arrow;
        }
    }
}
