using System.Windows;

namespace Controls
{
    /// <summary>
    /// The gain slider of a graphic equalizer band. ColorFilter (from Slider) tints the band that
    /// is selected.
    /// </summary>
    public class GainSlider : Slider
    {
        static GainSlider()
        {
            // Points the default style key at GainSlider, so the theme's GainSlider style applies
            // instead of the Slider style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GainSlider), new FrameworkPropertyMetadata(typeof(GainSlider)));
        }
    }
}
