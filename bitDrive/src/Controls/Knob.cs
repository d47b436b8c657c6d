/*
 * A rotary knob control that maps a numeric Value in [MinValue, MaxValue] to a rotation in
 * [MinAngle, MaxAngle], either linearly or on a log10 scale, and turns the template's
 * PART_Rotating canvas to match. Input arrives three ways: the mouse wheel steps Value and is
 * throttled by a DispatcherTimer, dragging PART_Thumb tracks the pointer's angle around the
 * control's centre, and direct assignment is clamped by coercion. During a drag, PreviousValue
 * holds the pending value and DrawKnob draws it in place of Value; DragCompleted clears it. The
 * cached log fields are refreshed by UpdateLogSettings when the range or wheel step changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;

namespace Controls
{
    public class Knob : Control
   {
        protected const double VALUE_DEFAULT = 1.0;
        protected const double MAXVALUE_DEFAULT = 100.0;
        protected const double MINVALUE_DEFAULT = 1.0;
        protected const double INCREMENT_DEFAULT = 1.0;
        protected const double WHEELDEGREESINCREMENT_DEFAULT = 5;
        /// <summary>
        /// The default sweep is 300 degrees, from -150 to 150. In the drag maths, angle 0 is
        /// straight above the centre and positive angles run clockwise.
        /// </summary>
        protected const double MINANGLE_DEFAULT = -150.0;
        protected const double MAXANGLE_DEFAULT = 150.0;
        protected const double SENSITIVITY_DEFAULT = 1.0;
        protected const bool ISLOGARITHMIC_DEFAULT = false;
        /// <summary>
        /// Largest pointer movement, in degrees, accepted between two drag events. Bigger jumps,
        /// such as crossing the ±180 seam below the centre, leave the angle unchanged.
        /// </summary>
        protected const double MAXDRAGDELTAANGLE = 15;
        protected const bool ISVALUEUPDATEDWHILEDRAGGING_DEFAULT = true;
        protected const double WIDTH = 140;
        protected const double HEIGHT = 140;
        protected const double MARGIN = 8;

        /// <summary>
        /// Registers each dependency property with its default, change callback and coercion. It
        /// also points the default style key at Knob so a theme style can supply the template with
        /// the PART_ elements.
        /// </summary>
        static Knob()
        {
            ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(Knob), new FrameworkPropertyMetadata(VALUE_DEFAULT, Value_Changed, Value_Coerce));
            PreviousValueProperty = DependencyProperty.Register("PreviousValue", typeof(double?), typeof(Knob), new FrameworkPropertyMetadata(null, PreviousValue_Changed));
            MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double), typeof(Knob), new FrameworkPropertyMetadata(MAXVALUE_DEFAULT, MaxValue_Changed, MaxValue_Coerce));
            MinValueProperty = DependencyProperty.Register("MinValue", typeof(double), typeof(Knob), new FrameworkPropertyMetadata(MINVALUE_DEFAULT, MinValue_Changed, MinValue_Coerce));
            IncrementProperty = DependencyProperty.Register("Increment", typeof(double), typeof(Knob), new FrameworkPropertyMetadata(INCREMENT_DEFAULT));
            WheelDegreesIncrementProperty = DependencyProperty.Register("WheelDegreesIncrement", typeof(double), typeof(Knob), new FrameworkPropertyMetadata(WHEELDEGREESINCREMENT_DEFAULT, WheelDegreesIncrement_Changed));
            MaxAngleProperty = DependencyProperty.Register("MaxAngle", typeof(double), typeof(Knob), new FrameworkPropertyMetadata(MAXANGLE_DEFAULT, MaxAngle_Changed));
            MinAngleProperty = DependencyProperty.Register("MinAngle", typeof(double), typeof(Knob), new FrameworkPropertyMetadata(MINANGLE_DEFAULT, MinAngle_Changed));
            IsLogarithmicProperty = DependencyProperty.Register("IsLogarithmic", typeof(bool), typeof(Knob), new FrameworkPropertyMetadata(ISLOGARITHMIC_DEFAULT, IsLogarithmic_Changed, IsLogarithmic_Coerce));
            IsValueUpdatedWhileDraggingProperty = DependencyProperty.Register("IsValueUpdatedWhileDragging", typeof(bool), typeof(Knob), new FrameworkPropertyMetadata(ISVALUEUPDATEDWHILEDRAGGING_DEFAULT));
            DelayOnWheelProperty =
                  DependencyProperty.Register("DelayOnWheel",
                                              typeof(int),
                                              typeof(Knob),
                                              new PropertyMetadata(50));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Knob), new FrameworkPropertyMetadata(typeof(Knob)));
        }
        /// <summary>
        /// Drag state: PreviousAngle is the knob angle and PreviousDragAngle the pointer angle at
        /// the last accepted drag step. Both are null outside a drag.
        /// </summary>
        protected double? PreviousAngle;
        protected double? PreviousDragAngle;
        /// <summary>
        /// These hold log10 of MinValue and MaxValue and the log10 step for one wheel notch, as set
        /// by UpdateLogSettings. All three are zero when MinValue, MaxValue or Value is not
        /// positive.
        /// </summary>
        protected double LogMinValue, LogMaxValue, LogIncrement;

        /// <summary>
        /// Template parts looked up by name in OnApplyTemplate; each is null if the template lacks
        /// it.
        /// </summary>
        protected Thumb PART_Thumb;
        protected Canvas PART_Rotating;
        protected Popup PART_FloatingTip;

        public static readonly DependencyProperty ValueProperty;
        public static readonly DependencyProperty PreviousValueProperty;
        public static readonly DependencyProperty MaxValueProperty;
        public static readonly DependencyProperty MinValueProperty;
        public static readonly DependencyProperty IncrementProperty;
        public static readonly DependencyProperty WheelDegreesIncrementProperty;
        public static readonly DependencyProperty MaxAngleProperty;
        public static readonly DependencyProperty MinAngleProperty;
        public static readonly DependencyProperty IsLogarithmicProperty;
        public static readonly DependencyProperty IsValueUpdatedWhileDraggingProperty;
        public static readonly DependencyProperty DelayOnWheelProperty;

        /// <summary>
        /// Current rotation in degrees as last set by DrawKnob. DragStarted reads it as the drag's
        /// starting angle.
        /// </summary>
        protected double Angle { get; set; }

        #region Value Property

        /// <summary>
        /// Clamps any assigned Value into [MinValue, MaxValue]. With the defaults 1..100, setting
        /// 250 stores 100 and setting 0 stores 1.
        /// </summary>
        private static object Value_Coerce(DependencyObject d, object baseValue)
        {
            Knob Knob = d as Knob;
            if ((double)baseValue < Knob.MinValue)
            {
                return Knob.MinValue;
            }
            else if ((double)baseValue > Knob.MaxValue)
            {
                return Knob.MaxValue;
            }
            return (double)baseValue;
        }

        /// <summary>
        /// Runs after coercion: redraws the knob and raises ValueChanged with the new value. During
        /// a drag, DrawKnob still shows PreviousValue rather than this value.
        /// </summary>
        private static void Value_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Knob Knob = d as Knob;
            Knob.DrawKnob((double)e.NewValue);
            if (Knob.ValueChanged != null)
            {
                Knob.ValueChanged(Knob, (double)e.NewValue);
            }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        #endregion

        #region PreviousValue Property

        /// <summary>
        /// PreviousValue is the pending drag value. Redrawing on each non-null change lets the knob
        /// follow the pointer even when Value itself is not updated; a change to null draws nothing
        /// here.
        /// </summary>
        private static void PreviousValue_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Knob Knob = d as Knob;
            if (e.NewValue != null)
            {
                Knob.DrawKnob((double)e.NewValue);
            }
        }

        public double? PreviousValue
        {
            get { return (double?)GetValue(PreviousValueProperty); }
            set { SetValue(PreviousValueProperty, value); }
        }
        #endregion

        #region MaxValue Property

        /// <summary>
        /// In log mode a non-positive maximum, which has no log10, is replaced by 100.
        /// </summary>
        private static object MaxValue_Coerce(DependencyObject d, object baseValue)
        {
            Knob Knob = d as Knob;
            if ((double)baseValue <= 0 && Knob.IsLogarithmic)
            {
                return MAXVALUE_DEFAULT;
            }
            return (double)baseValue;
        }
        /// <summary>
        /// Changing a bound does not re-coerce Value, so a Value above the new maximum is pulled
        /// down explicitly. The log cache and rotation are then refreshed.
        /// </summary>
        private static void MaxValue_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Knob Knob = d as Knob;
            if (Knob.MaxValue < Knob.Value)
            {
                Knob.Value = Knob.MaxValue;
            }
            Knob.UpdateLogSettings();
            Knob.DrawKnob(Knob.Value);
        }
        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }
        #endregion

        #region MinValue Property

        /// <summary>
        /// Same rule as MaxValue_Coerce: in log mode a non-positive minimum becomes 1.
        /// </summary>
        private static object MinValue_Coerce(DependencyObject d, object baseValue)
        {
            Knob Knob = d as Knob;
            if ((double)baseValue <= 0 && Knob.IsLogarithmic)
            {
                return MINVALUE_DEFAULT;
            }
            return (double)baseValue;
        }
        /// <summary>
        /// Raises Value up to a new, higher minimum, then refreshes the log cache and rotation.
        /// </summary>
        private static void MinValue_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Knob Knob = d as Knob;
            if (Knob.MinValue > Knob.Value)
            {
                Knob.Value = Knob.MinValue;
            }
            Knob.UpdateLogSettings();
            Knob.DrawKnob(Knob.Value);
        }

        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }
        #endregion

        #region Increment Property
        public double Increment
        {
            get { return (double)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }
        #endregion
        #region WheelDegreesIncrement Property
        /// <summary>
        /// The log wheel step is derived from this value, so the cache is rebuilt.
        /// </summary>
        private static void WheelDegreesIncrement_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Knob Knob = d as Knob;
            Knob.UpdateLogSettings();
        }

        public double WheelDegreesIncrement
        {
            get { return (double)GetValue(WheelDegreesIncrementProperty); }
            set { SetValue(WheelDegreesIncrementProperty, value); }
        }
        #endregion
        #region MaxAngle Property
        /// <summary>
        /// Only the value-to-angle mapping changes, so the knob is redrawn at the same Value.
        /// </summary>
        private static void MaxAngle_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Knob Knob = d as Knob;
            Knob.DrawKnob(Knob.Value);
        }

        public double MaxAngle
        {
            get { return (double)GetValue(MaxAngleProperty); }
            set { SetValue(MaxAngleProperty, value); }
        }
        #endregion

        #region MinAngle Property
        private static void MinAngle_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Knob Knob = d as Knob;
            Knob.DrawKnob(Knob.Value);
        }
        public double MinAngle
        {
            get { return (double)GetValue(MinAngleProperty); }
            set { SetValue(MinAngleProperty, value); }
        }
        #endregion

        #region IsLogarithmic Property
        /// <summary>
        /// Log mode is accepted only when MinValue, MaxValue and Value are all positive. For
        /// example, requesting it while MinValue is 0 yields false.
        /// </summary>
        private static object IsLogarithmic_Coerce(DependencyObject d, object baseValue)
        {
            Knob Knob = d as Knob;
            if ((bool)baseValue && Knob.MinValue > 0 && Knob.MaxValue > 0 && Knob.Value > 0)
            {
                return (bool)true;
            }
            return (bool)false;
        }
        private static void IsLogarithmic_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool IsLogarithmic
        {
            get { return (bool)GetValue(IsLogarithmicProperty); }
            set { SetValue(IsLogarithmicProperty, value); }
        }
        #endregion

        #region IsValueUpdatedWhileDragging Property

        public bool IsValueUpdatedWhileDragging
        {
            get { return (bool)GetValue(IsValueUpdatedWhileDraggingProperty); }
            set { SetValue(IsValueUpdatedWhileDraggingProperty, value); }
        }
        #endregion

        #region DelayOnWheel Property

        /// <summary>
        /// Milliseconds between accepted wheel steps. OnApplyTemplate reads it once to build the
        /// timer, so later changes do not alter an existing timer's interval.
        /// </summary>
        [System.ComponentModel.Description("the delay between consecutive value changed event by wheel rotation")]
        [System.ComponentModel.Category("Value")]
        public int DelayOnWheel
        {
            get { return (int)GetValue(DelayOnWheelProperty); }
            set { SetValue(DelayOnWheelProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// ValueChanged is raised from Value_Changed with the coerced value.
        /// </summary>
        public delegate void KnobValueChangedEventHandler(object sender, double value);
        public event KnobValueChangedEventHandler ValueChanged;

        /// <summary>
        /// Hooks the size, wheel and mouse-down handlers and the thumb's drag events, then finds
        /// the template parts. It also creates the wheel throttle timer at Render priority;
        /// isWheelTimeoutElapsed starts true so the first wheel step is accepted.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            SizeChanged += new SizeChangedEventHandler(Knob_SizeChanged);
            PreviewMouseWheel += new MouseWheelEventHandler(Knob_PreviewMouseWheel);
            MouseDown += new MouseButtonEventHandler(Knob_MouseDown);
            PART_Thumb = Template.FindName("PART_Thumb", this) as Thumb;
            if (PART_Thumb != null)
            {
                PART_Thumb.DragStarted += new DragStartedEventHandler(PART_Thumb_DragStarted);
                PART_Thumb.DragCompleted += new DragCompletedEventHandler(PART_Thumb_DragCompleted);
                PART_Thumb.DragDelta += new DragDeltaEventHandler(PART_Thumb_DragDelta);
                DrawKnob(Value);
            }
            PART_Rotating = Template.FindName("PART_Rotating", this) as Canvas;
            PART_FloatingTip = Template.FindName("PART_FloatingTip", this) as Popup;

            wheelDispatcherTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, DelayOnWheel), DispatcherPriority.Render, OnWheelTimeoutElapsed,  Dispatcher.CurrentDispatcher);
            isWheelTimeoutElapsed = true;
        }
        
        void Knob_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Focus();
        }

        /// <summary>
        /// Moves Value one step per accepted wheel event. In log mode without Shift, the step
        /// multiplies or divides by 10^LogIncrement: with 1..100 over 300 degrees and 5-degree
        /// notches, that is 10^(2/300*5) ≈ 1.08 per notch. Otherwise Increment is added or
        /// subtracted. A step that would reach or pass a bound lands exactly on it.
        /// </summary>
        void Knob_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!isWheelTimeoutElapsed)
            {
                return;
            }
            // Holding either Shift key forces linear stepping by Increment, even in log mode.
            if (IsLogarithmic &&
                !Keyboard.IsKeyDown(Key.LeftShift) &&
                !Keyboard.IsKeyDown(Key.RightShift))
            {
                double logincr = Math.Pow(10, LogIncrement);
                if (e.Delta > 0)
                {
                    if (Value * logincr < MaxValue)
                    {
                        Value = Value * Math.Pow(10, LogIncrement);
                    }
                    else
                    {
                        Value = MaxValue;
                    }
                }
                else if (e.Delta < 0)
                {
                    if (Value / logincr > MinValue)
                    {
                        Value = Value / Math.Pow(10, LogIncrement);
                    }
                    else
                    {
                        Value = MinValue;
                    }
                }
            }
            else
            {
                if (e.Delta > 0)
                {
                    if (Value + Increment < MaxValue)
                    {
                        Value = Value + Increment;
                    }
                    else
                    {
                        Value = MaxValue;
                    }
                }
                else if (e.Delta < 0)
                {
                    if (Value - Increment > MinValue)
                    {
                        Value = Value - Increment;
                    }
                    else
                    {
                        Value = MinValue;
                    }
                }
            }
            // Events arriving before the timer ticks return at the top without changing Value. A
            // zero Delta changes nothing but still restarts the throttle.
            wheelDispatcherTimer.Start();
            isWheelTimeoutElapsed = false;
        }

        private DispatcherTimer wheelDispatcherTimer;

        private bool isWheelTimeoutElapsed;

        /// <summary>
        /// The timer tick re-enables wheel steps. Stopping the timer here makes it fire once per
        /// accepted step.
        /// </summary>
        private void OnWheelTimeoutElapsed(object sender, EventArgs e)
        {
            wheelDispatcherTimer.Stop();
            isWheelTimeoutElapsed = true;
        }

        /// <summary>
        /// The rotation centre depends on PART_Rotating's actual size, so the transform is rebuilt
        /// on resize.
        /// </summary>
        void Knob_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (PreviousValue != null)
            {
                DrawKnob((double)PreviousValue);
            }
            else
            {
                DrawKnob(Value);
            }
        }

        /// <summary>
        /// Caches the log10 bounds and the log step per wheel notch. Example: MinValue 1, MaxValue
        /// 1000, angles -150..150 and WheelDegreesIncrement 5 give LogMinValue 0, LogMaxValue 3 and
        /// LogIncrement 3/300*5 = 0.05.
        /// </summary>
        protected void UpdateLogSettings()
        {
            if (MinValue > 0 & MaxValue > 0 & Value > 0)
            {
                LogMinValue = Math.Log10(MinValue);
                LogMaxValue = Math.Log10(MaxValue);
                LogIncrement = (LogMaxValue - LogMinValue) / (MaxAngle - MinAngle) * WheelDegreesIncrement;
            }
            else
            {
                LogMinValue = 0;
                LogMaxValue = 0;
                LogIncrement = 0;
            }
        }

        /// <summary>
        /// Maps an angle back to a value by interpolating between the bounds (in log mode, in log10
        /// space and then back through 10^x), snaps to a multiple of Increment and clamps. Example
        /// with the defaults: angle 0 gives 1 + 99/300*150 = 50.5. That lies exactly halfway
        /// between 50 and 51, so neither rounding branch fires and 50.5 is kept.
        /// </summary>
        protected double AngleToValue(double xa)
        {
            double val;
            if (IsLogarithmic)
            {
                val = Math.Pow(10, LogMinValue + (LogMaxValue - LogMinValue) / (MaxAngle - MinAngle) * (xa - MinAngle));
            }
            else
            {
                val = MinValue + (MaxValue - MinValue) / (MaxAngle - MinAngle) * (xa - MinAngle);
            }
            // The (int) cast truncates, so for positive values these are the multiples of
            // Increment just below and just above val. An exact tie leaves val unrounded.
            double lowerMultiple = (((int)(val / Increment)) * Increment);
            double upperMultiple = (((int)(val / Increment + 1)) * Increment);
            if (val - lowerMultiple < upperMultiple - val)
            {
                val = lowerMultiple;
            }
            else if (val - lowerMultiple > upperMultiple - val)
            {

                val = upperMultiple;
            }
            if (val < MinValue)
            {
                val = MinValue;
            }
            else if (val > MaxValue)
            {
                val = MaxValue;
            }
            return val;
        }

        /// <summary>
        /// Inverse of AngleToValue, without snapping, clamped to [MinAngle, MaxAngle]. Example with
        /// the defaults: value 50.5 gives -150 + 300/99*49.5 = 0, and value 1 gives -150.
        /// </summary>
        protected double ValueToAngle(double xv)
        {
            double ang;
            if (IsLogarithmic)
            {
                ang = MinAngle + (MaxAngle - MinAngle) / (LogMaxValue - LogMinValue) * (Math.Log10(xv) - LogMinValue);
            }
            else
            {
                ang = MinAngle + (MaxAngle - MinAngle) / (MaxValue - MinValue) * (xv - MinValue);
            }
            if (ang < MinAngle)
            {
                ang = MinAngle;
            }
            else if (ang > MaxAngle)
            {
                ang = MaxAngle;
            }
            return ang;
        }

        /// <summary>
        /// Rotates PART_Rotating about its centre and stores the angle in Angle. The angle comes
        /// from the pending drag value when one exists, otherwise from value. Nothing happens until
        /// the template part is found.
        /// </summary>
        protected virtual void DrawKnob(double value)
        {
            if (PART_Rotating != null)
            {
                if (PreviousValue!=null){
                    Angle = ValueToAngle((double)PreviousValue);
                }else{
                    Angle = ValueToAngle(value);
                }

                RotateTransform rt = new RotateTransform(Angle);
                rt.CenterX = PART_Rotating.ActualWidth/2;
                rt.CenterY = PART_Rotating.ActualHeight / 2;
                PART_Rotating.RenderTransform = rt;
            }
        }

        /// <summary>
        /// Starts a drag by recording the pointer angle around the control's centre. Atan2(x, -y)
        /// gives 0 straight up and 90 to the right, since screen y grows downward. It also records
        /// the current Angle, takes Value as the pending value, and places the floating tip along
        /// the knob's direction.
        /// </summary>
        void PART_Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            Point mousePosition = Mouse.GetPosition(this);
            double xDelta = mousePosition.X -this.ActualWidth / 2;
            double yDelta = mousePosition.Y - this.ActualHeight / 2;
            PreviousDragAngle = Math.Atan2(xDelta, -yDelta) * 180 / Math.PI;
            PreviousAngle = Angle;
            PreviousValue = Value;

            // Polar to Cartesian with angle 0 at the top: subtracting 90 moves the usual cos/sin
            // origin from the right to the top, so Angle 0 gives (0, -height/2). The tip sits at
            // 1.2 times the radius, just outside the knob.
            double x =  PART_Rotating.ActualWidth / 2 * Math.Cos((Angle-90) * Math.PI / 180);
            double y = PART_Rotating.ActualHeight / 2 * Math.Sin((Angle-90) * Math.PI / 180); 
            PART_FloatingTip.HorizontalOffset=x*1.2;
            PART_FloatingTip.VerticalOffset = y*1.2;
            
        }

        /// <summary>
        /// Commits the pending value when Value was not tracked live, then clears all drag state
        /// and redraws from Value.
        /// </summary>
        void PART_Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (IsValueUpdatedWhileDragging == false)
            {
                if (PreviousValue != null)
                {
                    Value = (double)PreviousValue;
                }
            }
            PreviousDragAngle = null;
            PreviousAngle = null;
            PreviousValue = null;
            DrawKnob(Value);
        }

        /// <summary>
        /// Each drag event turns the knob by the change in pointer angle since the last accepted
        /// step. The result is clamped and converted to a snapped value.
        /// </summary>
        void PART_Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Point mousePosition = Mouse.GetPosition(this);
            double xDelta = mousePosition.X - this.ActualWidth / 2;
            double yDelta = mousePosition.Y - this.ActualHeight / 2;
            double dragAngle = Math.Atan2(xDelta, -yDelta) * 180 / Math.PI;
            double DragDeltaAngle = dragAngle - (double)PreviousDragAngle;
            double angle = (double)PreviousAngle;
            // A pointer jump over 15 degrees keeps the previous angle. For example, moving from
            // 178 to -178 across the bottom reads as -356 and is ignored.
            if (Math.Abs(DragDeltaAngle) <= MAXDRAGDELTAANGLE)
            {
                angle = (double)PreviousAngle + DragDeltaAngle;
            }
            if (angle < MinAngle)
            {
                angle = MinAngle;
            }
            else if (angle > MaxAngle)
            {
                angle = MaxAngle;
            }
            double value = AngleToValue(angle); 
            // A step is accepted only when its value differs from the pending value (or from Value
            // if there is none) by less than half the range. With 1..100, a move from 5 to 60 is
            // rejected, which stops the knob flipping between its ends. Rejected steps keep the
            // old PreviousDragAngle, so the next delta is measured from the last accepted pointer
            // position.
            if (PreviousValue==null)
            {
                if (System.Math.Abs(value - Value) < System.Math.Abs(MaxValue - MinValue) / 2)
                {
                    PreviousDragAngle = dragAngle;
                    PreviousAngle = angle;
                    PreviousValue = value;
                }
            }
            else
            {
                if (System.Math.Abs(value - (double )PreviousValue) < System.Math.Abs(MaxValue - MinValue) / 2)
                {
                    PreviousDragAngle = dragAngle;
                    PreviousAngle = angle;
                    PreviousValue = value;
                }
                // Moves the floating tip to the new angle, using the same polar placement as
                // DragStarted.
                double x = PART_Rotating.ActualWidth / 2 * Math.Cos((angle-90) * Math.PI / 180);
                double y = PART_Rotating.ActualHeight / 2 * Math.Sin((angle-90) * Math.PI / 180);
                PART_FloatingTip.HorizontalOffset = x * 1.2;
                PART_FloatingTip.VerticalOffset = y * 1.2;
            }
            // In live mode, each accepted pending value is copied into Value, which raises
            // ValueChanged during the drag.
            if (IsValueUpdatedWhileDragging == true)
            {
                if (PreviousValue != null)
                {
                    Value = (double)PreviousValue;
                }
            }
        }
    }
}
