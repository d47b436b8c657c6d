using System.Windows;

namespace Controls
{
    /// <summary>
    /// The Knob in its flat look: same values, dragging and wheel steps; the theme style keyed on
    /// FlatKnob supplies its template.
    /// </summary>
    public class FlatKnob : Knob
    {
        static FlatKnob()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlatKnob), new FrameworkPropertyMetadata(typeof(FlatKnob)));
        }
    }
}
