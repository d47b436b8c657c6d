/*
 * Shows a row of snapshot buttons built from a private list of device snapshots and reports user
 * actions through events. AddSnapshot and ToggleAutoSnapshot change the list and then rebuild the
 * buttons with DrawControl. Closing a button removes its snapshot from the list and redraws, with
 * no event raised. Clicking a snapshot raises LoadSnapshotEvent with its key, and the
 * take-snapshot and help buttons from the template raise TakeSnapshotEvent and HelpClicked.
 * DrawControl does nothing until OnApplyTemplate has found PART_ContentPanel, so snapshots added
 * before that appear only once the template is applied.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Culture;
using Help;

namespace Controls
{
    public class WorkNotePanel : Control, ILanguage
    {
        #region Properties

        #region Title
        /// <summary>
        /// Only SetStrings sets this, from the language pack; the private setter keeps outside code
        /// from overwriting it.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register
            (
                "Title",
                typeof(string),
                typeof(WorkNotePanel),
                new FrameworkPropertyMetadata(string.Empty)
            );

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            private set { SetValue(TitleProperty, value); }
        }
        #endregion

        #region Snapshots
        /// <summary>
        /// This list holds the snapshots that are shown, and its order is the button order. It is
        /// created in the constructor and never reassigned, so it is not null afterwards.
        /// </summary>
        private List<DataModels.DeviceSnapshot> snapshots;
        /// <summary>
        /// A value set through SetValue or a binding triggers a redraw, but the Snapshots getter
        /// reads the private list and not this property's value.
        /// </summary>
        public static readonly DependencyProperty SnapshotsProperty = DependencyProperty.Register
            (
                "Snapshots",
                typeof(DataModels.DeviceSnapshot[]),
                typeof(WorkNotePanel),
                new FrameworkPropertyMetadata(OnSnapshotsChanged)
            );

        /// <summary>
        /// Every read copies the list into a new array, so changes to the returned array do not
        /// reach the panel.
        /// </summary>
        public DataModels.DeviceSnapshot[] Snapshots
        {
            get { return snapshots.ToArray(); }
        }

        private static void OnSnapshotsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as WorkNotePanel).DrawControl();
        }
        #endregion
        #endregion

        #region Fields
        private ILanguagePack languagePack;
        #endregion

        #region Ctrl
        private StackPanel PART_ContentPanel;
        private Button PART_TakeSnapshotButton;
        private Button PART_HelpButton;
        #endregion

        #region Constructors
        /// <summary>
        /// Sets the default style key to this type, so the theme style that supplies the PART_
        /// elements is applied.
        /// </summary>
        static WorkNotePanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WorkNotePanel), new FrameworkPropertyMetadata(
                typeof(WorkNotePanel)));
        }

        public WorkNotePanel()
        {
            snapshots = new List<DataModels.DeviceSnapshot>();
        }
        #endregion

        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_ContentPanel = Template.FindName("PART_ContentPanel", this) as StackPanel;

            PART_TakeSnapshotButton = Template.FindName("PART_TakeSnapshotButton", this) as Button;
            if (PART_TakeSnapshotButton != null)
            {
                // Keeps the tooltip visible even while the button is disabled.
                ToolTipService.SetShowOnDisabled(PART_TakeSnapshotButton, true);
                // The panel, not the button, is passed as the sender.
                PART_TakeSnapshotButton.Click += (ls, le) => { TakeSnapshotEvent?.Invoke(this, new EventArgs()); };
            }

            PART_HelpButton = Template.FindName("PART_HelpButton", this) as Button;
            if (PART_HelpButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_HelpButton, true);
                // Here the sender is the help button itself. HelpId is read at click time, so a
                // later change takes effect without reapplying the template.
                PART_HelpButton.Click += (ls, le) => { HelpClicked?.Invoke(ls, HelpId); };
            }

            // The parts were null before this point, so snapshots added earlier and the tooltips
            // from a pack set earlier only show up now.
            DrawControl();
            SetToolTips();
        }
        #endregion

        #region Methods

        #region General

        /// <summary>
        /// Refresh del controllo WorkNotePanel
        /// </summary>
        public void Refresh()
        {
            DrawControl();
        }
        #endregion

        #region Languages
        private void SetStrings()
        {
            // Without a pack nothing changes, and the title keeps its previous text.
            if (LanguagePack == null)
                return;

            Title = CultureManager.GetString(LanguagePack, "30.0");

            SetToolTips();
        }

        /// <summary>
        /// Called from both SetStrings and OnApplyTemplate, because either the pack or the buttons
        /// may arrive first.
        /// </summary>
        private void SetToolTips()
        {
            if (PART_TakeSnapshotButton != null)
                PART_TakeSnapshotButton.ToolTip = CultureManager.GetString(LanguagePack, "30.1");

            if (PART_HelpButton != null)
                PART_HelpButton.ToolTip = CultureManager.GetString(LanguagePack, "100.12");
        }
        #endregion

        #region Doings

        /// <summary>
        /// Disegna il controllo
        /// </summary>
        private void DrawControl()
        {
            // Before the template is applied there is nowhere to draw; OnApplyTemplate calls this
            // again.
            if (PART_ContentPanel == null)
                return;

            // The buttons are always rebuilt from scratch, and the old buttons are dropped
            // together with their handlers.
            PART_ContentPanel.Children.Clear();

            if (Snapshots == null)
                return;

            for (int i = 0; i < Snapshots.Length; i++)
            {
                ClosableButton button = new ClosableButton();

                // The key goes in Tag so the click and close handlers can find the snapshot; both
                // cast it to string.
                button.Tag = Snapshots[i].Key;
                button.Width = 72;
                button.Height = 32;
                button.Margin = new Thickness(2);
                button.Foreground = this.Foreground;
                button.FontFamily = this.FontFamily;
                button.FontSize = this.FontSize;
                button.Auto = Snapshots[i].Auto;

                // FindResource throws if the style cannot be found from this control's resource
                // scope.
                button.Style = (Style)FindResource("Qualenia.ClosableButtonStyle");

                // With no Source, the binding resolves against the DataContext set below. The
                // button therefore shows the snapshot's own Tag property, not button.Tag, which
                // holds the key.
                System.Windows.Data.Binding binding = new System.Windows.Data.Binding()
                {
                    Path = new PropertyPath("Tag"),
                    Mode = System.Windows.Data.BindingMode.OneWay
                };

                button.DataContext = Snapshots[i];

                button.SetBinding(ContentControl.ContentProperty, binding);

                button.ToolTip = Snapshots[i].Timestamp.ToString();

                button.OnClick += SnapshotButton_OnClick;
                button.OnClose += SnapshotButton_OnClose;

                PART_ContentPanel.Children.Add(button);
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Evento per la selezione clic di un dettaglio di configurazione (snapshot)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SnapshotButton_OnClick(object sender, EventArgs e)
        {
            ClosableButton button = sender as ClosableButton;

            // Only the key is passed on; the panel's list is not changed by a click.
            LoadSnapshotEvent?.Invoke(this, (string)button.Tag);
        }

        /// <summary>
        /// Evento per la chiusura (rimozione) di un dettaglio di configurazione (snapshot)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SnapshotButton_OnClose(object sender, EventArgs e)
        {
            ClosableButton button = sender as ClosableButton;

            string key = (string)button.Tag;

            // RemoveAll drops every snapshot with this key, so duplicates go at once. The owner is
            // not told about the removal.
            snapshots.RemoveAll(x=>x.Key==key);

            DrawControl();
        }
        #endregion

        #endregion

        #region ILanguage
        /// <summary>
        /// Setting the pack refreshes the title and tooltips at once; a null pack leaves them
        /// unchanged.
        /// </summary>
        public ILanguagePack LanguagePack
        {
            get => languagePack;
            set
            {
                languagePack = value;
                SetStrings();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Aggiunge uno snapshot
        /// </summary>
        /// <param name="deviceConfiguration"></param>
        /// <param name="isAuto"></param>
        public void AddSnapshot(DeviceData.DeviceConfiguration deviceConfiguration, bool isAuto)
        {
            // A new auto snapshot replaces the first existing auto one at the same position, and
            // manual ones are always appended. Example: with [M1, A1, M2], adding auto A2 gives
            // [M1, A2, M2]; adding manual M3 then gives [M1, A2, M2, M3].
            if (isAuto)
            {
                int pos = -1;

                if (snapshots != null)
                    pos = snapshots.FindIndex(x=>x.Auto);

                if (pos >= 0)
                {
                    snapshots.RemoveAt(pos);
                    snapshots.Insert(pos, new DataModels.DeviceSnapshot(deviceConfiguration, isAuto));
                }
                else
                    snapshots.Add(new DataModels.DeviceSnapshot(deviceConfiguration, isAuto));
            }
            else
                snapshots.Add(new DataModels.DeviceSnapshot(deviceConfiguration, isAuto));

            DrawControl();
        }
        /// <summary>
        /// Toggle dello snapshot di tipo Auto
        /// </summary>
        public void ToggleAutoSnapshot()
        {
            // Finds the first auto snapshot and replaces it at the same index with a new snapshot.
            // The new one is built from its Key, its Tag and the snapshot itself, with false as
            // the last argument. If no snapshot is auto, nothing happens and nothing is redrawn.
            int pos = -1;

            if (snapshots != null)
                pos = snapshots.FindIndex(x => x.Auto);

            if (pos >= 0)
            {
                DataModels.DeviceSnapshot snp = new DataModels.DeviceSnapshot(snapshots[pos].Key, snapshots[pos].Tag, snapshots[pos], false);

                snapshots.RemoveAt(pos);
                snapshots.Insert(pos, snp);

                DrawControl();
            }
        }
        #endregion
        #region Events
        /// <summary>
        /// Handler dell'evento per la richiesta di uno snapshot
        /// </summary>
        public event EventHandler TakeSnapshotEvent;
        /// <summary>
        /// Handler dell'evento per la richiesta di caricamento di uno snapshot
        /// </summary>
        public delegate void LoadSnapshotEventHandler(object sender, string snapshotRef);
        /// <summary>
        /// The sender is the panel, and snapshotRef is the Key stored in the clicked button's Tag.
        /// </summary>
        public event LoadSnapshotEventHandler LoadSnapshotEvent;
        #endregion

        #region Help

        /// <summary>
        /// Sent along with HelpClicked when the help button is clicked.
        /// </summary>
        public HelpId HelpId { get; set; }
        public event HelpRequestEventHandler HelpClicked;
        #endregion

    }
}
