/*
 * Shows one biquad filter section as a templated control. Assigning Section rebuilds
 * FilterTypesCollection from the section's type mask array, wrapping each byte in a
 * BiquadFilterTypeItem that carries a glyph character and a tooltip label. When the template is
 * applied, the named parts are looked up and the filter-type combo box gets a selection handler.
 * SetLayout then shows or hides the frequency, gain and Q panels depending on Section.Type. Each
 * selection change reruns SetLayout and then passes the selection event on to FilterTypeChanged
 * subscribers, with this control as sender.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Controls
{
    public class ParametricSectionCluster : Control
    {
        /// <summary>
        /// Template parts found by name in OnApplyTemplate. Each stays null when the template lacks
        /// the part or it has another type, and every use checks for that.
        /// </summary>
        private ComboBox PART_FilterType;
        private StackPanel PART_FrequencyContent;
        private StackPanel PART_GainContent;
        private StackPanel PART_QContent;

        /// <summary>
        /// Raised only after SetLayout has run, carrying the combo box's original selection args.
        /// </summary>
        public event SelectionChangedEventHandler FilterTypeChanged;

        /// <summary>
        /// Replaced by a new collection only when Section changes. The setter is private, so
        /// outside code can only read it.
        /// </summary>
        public static readonly DependencyProperty FilterTypesCollectionProperty = DependencyProperty.Register(nameof(FilterTypesCollection), typeof(ObservableCollection<BiquadFilterTypeItem>), typeof(ParametricSectionCluster), new PropertyMetadata());
        public ObservableCollection<BiquadFilterTypeItem> FilterTypesCollection
        {
            get => (ObservableCollection<BiquadFilterTypeItem>)GetValue(FilterTypesCollectionProperty);
            private set => SetValue(FilterTypesCollectionProperty, value);
        }

        public static readonly DependencyProperty SectionProperty = DependencyProperty.Register(nameof(Section), typeof(DataInterfaces.BiquadSection), typeof(ParametricSectionCluster), new FrameworkPropertyMetadata(OnSectionChanged));
        public DataInterfaces.BiquadSection Section
        {
            get => (DataInterfaces.BiquadSection)GetValue(SectionProperty);
            set => SetValue(SectionProperty, value);
        }

        /// <summary>
        /// Runs whenever Section gets a new value and refills the filter type list. It does not
        /// touch panel visibility, which SetLayout updates only on template application and on
        /// selection change.
        /// </summary>
        private static void OnSectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ParametricSectionCluster).InitializeFilterTypesCollection();
        }

        static ParametricSectionCluster()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ParametricSectionCluster), new FrameworkPropertyMetadata(typeof(ParametricSectionCluster)));
        }

        public ParametricSectionCluster()
        {
        }

        /// <summary>
        /// When Section or its mask array is null, the previous collection is kept as it is.
        /// Otherwise each byte becomes one item in array order, so a mask of {0, 1, 4} yields Flat,
        /// Peaking and Notch entries.
        /// </summary>
        private void InitializeFilterTypesCollection()
        {
            if (Section != null && Section.TypeMaskCollection != null)
            {
                this.FilterTypesCollection = new ObservableCollection<BiquadFilterTypeItem>();
                for (int i = 0; i < Section.TypeMaskCollection.Length; i++)
                {
                    this.FilterTypesCollection.Add(new BiquadFilterTypeItem(Section.TypeMaskCollection[i]));
                }
            }
        }

        /// <summary>
        /// Type 0 collapses all three parameter panels and any other value shows them. It reads
        /// Section.Type, not the combo box selection, so the panels follow whatever Section.Type
        /// holds at the moment it runs.
        /// </summary>
        private void SetLayout()
        {
            if (Section == null) return;
            
            if (Section.Type == 0)
            {
                if (PART_FrequencyContent != null)
                {
                    PART_FrequencyContent.Visibility = Visibility.Collapsed;
                }

                if (PART_GainContent != null)
                {
                    PART_GainContent.Visibility = Visibility.Collapsed;
                }

                if (PART_QContent != null)
                {
                    PART_QContent.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (PART_FrequencyContent != null)
                {
                    PART_FrequencyContent.Visibility = Visibility.Visible;
                }

                if (PART_GainContent != null)
                {
                    PART_GainContent.Visibility = Visibility.Visible;
                }

                if (PART_QContent != null)
                {
                    PART_QContent.Visibility = Visibility.Visible;
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The handler is attached to the combo box from the current template, and its tooltip
            // stays visible even while it is disabled.
            PART_FilterType = Template.FindName("PART_FilterType", this) as ComboBox;
            if (PART_FilterType != null)
            {
                PART_FilterType.SelectionChanged += OnFilterType_SelectionChanged;
                ToolTipService.SetShowOnDisabled(PART_FilterType, true);
            }

            PART_FrequencyContent = Template.FindName("PART_FrequencyContent", this) as StackPanel;
            PART_GainContent = Template.FindName("PART_GainContent", this) as StackPanel;
            PART_QContent = Template.FindName("PART_QContent", this) as StackPanel;

            // Parts must be resolved before this call, because SetLayout changes only the panels
            // it has found.
            SetLayout();
        }

        private void OnFilterType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetLayout();

            FilterTypeChanged?.Invoke(this, e);
        }
    }

    public class BiquadFilterTypeItem
    {
        public byte ItemValue { get; set; }
        public char ItemDisplay { get; set; }
        public string ToolTipText { get; set; } = "";

        public BiquadFilterTypeItem()
        {
        }

        /// <summary>
        /// Bytes 0 to 6 each get a glyph and an English label. Any other byte keeps ItemDisplay at
        /// '\0' and ToolTipText empty, while ItemValue still holds the byte.
        /// </summary>
        public BiquadFilterTypeItem(byte value)
        {
            this.ItemValue = value;
            
            switch (value)
            {
                case 0:
                    this.ItemDisplay = '\ueA00';
                    this.ToolTipText = "Flat";
                    break;
                    
                case 1:
                    this.ItemDisplay = '\ueA01';
                    this.ToolTipText = "Peaking";
                    break;
                    
                case 3:
                    this.ItemDisplay = '\ueA02';
                    this.ToolTipText = "High shelving";
                    break;
                    
                case 2:
                    this.ItemDisplay = '\ueA03';
                    this.ToolTipText = "Low shelving";
                    break;
                    
                case 4:
                    this.ItemDisplay = '\ueA04';
                    this.ToolTipText = "Notch";
                    break;
                    
                case 5:
                    this.ItemDisplay = '\ueA06';
                    this.ToolTipText = "1° ord. allpass";
                    break;
                    
                case 6:
                    this.ItemDisplay = '\ueA07';
                    this.ToolTipText = "2° ord. allpass";
                    break;
            }
        }
    }
}
