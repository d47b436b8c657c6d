/*
 * A user control whose code-behind only declares styling and speaker-description values as
 * dependency properties, so markup can set them and bind to them. The two brushes default to
 * Transparent. Mode, Pattern and OutputChannelType each register a change callback, but all three
 * callbacks are empty, so this code does not react to any change. The static usings bring the
 * members of both enums into scope without their type prefix.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using static Extensions.OutputChannelType;
using static Extensions.OutputLoudspeakerType;

namespace Controls.Wizard.CompleteSetup
{
    /// <summary>
    /// Interaction logic for Speaker.xaml
    /// </summary>
    public partial class Speaker : System.Windows.Controls.UserControl
    {
        #region " PROPERTIES "
        /// <summary>
        /// The default is Brushes.Transparent, a shared frozen brush, and ForeColor below uses the
        /// same default.
        /// </summary>
        public static readonly System.Windows.DependencyProperty BackColorProperty =
            System.Windows.DependencyProperty.Register("BackColor", typeof(System.Windows.Media.Brush), typeof(Speaker), new FrameworkPropertyMetadata() { DefaultValue = Brushes.Transparent });

        public System.Windows.Media.Brush BackColor
        {
            get { return (System.Windows.Media.Brush)GetValue(BackColorProperty); }
            set { SetValue(BackColorProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty ForeColorProperty =
            System.Windows.DependencyProperty.Register("ForeColor", typeof(System.Windows.Media.Brush), typeof(Speaker), new FrameworkPropertyMetadata() { DefaultValue = Brushes.Transparent });

        public System.Windows.Media.Brush ForeColor
        {
            get { return (System.Windows.Media.Brush)GetValue(ForeColorProperty); }
            set { SetValue(ForeColorProperty, value); }
        }

        /// <summary>
        /// The default must be boxed as a byte, hence (byte)0. Register rejects a default whose
        /// type differs from the property type, so a plain int 0 would throw ArgumentException
        /// here.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ModeProperty =
            System.Windows.DependencyProperty.Register("Mode", typeof(byte), typeof(Speaker),
                new FrameworkPropertyMetadata() { DefaultValue = (byte)0, PropertyChangedCallback = OnModeChanged });

        public byte Mode
        {
            get { return (byte)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }
        /// <summary>
        /// WPF calls this on every change of Mode, but the body is empty, so a change has no effect
        /// in code.
        /// </summary>
        private static void OnModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The default is OutputLoudspeakerType.Unknown until a caller sets a pattern. Its empty
        /// callback does nothing on a change.
        /// </summary>
        public static readonly System.Windows.DependencyProperty PatternProperty =
            System.Windows.DependencyProperty.Register("Pattern", typeof(Extensions.OutputLoudspeakerType), typeof(Speaker),
            new FrameworkPropertyMetadata() { DefaultValue = Extensions.OutputLoudspeakerType.Unknown, PropertyChangedCallback = OnPatternChanged });

        public Extensions.OutputLoudspeakerType Pattern
        {
            get { return (Extensions.OutputLoudspeakerType)GetValue(PatternProperty); }
            set { SetValue(PatternProperty, value); }
        }
        private static void OnPatternChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The property is named after its enum type, so the registered name "OutputChannelType"
        /// and the CLR property name must stay identical for bindings to resolve. The default is
        /// Unknown.
        /// </summary>
        public static readonly System.Windows.DependencyProperty OutputChannelTypeProperty =
            System.Windows.DependencyProperty.Register("OutputChannelType", typeof(Extensions.OutputChannelType), typeof(Speaker),
            new FrameworkPropertyMetadata() { DefaultValue = Extensions.OutputChannelType.Unknown, PropertyChangedCallback = OnOutputChannelTypeChanged });

        public Extensions.OutputChannelType OutputChannelType
        {
            get { return (Extensions.OutputChannelType)GetValue(OutputChannelTypeProperty); }
            set { SetValue(OutputChannelTypeProperty, value); }
        }
        private static void OnOutputChannelTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// InitializeComponent loads the markup, which is where any visual use of these properties
        /// would live.
        /// </summary>
        public Speaker() { InitializeComponent(); }




    }
}
