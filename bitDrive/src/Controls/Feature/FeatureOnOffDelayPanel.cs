using Culture;
using DataInterfaces;
using DataModels;
using System;
using System.Windows;
using System.Windows.Controls;
using CommandRequest;

namespace Controls.Feature
{
    /// <summary>
    /// Class that implement the FeatureOnOffDelayPanel UI control
    /// </summary>
    internal class FeatureOnOffDelayPanel : Control, ILanguage, INotifyDataChanged
    {
        #region Private fields

        /// <summary>
        /// The PART_ fields are filled in OnApplyTemplate and stay null when the template has no
        /// part of that name, so every use checks them first.
        /// </summary>
        private System.Windows.Controls.Grid PART_ContentGrid;
        private NumericTextBox PART_TurnOnDelayTime;
        private NumericTextBox PART_TurnOffDelayTime;
        /// <summary>
        /// Snapshot of the delays as last applied. ApplyChanges compares against it to decide
        /// whether to send, and NotApplyChanges copies it back into the live object.
        /// </summary>
        private CFeatureOnOffDelay prevFeatureOnOffDelay;
        /// <summary>
        /// True only while DrawControl copies model values into the boxes, so the ValueChanged
        /// handlers ignore those echoes instead of writing them back.
        /// </summary>
        private bool isDrawing;

        #endregion

        #region Public managed properties

        /// <summary>
        /// Dependency property that store the 'TurnOnDelay' title of the panel
        /// </summary>
        public static readonly System.Windows.DependencyProperty TurnOnDelayTitleProperty;

        /// <summary>
        /// Dependency property that store the 'TurnOffDelay' title of the panel
        /// </summary>
        public static readonly System.Windows.DependencyProperty TurnOffDelayTitleProperty;

        /// <summary>
        /// Read only property that store the 'TurnOnDelay' title of the panel
        /// </summary>
        public string TurnOnDelayTitle
        {
            get => (string)GetValue(TurnOnDelayTitleProperty);
            // The setter is private because the titles come only from SetStrings, via the language
            // pack.
            private set => SetValue(TurnOnDelayTitleProperty, value);
        }

        /// <summary>
        /// Read only property that store the 'TurnOffDelay' title of the panel
        /// </summary>
        public string TurnOffDelayTitle
        {
            get => (string)GetValue(TurnOffDelayTitleProperty);
            private set => SetValue(TurnOffDelayTitleProperty, value);
        }

        /// <summary>
        /// Dependency property that store the CFeatureOnOffDelay object
        /// </summary>
        public static readonly System.Windows.DependencyProperty FeatureOnOffDelayProperty;

        /// <summary>
        /// Property that store the CFeatureOnOffDelay object
        /// </summary>
        public CFeatureOnOffDelay FeatureOnOffDelay
        {
            // The boxes are filled from this object in OnApplyTemplate, and the ValueChanged
            // handlers write the user's edits straight back into it.
            get => (CFeatureOnOffDelay)GetValue(FeatureOnOffDelayProperty);
            set => SetValue(FeatureOnOffDelayProperty, value);
        }

        /// <summary>
        /// Keeps a copy of the new feature as the previous state
        /// </summary>
        /// <param name="d">Dependency Object</param>
        /// <param name="e">UI elements that need to query this property</param>
        private static void OnFeatureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FeatureOnOffDelayPanel).prevFeatureOnOffDelay = (d as FeatureOnOffDelayPanel).FeatureOnOffDelay?.Clone() as CFeatureOnOffDelay;
            (d as FeatureOnOffDelayPanel).DrawControl();
        }
        #endregion

        #region Implementation of ILanguage
        private ILanguagePack languagePack = null;

        public ILanguagePack LanguagePack
        {
            get => languagePack;

            set
            {
                // Assigning a pack refreshes the titles at once; a null pack leaves the current
                // titles unchanged.
                languagePack = value;
                SetStrings();
            }
        }
        #endregion

        #region Implementation of INotifyDataChanged

        /// <summary>
        /// Raised only by ApplyChanges, with the old snapshot first and the live object second.
        /// </summary>
        public event DataChangedEventHandler DataChanged;

        #endregion

        #region Public relay commands properties

        /// <summary>
        /// Execute request on Feature Field
        /// </summary>
        public RelayCommand<CommandArgsFeatureSetField> FeatureFieldChangedCommand { get; set; }

        /// <summary>
        /// Execute request on Feature Data
        /// </summary>
        public RelayCommand<CommandArgsFeatureSetData> FeatureDataChangedCommand { get; set; }

        #endregion

        #region Overloaded methods

        /// <summary>
        /// Constructor: to initialize the dependency property type and default value object
        /// </summary>
        static FeatureOnOffDelayPanel()
        {
            TurnOnDelayTitleProperty = System.Windows.DependencyProperty.Register("TurnOnDelayTitle", typeof(string), typeof(FeatureOnOffDelayPanel), new FrameworkPropertyMetadata(string.Empty));
            TurnOffDelayTitleProperty = System.Windows.DependencyProperty.Register("TurnOffDelayTitle", typeof(string), typeof(FeatureOnOffDelayPanel), new FrameworkPropertyMetadata(string.Empty));
            // The change callback takes a fresh clone each time a feature object is assigned. A
            // clone is needed because edits write into the live object, and a shared reference
            // would hide every difference. Assigning null leaves the snapshot null, which turns
            // apply and revert into no-ops.
            FeatureOnOffDelayProperty = System.Windows.DependencyProperty.Register("FeatureOnOffDelay", typeof(CFeatureOnOffDelay), typeof(FeatureOnOffDelayPanel), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnFeatureChanged)));

            // Tells WPF to look up this control's default template by its own type. Without it the
            // named PART_ elements are never found.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FeatureOnOffDelayPanel), new FrameworkPropertyMetadata(typeof(FeatureOnOffDelayPanel)));
        }

        /// <summary>
        /// Constructor of the Feature_OnOff_Delay class
        /// </summary>
        public FeatureOnOffDelayPanel()
        {
            prevFeatureOnOffDelay = null;
        }

        /// <summary>
        /// Retrieves the controls from the xaml
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Parts are looked up by name, and a missing part leaves its field null.
            PART_ContentGrid = Template.FindName("PART_ContentGrid", this) as System.Windows.Controls.Grid;

            PART_TurnOnDelayTime = Template.FindName("PART_TurnOnDelayTime", this) as NumericTextBox;
            if (PART_TurnOnDelayTime != null)
            {
                PART_TurnOnDelayTime.ValueChanged += PART_TurnOnDelayTime_ValueChanged;
            }

            PART_TurnOffDelayTime = Template.FindName("PART_TurnOffDelayTime", this) as NumericTextBox;
            if (PART_TurnOffDelayTime != null)
            {
                PART_TurnOffDelayTime.ValueChanged += PART_TurnOffDelayTime_ValueChanged;
            }

            // Filling the boxes only works after the parts have been found above.
            DrawControl();
        }
        #endregion

        #region Private implementation methods

        /// <summary>
        /// Sets all string for this element
        /// </summary>
        private void SetStrings()
        {
            if (LanguagePack == null)
            {
                return;
            }

            TurnOnDelayTitle = CultureManager.GetString(LanguagePack, "fea.2.1.1");
            TurnOffDelayTitle = CultureManager.GetString(LanguagePack, "fea.2.1.2");
        }

        /// <summary>
        /// Draws the control
        /// </summary>
        private void DrawControl()
        {
            // Nothing is drawn unless the grid, both boxes and a feature are all present.
            if (PART_ContentGrid != null && PART_TurnOnDelayTime != null && PART_TurnOffDelayTime != null && FeatureOnOffDelay != null)
            {
                isDrawing = true;
                PART_TurnOnDelayTime.Value = FeatureOnOffDelay.TurnOnDelay;
                PART_TurnOffDelayTime.Value = FeatureOnOffDelay.TurnOffDelay;
                isDrawing = false;
            }
        }

        /// <summary>
        /// Executes value changed in numeric complex text box
        /// </summary>
        /// <param name="sender">Object which generated the event</param>
        /// <param name="value">New value</param>
        private void PART_TurnOnDelayTime_ValueChanged(object sender, double value)
        {
            #region Precondition(s)
            if (this.isDrawing)
            {
                return;
            }
            #endregion

            if (PART_TurnOnDelayTime != null)
            {
                // The delay is stored as a byte, so the entry is clamped to 0..255 and written
                // back so the box shows the clamped value, e.g. 300 becomes 255 and -4 becomes 0.
                if (value > 255)
                {
                    value = 255;
                    PART_TurnOnDelayTime.Value = value;
                }
                else if (value < 0)
                {
                    value = 0;
                    PART_TurnOnDelayTime.Value = value;
                }
            }

            if (FeatureOnOffDelay != null)
            {
                // The cast drops any fraction, e.g. 12.7 becomes 12. Only the live object changes
                // here; nothing reaches the device until ApplyChanges.
                FeatureOnOffDelay.TurnOnDelay = (byte)value;
            }
        }

        /// <summary>
        /// Executes value changed in numeric complex text box
        /// </summary>
        /// <param name="sender">Object which generated the event</param>
        /// <param name="value">New value</param>
        private void PART_TurnOffDelayTime_ValueChanged(object sender, double value)
        {
            #region Precondition(s)
            if (this.isDrawing)
            {
                return;
            }
            #endregion

            if (PART_TurnOffDelayTime != null)
            {
                // Same 0..255 clamping as the turn-on delay.
                if (value > 255)
                {
                    value = 255;
                    PART_TurnOffDelayTime.Value = value;
                }
                else if (value < 0)
                {
                    value = 0;
                    PART_TurnOffDelayTime.Value = value;
                }
            }

            if (FeatureOnOffDelay != null)
            {
                // The fraction is truncated as for the turn-on delay, and nothing is sent until
                // ApplyChanges.
                FeatureOnOffDelay.TurnOffDelay = (byte)value;
            }
        }
        #endregion

        #region Public edit methods

        /// <summary>
        /// Apply the FeatureOnOffDelay object reference with the current changes
        /// </summary>
        public void ApplyChanges()
        {
            #region Precondition(s)

            // Without both the live object and a snapshot there is nothing to compare.
            if (FeatureOnOffDelay == null || prevFeatureOnOffDelay == null)
            {
                return;
            }
            #endregion

            // Only the two delays are compared, so no event or message results when neither has
            // changed.
            if (FeatureOnOffDelay.TurnOnDelay != prevFeatureOnOffDelay.TurnOnDelay ||
                FeatureOnOffDelay.TurnOffDelay != prevFeatureOnOffDelay.TurnOffDelay)
            {
                // The event is raised before the snapshot is replaced, so listeners receive the
                // old values. Refreshing the snapshot next means a repeated call with no new edits
                // sends nothing. The data command then sends both delays.
                DataChanged?.Invoke(this, new DataChangedEventArgs(prevFeatureOnOffDelay, FeatureOnOffDelay));
                prevFeatureOnOffDelay = FeatureOnOffDelay.Clone() as CFeatureOnOffDelay;
                FeatureDataChanged();
            }
        }

        /// <summary>
        /// Does not apply the FeatureOnOffDelay object reference with the current changes
        /// and move the current object to the previous state
        /// </summary>
        public void NotApplyChanges()
        {
            if (FeatureOnOffDelay == null) return;
            if (prevFeatureOnOffDelay == null) return;

            // Values are copied into the existing object rather than assigning a new one, so
            // holders of this reference see the revert and the snapshot is not re-cloned.
            FeatureOnOffDelay.TurnOnDelay = prevFeatureOnOffDelay.TurnOnDelay;
            FeatureOnOffDelay.TurnOffDelay = prevFeatureOnOffDelay.TurnOffDelay;
            DrawControl();
        }

        // Prepare to hear the content when feature is enabled
        private void FeatureIsEnabledChanged()
        {
            #region Precondition(s)
            if (FeatureOnOffDelay == null || FeatureFieldChangedCommand == null)
            {
                return;
            }
            #endregion

            CommandArgsFeatureSetField commandArgsFeatureSetField = new CommandArgsFeatureSetField()
            {
                FeatureKey = FeatureOnOffDelay.Key,
                Offset = 0, // IsEnabled
                DataLength = 0,
                Data = new byte[0]
            };

            if (FeatureFieldChangedCommand.CanExecute(null))
            {
                FeatureFieldChangedCommand.Execute(commandArgsFeatureSetField);
            }
        }

        // Sends the whole feature data when the delays change
        private void FeatureDataChanged()
        {
            #region Precondition(s)
            if (FeatureOnOffDelay == null || FeatureDataChangedCommand == null)
            {
                return;
            }
            #endregion

            // The payload is the turn-on delay followed by the turn-off delay, one byte each,
            // which is why DataLength is 2.
            CommandArgsFeatureSetData commandArgsFeatureSetData = new CommandArgsFeatureSetData()
            {
                FeatureKey = FeatureOnOffDelay.Key,
                DataLength = 2,
                Data = new byte[] { FeatureOnOffDelay.TurnOnDelay, FeatureOnOffDelay.TurnOffDelay }
            };

            if (FeatureDataChangedCommand.CanExecute(null))
            {
                FeatureDataChangedCommand.Execute(commandArgsFeatureSetData);
            }
        }
        #endregion
    }
}
