/*
 * Slider subclass whose only change is pointing its default style key at itself, so a theme can
 * style it on its own.
 */
using System.Windows;
using System.Windows.Controls;

#nullable disable
namespace Controls;

public class VolumeSlider : Slider
{
  static VolumeSlider()
  {
    FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof (VolumeSlider), (PropertyMetadata) new FrameworkPropertyMetadata((object) typeof (VolumeSlider)));
  }
}
