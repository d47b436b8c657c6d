/*
 * Radio button that carries four extra string slots for its style template to show around the
 * button. Each slot is a dependency property, so it can be bound or styled. The static constructor
 * points default style lookup at this type, so WPF applies a template keyed to TextRadioButton
 * instead of the plain RadioButton one.
 */
using System.Windows;
using System.Windows.Controls;

namespace Controls.Wizard
{
    public class TextRadioButton : RadioButton
    {
        #region - Dependency properties -

        /// <summary>
        /// Each of the four properties defaults to an empty string, so an unset slot reads as empty
        /// text rather than null.
        /// </summary>
        public static readonly DependencyProperty TopContentProperty = DependencyProperty.Register(
            nameof(TopContent),
            typeof(string),
            typeof(TextRadioButton),
            new FrameworkPropertyMetadata(string.Empty));

        public static readonly DependencyProperty UpperContentProperty = DependencyProperty.Register(
            nameof(UpperContent),
            typeof(string),
            typeof(TextRadioButton),
            new FrameworkPropertyMetadata(string.Empty));

        public static readonly DependencyProperty LowerContentProperty = DependencyProperty.Register(
            nameof(LowerContent),
            typeof(string),
            typeof(TextRadioButton),
            new FrameworkPropertyMetadata(string.Empty));

        public static readonly DependencyProperty BottomContentProperty = DependencyProperty.Register(
            nameof(BottomContent),
            typeof(string),
            typeof(TextRadioButton),
            new FrameworkPropertyMetadata(string.Empty));

        #endregion


        static TextRadioButton()
        {
            // Without this override, WPF would apply RadioButton's default style to this control.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TextRadioButton), new FrameworkPropertyMetadata(typeof(TextRadioButton)));
        }

        public TextRadioButton()
        {
        }

        public string TopContent
        {
            get { return (string)GetValue(TopContentProperty); }
            set { SetValue(TopContentProperty, value); }
        }

        public string UpperContent
        {
            get { return (string)GetValue(UpperContentProperty); }
            set { SetValue(UpperContentProperty, value); }
        }

        public string LowerContent
        {
            get { return (string)GetValue(LowerContentProperty); }
            set { SetValue(LowerContentProperty, value); }
        }

        public string BottomContent
        {
            get { return (string)GetValue(BottomContentProperty); }
            set { SetValue(BottomContentProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}
