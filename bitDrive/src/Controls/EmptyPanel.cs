/*
 * Defines a templated control with no properties of its own, whose appearance comes entirely from
 * a default style keyed to its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Controls
{
    public class EmptyPanel : Control
    {
        static EmptyPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EmptyPanel), new FrameworkPropertyMetadata(typeof(EmptyPanel)));
        }

        public EmptyPanel()
        {

        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            
        }
    }
}
