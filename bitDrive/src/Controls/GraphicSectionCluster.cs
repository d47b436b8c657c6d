namespace Controls
{
    using DataInterfaces;
    using System.Windows;
    using System.Windows.Controls;

    /// <seealso cref="System.Windows.Controls.Control" />
    public class GraphicSectionCluster : Control
    {
        #region Section

        /// <summary>
        /// The section property
        /// </summary>
        public static readonly DependencyProperty SectionProperty = DependencyProperty.Register(nameof(Section), typeof(BiquadSection), typeof(GraphicSectionCluster), new FrameworkPropertyMetadata(OnSectionChanged));

        /// <summary>
        /// Gets or sets the section.
        /// </summary>
        /// <value>
        /// The section.
        /// </value>
        public BiquadSection Section
        {
            get { return (BiquadSection)GetValue(SectionProperty); }
            set { SetValue(SectionProperty, value); }
        }

        /// <summary>
        /// Called when [section changed].
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnSectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GraphicSectionCluster section = d as GraphicSectionCluster;

            // Redraws the cluster whenever a different section object is assigned.
            section.InvalidateVisual();
        }

        #endregion

        #region Events
        /// <summary>
        /// Occurs when a control's section's values changed.
        /// </summary>
        public event NumericTextBox.NumericValueChangedEventHandler GainChanged;

        #endregion

        static GraphicSectionCluster()
        {
            // Points the control at its theme style, which supplies PART_GainText.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GraphicSectionCluster), new FrameworkPropertyMetadata(typeof(GraphicSectionCluster)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicSectionCluster"/> class.
        /// </summary>
        public GraphicSectionCluster()
            : base()
        {

        }

        /// <summary>
        /// The part_ gain text
        /// </summary>
        private NumericTextBox PART_GainText;

        /// <summary>
        /// Called when [apply template].
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template has no PART_GainText, GainChanged never fires and the owning view
            // never recalculates.
            PART_GainText = Template.FindName("PART_GainText", this) as NumericTextBox;

            if (PART_GainText != null)
            {
                // Re-raised with the cluster, not the text box, as sender. GraphicUserTuningView
                // reads Tag from that sender to locate the section.
                PART_GainText.ValueChanged += (ls, le) => { GainChanged?.Invoke(this, le); };
            }
        }
    }
}
