/*
 * Loads one set of speaker settings from the comma-separated attributes of a "CarConfig" XML node
 * and shows it behind a radio button. The settings are 57 dependency properties of type
 * Attributes. The constructor first fills those properties from the node, then builds the XAML
 * tree, then attaches a handler to the radio button's Checked event. GetLoudspeakerCount reads the
 * Mode of every property and adds the values up. Checking the radio button raises
 * CarSetupCheckedEvent, so a host holding several of these controls learns which one was chosen.
 * The three radio-button pass-through properties depend on PART_RadioButton, which exists only
 * once InitializeComponent has run inside the constructor.
 */
using System;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Controls.Wizard.CompleteSetup
{
    /// <summary>
    /// Interaction logic for CarSetup.xaml
    /// </summary>
    public partial class CarSetup
         : UserControl
    {
        /// <summary>
        /// This is the first of 57 properties built from the same three pieces: a CLR wrapper, a
        /// static DependencyProperty registration and a static change callback. Description and
        /// Category come from System.ComponentModel and are read by design-time property grids,
        /// which list all nine front-left members under one heading.
        /// </summary>
        [Description("Front left speakers"), Category("Front left speakers")]
        public Attributes FrontLeftFullRange
        {
            // The wrapper only casts the boxed value that GetValue returns. XAML and data binding
            // call GetValue and SetValue directly and bypass this wrapper, so logic placed here
            // would not run for them.
            get { return (Attributes)GetValue(FrontLeftFullRangeProperty); }
            // This stores a local value on this instance only. Other CarSetup instances keep their
            // own values even though they share the static identifier.
            set { SetValue(FrontLeftFullRangeProperty, value); }
        }
        /// <summary>
        /// The default is Attributes(0, Unknown, 0). A CarSetup whose XML has no
        /// "FrontLeftFullRange" attribute, or whose value for it has fewer than three
        /// comma-separated parts, keeps this default.
        /// </summary>
        public static readonly DependencyProperty FrontLeftFullRangeProperty = DependencyProperty.Register("FrontLeftFullRange", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontLeftFullRangeChanged));
        /// <summary>
        /// WPF calls this with the owning CarSetup as d and the old and new values in e after the
        /// stored value changes. The body is empty, so a change produces no further work in this
        /// class.
        /// </summary>
        static void OnFrontLeftFullRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// SuperTweeter appears only in the front-left and front-right groups. That is why those
        /// two groups have nine members, while front center and every rear group have eight.
        /// </summary>
        [Description("Front left speakers"), Category("Front left speakers")]
        public Attributes FrontLeftSuperTweeter
        {
            get { return (Attributes)GetValue(FrontLeftSuperTweeterProperty); }
            set { SetValue(FrontLeftSuperTweeterProperty, value); }
        }
        /// <summary>
        /// This is filled only from an XML attribute named exactly "FrontLeftSuperTweeter". The
        /// constructor compares names with ordinal, case-sensitive string equality, so a
        /// differently cased name is ignored.
        /// </summary>
        public static readonly DependencyProperty FrontLeftSuperTweeterProperty = DependencyProperty.Register("FrontLeftSuperTweeter", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontLeftSuperTweeterChanged));
        static void OnFrontLeftSuperTweeterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Every property in this class has the same type and the same registered default. Members
        /// differ only in their name, their category text and the XML attribute that feeds them.
        /// </summary>
        [Description("Front left speakers"), Category("Front left speakers")]
        public Attributes FrontLeftTweeter
        {
            // This returns the value parsed in the constructor if the XML supplied one, otherwise
            // the registered default, unless a later SetValue or binding has replaced it.
            get { return (Attributes)GetValue(FrontLeftTweeterProperty); }
            set { SetValue(FrontLeftTweeterProperty, value); }
        }
        /// <summary>
        /// The name string passed to Register must match the wrapper's name exactly, because XAML
        /// and bindings find the property by that string.
        /// </summary>
        public static readonly DependencyProperty FrontLeftTweeterProperty = DependencyProperty.Register("FrontLeftTweeter", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontLeftTweeterChanged));
        static void OnFrontLeftTweeterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Whatever this holds when GetLoudspeakerCount runs contributes one term to the count,
        /// through its Mode.
        /// </summary>
        [Description("Front left speakers"), Category("Front left speakers")]
        public Attributes FrontLeftMidRange
        {
            get { return (Attributes)GetValue(FrontLeftMidRangeProperty); }
            set { SetValue(FrontLeftMidRangeProperty, value); }
        }
        /// <summary>
        /// An XML value such as "4,0,2" on the FrontLeftMidRange attribute replaces this default
        /// with Attributes(4, (OutputChannelType)0, 2).
        /// </summary>
        public static readonly DependencyProperty FrontLeftMidRangeProperty = DependencyProperty.Register("FrontLeftMidRange", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontLeftMidRangeChanged));
        static void OnFrontLeftMidRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Like every member, this is a read-write property, so the wizard or a binding can
        /// overwrite the value parsed from XML after construction.
        /// </summary>
        [Description("Front left speakers"), Category("Front left speakers")]
        public Attributes FrontLeftWoofer
        {
            get { return (Attributes)GetValue(FrontLeftWooferProperty); }
            set { SetValue(FrontLeftWooferProperty, value); }
        }
        /// <summary>
        /// The FrameworkPropertyMetadata is created without option flags, so a change to this value
        /// does not mark measure, arrange or render as affected.
        /// </summary>
        public static readonly DependencyProperty FrontLeftWooferProperty = DependencyProperty.Register("FrontLeftWoofer", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontLeftWooferChanged));
        static void OnFrontLeftWooferChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is set in the constructor only when the "FrontLeftWideRange" attribute value splits
        /// into at least three parts. Otherwise it keeps the registered default.
        /// </summary>
        [Description("Front left speakers"), Category("Front left speakers")]
        public Attributes FrontLeftWideRange
        {
            get { return (Attributes)GetValue(FrontLeftWideRangeProperty); }
            set { SetValue(FrontLeftWideRangeProperty, value); }
        }
        /// <summary>
        /// Static readonly initialisers run once when the CarSetup type is initialised, so this
        /// identifier is registered once and shared by every instance.
        /// </summary>
        public static readonly DependencyProperty FrontLeftWideRangeProperty = DependencyProperty.Register("FrontLeftWideRange", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontLeftWideRangeChanged));
        static void OnFrontLeftWideRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is one of the nine front-left terms in GetLoudspeakerCount; it sits seventh in that
        /// group.
        /// </summary>
        [Description("Front left speakers"), Category("Front left speakers")]
        public Attributes FrontLeftCoaxial
        {
            get { return (Attributes)GetValue(FrontLeftCoaxialProperty); }
            set { SetValue(FrontLeftCoaxialProperty, value); }
        }
        /// <summary>
        /// The order in which properties are registered has no effect on the constructor or on
        /// GetLoudspeakerCount, because both refer to each property by name.
        /// </summary>
        public static readonly DependencyProperty FrontLeftCoaxialProperty = DependencyProperty.Register("FrontLeftCoaxial", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontLeftCoaxialChanged));
        static void OnFrontLeftCoaxialChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The name is used exactly as written in three places: the Register string, the
        /// constructor's attribute-name test and the GetLoudspeakerCount sum. All three must change
        /// together.
        /// </summary>
        [Description("Front left speakers"), Category("Front left speakers")]
        public Attributes FrontLeftPassivecx2
        {
            get { return (Attributes)GetValue(FrontLeftPassivecx2Property); }
            set { SetValue(FrontLeftPassivecx2Property, value); }
        }
        public static readonly DependencyProperty FrontLeftPassivecx2Property = DependencyProperty.Register("FrontLeftPassivecx2", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontLeftPassivecx2Changed));
        /// <summary>
        /// e.OldValue and e.NewValue hold Attributes instances, but this callback does nothing with
        /// them.
        /// </summary>
        static void OnFrontLeftPassivecx2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is the last of the nine front-left members. A tenth member would need a
        /// registration here, a constructor branch and a term in GetLoudspeakerCount.
        /// </summary>
        [Description("Front left speakers"), Category("Front left speakers")]
        public Attributes FrontLeftPassivecx3
        {
            get { return (Attributes)GetValue(FrontLeftPassivecx3Property); }
            set { SetValue(FrontLeftPassivecx3Property, value); }
        }
        public static readonly DependencyProperty FrontLeftPassivecx3Property = DependencyProperty.Register("FrontLeftPassivecx3", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontLeftPassivecx3Changed));
        static void OnFrontLeftPassivecx3Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The front-right group mirrors the front-left set one for one, including SuperTweeter.
        /// Its members are fed by XML attributes whose names begin with "FrontRight".
        /// </summary>
        [Description("Front right speakers"), Category("Front right speakers")]
        public Attributes FrontRightFullRange
        {
            get { return (Attributes)GetValue(FrontRightFullRangeProperty); }
            set { SetValue(FrontRightFullRangeProperty, value); }
        }
        /// <summary>
        /// This has the same default as its front-left counterpart. Nothing in this class links the
        /// two sides, so each is loaded and counted on its own.
        /// </summary>
        public static readonly DependencyProperty FrontRightFullRangeProperty = DependencyProperty.Register("FrontRightFullRange", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontRightFullRangeChanged));
        static void OnFrontRightFullRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Together with FrontLeftSuperTweeter, this is one of only two SuperTweeter members. No
        /// other group declares one.
        /// </summary>
        [Description("Front right speakers"), Category("Front right speakers")]
        public Attributes FrontRightSuperTweeter
        {
            get { return (Attributes)GetValue(FrontRightSuperTweeterProperty); }
            set { SetValue(FrontRightSuperTweeterProperty, value); }
        }
        /// <summary>
        /// This is loaded only from the XML attribute "FrontRightSuperTweeter".
        /// </summary>
        public static readonly DependencyProperty FrontRightSuperTweeterProperty = DependencyProperty.Register("FrontRightSuperTweeter", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontRightSuperTweeterChanged));
        static void OnFrontRightSuperTweeterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This keeps its default unless the CarConfig node carries a "FrontRightTweeter" attribute
        /// whose value has at least three parts.
        /// </summary>
        [Description("Front right speakers"), Category("Front right speakers")]
        public Attributes FrontRightTweeter
        {
            get { return (Attributes)GetValue(FrontRightTweeterProperty); }
            set { SetValue(FrontRightTweeterProperty, value); }
        }
        /// <summary>
        /// As with every registration here, the owner type is CarSetup, so WPF accepts this
        /// property only on CarSetup instances and types derived from it.
        /// </summary>
        public static readonly DependencyProperty FrontRightTweeterProperty = DependencyProperty.Register("FrontRightTweeter", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontRightTweeterChanged));
        static void OnFrontRightTweeterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Each front-right member contributes its Mode to GetLoudspeakerCount in the second block
        /// of that sum.
        /// </summary>
        [Description("Front right speakers"), Category("Front right speakers")]
        public Attributes FrontRightMidRange
        {
            get { return (Attributes)GetValue(FrontRightMidRangeProperty); }
            set { SetValue(FrontRightMidRangeProperty, value); }
        }
        public static readonly DependencyProperty FrontRightMidRangeProperty = DependencyProperty.Register("FrontRightMidRange", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontRightMidRangeChanged));
        static void OnFrontRightMidRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// An XML value "2,1,0" for FrontRightWoofer produces Attributes(2, (OutputChannelType)1,
        /// 0) here.
        /// </summary>
        [Description("Front right speakers"), Category("Front right speakers")]
        public Attributes FrontRightWoofer
        {
            get { return (Attributes)GetValue(FrontRightWooferProperty); }
            set { SetValue(FrontRightWooferProperty, value); }
        }
        /// <summary>
        /// Until the constructor or a caller sets a value, reads return the default object held in
        /// this metadata.
        /// </summary>
        public static readonly DependencyProperty FrontRightWooferProperty = DependencyProperty.Register("FrontRightWoofer", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontRightWooferChanged));
        static void OnFrontRightWooferChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is filled from the XML attribute "FrontRightWideRange". Parts after the third in
        /// that value are ignored.
        /// </summary>
        [Description("Front right speakers"), Category("Front right speakers")]
        public Attributes FrontRightWideRange
        {
            get { return (Attributes)GetValue(FrontRightWideRangeProperty); }
            set { SetValue(FrontRightWideRangeProperty, value); }
        }
        public static readonly DependencyProperty FrontRightWideRangeProperty = DependencyProperty.Register("FrontRightWideRange", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontRightWideRangeChanged));
        static void OnFrontRightWideRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is the seventh front-right member, matching FrontLeftCoaxial in position and in how
        /// it is loaded.
        /// </summary>
        [Description("Front right speakers"), Category("Front right speakers")]
        public Attributes FrontRightCoaxial
        {
            get { return (Attributes)GetValue(FrontRightCoaxialProperty); }
            set { SetValue(FrontRightCoaxialProperty, value); }
        }
        public static readonly DependencyProperty FrontRightCoaxialProperty = DependencyProperty.Register("FrontRightCoaxial", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontRightCoaxialChanged));
        static void OnFrontRightCoaxialChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Passivecx2 exists in all six front and rear groups but not in the subwoofer or surround
        /// groups.
        /// </summary>
        [Description("Front right speakers"), Category("Front right speakers")]
        public Attributes FrontRightPassivecx2
        {
            get { return (Attributes)GetValue(FrontRightPassivecx2Property); }
            set { SetValue(FrontRightPassivecx2Property, value); }
        }
        public static readonly DependencyProperty FrontRightPassivecx2Property = DependencyProperty.Register("FrontRightPassivecx2", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontRightPassivecx2Changed));
        static void OnFrontRightPassivecx2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is the last front-right member, and the final term of the front-right block in
        /// GetLoudspeakerCount.
        /// </summary>
        [Description("Front right speakers"), Category("Front right speakers")]
        public Attributes FrontRightPassivecx3
        {
            get { return (Attributes)GetValue(FrontRightPassivecx3Property); }
            set { SetValue(FrontRightPassivecx3Property, value); }
        }
        public static readonly DependencyProperty FrontRightPassivecx3Property = DependencyProperty.Register("FrontRightPassivecx3", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontRightPassivecx3Changed));
        static void OnFrontRightPassivecx3Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The front-center group has no SuperTweeter member. A "FrontCenterSuperTweeter" attribute
        /// in the XML matches no constructor branch and is skipped.
        /// </summary>
        [Description("Front center speakers"), Category("Front center speakers")]
        public Attributes FrontCenterFullRange
        {
            get { return (Attributes)GetValue(FrontCenterFullRangeProperty); }
            set { SetValue(FrontCenterFullRangeProperty, value); }
        }
        /// <summary>
        /// Members of the center group are loaded from attributes whose names begin with
        /// "FrontCenter".
        /// </summary>
        public static readonly DependencyProperty FrontCenterFullRangeProperty = DependencyProperty.Register("FrontCenterFullRange", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontCenterFullRangeChanged));
        static void OnFrontCenterFullRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This comes second in the front-center group because SuperTweeter is absent, so positions
        /// in this group are one behind the front-left and front-right groups.
        /// </summary>
        [Description("Front center speakers"), Category("Front center speakers")]
        public Attributes FrontCenterTweeter
        {
            get { return (Attributes)GetValue(FrontCenterTweeterProperty); }
            set { SetValue(FrontCenterTweeterProperty, value); }
        }
        public static readonly DependencyProperty FrontCenterTweeterProperty = DependencyProperty.Register("FrontCenterTweeter", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontCenterTweeterChanged));
        static void OnFrontCenterTweeterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This keeps its default unless the constructor finds a "FrontCenterMidRange" attribute
        /// with at least three parts.
        /// </summary>
        [Description("Front center speakers"), Category("Front center speakers")]
        public Attributes FrontCenterMidRange
        {
            get { return (Attributes)GetValue(FrontCenterMidRangeProperty); }
            set { SetValue(FrontCenterMidRangeProperty, value); }
        }
        public static readonly DependencyProperty FrontCenterMidRangeProperty = DependencyProperty.Register("FrontCenterMidRange", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontCenterMidRangeChanged));
        static void OnFrontCenterMidRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The front-center woofer adds its Mode to the third block of GetLoudspeakerCount.
        /// </summary>
        [Description("Front center speakers"), Category("Front center speakers")]
        public Attributes FrontCenterWoofer
        {
            get { return (Attributes)GetValue(FrontCenterWooferProperty); }
            set { SetValue(FrontCenterWooferProperty, value); }
        }
        public static readonly DependencyProperty FrontCenterWooferProperty = DependencyProperty.Register("FrontCenterWoofer", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontCenterWooferChanged));
        static void OnFrontCenterWooferChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is a settable dependency property like the others, so a value set after
        /// construction is what GetLoudspeakerCount reads.
        /// </summary>
        [Description("Front center speakers"), Category("Front center speakers")]
        public Attributes FrontCenterWideRange
        {
            get { return (Attributes)GetValue(FrontCenterWideRangeProperty); }
            set { SetValue(FrontCenterWideRangeProperty, value); }
        }
        public static readonly DependencyProperty FrontCenterWideRangeProperty = DependencyProperty.Register("FrontCenterWideRange", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontCenterWideRangeChanged));
        static void OnFrontCenterWideRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// An attribute value such as "1,3,5" becomes Attributes(1, (OutputChannelType)3, 5). The
        /// middle number is only cast, so any byte passes through as an OutputChannelType value.
        /// </summary>
        [Description("Front center speakers"), Category("Front center speakers")]
        public Attributes FrontCenterCoaxial
        {
            get { return (Attributes)GetValue(FrontCenterCoaxialProperty); }
            set { SetValue(FrontCenterCoaxialProperty, value); }
        }
        public static readonly DependencyProperty FrontCenterCoaxialProperty = DependencyProperty.Register("FrontCenterCoaxial", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontCenterCoaxialChanged));
        static void OnFrontCenterCoaxialChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is parsed the same way as every other member, from three comma-separated byte
        /// values.
        /// </summary>
        [Description("Front center speakers"), Category("Front center speakers")]
        public Attributes FrontCenterPassivecx2
        {
            get { return (Attributes)GetValue(FrontCenterPassivecx2Property); }
            set { SetValue(FrontCenterPassivecx2Property, value); }
        }
        public static readonly DependencyProperty FrontCenterPassivecx2Property = DependencyProperty.Register("FrontCenterPassivecx2", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontCenterPassivecx2Changed));
        static void OnFrontCenterPassivecx2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is the eighth and last front-center member.
        /// </summary>
        [Description("Front center speakers"), Category("Front center speakers")]
        public Attributes FrontCenterPassivecx3
        {
            get { return (Attributes)GetValue(FrontCenterPassivecx3Property); }
            set { SetValue(FrontCenterPassivecx3Property, value); }
        }
        public static readonly DependencyProperty FrontCenterPassivecx3Property = DependencyProperty.Register("FrontCenterPassivecx3", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnFrontCenterPassivecx3Changed));
        static void OnFrontCenterPassivecx3Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The rear-left group has the same eight members as front center and also has no
        /// SuperTweeter. It is fed by attributes beginning "RearLeft".
        /// </summary>
        [Description("Rear left speakers"), Category("Rear left speakers")]
        public Attributes RearLeftFullRange
        {
            get { return (Attributes)GetValue(RearLeftFullRangeProperty); }
            set { SetValue(RearLeftFullRangeProperty, value); }
        }
        /// <summary>
        /// Its default applies whenever the XML is skipped entirely, which happens when the id is
        /// 0, the node is null, or the node is not named "CarConfig".
        /// </summary>
        public static readonly DependencyProperty RearLeftFullRangeProperty = DependencyProperty.Register("RearLeftFullRange", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearLeftFullRangeChanged));
        static void OnRearLeftFullRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is the rear-left counterpart of FrontLeftTweeter.
        /// </summary>
        [Description("Rear left speakers"), Category("Rear left speakers")]
        public Attributes RearLeftTweeter
        {
            get { return (Attributes)GetValue(RearLeftTweeterProperty); }
            set { SetValue(RearLeftTweeterProperty, value); }
        }
        public static readonly DependencyProperty RearLeftTweeterProperty = DependencyProperty.Register("RearLeftTweeter", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearLeftTweeterChanged));
        static void OnRearLeftTweeterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Rear-left members form the fourth block of GetLoudspeakerCount.
        /// </summary>
        [Description("Rear left speakers"), Category("Rear left speakers")]
        public Attributes RearLeftMidRange
        {
            get { return (Attributes)GetValue(RearLeftMidRangeProperty); }
            set { SetValue(RearLeftMidRangeProperty, value); }
        }
        public static readonly DependencyProperty RearLeftMidRangeProperty = DependencyProperty.Register("RearLeftMidRange", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearLeftMidRangeChanged));
        static void OnRearLeftMidRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is assigned from the "RearLeftWoofer" attribute when its value has three or more
        /// parts.
        /// </summary>
        [Description("Rear left speakers"), Category("Rear left speakers")]
        public Attributes RearLeftWoofer
        {
            get { return (Attributes)GetValue(RearLeftWooferProperty); }
            set { SetValue(RearLeftWooferProperty, value); }
        }
        public static readonly DependencyProperty RearLeftWooferProperty = DependencyProperty.Register("RearLeftWoofer", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearLeftWooferChanged));
        static void OnRearLeftWooferChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Convert.ToByte rejects a part outside 0 to 255, such as "300". The exception leaves the
        /// constructor, so no CarSetup is created.
        /// </summary>
        [Description("Rear left speakers"), Category("Rear left speakers")]
        public Attributes RearLeftWideRange
        {
            get { return (Attributes)GetValue(RearLeftWideRangeProperty); }
            set { SetValue(RearLeftWideRangeProperty, value); }
        }
        public static readonly DependencyProperty RearLeftWideRangeProperty = DependencyProperty.Register("RearLeftWideRange", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearLeftWideRangeChanged));
        static void OnRearLeftWideRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is the sixth rear-left member, in the same position as Coaxial in the other front
        /// and rear groups.
        /// </summary>
        [Description("Rear left speakers"), Category("Rear left speakers")]
        public Attributes RearLeftCoaxial
        {
            get { return (Attributes)GetValue(RearLeftCoaxialProperty); }
            set { SetValue(RearLeftCoaxialProperty, value); }
        }
        public static readonly DependencyProperty RearLeftCoaxialProperty = DependencyProperty.Register("RearLeftCoaxial", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearLeftCoaxialChanged));
        static void OnRearLeftCoaxialChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This matches FrontLeftPassivecx2 in loading and counting, with the prefix "RearLeft".
        /// </summary>
        [Description("Rear left speakers"), Category("Rear left speakers")]
        public Attributes RearLeftPassivecx2
        {
            get { return (Attributes)GetValue(RearLeftPassivecx2Property); }
            set { SetValue(RearLeftPassivecx2Property, value); }
        }
        public static readonly DependencyProperty RearLeftPassivecx2Property = DependencyProperty.Register("RearLeftPassivecx2", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearLeftPassivecx2Changed));
        static void OnRearLeftPassivecx2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is the last rear-left member.
        /// </summary>
        [Description("Rear left speakers"), Category("Rear left speakers")]
        public Attributes RearLeftPassivecx3
        {
            get { return (Attributes)GetValue(RearLeftPassivecx3Property); }
            set { SetValue(RearLeftPassivecx3Property, value); }
        }
        public static readonly DependencyProperty RearLeftPassivecx3Property = DependencyProperty.Register("RearLeftPassivecx3", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearLeftPassivecx3Changed));
        static void OnRearLeftPassivecx3Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The rear-right group mirrors rear-left, with eight members fed by attributes beginning
        /// "RearRight".
        /// </summary>
        [Description("Rear right speakers"), Category("Rear right speakers")]
        public Attributes RearRightFullRange
        {
            get { return (Attributes)GetValue(RearRightFullRangeProperty); }
            set { SetValue(RearRightFullRangeProperty, value); }
        }
        /// <summary>
        /// Each rear-right registration shares the same default shape, Attributes(0, Unknown, 0).
        /// </summary>
        public static readonly DependencyProperty RearRightFullRangeProperty = DependencyProperty.Register("RearRightFullRange", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearRightFullRangeChanged));
        static void OnRearRightFullRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is loaded only from "RearRightTweeter"; a leading or trailing space in the
        /// attribute name would stop it from matching.
        /// </summary>
        [Description("Rear right speakers"), Category("Rear right speakers")]
        public Attributes RearRightTweeter
        {
            get { return (Attributes)GetValue(RearRightTweeterProperty); }
            set { SetValue(RearRightTweeterProperty, value); }
        }
        public static readonly DependencyProperty RearRightTweeterProperty = DependencyProperty.Register("RearRightTweeter", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearRightTweeterChanged));
        static void OnRearRightTweeterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Rear-right members make up the fifth block of GetLoudspeakerCount.
        /// </summary>
        [Description("Rear right speakers"), Category("Rear right speakers")]
        public Attributes RearRightMidRange
        {
            get { return (Attributes)GetValue(RearRightMidRangeProperty); }
            set { SetValue(RearRightMidRangeProperty, value); }
        }
        public static readonly DependencyProperty RearRightMidRangeProperty = DependencyProperty.Register("RearRightMidRange", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearRightMidRangeChanged));
        static void OnRearRightMidRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is set from the "RearRightWoofer" attribute; whitespace around each number is
        /// accepted by Convert.ToByte.
        /// </summary>
        [Description("Rear right speakers"), Category("Rear right speakers")]
        public Attributes RearRightWoofer
        {
            get { return (Attributes)GetValue(RearRightWooferProperty); }
            set { SetValue(RearRightWooferProperty, value); }
        }
        public static readonly DependencyProperty RearRightWooferProperty = DependencyProperty.Register("RearRightWoofer", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearRightWooferChanged));
        static void OnRearRightWooferChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is the rear-right member in the WideRange position.
        /// </summary>
        [Description("Rear right speakers"), Category("Rear right speakers")]
        public Attributes RearRightWideRange
        {
            get { return (Attributes)GetValue(RearRightWideRangeProperty); }
            set { SetValue(RearRightWideRangeProperty, value); }
        }
        public static readonly DependencyProperty RearRightWideRangeProperty = DependencyProperty.Register("RearRightWideRange", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearRightWideRangeChanged));
        static void OnRearRightWideRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is the sixth rear-right member.
        /// </summary>
        [Description("Rear right speakers"), Category("Rear right speakers")]
        public Attributes RearRightCoaxial
        {
            get { return (Attributes)GetValue(RearRightCoaxialProperty); }
            set { SetValue(RearRightCoaxialProperty, value); }
        }
        public static readonly DependencyProperty RearRightCoaxialProperty = DependencyProperty.Register("RearRightCoaxial", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearRightCoaxialChanged));
        static void OnRearRightCoaxialChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is assigned by the constructor's rear-right region when the "RearRightPassivecx2"
        /// attribute is present with at least three parts.
        /// </summary>
        [Description("Rear right speakers"), Category("Rear right speakers")]
        public Attributes RearRightPassivecx2
        {
            get { return (Attributes)GetValue(RearRightPassivecx2Property); }
            set { SetValue(RearRightPassivecx2Property, value); }
        }
        public static readonly DependencyProperty RearRightPassivecx2Property = DependencyProperty.Register("RearRightPassivecx2", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearRightPassivecx2Changed));
        static void OnRearRightPassivecx2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is the last rear-right member.
        /// </summary>
        [Description("Rear right speakers"), Category("Rear right speakers")]
        public Attributes RearRightPassivecx3
        {
            get { return (Attributes)GetValue(RearRightPassivecx3Property); }
            set { SetValue(RearRightPassivecx3Property, value); }
        }
        public static readonly DependencyProperty RearRightPassivecx3Property = DependencyProperty.Register("RearRightPassivecx3", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearRightPassivecx3Changed));
        static void OnRearRightPassivecx3Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The rear-center group has the same eight members as the other rear groups and is fed by
        /// attributes beginning "RearCenter".
        /// </summary>
        [Description("Rear center speakers"), Category("Rear center speakers")]
        public Attributes RearCenterFullRange
        {
            get { return (Attributes)GetValue(RearCenterFullRangeProperty); }
            set { SetValue(RearCenterFullRangeProperty, value); }
        }
        /// <summary>
        /// This default remains in effect for any rear-center attribute that the XML omits.
        /// </summary>
        public static readonly DependencyProperty RearCenterFullRangeProperty = DependencyProperty.Register("RearCenterFullRange", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearCenterFullRangeChanged));
        static void OnRearCenterFullRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is counted in the sixth block of GetLoudspeakerCount, together with the other
        /// rear-center members.
        /// </summary>
        [Description("Rear center speakers"), Category("Rear center speakers")]
        public Attributes RearCenterTweeter
        {
            get { return (Attributes)GetValue(RearCenterTweeterProperty); }
            set { SetValue(RearCenterTweeterProperty, value); }
        }
        public static readonly DependencyProperty RearCenterTweeterProperty = DependencyProperty.Register("RearCenterTweeter", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearCenterTweeterChanged));
        static void OnRearCenterTweeterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is assigned from "RearCenterMidRange" on the CarConfig node.
        /// </summary>
        [Description("Rear center speakers"), Category("Rear center speakers")]
        public Attributes RearCenterMidRange
        {
            get { return (Attributes)GetValue(RearCenterMidRangeProperty); }
            set { SetValue(RearCenterMidRangeProperty, value); }
        }
        public static readonly DependencyProperty RearCenterMidRangeProperty = DependencyProperty.Register("RearCenterMidRange", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearCenterMidRangeChanged));
        static void OnRearCenterMidRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is the rear-center counterpart of the other groups' Woofer members.
        /// </summary>
        [Description("Rear center speakers"), Category("Rear center speakers")]
        public Attributes RearCenterWoofer
        {
            get { return (Attributes)GetValue(RearCenterWooferProperty); }
            set { SetValue(RearCenterWooferProperty, value); }
        }
        public static readonly DependencyProperty RearCenterWooferProperty = DependencyProperty.Register("RearCenterWoofer", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearCenterWooferChanged));
        static void OnRearCenterWooferChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is loaded by the same three-byte parse as every other member.
        /// </summary>
        [Description("Rear center speakers"), Category("Rear center speakers")]
        public Attributes RearCenterWideRange
        {
            get { return (Attributes)GetValue(RearCenterWideRangeProperty); }
            set { SetValue(RearCenterWideRangeProperty, value); }
        }
        public static readonly DependencyProperty RearCenterWideRangeProperty = DependencyProperty.Register("RearCenterWideRange", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearCenterWideRangeChanged));
        static void OnRearCenterWideRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is the sixth rear-center member.
        /// </summary>
        [Description("Rear center speakers"), Category("Rear center speakers")]
        public Attributes RearCenterCoaxial
        {
            get { return (Attributes)GetValue(RearCenterCoaxialProperty); }
            set { SetValue(RearCenterCoaxialProperty, value); }
        }
        public static readonly DependencyProperty RearCenterCoaxialProperty = DependencyProperty.Register("RearCenterCoaxial", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearCenterCoaxialChanged));
        static void OnRearCenterCoaxialChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is assigned from "RearCenterPassivecx2".
        /// </summary>
        [Description("Rear center speakers"), Category("Rear center speakers")]
        public Attributes RearCenterPassivecx2
        {
            get { return (Attributes)GetValue(RearCenterPassivecx2Property); }
            set { SetValue(RearCenterPassivecx2Property, value); }
        }
        public static readonly DependencyProperty RearCenterPassivecx2Property = DependencyProperty.Register("RearCenterPassivecx2", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearCenterPassivecx2Changed));
        static void OnRearCenterPassivecx2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is the last member of the six front and rear groups. The subwoofer and surround
        /// groups that follow use a different naming pattern.
        /// </summary>
        [Description("Rear center speakers"), Category("Rear center speakers")]
        public Attributes RearCenterPassivecx3
        {
            get { return (Attributes)GetValue(RearCenterPassivecx3Property); }
            set { SetValue(RearCenterPassivecx3Property, value); }
        }
        public static readonly DependencyProperty RearCenterPassivecx3Property = DependencyProperty.Register("RearCenterPassivecx3", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnRearCenterPassivecx3Changed));
        static void OnRearCenterPassivecx3Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The subwoofer group has only three members. Each is named by a position after
        /// "Subwoofer", with no further suffix, so the XML attribute names are just
        /// "SubwooferLeft", "SubwooferRight" and "SubwooferCenter".
        /// </summary>
        [Description("Subwoofer speakers"), Category("Subwoofer speakers")]
        public Attributes SubwooferLeft
        {
            get { return (Attributes)GetValue(SubwooferLeftProperty); }
            set { SetValue(SubwooferLeftProperty, value); }
        }
        /// <summary>
        /// This is filled only by the constructor's subwoofer region when the attribute value
        /// splits into at least three parts.
        /// </summary>
        public static readonly DependencyProperty SubwooferLeftProperty = DependencyProperty.Register("SubwooferLeft", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnSubwooferLeftChanged));
        static void OnSubwooferLeftChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is the second of the three subwoofer members and is counted in the seventh block of
        /// GetLoudspeakerCount.
        /// </summary>
        [Description("Subwoofer speakers"), Category("Subwoofer speakers")]
        public Attributes SubwooferRight
        {
            get { return (Attributes)GetValue(SubwooferRightProperty); }
            set { SetValue(SubwooferRightProperty, value); }
        }
        public static readonly DependencyProperty SubwooferRightProperty = DependencyProperty.Register("SubwooferRight", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnSubwooferRightChanged));
        static void OnSubwooferRightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is the last subwoofer member.
        /// </summary>
        [Description("Subwoofer speakers"), Category("Subwoofer speakers")]
        public Attributes SubwooferCenter
        {
            get { return (Attributes)GetValue(SubwooferCenterProperty); }
            set { SetValue(SubwooferCenterProperty, value); }
        }
        public static readonly DependencyProperty SubwooferCenterProperty = DependencyProperty.Register("SubwooferCenter", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnSubwooferCenterChanged));
        static void OnSubwooferCenterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The surround group has four members, named by front or rear followed by left or right.
        /// Unlike the front groups, it has no center member.
        /// </summary>
        [Description("Surround speakers"), Category("Surround speakers")]
        public Attributes SurroundFrontLeft
        {
            get { return (Attributes)GetValue(SurroundFrontLeftProperty); }
            set { SetValue(SurroundFrontLeftProperty, value); }
        }
        /// <summary>
        /// This is fed by the "SurroundFrontLeft" attribute.
        /// </summary>
        public static readonly DependencyProperty SurroundFrontLeftProperty = DependencyProperty.Register("SurroundFrontLeft", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnSurroundFrontLeftChanged));
        static void OnSurroundFrontLeftChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is the second surround member.
        /// </summary>
        [Description("Surround speakers"), Category("Surround speakers")]
        public Attributes SurroundFrontRight
        {
            get { return (Attributes)GetValue(SurroundFrontRightProperty); }
            set { SetValue(SurroundFrontRightProperty, value); }
        }
        public static readonly DependencyProperty SurroundFrontRightProperty = DependencyProperty.Register("SurroundFrontRight", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnSurroundFrontRightChanged));
        static void OnSurroundFrontRightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is fed by the "SurroundRearLeft" attribute.
        /// </summary>
        [Description("Surround speakers"), Category("Surround speakers")]
        public Attributes SurroundRearLeft
        {
            get { return (Attributes)GetValue(SurroundRearLeftProperty); }
            set { SetValue(SurroundRearLeftProperty, value); }
        }
        public static readonly DependencyProperty SurroundRearLeftProperty = DependencyProperty.Register("SurroundRearLeft", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnSurroundRearLeftChanged));
        static void OnSurroundRearLeftChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is the last of all 57 properties, and the final term of GetLoudspeakerCount.
        /// </summary>
        [Description("Surround speakers"), Category("Surround speakers")]
        public Attributes SurroundRearRight
        {
            get { return (Attributes)GetValue(SurroundRearRightProperty); }
            set { SetValue(SurroundRearRightProperty, value); }
        }
        public static readonly DependencyProperty SurroundRearRightProperty = DependencyProperty.Register("SurroundRearRight", typeof(Attributes), typeof(CarSetup), new FrameworkPropertyMetadata(new Attributes(0, Extensions.OutputChannelType.Unknown, 0), OnSurroundRearRightChanged));
        /// <summary>
        /// Like the other 56 change callbacks, this one leaves the new value unhandled beyond WPF
        /// storing it.
        /// </summary>
        static void OnSurroundRearRightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This is raised with the CarSetup as sender and EventArgs.Empty each time the inner radio
        /// button becomes checked. Unchecking does not raise it.
        /// </summary>
        public event EventHandler CarSetupCheckedEvent;

        /// <summary>
        /// This reads and writes the Name of the inner radio button, not the Name of this
        /// UserControl. It needs PART_RadioButton, so it works only after InitializeComponent.
        /// </summary>
        public string RadioButtonName
        {
            get { return PART_RadioButton.Name; }
            set { PART_RadioButton.Name = value; }
        }
        public bool IsChecked
        {
            // The radio button's IsChecked is a bool?, so both false and null (indeterminate) read
            // as false here.
            get { return PART_RadioButton.IsChecked == true; }
            // Setting true while the button is unchecked makes WPF raise Checked, which in turn
            // raises CarSetupCheckedEvent. Setting true when the button is already checked raises
            // nothing.
            set { PART_RadioButton.IsChecked = value; }
        }
        /// <summary>
        /// WPF keeps radio buttons that share a GroupName under the same root mutually exclusive.
        /// Giving several CarSetup controls one group name therefore makes their choices exclusive,
        /// even though each radio button sits in its own UserControl.
        /// </summary>
        public string GroupName
        {
            get { return PART_RadioButton.GroupName; }
            set { PART_RadioButton.GroupName = value; }
        }

        /// <summary>
        /// This is assigned once by the constructor and is read-only from outside. Its value 0 also
        /// tells the constructor not to read the XML.
        /// </summary>
        public byte Id { get; private set; }
        /// <summary>
        /// The order matters: store the id, load the property values from the XML node, build the
        /// visual tree, then attach the Checked handler. Any parsing exception escapes before
        /// InitializeComponent, so a bad attribute value prevents the control from being created.
        /// </summary>
        public CarSetup(byte id, XmlNode node)
        {
            // Id is stored before any test, so it is kept even when the node is skipped.
            this.Id = id;
            // Loading happens only when the id is not zero, the node is not null and the element
            // name equals "CarConfig" exactly. Otherwise every property keeps its registered
            // default.
            if (id != 00
              && node != null && node.Name == "CarConfig")
            {
                // Only attributes are read. Child elements and text inside the node have no
                // effect.
                XmlAttributeCollection attributeCollection = node.Attributes;
                // Each attribute is handled on its own. Because the compared names are all
                // different, at most one branch below matches, and an unrecognised name changes
                // nothing.
                for (int i = 0; i < attributeCollection.Count; i++)
                {
                    // Splitting "3,1,2" gives three strings. An empty value gives one empty
                    // string, which the length test below rejects.
                    string[] sValues = Convert.ToString(attributeCollection[i].Value).Split(',').ToArray();

                    // A value with fewer than three parts is skipped without error, so the
                    // matching property keeps its default. Parts after the third are ignored, so
                    // "3,1,2,9" loads as "3,1,2".
                    if (sValues.Length >= 3)
                    {
                        #region Front left speaker configuration
                        // Each branch parses the first part as a byte, casts the second byte to
                        // Extensions.OutputChannelType and parses the third as a byte.
                        // Convert.ToByte throws FormatException for text that is not a number and
                        // OverflowException outside 0 to 255.
                        if (attributeCollection[i].Name == "FrontLeftFullRange")
                            FrontLeftFullRange = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        // Setting these properties before InitializeComponent works because the
                        // values live in the dependency property store, not in elements created
                        // from XAML.
                        if (attributeCollection[i].Name == "FrontLeftSuperTweeter")
                            FrontLeftSuperTweeter = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "FrontLeftTweeter")
                            FrontLeftTweeter = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "FrontLeftMidRange")
                            FrontLeftMidRange = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "FrontLeftWoofer")
                            FrontLeftWoofer = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "FrontLeftWideRange")
                            FrontLeftWideRange = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "FrontLeftCoaxial")
                            FrontLeftCoaxial = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        // The Passivecx2 and Passivecx3 tests match only these exact spellings,
                        // including the lower-case "cx".
                        if (attributeCollection[i].Name == "FrontLeftPassivecx2")
                            FrontLeftPassivecx2 = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "FrontLeftPassivecx3")
                            FrontLeftPassivecx3 = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        #endregion
                        #region Front right speaker configuration
                        // The front-right branches match the front-left ones name for name, with
                        // "FrontRight" in place of "FrontLeft".
                        if (attributeCollection[i].Name == "FrontRightFullRange")
                            FrontRightFullRange = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "FrontRightSuperTweeter")
                            FrontRightSuperTweeter = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "FrontRightTweeter")
                            FrontRightTweeter = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "FrontRightMidRange")
                            FrontRightMidRange = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        // For example, FrontRightWoofer="2,1,0" sets FrontRightWoofer to
                        // Attributes(2, (OutputChannelType)1, 0).
                        if (attributeCollection[i].Name == "FrontRightWoofer")
                            FrontRightWoofer = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "FrontRightWideRange")
                            FrontRightWideRange = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "FrontRightCoaxial")
                            FrontRightCoaxial = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "FrontRightPassivecx2")
                            FrontRightPassivecx2 = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "FrontRightPassivecx3")
                            FrontRightPassivecx3 = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        #endregion
                        #region Front center speaker configuration
                        // The front-center region has eight branches because that group has no
                        // SuperTweeter member.
                        if (attributeCollection[i].Name == "FrontCenterFullRange")
                            FrontCenterFullRange = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "FrontCenterTweeter")
                            FrontCenterTweeter = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "FrontCenterMidRange")
                            FrontCenterMidRange = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "FrontCenterWoofer")
                            FrontCenterWoofer = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "FrontCenterWideRange")
                            FrontCenterWideRange = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "FrontCenterCoaxial")
                            FrontCenterCoaxial = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "FrontCenterPassivecx2")
                            FrontCenterPassivecx2 = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "FrontCenterPassivecx3")
                            FrontCenterPassivecx3 = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        #endregion
                        #region Rear left speaker configuration
                        // The rear-left region has eight branches, in the same order as the
                        // front-center region.
                        if (attributeCollection[i].Name == "RearLeftFullRange")
                            RearLeftFullRange = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "RearLeftTweeter")
                            RearLeftTweeter = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "RearLeftMidRange")
                            RearLeftMidRange = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "RearLeftWoofer")
                            RearLeftWoofer = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "RearLeftWideRange")
                            RearLeftWideRange = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "RearLeftCoaxial")
                            RearLeftCoaxial = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "RearLeftPassivecx2")
                            RearLeftPassivecx2 = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "RearLeftPassivecx3")
                            RearLeftPassivecx3 = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        #endregion
                        #region Rear right speaker configuration
                        // The rear-right region mirrors rear-left.
                        if (attributeCollection[i].Name == "RearRightFullRange")
                            RearRightFullRange = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "RearRightTweeter")
                            RearRightTweeter = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "RearRightMidRange")
                            RearRightMidRange = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "RearRightWoofer")
                            RearRightWoofer = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "RearRightWideRange")
                            RearRightWideRange = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "RearRightCoaxial")
                            RearRightCoaxial = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "RearRightPassivecx2")
                            RearRightPassivecx2 = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "RearRightPassivecx3")
                            RearRightPassivecx3 = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        #endregion
                        #region Rear center speaker configuration
                        // The rear-center region is the last of the six eight-or-nine-member
                        // groups.
                        if (attributeCollection[i].Name == "RearCenterFullRange")
                            RearCenterFullRange = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "RearCenterTweeter")
                            RearCenterTweeter = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "RearCenterMidRange")
                            RearCenterMidRange = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "RearCenterWoofer")
                            RearCenterWoofer = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "RearCenterWideRange")
                            RearCenterWideRange = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "RearCenterCoaxial")
                            RearCenterCoaxial = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "RearCenterPassivecx2")
                            RearCenterPassivecx2 = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "RearCenterPassivecx3")
                            RearCenterPassivecx3 = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        #endregion
                        #region Subwoofer speaker configuration
                        // The subwoofer region tests only three names.
                        if (attributeCollection[i].Name == "SubwooferLeft")
                            SubwooferLeft = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "SubwooferRight")
                            SubwooferRight = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "SubwooferCenter")
                            SubwooferCenter = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        #endregion
                        #region Surround speaker configuration
                        // The surround region tests four names. Together with the regions above,
                        // that makes 57 branches, one for each property.
                        if (attributeCollection[i].Name == "SurroundFrontLeft")
                            SurroundFrontLeft = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "SurroundFrontRight")
                            SurroundFrontRight = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "SurroundRearLeft")
                            SurroundRearLeft = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        if (attributeCollection[i].Name == "SurroundRearRight")
                            SurroundRearRight = new Attributes(Convert.ToByte(sValues[0]), (Extensions.OutputChannelType)Convert.ToByte(sValues[1]), Convert.ToByte(sValues[2]));
                        #endregion
                    }
                }
            }
            // This builds the XAML tree and connects named elements such as PART_RadioButton. Any
            // code that touches the radio button must come after this call.
            this.InitializeComponent();
            // The handler is attached once per instance. Each later check of the radio button
            // flows through PART_RadioButton_Checked to CarSetupCheckedEvent.
            this.PART_RadioButton.Checked += new RoutedEventHandler(this.PART_RadioButton_Checked);
        }

        /// <summary>
        /// This returns the sum over all 57 properties of Convert.ToInt32 applied to each Mode. If
        /// three properties have a Mode that converts to 1 and the rest convert to 0, the result is
        /// 3. Properties never loaded from XML contribute whatever their default's Mode converts
        /// to.
        /// </summary>
        public int GetLoudspeakerCount()
        {
            // The terms follow the same group order as the registrations. Each property must
            // appear here exactly once: one left out is never counted, and one listed twice is
            // counted twice.
            return Convert.ToInt32(FrontLeftFullRange.Mode)
                + Convert.ToInt32(FrontLeftSuperTweeter.Mode)
                + Convert.ToInt32(FrontLeftTweeter.Mode)
                + Convert.ToInt32(FrontLeftMidRange.Mode)
                + Convert.ToInt32(FrontLeftWoofer.Mode)
                + Convert.ToInt32(FrontLeftWideRange.Mode)
                + Convert.ToInt32(FrontLeftCoaxial.Mode)
                + Convert.ToInt32(FrontLeftPassivecx2.Mode)
                + Convert.ToInt32(FrontLeftPassivecx3.Mode)

                + Convert.ToInt32(FrontRightFullRange.Mode)
                + Convert.ToInt32(FrontRightSuperTweeter.Mode)
                + Convert.ToInt32(FrontRightTweeter.Mode)
                + Convert.ToInt32(FrontRightMidRange.Mode)
                + Convert.ToInt32(FrontRightWoofer.Mode)
                + Convert.ToInt32(FrontRightWideRange.Mode)
                + Convert.ToInt32(FrontRightCoaxial.Mode)
                + Convert.ToInt32(FrontRightPassivecx2.Mode)
                + Convert.ToInt32(FrontRightPassivecx3.Mode)

                + Convert.ToInt32(FrontCenterFullRange.Mode)
                + Convert.ToInt32(FrontCenterTweeter.Mode)
                + Convert.ToInt32(FrontCenterMidRange.Mode)
                + Convert.ToInt32(FrontCenterWoofer.Mode)
                + Convert.ToInt32(FrontCenterWideRange.Mode)
                + Convert.ToInt32(FrontCenterCoaxial.Mode)
                + Convert.ToInt32(FrontCenterPassivecx2.Mode)
                + Convert.ToInt32(FrontCenterPassivecx3.Mode)

                + Convert.ToInt32(RearLeftFullRange.Mode)
                + Convert.ToInt32(RearLeftTweeter.Mode)
                + Convert.ToInt32(RearLeftMidRange.Mode)
                + Convert.ToInt32(RearLeftWoofer.Mode)
                + Convert.ToInt32(RearLeftWideRange.Mode)
                + Convert.ToInt32(RearLeftCoaxial.Mode)
                + Convert.ToInt32(RearLeftPassivecx2.Mode)
                + Convert.ToInt32(RearLeftPassivecx3.Mode)

                + Convert.ToInt32(RearRightFullRange.Mode)
                + Convert.ToInt32(RearRightTweeter.Mode)
                + Convert.ToInt32(RearRightMidRange.Mode)
                + Convert.ToInt32(RearRightWoofer.Mode)
                + Convert.ToInt32(RearRightWideRange.Mode)
                + Convert.ToInt32(RearRightCoaxial.Mode)
                + Convert.ToInt32(RearRightPassivecx2.Mode)
                + Convert.ToInt32(RearRightPassivecx3.Mode)

                + Convert.ToInt32(RearCenterFullRange.Mode)
                + Convert.ToInt32(RearCenterTweeter.Mode)
                + Convert.ToInt32(RearCenterMidRange.Mode)
                + Convert.ToInt32(RearCenterWoofer.Mode)
                + Convert.ToInt32(RearCenterWideRange.Mode)
                + Convert.ToInt32(RearCenterCoaxial.Mode)
                + Convert.ToInt32(RearCenterPassivecx2.Mode)
                + Convert.ToInt32(RearCenterPassivecx3.Mode)

                + Convert.ToInt32(SubwooferLeft.Mode)
                + Convert.ToInt32(SubwooferRight.Mode)
                + Convert.ToInt32(SubwooferCenter.Mode)

                + Convert.ToInt32(SurroundFrontLeft.Mode)
                + Convert.ToInt32(SurroundFrontRight.Mode)
                + Convert.ToInt32(SurroundRearLeft.Mode)
                + Convert.ToInt32(SurroundRearRight.Mode);
        }

        /// <summary>
        /// This runs when PART_RadioButton becomes checked, whether through a click or through the
        /// IsChecked setter above.
        /// </summary>
        private void PART_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // With no subscribers the event field is null, so nothing is raised.
            if (CarSetupCheckedEvent != null)
                CarSetupCheckedEvent(this, EventArgs.Empty);
        }
    }
}
