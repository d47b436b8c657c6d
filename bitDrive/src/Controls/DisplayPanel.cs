/*
 * Defines a templated control that carries four strings for its template to show: TopText,
 * MiddleText, BottomLeftText and BottomRightText. Each defaults to an empty string. The control's
 * look comes from a default style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Controls
{
    public class DisplayPanel : Control
    {
        

        /// <summary>
        /// Registered with no change or validation callback, so setting it only stores the value;
        /// the other three properties follow the same pattern.
        /// </summary>
        public static readonly DependencyProperty TopTextProperty = DependencyProperty.Register("TopText", typeof(string), typeof(DisplayPanel), new FrameworkPropertyMetadata(string.Empty));
        public string TopText
        {
            get { return (string)GetValue(TopTextProperty); }
            set { SetValue(TopTextProperty, value); }
        }

        public static readonly DependencyProperty MiddleTextProperty = DependencyProperty.Register("MiddleText", typeof(string), typeof(DisplayPanel), new FrameworkPropertyMetadata(string.Empty));
        public string MiddleText
        {
            get { return (string)GetValue(MiddleTextProperty); }
            set { SetValue(MiddleTextProperty, value); }
        }

        public static readonly DependencyProperty BottomLeftTextProperty = DependencyProperty.Register("BottomLeftText", typeof(string), typeof(DisplayPanel), new FrameworkPropertyMetadata(string.Empty));
        public string BottomLeftText
        {
            get { return (string)GetValue(BottomLeftTextProperty); }
            set { SetValue(BottomLeftTextProperty, value); }
        }

        public static readonly DependencyProperty BottomRightTextProperty = DependencyProperty.Register("BottomRightText", typeof(string), typeof(DisplayPanel), new FrameworkPropertyMetadata(string.Empty));
        public string BottomRightText
        {
            get { return (string)GetValue(BottomRightTextProperty); }
            set { SetValue(BottomRightTextProperty, value); }
        }

        /// <summary>
        /// Makes WPF look up the default style by the DisplayPanel type instead of inheriting
        /// Control's, so without such a style the control has no template and renders nothing.
        /// </summary>
        static DisplayPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DisplayPanel), new FrameworkPropertyMetadata(typeof(DisplayPanel)));
        }

        public DisplayPanel()
        {

        }

        /// <summary>
        /// Only calls the base; no template parts are looked up.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

           
        }

    }
}
