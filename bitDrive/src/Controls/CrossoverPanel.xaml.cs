/*
 * Implements a templated WPF control for editing one crossover filter: its type, name, high- and
 * low-pass order and frequency, and phase inversion. Edits are made on a working copy and written
 * back to the bound Crossover only when accepted. Setting Crossover makes two clones:
 * CrossoverCopy, which is edited, and prevCrossover, which is the before-state. Setting
 * CrossoverCopy rebuilds the type, name and slope lists and the layout once template parts exist.
 * Each user edit passes through a SelectionChanged, ValueChanged or toggle handler, must pass
 * IsConsistentData, and then ApplyChanges updates Crossover, raises DataChanged and sends
 * CrossoverChangedCommand. The isDataUpdating flag stops those handlers from applying edits while
 * the control changes its own selections. OutputChannels sets the frequency limits and decides
 * whether export is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using CommandRequest;
using DataModels;
using DataInterfaces;
using Culture;
using Help;
using TaskInterfaces;
using Extensions;
using bitComposer;

namespace Controls
{
    /// <summary>
    /// A lookless control: its visuals come from the theme style keyed to this type, and
    /// OnApplyTemplate finds its named parts. Until that runs, every part field is null, and
    /// methods called earlier either check for null or return before touching them.
    /// </summary>
    public class CrossoverPanel : Control, ILanguage, INotifyDataChanged, ITaskAdvisor
    {
        #region Dependency Properties

        ///////////////////////////////////////////////////////////
        // TITLE
        ///////////////////////////////////////////////////////////
        public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register
        (
            "Title",
            typeof(string),
            typeof(CrossoverPanel),
            new FrameworkPropertyMetadata(string.Empty)
        );

        /// <summary>
        /// Written only by SetStrings, with the text the language pack gives for its title key. The
        /// setter is private, so outside code can read or bind to the title but cannot set it.
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            private set { SetValue(TitleProperty, value); }
        }
        ///////////////////////////////////////////////////////////

        ///////////////////////////////////////////////////////////
        // COLLECTION DE TIPOS DE CROSSOVER
        ///////////////////////////////////////////////////////////
        public static readonly DependencyProperty CrossoverTypesCollectionProperty =
        DependencyProperty.Register
        (
            "CrossoverTypesCollection",
            typeof(ObservableCollection<CrossoverTypeItem>),
            typeof(CrossoverPanel),
            new PropertyMetadata()
        );

        /// <summary>
        /// Replaced with a new collection each time InitializeCrossoverTypesCollection runs rather
        /// than edited in place, so anything bound to it sees a new instance after each rebuild.
        /// </summary>
        public ObservableCollection<CrossoverTypeItem> CrossoverTypesCollection
        {
            get { return (ObservableCollection<CrossoverTypeItem>)GetValue(CrossoverTypesCollectionProperty); }
            set { SetValue(CrossoverTypesCollectionProperty, value); }
        }
        ///////////////////////////////////////////////////////////

        ///////////////////////////////////////////////////////////
        // COLLECTION DE NOMBRES DE CROSSOVER
        ///////////////////////////////////////////////////////////
        public static readonly DependencyProperty CrossoverNamesCollectionProperty =
        DependencyProperty.Register
        (
            "CrossoverNamesCollection",
            typeof(ObservableCollection<CrossoverNameItem>),
            typeof(CrossoverPanel),
            new FrameworkPropertyMetadata()
        );

        /// <summary>
        /// Filled by InitializeCrossoverNamesCollection from the copy's name mask, with None
        /// entries skipped. TypeChanged takes its first entry as the default name when a filtering
        /// type has no name yet.
        /// </summary>
        public ObservableCollection<CrossoverNameItem> CrossoverNamesCollection
        {
            get { return (ObservableCollection<CrossoverNameItem>)GetValue(CrossoverNamesCollectionProperty); }
            set { SetValue(CrossoverNamesCollectionProperty, value); }
        }
        ///////////////////////////////////////////////////////////

        ///////////////////////////////////////////////////////////
        // COLLECTION DE ORDENES DE CORTE SUPERIOR
        ///////////////////////////////////////////////////////////
        public static readonly DependencyProperty CrossoverHighPassOrdersCollectionProperty =
        DependencyProperty.Register
        (
            "CrossoverHighPassOrdersCollection",
            typeof(ObservableCollection<CrossoverOrderItem>),
            typeof(CrossoverPanel),
            new FrameworkPropertyMetadata()
        );

        /// <summary>
        /// One item per slope that GetAvailableSlopeListByName returns for the copy's current name.
        /// Item i stores i as its order byte, so SetSlopes can index the list directly with
        /// Crossover.HighPassOrder.
        /// </summary>
        public ObservableCollection<CrossoverOrderItem> CrossoverHighPassOrdersCollection
        {
            get { return (ObservableCollection<CrossoverOrderItem>)GetValue(CrossoverHighPassOrdersCollectionProperty); }
            set { SetValue(CrossoverHighPassOrdersCollectionProperty, value); }
        }
        ///////////////////////////////////////////////////////////

        ///////////////////////////////////////////////////////////
        // COLLECTION DE ORDENES DE CORTE INFERIOR
        ///////////////////////////////////////////////////////////
        public static readonly DependencyProperty CrossoverLowPassOrdersCollectionProperty =
        DependencyProperty.Register
        (
            "CrossoverLowPassOrdersCollection",
            typeof(ObservableCollection<CrossoverOrderItem>),
            typeof(CrossoverPanel),
            new FrameworkPropertyMetadata()
        );

        /// <summary>
        /// Built the same way as the high-pass list, but from the number of low-pass sections. It
        /// is indexed by Crossover.LowPassOrder in SetSlopes.
        /// </summary>
        public ObservableCollection<CrossoverOrderItem> CrossoverLowPassOrdersCollection
        {
            get { return (ObservableCollection<CrossoverOrderItem>)GetValue(CrossoverLowPassOrdersCollectionProperty); }
            set { SetValue(CrossoverLowPassOrdersCollectionProperty, value); }
        }
        ///////////////////////////////////////////////////////////

        ///////////////////////////////////////////////////////////
        // CROSSOVER
        ///////////////////////////////////////////////////////////
        public static readonly DependencyProperty CrossoverProperty =
        DependencyProperty.Register
        (
            "Crossover",
            typeof(CCrossover),
            typeof(CrossoverPanel),
            new FrameworkPropertyMetadata
            (
                null,
                FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnCrossoverChanged),
                null,
                false,
                System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            )
        );

        /// <summary>
        /// The live crossover. Within this control it is changed only in ApplyChanges, which copies
        /// the edited CrossoverCopy into it, or sets its phase, and then recomputes it.
        /// </summary>
        public CCrossover Crossover
        {
            get { return (CCrossover)GetValue(CrossoverProperty); }
            set { SetValue(CrossoverProperty, value); }
        }

        /// <summary>
        /// When Crossover is cleared, the content panel is hidden. When it is set, the panel is
        /// shown and two independent clones are made: one to edit and one to serve as the
        /// before-state for DataChanged. SamplingFrequency is assigned explicitly onto each clone
        /// after cloning.
        /// </summary>
        private static void OnCrossoverChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CrossoverPanel crossoverPanel = d as CrossoverPanel;
            if (crossoverPanel.Crossover == null)
            {
                if (crossoverPanel.PART_ContentPanel != null)
                    crossoverPanel.PART_ContentPanel.Visibility = Visibility.Hidden;
            }
            else
            {
                if (crossoverPanel.PART_ContentPanel != null)
                    crossoverPanel.PART_ContentPanel.Visibility = Visibility.Visible;
                // Assigning the copy runs OnCrossoverCopyChanged at once, because a fresh clone is
                // always a new reference. The lists and layout are therefore rebuilt before
                // SamplingFrequency is copied onto the copy on the next line.
                crossoverPanel.CrossoverCopy = (CCrossover)crossoverPanel.Crossover.Clone();
                crossoverPanel.CrossoverCopy.SamplingFrequency = crossoverPanel.Crossover.SamplingFrequency;

                // Guardamos el crossover previo
                crossoverPanel.prevCrossover = (CCrossover)crossoverPanel.Crossover.Clone();
                crossoverPanel.prevCrossover.SamplingFrequency = crossoverPanel.Crossover.SamplingFrequency;

            }
            // Runs in both branches, so the export button and the frequency limits follow the new
            // value, including null.
            crossoverPanel.DrawControl();
        }
		// Copia del Crossover Actual
        ///////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////
        // CROSSOVER COPY
        ///////////////////////////////////////////////////////////
        public static readonly DependencyProperty CrossoverCopyProperty =
        DependencyProperty.Register
        (
            "CrossoverCopy",
            typeof(CCrossover),
            typeof(CrossoverPanel),
            new FrameworkPropertyMetadata
            (
                null,
                FrameworkPropertyMetadataOptions.None,
                new PropertyChangedCallback(OnCrossoverCopyChanged),
                null,
                false,
                System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            )
        );

        /// <summary>
        /// The CLR setter raises isDataUpdating around SetValue, so selection changes made while
        /// the lists are rebuilt do not reach ApplyChanges. A binding that writes the dependency
        /// property calls SetValue directly and skips this wrapper, so the flag is not raised in
        /// that case.
        /// </summary>
        public CCrossover CrossoverCopy
        {
            get { return (CCrossover)GetValue(CrossoverCopyProperty); }
            set 
			{
				isDataUpdating = true;
				SetValue(CrossoverCopyProperty, value); 
				isDataUpdating = false;
			}
        }

        /// <summary>
        /// The event args are not read. This lets OnApplyTemplate call the method directly with
        /// empty args. Both remembered slopes are reset to 0, so SetSlopes takes the previous
        /// slopes from the lists as they stand. If a saved order index falls outside its list, that
        /// side's slope stays 0.
        /// </summary>
        public static void OnCrossoverCopyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CrossoverPanel).prevLowPassOrderSlope = 0.0f;
            (d as CrossoverPanel).prevHighPassOrderSlope = 0.0f;

            CrossoverPanel crossoverPanel = d as CrossoverPanel;
            // The type list is rebuilt before the part check. Before the template is applied, this
            // leaves an empty list and returns.
            crossoverPanel.InitializeCrossoverTypesCollection();
            // Before OnApplyTemplate the parts are null; OnApplyTemplate repeats this call once
            // they exist.
            if (crossoverPanel.PART_CrossoverType == null)
                return;
            // When this runs through the CrossoverCopy setter or OnApplyTemplate, isDataUpdating
            // is already true. The type and name handlers then ignore these index changes instead
            // of applying them as user edits.
            crossoverPanel.PART_CrossoverType.SelectedIndex = 0;
            // The name list is built only after a type has been selected. Index 0 is then selected
            // from the list just rebuilt.
            crossoverPanel.InitializeCrossoverNamesCollection();
            crossoverPanel.PART_CrossoverName.SelectedIndex = 0;
            // SetLayout sets visibility for the copy's type first. SetSlopes then rebuilds the
            // order lists for the copy's name and restores the order selections.
            crossoverPanel.SetLayout();
            crossoverPanel.SetSlopes();
        }
        ///////////////////////////////////////////////////////////

        ///////////////////////////////////////////////////////////
        // OUTPUT CHANNELS
        ///////////////////////////////////////////////////////////
        public static readonly DependencyProperty OutputChannelsProperty =
        DependencyProperty.Register
        (
            "OutputChannels",
            typeof(COutputChannel[]),
            typeof(CrossoverPanel),
            new FrameworkPropertyMetadata
            (
                new PropertyChangedCallback(OnOutputChannelsChanged)
            )
        );

        /// <summary>
        /// DrawControl matches these channels by Key against Crossover.OutputChannelRef, both to
        /// find this crossover's output and to decide whether export is possible. Assigning a new
        /// array redraws the control.
        /// </summary>
        public COutputChannel[] OutputChannels
        {
            get { return (COutputChannel[])GetValue(OutputChannelsProperty); }
            set { SetValue(OutputChannelsProperty, value); }
        }

        private static void OnOutputChannelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CrossoverPanel crossoverPanel = d as CrossoverPanel;
            // The property callback runs only when a new array is assigned. Changes inside the
            // same array need Refresh.
            crossoverPanel.DrawControl();
        }
        ///////////////////////////////////////////////////////////

        ///////////////////////////////////////////////////////////
        // LANGUAGE PACK
        ///////////////////////////////////////////////////////////
        private ILanguagePack languagePack;

        /// <summary>
        /// This is a plain CLR property, not a dependency property, so it cannot be the target of a
        /// binding. Setting it reapplies the title and the tooltips. The display names of type
        /// items are read only when the type list is rebuilt.
        /// </summary>
        public ILanguagePack LanguagePack
        {
            get { return languagePack; }
            set
            {
                languagePack = value;
                SetStrings();
            }
        }
        ///////////////////////////////////////////////////////////
        ///////////////////////////////////////////////////////////
        // LINK 
        ///////////////////////////////////////////////////////////
        public static readonly DependencyProperty OutputChannelLinkProperty =
        DependencyProperty.Register
        (
            "OutputChannelLink",
            typeof(byte),
            typeof(CrossoverPanel),
            new PropertyMetadata
            (
                CCrossover.LINK_STEREO_AND_SURROUND,
                new PropertyChangedCallback(OnLinkChanged)
            )
        );

        /// <summary>
        /// Defaults to LINK_STEREO_AND_SURROUND. Any value other than LINK_NONE makes
        /// SendCrossoverCommand also raise OutputChannelLinkCrossoverChanged after each applied
        /// edit.
        /// </summary>
        public byte OutputChannelLink
        {
            get { return (byte)GetValue(OutputChannelLinkProperty); }
            set { SetValue(OutputChannelLinkProperty, value); }
        }

        private static void OnLinkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            switch ((d as CrossoverPanel).OutputChannelLink)
            {
                case CCrossover.LINK_NONE:
                    break;
                case CCrossover.LINK_STEREO:
                    break;
                case CCrossover.LINK_SURROUND:
                    break;
                case CCrossover.LINK_STEREO_AND_SURROUND:
                    break;
            }
        }
        ///////////////////////////////////////////////////////////

        ///////////////////////////////////////////////////////////
        // COLLECTION DE LINKS DE LAS SALIDAS
        ///////////////////////////////////////////////////////////
        public static readonly DependencyProperty OutputChannelLinkCollectionProperty =
        DependencyProperty.Register
        (
            "OutputChannelLinkCollection",
            typeof(ObservableCollection<OutputChannelLinkItem>),
            typeof(CrossoverPanel),
            new PropertyMetadata()
        );

        /// <summary>
        /// Filled once in the constructor with one item per link constant. SetToolTips later gives
        /// each item its tooltip text.
        /// </summary>
        public ObservableCollection<OutputChannelLinkItem> OutputChannelLinkCollection
        {
            get { return (ObservableCollection<OutputChannelLinkItem>)GetValue(OutputChannelLinkCollectionProperty); }
            set { SetValue(OutputChannelLinkCollectionProperty, value); }
        }
        ///////////////////////////////////////////////////////////

        #endregion

        #region Public Properties

        ///////////////////////////////////////////////////////////
        // COMMANDS
        ///////////////////////////////////////////////////////////
        public RelayCommand<CommandArgsCrossover> CrossoverChangedCommand { get; set; }
        ///////////////////////////////////////////////////////////

        ///////////////////////////////////////////////////////////
        // EVENTS
        ///////////////////////////////////////////////////////////
        public event DataChangedEventHandler DataChanged;
        /// <summary>
        /// TaskStarting and TaskEnding bracket every run of ApplyChanges. They are raised before
        /// any data is written and after the command has been sent.
        /// </summary>
        public event EventHandler TaskStarting;
        public event EventHandler TaskEnding;

        /// <summary>
        /// Passed as the second argument of HelpClicked when the help button is clicked.
        /// </summary>
        public HelpId HelpId { get; set; }
        #endregion

		/// <summary>
		/// Raised only when OutputChannelLink is not LINK_NONE, after the command has been sent.
		/// Its before-state argument is null and its after-state is the live Crossover.
		/// </summary>
		public event DataChangedEventHandler OutputChannelLinkCrossoverChanged;
		/// <summary>
		/// Raised by the export button's click handler. The panel does no exporting of its own.
		/// </summary>
		public event EventHandler ExportClicked;
        public event HelpRequestEventHandler HelpClicked;

        /// <summary>
        /// Points DefaultStyleKey at this type, so WPF looks for the control's template in the
        /// theme style defined for CrossoverPanel.
        /// </summary>
        static CrossoverPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata
            (
                typeof(CrossoverPanel), 
                new FrameworkPropertyMetadata(typeof(CrossoverPanel))
            );
        }

        /// <summary>
        /// The link items start with empty text. SetToolTips fills in their tooltips once a
        /// language pack is set.
        /// </summary>
        public CrossoverPanel()
            : base()
        {
            //Inicializamos la lista de canales enlace
            OutputChannelLinkCollection = new ObservableCollection<OutputChannelLinkItem>();
            OutputChannelLinkCollection.Add(new OutputChannelLinkItem(CCrossover.LINK_NONE, string.Empty));
            OutputChannelLinkCollection.Add(new OutputChannelLinkItem(CCrossover.LINK_STEREO, string.Empty));
            OutputChannelLinkCollection.Add(new OutputChannelLinkItem(CCrossover.LINK_SURROUND, string.Empty));
            OutputChannelLinkCollection.Add(new OutputChannelLinkItem(CCrossover.LINK_STEREO_AND_SURROUND, string.Empty));
        }

        #region Private Methods
        ///////////////////////////////////////////////////////////
        // MÉTODOS DE INICIALIZACIÓN DE COLLECIONES
        ///////////////////////////////////////////////////////////
        private void InitializeCrossoverTypesCollection()
        {
            // After this method, the list is empty whenever the template has not been applied yet,
            // there is no copy, or the copy has no type mask.
            CrossoverTypesCollection = new ObservableCollection<CrossoverTypeItem>();

			if (PART_ContentPanel == null)
				return;

            // With nothing to edit, the content panel is collapsed and export is disabled.
            // Collapsed also removes the panel from the layout, whereas OnCrossoverChanged uses
            // Hidden.
            if ((CrossoverCopy == null) || (CrossoverCopy.TypeMaskCollection == null))
            {
                PART_ContentPanel.Visibility = Visibility.Collapsed;
                PART_ExportButton.IsEnabled = false;
                return;
            }
            PART_ContentPanel.Visibility = Visibility.Visible;
            PART_ExportButton.IsEnabled = true;
            // Each mask entry that equals Flat, HighPass, LowPass or BandPass adds one item, with
            // text from the language pack. Any other value is skipped, and the items keep the
            // mask's order. For example, a mask of HighPass, Flat gives two items in that order.
            for (int i = 0; i < CrossoverCopy.TypeMaskCollection.Length; i++)
            {
                switch (CrossoverCopy.TypeMaskCollection[i])
                {
                    case (byte)CCrossover.CrossoverTypes.Flat:
                        CrossoverTypesCollection.Add
                        (
                            new CrossoverTypeItem
                            (
                                CrossoverCopy.TypeMaskCollection[i],
                                CultureManager.GetString(LanguagePack, "100.21")
                            )
                        );
                        break;
                    case (byte)CCrossover.CrossoverTypes.HighPass:
                        CrossoverTypesCollection.Add
                        (
                            new CrossoverTypeItem
                            (
                                CrossoverCopy.TypeMaskCollection[i],
                                CultureManager.GetString(LanguagePack, "100.22")
                            )
                        );
                        break;
                    case (byte)CCrossover.CrossoverTypes.LowPass:
                        CrossoverTypesCollection.Add
                        (
                            new CrossoverTypeItem
                            (
                                CrossoverCopy.TypeMaskCollection[i],
                                CultureManager.GetString(LanguagePack, "100.23")
                            )
                        );
                        break;
                    case (byte)CCrossover.CrossoverTypes.BandPass:
                        CrossoverTypesCollection.Add
                        (
                            new CrossoverTypeItem
                            (
                                CrossoverCopy.TypeMaskCollection[i],
                                CultureManager.GetString(LanguagePack, "100.24")
                            )
                        );
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Adds one item per name-mask entry that is not None, in mask order. Without a copy the
        /// list is left empty. Unlike the type list, it does not depend on template parts.
        /// </summary>
        private void InitializeCrossoverNamesCollection()
        {
            CrossoverNamesCollection = new ObservableCollection<CrossoverNameItem>();
            if (CrossoverCopy == null)
                return;
            for (int i = 0; i < CrossoverCopy.NameMaskCollection.Length; i++)
            {
                if (CrossoverCopy.NameMaskCollection [i] != (byte)CCrossover.CrossoverNames.None)
                {
                    CrossoverNamesCollection.Add
                    (
                        new CrossoverNameItem(CrossoverCopy.NameMaskCollection[i])
                    );
                }
            }
        }

        /// <summary>
        /// Asks the copy which slopes exist for its current name, passing the number of high-pass
        /// sections. The list index becomes the order byte, so item 0 holds the first slope
        /// returned.
        /// </summary>
        private void InitializeCrossoverHighOrdersCollection()
        {
            float[] highPassCollection = CrossoverCopy.GetAvailableSlopeListByName(CrossoverCopy.Name, (byte)CrossoverCopy.HighPassSections.Length);

            CrossoverHighPassOrdersCollection = new ObservableCollection<CrossoverOrderItem>();
            if (CrossoverCopy == null)
                return;
            for (int i = 0; i < highPassCollection.Length; i++)
            {
                CrossoverHighPassOrdersCollection.Add
                (
                    new CrossoverOrderItem((byte)i, highPassCollection[i])
                );
            }
        }

        /// <summary>
        /// Same as the high-pass builder, but passes the number of low-pass sections. This is why
        /// the two order lists can differ in length for the same name.
        /// </summary>
        private void InitializeCrossoverLowOrdersCollection()
        {
            float[] lowPassCollection = CrossoverCopy.GetAvailableSlopeListByName(CrossoverCopy.Name, (byte)CrossoverCopy.LowPassSections.Length);

            CrossoverLowPassOrdersCollection = new ObservableCollection<CrossoverOrderItem>();
            if (CrossoverCopy == null)
                return;
            for (int i = 0; i < lowPassCollection.Length; i++)
            {
                CrossoverLowPassOrdersCollection.Add
                (
                    new CrossoverOrderItem((byte)i, lowPassCollection[i])
                );
            }
        }
        ///////////////////////////////////////////////////////////

        ///////////////////////////////////////////////////////////
        // MÉTODOS DE ACTUALIZACIÓN DE ELEMENTOS DENTRO DEL CONTROL
        ///////////////////////////////////////////////////////////
        private void SetLayout()
        {
            // Shows only the controls that the copy's type uses. Reserved disables the type combo
            // and hides everything else. Otherwise the name combo is shown for every type except
            // Flat, the high-pass order, knob and text for HighPass and BandPass, and the low-pass
            // ones for LowPass and BandPass.
            if (CrossoverCopy == null)
                return;
            if (CrossoverCopy.Type == (byte)CCrossover.CrossoverTypes.Reserved)
            {
                PART_CrossoverType.IsEnabled = false;
                PART_CrossoverName.Visibility = System.Windows.Visibility.Hidden;
                PART_CrossoverHighPassOrder.Visibility = System.Windows.Visibility.Hidden;
                PART_CrossoverLowPassOrder.Visibility = System.Windows.Visibility.Hidden;
                PART_CrossoverHighPassFrequencyKnob.Visibility = System.Windows.Visibility.Hidden;
                PART_CrossoverHighPassFrequencyText.Visibility = System.Windows.Visibility.Hidden;
                PART_CrossoverLowPassFrequencyKnob.Visibility = System.Windows.Visibility.Hidden;
                PART_CrossoverLowPassFrequencyText.Visibility = System.Windows.Visibility.Hidden;
                // The phase toggle and its two labels are optional parts. They are shown or hidden
                // only when all three exist.
                if (PART_InvertPhase != null && PART_PhaseStraight != null && PART_PhaseInverted != null)
                {
                    PART_InvertPhase.Visibility = System.Windows.Visibility.Hidden;
                    PART_PhaseStraight.Visibility = System.Windows.Visibility.Hidden;
                    PART_PhaseInverted.Visibility = System.Windows.Visibility.Hidden;
                }
                return;
            }
            PART_CrossoverType.IsEnabled = true;
            // For Flat the name combo is Collapsed, not Hidden, so it gives up its space in the
            // layout.
            PART_CrossoverName.Visibility = (CrossoverCopy.Type != (byte)CCrossover.CrossoverTypes.Flat) ? Visibility.Visible : Visibility.Collapsed;
            // For example, BandPass makes both isHighPassActive and isLowPassActive true, HighPass
            // makes only the first true, and Flat makes both false, so all cutoff controls
            // collapse.
            bool isHighPassActive = (CrossoverCopy.Type == (byte)CCrossover.CrossoverTypes.HighPass) || (CrossoverCopy.Type == (byte)CCrossover.CrossoverTypes.BandPass);
            PART_CrossoverHighPassOrder.Visibility = (isHighPassActive) ? Visibility.Visible : Visibility.Collapsed;
            PART_CrossoverHighPassFrequencyKnob.Visibility = (isHighPassActive) ? Visibility.Visible : Visibility.Collapsed;
            PART_CrossoverHighPassFrequencyText.Visibility = (isHighPassActive) ? Visibility.Visible : Visibility.Collapsed;
            bool isLowPassActive = (CrossoverCopy.Type == (byte)CCrossover.CrossoverTypes.LowPass) || (CrossoverCopy.Type == (byte)CCrossover.CrossoverTypes.BandPass);
            PART_CrossoverLowPassOrder.Visibility = (isLowPassActive) ? Visibility.Visible : Visibility.Collapsed;
            PART_CrossoverLowPassFrequencyKnob.Visibility = (isLowPassActive) ? Visibility.Visible : Visibility.Collapsed;
            PART_CrossoverLowPassFrequencyText.Visibility = (isLowPassActive) ? Visibility.Visible : Visibility.Collapsed;
            // For the subwoofer extension name, both knobs are disabled and mouse-wheel input is
            // turned off on both text boxes. ApplyChanges then writes the frequencies held by
            // Crossover back into those text boxes.
            bool isSubwooferExtension = (CrossoverCopy.Name == CCrossover.NAME_SUBWOOFER_EXTENSION);
            PART_CrossoverHighPassFrequencyKnob.IsEnabled = !isSubwooferExtension;
            PART_CrossoverLowPassFrequencyKnob.IsEnabled = !isSubwooferExtension;
            PART_CrossoverHighPassFrequencyText.AllowMouseWheel = !isSubwooferExtension;
            PART_CrossoverLowPassFrequencyText.AllowMouseWheel = !isSubwooferExtension;
            if (PART_InvertPhase != null && PART_PhaseStraight != null && PART_PhaseInverted != null)
            {
                PART_InvertPhase.Visibility = System.Windows.Visibility.Visible;
                PART_PhaseStraight.Visibility = System.Windows.Visibility.Visible;
                PART_PhaseInverted.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Rebuilds both order lists for the copy's current name while trying to keep the slope
        /// that was chosen before. It reads the slope at Crossover's current order index from the
        /// old list, rebuilds the list, and selects the new item with exactly that slope, or index
        /// 0 if none matches. For example, if the old list is 6, 12, 18, 24 and LowPassOrder is 2,
        /// the slope is 18. A new list of 6, 12, 18 selects index 2, while a new list of 6, 12
        /// falls back to index 0.
        /// </summary>
        private void SetSlopes()
        {
            if (CrossoverCopy == null)
                return;

            if (CrossoverLowPassOrdersCollection == null)
                prevLowPassOrderSlope = 0.0f;
            else
            {
                // The slope must be read before the rebuild below replaces the list. If the live
                // order index is past the end of the old list, the remembered slope is left
                // unchanged, which is 0 right after OnCrossoverCopyChanged.
                if (CrossoverLowPassOrdersCollection.Count > Crossover.LowPassOrder)
                prevLowPassOrderSlope = CrossoverLowPassOrdersCollection[Crossover.LowPassOrder].ItemSlope;
            }

            InitializeCrossoverLowOrdersCollection();

            // Order selections are restored only for types that filter. For Flat and Reserved the
            // order combos are not touched.
            if (CrossoverCopy.Type != (byte)CCrossover.CrossoverTypes.Reserved && CrossoverCopy.Type != (byte)CCrossover.CrossoverTypes.Flat)
            {
                // Clearing the selection first lets the null test below detect that no item
                // matched the remembered slope.
                PART_CrossoverLowPassOrder.SelectedItem = null;
                for (int i = 0; i < CrossoverLowPassOrdersCollection.Count; i++)
                {
                    // The comparison is exact float equality, so a slope counts as matching only
                    // if the same value appears in the new list.
                    if (CrossoverLowPassOrdersCollection [i].ItemSlope == prevLowPassOrderSlope)
                    {
                        PART_CrossoverLowPassOrder.SelectedIndex = i;
                        break;
                    }
                }
                if (PART_CrossoverLowPassOrder.SelectedItem == null)
                    PART_CrossoverLowPassOrder.SelectedIndex = 0;
            }

            // The high-pass side goes through the same steps: read the slope from the old list at
            // Crossover.HighPassOrder, rebuild, reselect by slope, and fall back to index 0.
            if (CrossoverHighPassOrdersCollection == null)
                prevHighPassOrderSlope = 0.0f;
            else
            {
                if (CrossoverHighPassOrdersCollection.Count > Crossover.HighPassOrder)
                    prevHighPassOrderSlope = CrossoverHighPassOrdersCollection[Crossover.HighPassOrder].ItemSlope;

            }

            InitializeCrossoverHighOrdersCollection();

            if (CrossoverCopy.Type != (byte)CCrossover.CrossoverTypes.Reserved && CrossoverCopy.Type != (byte)CCrossover.CrossoverTypes.Flat)
            {
                PART_CrossoverHighPassOrder.SelectedItem = null;
                for (int i = 0; i < CrossoverHighPassOrdersCollection.Count; i++)
                {
                    if (CrossoverHighPassOrdersCollection[i].ItemSlope == prevHighPassOrderSlope)
                    {
                        PART_CrossoverHighPassOrder.SelectedIndex = i;
                        break;
                    }
                }
                if (PART_CrossoverHighPassOrder.SelectedItem == null)
                    PART_CrossoverHighPassOrder.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Recomputes the two validity flags that IsConsistentData reads. Flat counts both sides as
        /// valid. For any other type, a side is valid only when its order combo has a selection
        /// whose slope appears in that side's current list.
        /// </summary>
        private void EvaluateSlopes()
        {
            if (CrossoverCopy == null)
                return;
            if (CrossoverCopy.Type == (byte)CCrossover.CrossoverTypes.Flat)
                isLowPassOrderValid = true;
            else
            {
                isLowPassOrderValid = false;
                if (PART_CrossoverLowPassOrder.SelectedItem != null)
                {
                    for (int i = 0; i < CrossoverLowPassOrdersCollection.Count; i++)
                    {
                        // The selected item is cast to CrossoverOrderItem, so the order combos
                        // must hold items of that type.
                        if (CrossoverLowPassOrdersCollection[i].ItemSlope == ((CrossoverOrderItem)PART_CrossoverLowPassOrder.SelectedItem).ItemSlope)
                        {
                            isLowPassOrderValid = true;
                            break;
                        }
                    }
                }
            }
            if (CrossoverCopy.Type == (byte)CCrossover.CrossoverTypes.Flat)
                isHighPassOrderValid = true;
            else
            {
                isHighPassOrderValid = false;
                if (PART_CrossoverHighPassOrder.SelectedItem != null)
                {
                    for (int i = 0; i < CrossoverHighPassOrdersCollection.Count; i++)
                    {
                        if (CrossoverHighPassOrdersCollection[i].ItemSlope == ((CrossoverOrderItem)PART_CrossoverHighPassOrder.SelectedItem).ItemSlope)
                        {
                            isHighPassOrderValid = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A filtering type needs a name. If the copy still has None, the first entry of the name
        /// list is taken, and NameChanged rebuilds the slopes for it. Layout is reapplied in both
        /// cases, so SetLayout runs twice when a name is filled in.
        /// </summary>
        private void TypeChanged()
        {
            if (CrossoverCopy.Type != (byte)CCrossover.CrossoverTypes.Flat && CrossoverCopy.Name == (byte)CCrossover.CrossoverNames.None)
            {
                CrossoverCopy.Name = CrossoverNamesCollection[0].ItemValue;
                NameChanged();
            }
            SetLayout();
        }

        /// <summary>
        /// Layout comes first, then slopes. The available slopes depend on the copy's name through
        /// GetAvailableSlopeListByName.
        /// </summary>
        private void NameChanged()
        {
            SetLayout();
            SetSlopes();
        }
        ///////////////////////////////////////////////////////////

        ///////////////////////////////////////////////////////////
        // MÉTODOS DE ASIGNACIÓN DE CADENAS DE TEXTO
        ///////////////////////////////////////////////////////////
        private void SetStrings()
        {
            // Without a language pack nothing is changed, and Title keeps its previous text.
            if (LanguagePack == null)
                return;
            Title = CultureManager.GetString(LanguagePack, "2.1");
            SetToolTips();
		}

        /// <summary>
        /// Parts are checked because this also runs from the LanguagePack setter, which can happen
        /// before the template is applied. Type items get the same language keys as their display
        /// names, so each type's tooltip repeats its name.
        /// </summary>
        private void SetToolTips()
        {
			if (PART_ExportButton != null)
	            PART_ExportButton.ToolTip = CultureManager.GetString(LanguagePack, "100.11");
			if (PART_HelpButton != null)
                PART_HelpButton.ToolTip = CultureManager.GetString(LanguagePack, "100.12");

            // Only items already in the type list get a tooltip. A list rebuilt later has no
            // tooltip text until this method runs again.
            if (CrossoverTypesCollection != null)
            {
                for (int i = 0; i < CrossoverTypesCollection.Count; i++)
                {
                    switch (CrossoverTypesCollection[i].ItemValue)
                    {
                        case (byte)CCrossover.CrossoverTypes.Flat:
                            CrossoverTypesCollection[i].ToolTipText = CultureManager.GetString(LanguagePack, "100.21");
                            break;
                        case (byte)CCrossover.CrossoverTypes.HighPass:
                            CrossoverTypesCollection[i].ToolTipText = CultureManager.GetString(LanguagePack, "100.22");
                            break;
                        case (byte)CCrossover.CrossoverTypes.LowPass:
                            CrossoverTypesCollection[i].ToolTipText = CultureManager.GetString(LanguagePack, "100.23");
                            break;
                        case (byte)CCrossover.CrossoverTypes.BandPass:
                            CrossoverTypesCollection[i].ToolTipText = CultureManager.GetString(LanguagePack, "100.24");
                            break;
                        default:
                            break;
                    }
                }
            }
    
            // Each link item's tooltip is chosen by its ItemValue. Values that match no case keep
            // the tooltip they had.
            if (OutputChannelLinkCollection != null)
            {
                for (int i = 0; i < OutputChannelLinkCollection.Count; i++)
                {
                    switch (OutputChannelLinkCollection[i].ItemValue)
                    {
                        case CCrossover.LINK_NONE:
                            OutputChannelLinkCollection[i].ToolTipText = CultureManager.GetString(LanguagePack, "100.90");
                            break;
                        case CCrossover.LINK_STEREO:
                            OutputChannelLinkCollection[i].ToolTipText = CultureManager.GetString(LanguagePack, "100.91");
                            break;
                        case CCrossover.LINK_SURROUND:
                            OutputChannelLinkCollection[i].ToolTipText = CultureManager.GetString(LanguagePack, "100.92");
                            break;
                        case CCrossover.LINK_STEREO_AND_SURROUND:
                            OutputChannelLinkCollection[i].ToolTipText = CultureManager.GetString(LanguagePack, "100.93");
                            break;
                        case 9:
                            OutputChannelLinkCollection[i].ToolTipText = CultureManager.GetString(LanguagePack, "100.99");
                            break;
                        default:
                            break;
                    }
                }
            }
           
           }
        ///////////////////////////////////////////////////////////
        // MÉTODOS DE ACTUALIZACIÓN DE CONTROL 
        ///////////////////////////////////////////////////////////
        private void DrawControl()
        {
			// Does two things. It enables export only if some output remains after excluding this
			// crossover's own output, always-disabled outputs and bridge partners. When both
			// Crossover and OutputChannels are set, it also sets the frequency range of the knobs
			// and text boxes from the hardware cutoffs of this crossover's output, then pushes the
			// copy's frequencies into the knobs.
			if (PART_ExportButton != null)
			{
	            if ((Crossover == null) || (OutputChannels == null))
	                PART_ExportButton.IsEnabled = false;
	            else
	            {
	                // Reserved disables export and returns from the whole method, which also skips
	                // the frequency-limit update below.
	                if (CrossoverCopy.Type == (byte)CCrossover.CrossoverTypes.Reserved)
	                {
	                    PART_ExportButton.IsEnabled = false;
	                    return;
	                }
	                // Collects the keys that cannot be export targets: the crossover's own output,
	                // outputs marked always disabled, and the key stored in BridgeConfiguration of
	                // each output whose Bridge is on. A key can be added twice, which does not
	                // change the count below.
	                List<int> outputKeyDeactivatedsList = new List<int>();
	                for (int i = 0; i < OutputChannels.Length; i++)
	                {
	                    if (OutputChannels[i].Key == Crossover.OutputChannelRef)
	                        outputKeyDeactivatedsList.Add(OutputChannels[i].Key);
	                    else if (OutputChannels[i].IsEnabled == COutputChannel.OUTPUTCHANNEL_ALWAYS_DISABLED)
	                        outputKeyDeactivatedsList.Add(OutputChannels[i].Key);
	                    if (OutputChannels[i].BridgeConfiguration != 0
	                        && OutputChannels[i].Bridge == COutputChannel.BRIDGE_ON)
	                    {
	                        outputKeyDeactivatedsList.Add(OutputChannels[i].BridgeConfiguration);
	                    }
	                }
	                byte outputUnblockeds = 0;
	                // For example, with outputs 1 to 4, this crossover on output 1, and output 2
	                // bridged with BridgeConfiguration 3, the excluded keys are 1 and 3. That
	                // leaves two outputs and enables export.
	                for (int i = 0; i < OutputChannels.Length; i++)
	                {
	                    if (!outputKeyDeactivatedsList.Contains(OutputChannels[i].Key))
	                        outputUnblockeds++;
	                }
	
	                if (outputUnblockeds > 0)
	                    PART_ExportButton.IsEnabled = true;
	                else
	                    PART_ExportButton.IsEnabled = false;
	            }
			}

            if ((Crossover != null) && (OutputChannels != null))
            {
                try
                {
                    // Obtenemos el extracto de la salida
                    float lowerHardwareCutoffFrequency;
                    float highestHardwareCutoffFrequency;
                    // Array.Find returns the element type's default value when no output has the
                    // referenced key. Any exception from this lookup or the helper goes to the
                    // catch below, which applies the default range.
                    Extensions.COutputChannelExtension.GetInfoOutputChannelCutFrequency
                    (
                        Array.Find
                        (
                            OutputChannels,
                            o => o.Key == Crossover.OutputChannelRef
                        ),
                        out lowerHardwareCutoffFrequency,
                        out highestHardwareCutoffFrequency
                    );

                    // A hardware cutoff is used only when it is positive and below half the
                    // sampling rate. For example, if GetSamplingFrequencyHz gives 48000, the bound
                    // is 24000: a lower cutoff of 20 is used, while 0 or 30000 falls back to
                    // MIN_FREQUENCY.
                    if (lowerHardwareCutoffFrequency > 0 && lowerHardwareCutoffFrequency < (CDevice.GetSamplingFrequencyHz(Crossover.SamplingFrequency) / 2))
                        SetControlsMinValue(lowerHardwareCutoffFrequency);
                    else
                        SetControlsMinValue(MainWindow.MIN_FREQUENCY);

                    // The upper limit follows the same rule and falls back to MAX_FREQUENCY when
                    // the cutoff is not positive or not below half the sampling rate.
                    if (highestHardwareCutoffFrequency > 0 && highestHardwareCutoffFrequency < (CDevice.GetSamplingFrequencyHz(Crossover.SamplingFrequency) / 2))
                        SetControlsMaxValue(highestHardwareCutoffFrequency);
                    else
                        SetControlsMaxValue(MainWindow.MAX_FREQUENCY);

                }
                catch
                {
                    // If anything fails, both knobs and both text boxes get the full default
                    // range.
                    SetControlsMinValue(MainWindow.MIN_FREQUENCY);
                    SetControlsMaxValue(MainWindow.MAX_FREQUENCY);
                }
                // After the limits are set, the knob values are copied from the copy's
                // frequencies. The text boxes are not given values here.
                if (CrossoverCopy != null)
                {
                    if (PART_CrossoverHighPassFrequencyKnob != null)
                        PART_CrossoverHighPassFrequencyKnob.Value = CrossoverCopy.HighPassFrequency;
                    if (PART_CrossoverLowPassFrequencyKnob != null)
                        PART_CrossoverLowPassFrequencyKnob.Value = CrossoverCopy.LowPassFrequency;
                }
            }
        }
        /// <summary>
        /// One minimum is applied to both the high- and low-pass knobs and text boxes, so both
        /// sides always share a range. Absent parts are skipped.
        /// </summary>
        private void SetControlsMinValue(double lowerHardwareCutoffFrequency)
        {
            if (PART_CrossoverHighPassFrequencyKnob != null)
                PART_CrossoverHighPassFrequencyKnob.MinValue = lowerHardwareCutoffFrequency;
            if (PART_CrossoverHighPassFrequencyText != null)
                PART_CrossoverHighPassFrequencyText.Minimum = lowerHardwareCutoffFrequency;
            if (PART_CrossoverLowPassFrequencyKnob != null)
                PART_CrossoverLowPassFrequencyKnob.MinValue = lowerHardwareCutoffFrequency;
            if (PART_CrossoverLowPassFrequencyText != null)
                PART_CrossoverLowPassFrequencyText.Minimum = lowerHardwareCutoffFrequency;
        }
        /// <summary>
        /// Counterpart of SetControlsMinValue for the maximum, with the same skipping of absent
        /// parts.
        /// </summary>
        private void SetControlsMaxValue(double highestHardwareCutoffFrequency)
        {
            if (PART_CrossoverHighPassFrequencyKnob != null)
                PART_CrossoverHighPassFrequencyKnob.MaxValue = highestHardwareCutoffFrequency;
            if (PART_CrossoverHighPassFrequencyText != null)
                PART_CrossoverHighPassFrequencyText.Maximum = highestHardwareCutoffFrequency;
            if (PART_CrossoverLowPassFrequencyKnob != null)
                PART_CrossoverLowPassFrequencyKnob.MaxValue = highestHardwareCutoffFrequency;
            if (PART_CrossoverLowPassFrequencyText != null)
                PART_CrossoverLowPassFrequencyText.Maximum = highestHardwareCutoffFrequency;
        }
        /// <summary>
        /// The property callbacks run only when a new value is assigned. Call this after changing
        /// the contents of Crossover or OutputChannels in place.
        /// </summary>
        public void Refresh()
        {
            DrawControl();
        }
        #endregion

        #region Overridden Methd
        ///////////////////////////////////////////////////////////
        // MÉTODOS DE FORMULARIO
        ///////////////////////////////////////////////////////////
        public override void OnApplyTemplate()
        {
            // Finds each named part and attaches its handler. A part missing from the template
            // stays null, and the code that uses it checks for that.
            base.OnApplyTemplate();
            ///////////////////////////////////////////////////////////
            // COMBO BOX DE TIPO
            ///////////////////////////////////////////////////////////
            PART_CrossoverType = Template.FindName("PART_CrossoverType", this) as ComboBox;
            if (PART_CrossoverType != null)
                PART_CrossoverType.SelectionChanged += new SelectionChangedEventHandler(PART_CrossoverType_SelectionChanged);
            ///////////////////////////////////////////////////////////

            ///////////////////////////////////////////////////////////
            // COMBO BOX DE NOMBRES
            ///////////////////////////////////////////////////////////
            PART_CrossoverName = Template.FindName("PART_CrossoverName", this) as ComboBox;
            if (PART_CrossoverName != null)
                PART_CrossoverName.SelectionChanged += new SelectionChangedEventHandler(PART_CrossoverName_SelectionChanged);
            ///////////////////////////////////////////////////////////

            // COMBO BOX ORDEN DE CORTE SUPERIOR
            ///////////////////////////////////////////////////////////
            PART_CrossoverHighPassOrder = Template.FindName("PART_CrossoverHighPassOrder", this) as ComboBox;
            if (PART_CrossoverHighPassOrder != null)
                PART_CrossoverHighPassOrder.SelectionChanged += new SelectionChangedEventHandler(PART_CrossoverHighPassOrder_SelectionChanged);
            ///////////////////////////////////////////////////////////

            ///////////////////////////////////////////////////////////
            // COMBO BOX ORDEN DE CORTE INFERIOR
            ///////////////////////////////////////////////////////////

            PART_CrossoverLowPassOrder = Template.FindName("PART_CrossoverLowPassOrder", this) as ComboBox;
            if (PART_CrossoverLowPassOrder != null)
                PART_CrossoverLowPassOrder.SelectionChanged += new SelectionChangedEventHandler(PART_CrossoverLowPassOrder_SelectionChanged);
            ///////////////////////////////////////////////////////////

            ///////////////////////////////////////////////////////////
            // MANDO DE FRECUENCIA DE CORTE SUPERIOR
            ///////////////////////////////////////////////////////////
            PART_CrossoverHighPassFrequencyKnob = Template.FindName("PART_CrossoverHighPassFrequencyKnob", this) as FlatKnob;
            ///////////////////////////////////////////////////////////

            ///////////////////////////////////////////////////////////
            // MANDO DE FRECUENCIA DE CORTE INFERIOR
			///////////////////////////////////////////////////////////
            PART_CrossoverLowPassFrequencyKnob = Template.FindName("PART_CrossoverLowPassFrequencyKnob", this) as FlatKnob;
            ///////////////////////////////////////////////////////////

            ///////////////////////////////////////////////////////////
            // CAJA DE TEXTO DE FRECUENCIA DE CORTE SUPERIOR
            ///////////////////////////////////////////////////////////
            PART_CrossoverHighPassFrequencyText = Template.FindName("PART_CrossoverHighPassFrequencyText", this) as NumericTextBox;
            // The text boxes' ValueChanged events drive edits from here. No change handler is
            // attached to the knobs.
            if (PART_CrossoverHighPassFrequencyText != null)
                PART_CrossoverHighPassFrequencyText.ValueChanged += new NumericTextBox.NumericValueChangedEventHandler(OnCrossoverHighPassFrequency_ValuesChanged);
            ///////////////////////////////////////////////////////////

            ///////////////////////////////////////////////////////////
            // CAJA DE TEXTO DE FRECUENCIA DE CORTE INFERIOR
            ///////////////////////////////////////////////////////////
            PART_CrossoverLowPassFrequencyText = Template.FindName("PART_CrossoverLowPassFrequencyText", this) as NumericTextBox;
            if (PART_CrossoverLowPassFrequencyText != null)
                PART_CrossoverLowPassFrequencyText.ValueChanged += new NumericTextBox.NumericValueChangedEventHandler(OnCrossoverLowPassFrequency_ValuesChanged);
            ///////////////////////////////////////////////////////////

            ///////////////////////////////////////////////////////////
            // COMBO BOX DE SALIDAS ENLACES
            ///////////////////////////////////////////////////////////
            PART_LinkComboBox = Template.FindName("PART_LinkComboBox", this) as ComboBox;
            // ShowOnDisabled lets the tooltip appear while the control is disabled.
            if (PART_LinkComboBox != null) ToolTipService.SetShowOnDisabled(PART_LinkComboBox, true);
            ///////////////////////////////////////////////////////////

            ///////////////////////////////////////////////////////////
            // BOTÓN DE EXPORTACION 			
			///////////////////////////////////////////////////////////
            PART_ExportButton = Template.FindName("PART_ExportButton", this) as Button;
            if (PART_ExportButton != null)
            {
                // Export is often disabled by DrawControl, and its tooltip stays visible while it
                // is.
                ToolTipService.SetShowOnDisabled(PART_ExportButton, true);
				PART_ExportButton.Click += (ls, le)
				=> 
				{
					// The click handler only raises ExportClicked, with this panel as the sender.
					ExportClicked?.Invoke(this, new EventArgs());
				};
			}
            ///////////////////////////////////////////////////////////



            ///////////////////////////////////////////////////////////
            // BOTÓN TOGGLE
            ///////////////////////////////////////////////////////////
            PART_InvertPhase = Template.FindName("PART_InvertPhase", this) as ToggleButton;
            if (PART_InvertPhase != null)
            {
                // Checked and Unchecked go to one handler. ApplyChanges reads IsChecked to decide
                // which phase to write.
                PART_InvertPhase.Checked += new RoutedEventHandler(PART_InvertPhase_Changed);
                PART_InvertPhase.Unchecked += new RoutedEventHandler(PART_InvertPhase_Changed);
            }
            ///////////////////////////////////////////////////////////

            PART_PhaseStraight = Template.FindName("PART_PhaseStraight", this) as Label;
            PART_PhaseInverted = Template.FindName("PART_PhaseInverted", this) as Label;

            ///////////////////////////////////////////////////////////
            // BOTÓN HELP
            ///////////////////////////////////////////////////////////
            PART_HelpButton = Template.FindName("PART_HelpButton", this) as Button;
            if (PART_HelpButton != null)
            {
                ToolTipService.SetShowOnDisabled(PART_HelpButton, true);
                // The help button itself is passed as the sender, together with the panel's
                // HelpId.
                PART_HelpButton.Click += (ls, le) => HelpClicked?.Invoke(ls, HelpId);
            }
            ///////////////////////////////////////////////////////////

            ///////////////////////////////////////////////////////////
            // PANEL DE CONTENIDOS
            ///////////////////////////////////////////////////////////
            PART_ContentPanel = Template.FindName("PART_ContentPanel", this) as StackPanel;
            // The panel is hidden or shown to match Crossover, because OnCrossoverChanged could
            // not reach the panel if Crossover was set before the template existed.
            if (PART_ContentPanel != null)
            {
                if (Crossover == null)
                    PART_ContentPanel.Visibility = System.Windows.Visibility.Hidden;
                else
                    PART_ContentPanel.Visibility = System.Windows.Visibility.Visible;
            }
            ///////////////////////////////////////////////////////////
            
            //Al crear todos estos controles, los inicializamos con sus toolsTips
            SetToolTips();
            // SetLayout returns at once when there is no copy yet.
            SetLayout();
            // A copy assigned before the template had no parts to fill, so it is laid out now.
            if (CrossoverCopy != null)
            {
                // The callback is called directly with empty args, which it does not read. The
                // flag stops its SelectedIndex changes from being applied as edits.
                isDataUpdating = true;
                OnCrossoverCopyChanged(this, new DependencyPropertyChangedEventArgs());
                isDataUpdating = false;
                // Redraws once the copy's lists and layout exist, so the export state and the
                // frequency limits reflect the parts that were just found.
                DrawControl();
            }
        }
        #endregion

        #region Private Template Parts
        /// <summary>
        /// The template parts, all null until OnApplyTemplate assigns them. The phase parts are
        /// treated as optional throughout.
        /// </summary>
        private ComboBox PART_CrossoverType = null;
        private ComboBox PART_CrossoverName = null;
        private ComboBox PART_CrossoverHighPassOrder = null;
        private ComboBox PART_CrossoverLowPassOrder = null;
        private FlatKnob PART_CrossoverHighPassFrequencyKnob = null;
        private FlatKnob PART_CrossoverLowPassFrequencyKnob = null;
        private NumericTextBox PART_CrossoverHighPassFrequencyText = null;
        private NumericTextBox PART_CrossoverLowPassFrequencyText = null;
		private Button PART_ExportButton = null;
        private ToggleButton PART_InvertPhase = null;
        private Label PART_PhaseStraight = null;
        private Label PART_PhaseInverted = null;
        private Button PART_HelpButton = null;
        private ComboBox PART_LinkComboBox = null;

        private StackPanel PART_ContentPanel = null;

        #endregion

        ///////////////////////////////////////////////////////////
        // VARIABLES PRIVADAS
        ///////////////////////////////////////////////////////////

        private CCrossover prevCrossover = null;

        /// <summary>
        /// The slopes chosen before the last order-list rebuild, used by SetSlopes to reselect the
        /// same slope. Both are reset to 0 whenever the copy changes.
        /// </summary>
        private float prevLowPassOrderSlope = 0.0f;
        private float prevHighPassOrderSlope = 0.0f;
        /// <summary>
        /// True while the control changes the copy or its own selections. Every change handler
        /// below checks it first and does nothing while it is set.
        /// </summary>
        private bool isDataUpdating = false;

        //INDICA SI LOS COMBOBOX DE LOS ORDENES TIENEN ALGO SELECCIONADO
        private bool isLowPassOrderValid = false;
        private bool isHighPassOrderValid = false;

        #region Event Handlers
        ///////////////////////////////////////////////////////////
        // METODOS DE CAMBIOS EN LOS CO,BOBOX
        ///////////////////////////////////////////////////////////
        #region Private Methods

        private bool IsConsistentData()
        {
            // The check before ApplyChanges. It fails without a copy. For each side the type uses,
            // the order must be valid and the copy's frequency must lie between MIN_FREQUENCY and
            // MAX_FREQUENCY, both inclusive. Flat and Reserved pass with no further checks.
            if (CrossoverCopy == null)
                return false;

            // Recomputes both validity flags from the current combo selections, replacing any
            // value they held before this call.
            EvaluateSlopes();

            if (CrossoverCopy.Type == (byte)CCrossover.CrossoverTypes.LowPass || CrossoverCopy.Type == (byte)CCrossover.CrossoverTypes.BandPass)
            {
                if (isLowPassOrderValid == false)
                    return false;

                if (CrossoverCopy.LowPassFrequency < MainWindow.MIN_FREQUENCY || CrossoverCopy.LowPassFrequency > MainWindow.MAX_FREQUENCY)
                    return false;
            }
                
            
            if (CrossoverCopy.Type == (byte)CCrossover.CrossoverTypes.HighPass || CrossoverCopy.Type == (byte)CCrossover.CrossoverTypes.BandPass)
            {
                if (isHighPassOrderValid == false)
                    return false;

                if (CrossoverCopy.HighPassFrequency < MainWindow.MIN_FREQUENCY || CrossoverCopy.HighPassFrequency > MainWindow.MAX_FREQUENCY)
                    return false;
            }

            return true;  //CRITERIO FINAL
        }

        /// <summary>
        /// Writes an accepted edit into the live crossover. A change from the phase toggle writes
        /// only InvertPhase, to both objects. Any other sender copies the whole copy into Crossover
        /// and runs Synthesis. Then the frequency response is evaluated, DataChanged reports
        /// prevCrossover as the before-state, prevCrossover is updated, and the command is sent.
        /// </summary>
        private void ApplyChanges(object sender)
        {
            // No try/finally surrounds the steps below, so if one of them throws, TaskEnding is
            // not raised.
            TaskStarting?.Invoke(this, new EventArgs());

            // Si el cambio es en el boton de invert phase o de Bridge
            if (PART_InvertPhase != null && sender as ToggleButton == PART_InvertPhase)
            {
                // A null IsChecked, as on a three-state toggle, leaves the phase unchanged.
                if (PART_InvertPhase.IsChecked == true)
                    Crossover.InvertPhase = COutputChannel.INVERT_PHASE_ACTIVATED;
                else if (PART_InvertPhase.IsChecked == false)
                    Crossover.InvertPhase = COutputChannel.INVERT_PHASE_DEACTIVATED;
                // Copies the new phase onto the copy so that the copy and the live crossover hold
                // the same value.
                CrossoverCopy.InvertPhase = Crossover.InvertPhase;
            }
            else  // Si es un cambio en el crossover
            {
                // Synthesis runs on the live crossover after the copy. Nothing here copies its
                // results back into CrossoverCopy.
                Crossover.CopyFrom(CrossoverCopy);
                Crossover.Synthesis();

                // For the subwoofer extension, each side's text box is brought in line with the
                // frequency Crossover holds after Synthesis. This happens only when the sender is
                // the type combo, the name combo, or that side's order combo or text box.
                if (Crossover.Name == CCrossover.NAME_SUBWOOFER_EXTENSION)
                {
                    if (sender as ComboBox == PART_CrossoverType || sender as ComboBox == PART_CrossoverName || sender as ComboBox == PART_CrossoverHighPassOrder || sender as NumericTextBox == PART_CrossoverHighPassFrequencyText)
                    {
                        if (Crossover.HighPassFrequency != PART_CrossoverHighPassFrequencyText.Value)
                        {
                            // The handler is detached while the value is written, so this write
                            // does not start another ApplyChanges. Removing it with a new delegate
                            // works because delegates compare equal by target and method.
                            PART_CrossoverHighPassFrequencyText.ValueChanged -= new NumericTextBox.NumericValueChangedEventHandler(OnCrossoverHighPassFrequency_ValuesChanged);
                            PART_CrossoverHighPassFrequencyText.Value = Crossover.HighPassFrequency;
                            PART_CrossoverHighPassFrequencyText.ValueChanged += new NumericTextBox.NumericValueChangedEventHandler(OnCrossoverHighPassFrequency_ValuesChanged);
                        }
                    }

                    if (sender as ComboBox == PART_CrossoverType || sender as ComboBox == PART_CrossoverName || sender as ComboBox == PART_CrossoverLowPassOrder || sender as NumericTextBox == PART_CrossoverLowPassFrequencyText)
                    {
                        if (Crossover.LowPassFrequency != PART_CrossoverLowPassFrequencyText.Value)
                        {
                            PART_CrossoverLowPassFrequencyText.ValueChanged -= new NumericTextBox.NumericValueChangedEventHandler(OnCrossoverLowPassFrequency_ValuesChanged);
                            PART_CrossoverLowPassFrequencyText.Value = Crossover.LowPassFrequency;
                            PART_CrossoverLowPassFrequencyText.ValueChanged += new NumericTextBox.NumericValueChangedEventHandler(OnCrossoverLowPassFrequency_ValuesChanged);
                        }
                    }
                    
                }

            }

            // Actualizamos la respuesta en frecuencia
            Crossover.EvaluateFrequencyResponse();

            // Ejecutamos el evento que indica el cambio de datos
            DataChanged?.Invoke(this, new DataChangedEventArgs(prevCrossover, Crossover));

            // Guardamos el estado del crossover actual para ser usado como crossver anterior en el próximo cambio
            prevCrossover.CopyFrom(Crossover);
            // Sent after prevCrossover has been updated. The arguments come from the live
            // Crossover.
            SendCrossoverCommand();

            TaskEnding?.Invoke(this, new EventArgs());
        }
        #endregion

        /// <summary>
        /// The flag stays up through TypeChanged and ApplyChanges. Selection changes that SetLayout
        /// or SetSlopes make on the other combos therefore return early instead of applying edits
        /// of their own.
        /// </summary>
        private void PART_CrossoverType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isDataUpdating == false)
            {
                isDataUpdating = true;
                TypeChanged();
                // TypeChanged runs before the check, so a name filled in automatically and the
                // rebuilt slopes are already in place when consistency is judged.
                if (IsConsistentData())
                    ApplyChanges(sender);
                isDataUpdating = false;
            }
        }
        /// <summary>
        /// Same pattern as the type handler. NameChanged rebuilds the layout and slopes for the new
        /// name before the edit is checked and applied.
        /// </summary>
        private void PART_CrossoverName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isDataUpdating == false)
            {
                isDataUpdating = true;
                NameChanged();
                if (IsConsistentData())
                    ApplyChanges(sender);
                isDataUpdating = false;
            }
        }

        /// <summary>
        /// Unlike the type and name handlers, this one does not raise isDataUpdating, because it
        /// changes no selections itself.
        /// </summary>
        private void PART_CrossoverHighPassOrder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isDataUpdating == false)
            {
                isHighPassOrderValid = true; // Al cambiar el ComboBox el orden seleccionado es válido
                                             // (El problema aparece cuando, por ejemplo, el orden se establece en 2  y se
                                             // modifica la frecuencia de corte superior a algo superior de los 9Khz.
                                             // En este caso, los cálculos modifican automáticamente el ComboBox de los
                                             // ordenes de corte y el orden de corte se ajusta automáticamente a 1.
                                             // Este evento (SelectionChanged) para el caso la variable  "isOrderValid" tendrá
                                             // el valor "false"  y por tanto NO se aplicarán los cambios 
                                             // (con lo cual la respuesta en frecuencia no se actualiza).
                                             // Al establecer la variable a "true" los cambios se aplicarán correctamente.
                
                if (IsConsistentData())
                    ApplyChanges(sender);
            }
        }
        /// <summary>
        /// Handles the low-pass order combo in the same way as the high-pass one: it sets the
        /// validity flag, then checks consistency and applies.
        /// </summary>
        private void PART_CrossoverLowPassOrder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isDataUpdating == false)
            {
                isLowPassOrderValid = true; // Al cambiar el ComboBox el orden seleccionado es válido
                // (El problema aparece cuando, por ejemplo, el orden se establece en 2  y se
                // modifica la frecuencia de corte superior a algo superior de los 9Khz.
                // En este caso, los cálculos modifican automáticamente el ComboBox de los
                // ordenes de corte y el orden de corte se ajusta automáticamente a 1.
                // Este evento (SelectionChanged) para el caso la variable  "isOrderValid" tendrá
                // el valor "false"  y por tanto NO se aplicarán los cambios 
                // (con lo cual la respuesta en frecuencia no se actualiza).
                // Al establecer la variable a "true" los cambios se aplicarán correctamente.

                if (IsConsistentData())
                    ApplyChanges(sender);
            }
        }

        /// <summary>
        /// Goes through IsConsistentData like the other handlers. A phase change is therefore not
        /// applied while the filter settings fail the check.
        /// </summary>
        private void PART_InvertPhase_Changed(object sender, RoutedEventArgs e)
        {
            if (isDataUpdating == false)
                if (IsConsistentData())
                    ApplyChanges(sender);
        }
        /// <summary>
        /// The new value is not read here. IsConsistentData checks the high-pass frequency held by
        /// CrossoverCopy instead.
        /// </summary>
        private void OnCrossoverHighPassFrequency_ValuesChanged(object sender, double value)
        {
            // Si se produjo algún cambio de datos se pasa a actualizar
            if (isDataUpdating == false)
                if (IsConsistentData())
                    ApplyChanges(sender);
        }
        /// <summary>
        /// As for the high-pass text box, the consistency check uses
        /// CrossoverCopy.LowPassFrequency, not the value argument.
        /// </summary>
        private void OnCrossoverLowPassFrequency_ValuesChanged(object sender, double value)
        {
            // Si se produjo algún cambio de datos se pasa a actualizar
            if (isDataUpdating == false)
                if (IsConsistentData())
                    ApplyChanges(sender);
        }

        ///////////////////////////////////////////////////////////

        private void SendCrossoverCommand()
        {
            // Returns without sending the command or raising the link event when there is no copy.
            if (CrossoverCopy == null)
                return;
			if (CrossoverChangedCommand != null)
			{
			    CommandArgsCrossover args = new CommandArgsCrossover();

			    // Every argument is read from the live Crossover, which ApplyChanges has already
			    // updated from the copy.
			    args.MemoryRef = Crossover.MemoryRef;
			    args.OutputChannelRef = Crossover.OutputChannelRef;
			    args.Type = Crossover.Type;
			    args.Name = Crossover.Name;

			    // Orden y frecuencia superior
			    args.HighPassOrder = Crossover.HighPassOrder;
			    args.HighPassFrequency = Crossover.HighPassFrequency;

			    // Orden y frecuencia inferior
			    args.LowPassOrder = Crossover.LowPassOrder;
			    args.LowPassFrequency = Crossover.LowPassFrequency;

			    args.InvertPhase = Crossover.InvertPhase;
			    // The section arrays are assigned by reference, so the arguments share those
			    // arrays with Crossover.
			    args.HighPassSections = Crossover.HighPassSections;
			    args.LowPassSections = Crossover.LowPassSections;

			    // CanExecute is asked with null, not with the arguments that Execute receives.
			    if (CrossoverChangedCommand.CanExecute(null))
			    {
			        CrossoverChangedCommand.Execute(args);
			    }
			}
            // Raised whether or not a command was set, with null as the previous state.
            if (OutputChannelLink != CCrossover.LINK_NONE)
                OutputChannelLinkCrossoverChanged?.Invoke(this, new DataChangedEventArgs(null, Crossover));
        }
        #endregion
    }
}
