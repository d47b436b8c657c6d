/*
 * Extends ToggleButton with one bindable brush property, ColorFilter, so styles, templates and
 * bindings can supply a colour for the switch.
 */
namespace Controls
{
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;

    public class SwitchToggleButton : ToggleButton
    {
        #region DependencyProperties

        /// <summary>
        /// ColorFilter Property
        /// </summary>
        public static readonly DependencyProperty ColorFilterProperty =
            DependencyProperty.Register(
                nameof(ColorFilter),
                typeof(SolidColorBrush),
                typeof(SwitchToggleButton),
                new FrameworkPropertyMetadata());

        #endregion //DependencyProperties

        #region Properties

        /// <summary>
        /// Gets or sets the color filter.
        /// </summary>
        public SolidColorBrush ColorFilter
        {
            // Reads through the dependency property system, so the value may come from a local
            // value, binding or style; with none set it is null.
            get { return (SolidColorBrush)this.GetValue(ColorFilterProperty); }
            // Stores a local value, which overrides any style setter for this property.
            set { this.SetValue(ColorFilterProperty, value); }
        }

        #endregion //Properties
    }
}
