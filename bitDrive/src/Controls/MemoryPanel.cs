/*
 * Shows a set of memory slots as a group of radio buttons and keeps the checked button in step
 * with the bound device's current memory. The Memories and Device dependency properties, the
 * template parts found in OnApplyTemplate, and the language pack all lead to two methods.
 * DrawControl rebuilds the buttons, and SetButtonsLayout enables or disables the export and modify
 * buttons. Picking a button writes its slot key into Device. The change is then reported through
 * MemorySelectedChanged, through DataChanged with a before-and-after pair, and through the
 * optional command. A cloned copy of the device is kept so that DataChanged can carry the old
 * value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CommandRequest;
using DataInterfaces;
using Culture;
using Help;
using DataModels;

namespace Controls
{
    public class MemoryPanel : Control, ILanguage, INotifyDataChanged
    {
        #region Fields

        public static readonly DependencyProperty TitleProperty;
        public static readonly DependencyProperty MemoriesProperty;
        public static readonly DependencyProperty DeviceProperty;

        private ILanguagePack languagePack;
        /// <summary>
        /// Snapshot of Device taken whenever Device is replaced and updated after each selection,
        /// so DataChanged always receives the pre-change state as its first argument.
        /// </summary>
        private CDevice prevDevice;

        /// <summary>
        /// Template parts stay null until OnApplyTemplate finds them, and the methods that use them
        /// check for null first, so a template lacking any of them still works.
        /// </summary>
        private StackPanel PART_ContentPanel;
        private Button PART_ExportButton;
        private Button PART_ModifyButton;
        private Button PART_HelpButton;

        #endregion

        #region Properties

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            private set { SetValue(TitleProperty, value); }
        }
        public CMemory[] Memories
        {
            get { return (CMemory[])GetValue(MemoriesProperty); }
            set { SetValue(MemoriesProperty, value); }
        }
        /// <summary>
        /// Any replacement of the array, including null, triggers a redraw; DrawControl returns
        /// early until both the template and Device are present.
        /// </summary>
        private static void OnMemoriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MemoryPanel).DrawControl();
        }
        public CDevice Device
        {
            get { return (CDevice)GetValue(DeviceProperty); }
            set { SetValue(DeviceProperty, value); }
        }
        /// <summary>
        /// Runs on every Device assignment. The clone is taken before the redraw so later
        /// selections compare against this value; a null Device makes prevDevice null too.
        /// </summary>
        private static void OnDeviceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MemoryPanel memPanel = d as MemoryPanel;

            memPanel.prevDevice = (CDevice)memPanel.Device?.Clone();

            // Checks the matching button among those left from the last draw. These already have
            // OnChecked attached, so a button that was unchecked raises Checked, which writes the
            // same key back and fires the selection events, before DrawControl replaces them all.
            if (memPanel.PART_ContentPanel != null && memPanel.Device != null)
            {
                foreach (RadioButton memRadioButton in memPanel.PART_ContentPanel.Children)
                {
                    // The unboxing cast needs each Tag to be a byte, which holds only when every
                    // CMemory.Key is a byte.
                    if ((byte)memRadioButton.Tag == memPanel.Device.CurrentMemory)
                    {
                        memRadioButton.IsChecked = true;
                    }
                }
            }

            memPanel.DrawControl();
            // DrawControl sets only the export button, so the modify button's state for the new
            // current memory comes from this call.
            memPanel.SetButtonsLayout();
        }
        public ILanguagePack LanguagePack
        {
            get { return languagePack; }
            // Setting a pack immediately re-reads the title and tooltips; a null pack leaves the
            // old strings in place.
            set { languagePack = value; SetStrings(); }
        }
        /// <summary>
        /// Optional; run after a user selection with the new memory key, and only when
        /// CanExecute(null) allows it.
        /// </summary>
        public RelayCommand<CommandArgsCurrentMemory> CurrentMemoryChangedCommand { get; set; }

        #endregion

        #region Events

        public event DataChangedEventHandler DataChanged;

        #endregion

        #region INotifyDataChanged 

        public HelpId HelpId { get; set; }

        #endregion

        #region Events Handlers

        public event EventHandler MemorySelectedChanged;
        public event EventHandler ExportClicked;
        public event EventHandler ModifyClicked;

        #endregion

        #region IHelpEventHandling

        public event HelpRequestEventHandler HelpClicked;

        #endregion

        #region Ctor

        static MemoryPanel()
        {
            // Memories and Device redraw through their callbacks, while Title has no callback and
            // is written only by SetStrings. The style key override makes WPF look for a default
            // template keyed by this type.
            TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(MemoryPanel), new FrameworkPropertyMetadata(string.Empty));

            MemoriesProperty = DependencyProperty.Register("Memories", typeof(CMemory[]), typeof(MemoryPanel),
              new FrameworkPropertyMetadata(new PropertyChangedCallback(OnMemoriesChanged)));

            DeviceProperty = DependencyProperty.Register("Device", typeof(CDevice), typeof(MemoryPanel),
            new FrameworkPropertyMetadata(new PropertyChangedCallback(OnDeviceChanged)));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MemoryPanel),
              new FrameworkPropertyMetadata(typeof(MemoryPanel)));
        }

        /// <summary>
        /// The template is not applied yet, so no drawing can happen here.
        /// </summary>
        public MemoryPanel()
        {
            Memories = null;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Each part may be missing. ShowOnDisabled keeps tooltips visible while DrawControl or
        /// SetButtonsLayout has the buttons greyed out.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_ContentPanel = Template.FindName("PART_ContentPanel", this) as StackPanel;

            PART_ExportButton = Template.FindName("PART_ExportButton", this) as Button;
            if (PART_ExportButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_ExportButton, true);
                PART_ExportButton.Click += (ls, le) =>
                {
                    ExportClicked?.Invoke(this, new EventArgs());
                };
            }

            PART_ModifyButton = Template.FindName("PART_ModifyButton", this) as Button;
            if (PART_ModifyButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_ModifyButton, true);
                PART_ModifyButton.Click += (ls, le) =>
                {
                    ModifyClicked?.Invoke(this, new EventArgs());
                };
            }

            PART_HelpButton = Template.FindName("PART_HelpButton", this) as Button;
            if (PART_HelpButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_HelpButton, true);
                PART_HelpButton.Click += (ls, le) =>
                {
                    // The help event passes the clicked button as sender rather than the panel,
                    // together with the current HelpId.
                    HelpClicked?.Invoke(ls, HelpId);
                };
            }

            // The first real draw happens here because both drawing and button state need the
            // parts. Tooltips are set again because the pack may have been assigned before the
            // buttons existed.
            DrawControl();
            SetButtonsLayout();
            SetToolTips();
        }

        /// <summary>
        /// Redraws for callers that changed Memories or Device contents in place, which raises no
        /// dependency property callback.
        /// </summary>
        public void Refresh()
        {
            DrawControl();
        }

        #endregion

        #region Private Methods

        private void SetStrings()
        {
            if (LanguagePack == null) return;

            // Memory
            Title = CultureManager.GetString(LanguagePack, "8.1");

            SetToolTips();
        }

        private void SetToolTips()
        {
            if (PART_ModifyButton != null)
            {
                PART_ModifyButton.ToolTip = CultureManager.GetString(LanguagePack, "100.10");
            }

            if (PART_ExportButton != null)
            {
                PART_ExportButton.ToolTip = CultureManager.GetString(LanguagePack, "100.11");
            }

            if (PART_HelpButton != null)
            {
                PART_HelpButton.ToolTip = CultureManager.GetString(LanguagePack, "100.12");
            }
        }

        /// <summary>
        /// Clears and rebuilds one radio button per memory in array order. Export is enabled only
        /// when CurrentMemory is above zero and another memory, matched by Key, is enabled and has
        /// sources. For example, CurrentMemory 1 with keys 1 and 2 both filled counts one and
        /// enables export. A null Memories leaves an empty panel with export disabled.
        /// </summary>
        private void DrawControl()
        {
            if (PART_ContentPanel == null || Device == null) return;

            PART_ContentPanel.Children.Clear();

            if (Memories == null)
            {
                if (PART_ExportButton != null)
                {
                    PART_ExportButton.IsEnabled = false;
                }
            }
            else
            {
                if (PART_ExportButton != null)
                {
                    byte iMemNotEmpty = 0;

                    for (int i = 0; i < Memories.Length; i++)
                    {
                        if (Memories[i].Key != Device.CurrentMemory
                            &&
                            Memories[i].IsEnabled != CMemory.MEMORY_DISABLED && Memories[i].MemorySourceRefs.Count > 0)
                        {
                            iMemNotEmpty++;
                        }
                    }

                    if (Device.CurrentMemory > 0 && iMemNotEmpty > 0)
                    {
                        PART_ExportButton.IsEnabled = true;
                    }
                    else
                    {
                        PART_ExportButton.IsEnabled = false;
                    }
                }

                for (int i = 0; i < Memories.Length; i++)
                {
                    // All buttons share one group name, so checking one unchecks the others; the
                    // style key must resolve, since FindResource throws otherwise.
                    RadioButton radioButton = new RadioButton
                    {
                        Tag = Memories[i].Key,
                        GroupName = "Memory_RadioButtons",
                        Width = 72.0,
                        Height = 32.0,
                        Margin = new Thickness(2),
                        Foreground = this.Foreground,
                        FontFamily = this.FontFamily,
                        FontSize = this.FontSize,
                        Style = (Style)FindResource("Qualenia.LightRadioButtonStyle")
                    };

                    // A disabled memory, or one without source references, is still shown but
                    // cannot be picked.
                    radioButton.IsEnabled = Memories[i].IsEnabled != CMemory.MEMORY_DISABLED && Memories[i].MemorySourceRefs.Count > 0;

                    // The binding has no source, so Content shows the Tag property of the CMemory
                    // set as DataContext, not the button's own Tag.
                    Binding binding = new Binding("Tag")
                    {
                        Mode = BindingMode.OneWay
                    };

                    radioButton.DataContext = Memories[i];
                    radioButton.SetBinding(ContentControl.ContentProperty, binding);

                    // The button is checked before its handler is attached, so the initial
                    // selection drawn here raises no events.
                    if (Device != null
                        &&
                        (byte)radioButton.Tag == Device.CurrentMemory)
                    {
                        radioButton.IsChecked = true;
                    }

                    radioButton.Checked += OnChecked;

                    PART_ContentPanel.Children.Add(radioButton);
                }
            }
        }

        /// <summary>
        /// Counts memories other than the current one by array position, so CurrentMemory n skips
        /// index n-1. With CurrentMemory 2 and only index 0 enabled with sources, the count is 1
        /// and export is enabled. CurrentMemory 0 disables both export and modify.
        /// </summary>
        private void SetButtonsLayout()
        {
            if (Device == null || Memories == null) return;

            int iMemNotEmpty = 0;

            for (int i = 0; i < Memories.Length; i++)
            {
                if (i != Device.CurrentMemory - 1
                    &&
                    Memories[i].IsEnabled != CMemory.MEMORY_DISABLED && Memories[i].MemorySourceRefs.Count > 0)
                {
                    iMemNotEmpty++;
                }
            }

            if (PART_ExportButton != null)
            {
                PART_ExportButton.IsEnabled = Device.CurrentMemory > 0 && iMemNotEmpty > 0;
            }

            if (PART_ModifyButton != null)
            {
                PART_ModifyButton.IsEnabled = Device.CurrentMemory > 0;
            }
        }

        /// <summary>
        /// Device is updated first so the layout and listeners see the new key. DataChanged gets
        /// prevDevice still holding the old key; prevDevice is only brought up to date afterwards,
        /// ready for the next change.
        /// </summary>
        private void OnChecked(object sender, RoutedEventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            Device.CurrentMemory = (byte)radioButton.Tag;
            SetButtonsLayout();

            MemorySelectedChanged?.Invoke(this, new EventArgs());

            DataChanged?.Invoke(this, new DataChangedEventArgs(prevDevice, Device));
            prevDevice.CurrentMemory = Device.CurrentMemory;

            // The command gets its own argument object carrying the new key, but CanExecute is
            // asked with null rather than with those arguments.
            if (CurrentMemoryChangedCommand != null)
            {
                CommandArgsCurrentMemory currentMemoryArgs = new CommandArgsCurrentMemory
                {
                    CurrentMemory = Device.CurrentMemory,
                };
                if (CurrentMemoryChangedCommand.CanExecute(null))
                {
                    CurrentMemoryChangedCommand.Execute(currentMemoryArgs);
                }
            }
        }

        #endregion
    }
}
