/*
 * Defines a templated WPF control whose look comes from a default style keyed to its own type. It
 * exposes a loudspeaker pattern, a progress-number string, a description and selected and linked
 * flags as dependency properties so a template can bind to them. The class adds no behaviour
 * beyond registering these properties.
 */
using Extensions;
using System.Windows;
using System.Windows.Controls;

namespace Controls
{
    public class Loudspeaker : System.Windows.Controls.Control
    {
        public OutputLoudspeakerType Pattern
        {
            get { return (OutputLoudspeakerType)GetValue(PatternProperty); }
            set { SetValue(PatternProperty, value); }
        }

        /// <summary>
        /// The default is OutputLoudspeakerType.Unknown, so a control whose Pattern is never set
        /// reports Unknown.
        /// </summary>
        public static readonly DependencyProperty PatternProperty =
            DependencyProperty.Register("Pattern", typeof(OutputLoudspeakerType), typeof(Loudspeaker), new FrameworkPropertyMetadata(OutputLoudspeakerType.Unknown));



        public string ProgressNumberUI
        {
            get { return (string)GetValue(ProgressNumberUIProperty); }
            set { SetValue(ProgressNumberUIProperty, value); }
        }

        /// <summary>
        /// The default is an empty string rather than null, so templates see an empty string until
        /// a value is set.
        /// </summary>
        public static readonly DependencyProperty ProgressNumberUIProperty =
            DependencyProperty.Register("ProgressNumberUI", typeof(string), typeof(Loudspeaker), new FrameworkPropertyMetadata(string.Empty));



        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(Loudspeaker), new FrameworkPropertyMetadata(string.Empty));



        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(Loudspeaker), new PropertyMetadata(false));



        public bool IsLinked
        {
            get => (bool)GetValue(IsLinkedProperty);
            set => SetValue(IsLinkedProperty, value);
        }

        public static readonly DependencyProperty IsLinkedProperty =
            DependencyProperty.Register("IsLinked", typeof(bool), typeof(Loudspeaker), new PropertyMetadata(false));



        /// <summary>
        /// Points DefaultStyleKey at this type so WPF looks up the control's template in a style
        /// keyed by Loudspeaker instead of using the base Control's style.
        /// </summary>
        static Loudspeaker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Loudspeaker), new FrameworkPropertyMetadata(typeof(Loudspeaker)));
        }



        public Loudspeaker()
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}
