/*
 * Defines a templated tile for one output channel of a sound system. Its text, flags, channel
 * placement, loudspeaker type and brush are dependency properties, so a theme style and its
 * template can bind to them and the owning panel can set them. The look comes from the default
 * style keyed on this type, which the static constructor registers once. When the template is
 * applied, the tile starts listening for a left mouse press, and each press raises the selection
 * event.
 */
using Extensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
//######################################################################################################################
namespace Controls
{
    /// <summary>
    /// Implements the language interface through LanguagePack. The other members are plain
    /// dependency properties with no change callbacks, so setting them only notifies bindings and
    /// triggers.
    /// </summary>
    public class SoundSystemElement : Control, Culture.ILanguage
    {
        public static readonly DependencyProperty NumberProperty;
        public static readonly DependencyProperty ProgressNumberUIProperty;
        public static readonly DependencyProperty DescriptionProperty;
        public static readonly DependencyProperty CrossoverFrequenciesProperty;
        public static readonly DependencyProperty InvertedPhaseProperty;
        public static readonly DependencyProperty DockingProperty;
        public static readonly DependencyProperty PatternProperty;
        public static readonly DependencyProperty PaintProperty;
        public static readonly DependencyProperty IsDesignModeEnabledProperty;
        public static readonly DependencyProperty IsSelectedProperty;
        public static readonly DependencyProperty DashedSelectionProperty;

        /// <summary>
        /// Channel number held as text. SoundSystemPanel converts it with Convert.ToByte and
        /// compares it to a selected index, so it must hold a plain number from 0 to 255.
        /// </summary>
        public string Number { get => (string)GetValue(NumberProperty); set => SetValue(NumberProperty, value); }
        public string ProgressNumberUI { get => (string)GetValue(ProgressNumberUIProperty); set => SetValue(ProgressNumberUIProperty, value); }
        public string Description { get => (string)GetValue(DescriptionProperty); set => SetValue(DescriptionProperty, value); }
        public string CrossoverFrequencies { get => (string)GetValue(CrossoverFrequenciesProperty); set => SetValue(CrossoverFrequenciesProperty, value); }
        public bool InvertedPhase { get => (bool)GetValue(InvertedPhaseProperty); set => SetValue(InvertedPhaseProperty, value); }
        /// <summary>
        /// Chooses the area of the panel's design layout that the tile goes in. With the default
        /// Unknown, the panel adds it to no area.
        /// </summary>
        public OutputChannelMapping Docking { get => (OutputChannelMapping)GetValue(DockingProperty); set => SetValue(DockingProperty, value); }
        /// <summary>
        /// Loudspeaker type. In design mode the panel ranks tiles by the priority this type maps
        /// to, and that rank sets their order inside each area.
        /// </summary>
        public OutputLoudspeakerType Pattern { get => (OutputLoudspeakerType)GetValue(PatternProperty); set => SetValue(PatternProperty, value); }
        public Brush Paint { get => (Brush)GetValue(PaintProperty); set => SetValue(PaintProperty, value); }
        public bool IsDesignModeEnabled { get => (bool)GetValue(IsDesignModeEnabledProperty); set => SetValue(IsDesignModeEnabledProperty, value); }
        /// <summary>
        /// Set by SoundSystemPanel: true on the clicked or externally selected tile, false on every
        /// other tile.
        /// </summary>
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
        public bool DashedSelection { get => (bool)GetValue(DashedSelectionProperty); set => SetValue(DashedSelectionProperty, value); }

        private Culture.ILanguagePack languagePack;
        /// <summary>
        /// Setting the pack, even to the same value, stores it and refreshes the strings at once.
        /// </summary>
        public Culture.ILanguagePack LanguagePack { get => languagePack; set { languagePack = value; SetStrings(); } }

        static SoundSystemElement()
        {
            SoundSystemElement.NumberProperty = DependencyProperty.Register("Number", typeof(string), typeof(SoundSystemElement), new FrameworkPropertyMetadata(string.Empty));
            SoundSystemElement.ProgressNumberUIProperty = DependencyProperty.Register("ProgressNumberUI", typeof(string), typeof(SoundSystemElement), new FrameworkPropertyMetadata(string.Empty));
            SoundSystemElement.DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(SoundSystemElement), new FrameworkPropertyMetadata(string.Empty));
            SoundSystemElement.CrossoverFrequenciesProperty = DependencyProperty.Register("CrossoverFrequencies", typeof(string), typeof(SoundSystemElement), new FrameworkPropertyMetadata(string.Empty));
            SoundSystemElement.InvertedPhaseProperty = DependencyProperty.Register("InvertedPhase", typeof(bool), typeof(SoundSystemElement), new FrameworkPropertyMetadata(false));
            SoundSystemElement.DockingProperty = DependencyProperty.Register("Docking", typeof(OutputChannelMapping), typeof(SoundSystemElement), new FrameworkPropertyMetadata(OutputChannelMapping.Unknown));
            SoundSystemElement.PatternProperty = DependencyProperty.Register("Pattern", typeof(OutputLoudspeakerType), typeof(SoundSystemElement), new FrameworkPropertyMetadata(OutputLoudspeakerType.Unknown));
            SoundSystemElement.PaintProperty = DependencyProperty.Register("Paint", typeof(Brush), typeof(SoundSystemElement), new FrameworkPropertyMetadata(Brushes.Transparent));
            SoundSystemElement.IsDesignModeEnabledProperty = DependencyProperty.Register("IsDesignModeEnabled", typeof(bool), typeof(SoundSystemElement), new FrameworkPropertyMetadata(false));
            SoundSystemElement.IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(SoundSystemElement), new FrameworkPropertyMetadata(false));
            SoundSystemElement.DashedSelectionProperty = DependencyProperty.Register("DashedSelection", typeof(bool), typeof(SoundSystemElement), new FrameworkPropertyMetadata(false));

            // Points the default style lookup at this type. Without a matching style in the theme
            // resources, the control gets no template and shows nothing.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SoundSystemElement), new FrameworkPropertyMetadata(typeof(SoundSystemElement)));
        }

        public SoundSystemElement()
        { }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Uses the tunneling preview event, so the press is seen before elements inside the
            // template can handle it and stop it.
            PreviewMouseLeftButtonDown += SoundSystemElement_PreviewMouseLeftButtonDown;
            SetToolTips();
        }

        private void SoundSystemElement_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Sends a new, empty EventArgs, so listeners can identify the tile only through
            // sender.
            SoundSystemElementSelectedEvent?.Invoke(this, new EventArgs());
        }

        //--------------------------------------------------------------------------------------------------------------
        //Méthodes----------------------------------------------------------------------------------------------------
        private void SetStrings()
        {
            // With no pack there is nothing to translate, so the tooltips keep their current
            // values.
            if (LanguagePack == null) return;
            SetToolTips();
        }

        private void SetToolTips()
        {

        }

        public delegate void SoundSystemElementSelectedEventHandler(object sender, EventArgs e);
        /// <summary>
        /// This is an instance event, unlike the panel's static one: only code that holds this tile
        /// hears it.
        /// </summary>
        public event SoundSystemElementSelectedEventHandler SoundSystemElementSelectedEvent;
    }
}
//######################################################################################################################
