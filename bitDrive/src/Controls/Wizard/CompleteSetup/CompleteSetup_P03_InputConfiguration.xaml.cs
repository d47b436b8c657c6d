/*
 * Lets the user name every input channel of each enabled source in Sources, then turns those names
 * into per-channel send and polarity matrices. Setting Sources creates one FrontInputMix per
 * source, and the page keeps a sourceIndex into both arrays. LoadPage rebuilds the whole
 * ContentGrid for that source and then hands over to PlotPageLayout, while the Next and Back
 * commands step sourceIndex through the enabled sources before passing control back to the wizard.
 * Combo box and preset handlers keep each FrontInputMix and the per-channel option lists in step,
 * removing a chosen non-zero name from the other channels' lists. On leaving forward, SetFronts
 * runs for every source and SetChannelName writes localized names into each channel's Tag.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Culture;
using DataModels;
using Extensions;

namespace Controls.Wizard.CompleteSetup
{
  public partial class CompleteSetup_P03_InputConfiguration : UserControl, IWizardPage, ILanguage
  {
    #region Definitions

    /// <summary>
    /// Host wizard. LoadPage and the handlers drive its four buttons and its page navigation
    /// through it, so it must be set before LoadPage runs.
    /// </summary>
    public static readonly DependencyProperty WizardProperty = DependencyProperty.Register(
    "Wizard",
    typeof(IWizard),
    typeof(CompleteSetup_P03_InputConfiguration),
    new PropertyMetadata(null));

    /// <summary>
    /// Page title, filled by SetStrings from the language pack and empty until then.
    /// </summary>
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
    "Title",
    typeof(string),
    typeof(CompleteSetup_P03_InputConfiguration),
    new PropertyMetadata(string.Empty));

    /// <summary>
    /// Sources being configured. Replacing the array runs OnSourcesChanged, which rebuilds Fronts
    /// to match it.
    /// </summary>
    public static readonly DependencyProperty SourcesProperty = DependencyProperty.Register(
    "Sources",
    typeof(CSource[]),
    typeof(CompleteSetup_P03_InputConfiguration),
    new FrameworkPropertyMetadata(OnSourcesChanged));

    /// <summary>
    /// Per-source state kept parallel to Sources. It has no change callback, and OnSourcesChanged
    /// alone assigns it.
    /// </summary>
    public static readonly DependencyProperty FrontsProperty = DependencyProperty.Register(
    "Fronts",
    typeof(FrontInputMix[]),
    typeof(CompleteSetup_P03_InputConfiguration),
    new FrameworkPropertyMetadata());

    public IWizard Wizard
    {
      get { return (IWizard)GetValue(WizardProperty); }
      set { this.SetValue(WizardProperty, value); }
    }

    public string Title
    {
      get { return (string)GetValue(TitleProperty); }
      set { SetValue(TitleProperty, value); }
    }

    private ILanguagePack languagePack;
    /// <summary>
    /// Setting the pack updates only Title right away. The rest of the page reads LanguagePack when
    /// LoadPage builds it, so a pack set after LoadPage shows in the content only on the next
    /// build.
    /// </summary>
    public ILanguagePack LanguagePack
    {
      get
      {
        return this.languagePack;
      }
      set
      {
        this.languagePack = value;
        this.SetStrings();
      }
    }

    public CSource[] Sources
    {
      get { return (CSource[])GetValue(SourcesProperty); }
      set { SetValue(SourcesProperty, value); }
    }

    /// <summary>
    /// Runs whenever Sources is replaced and builds a fresh FrontInputMix for each source, so all
    /// per-source choices made earlier are lost. Example: a 3-element Sources yields a 3-element
    /// Fronts where Fronts[i] wraps Sources[i]. The rest of the page indexes both arrays with the
    /// same sourceIndex.
    /// </summary>
    private static void OnSourcesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var ctrl = d as CompleteSetup_P03_InputConfiguration;
      ctrl.Fronts = new FrontInputMix[ctrl.Sources.Length];
      for (int i = 0; i < ctrl.Sources.Length; i++)
      {
        ctrl.Fronts[i] = new FrontInputMix(ctrl.Sources[i]);
      }
    }

    /// <summary>
    /// The setter is private, so only OnSourcesChanged can assign the array. Its elements are still
    /// changed in place by the page handlers.
    /// </summary>
    public FrontInputMix[] Fronts
    {
      get { return (FrontInputMix[])GetValue(FrontsProperty); }
      private set { this.SetValue(FrontsProperty, value); }
    }

    /// <summary>
    /// Per-source state for this page: the chosen mode, one name code per input channel, the
    /// selected preset and the derive choice. It also holds the send and polarity matrices that
    /// SetFronts builds from the names. The names are edited while the page is shown, and the
    /// matrices are filled only when the wizard leaves forward.
    /// </summary>
    public class FrontInputMix : INotifyPropertyChanged
    {
      /// <summary>
      /// Column count of InputSends and InputSendsPolarity. The index constants below give each of
      /// the ten columns, 0 to 9, a name.
      /// </summary>
      public const int FRONT_COUNT = 10;
      public const int FRONT_LEFT_INDEX = 0;
      public const int FRONT_RIGHT_INDEX = 1;
      public const int REAR_LEFT_INDEX = 2;
      public const int REAR_RIGHT_INDEX = 3;
      public const int CENTER_INDEX = 4;
      public const int SUBWOOFER_INDEX = 5;
      public const int SUBWOOFER_LEFT_INDEX = 6;
      public const int SUBWOOFER_RIGHT_INDEX = 7;
      public const int SURROUND_LEFT_INDEX = 8;
      public const int SURROUND_RIGHT_INDEX = 9;

      /// <summary>
      /// True selects the high-level code set, which has more name variants and shows every channel
      /// type. False selects the low-level set and hides SpeakerIn channels. The constructor starts
      /// it at true, and the level switch handlers change it.
      /// </summary>
      public bool IsHighLevel { get; set; }

      public CSource Source { get; private set; }

      /// <summary>
      /// One code per source channel, in channel order, where 0 means no name. The code here only
      /// writes its entries by index, so its length stays the channel count set by the constructor.
      /// </summary>
      public ObservableCollection<byte> InputChannelNames { get; private set; }

      /// <summary>
      /// Rows are channels and columns are the ten indexes above. SetFronts rewrites every row from
      /// InputChannelNames.
      /// </summary>
      public sbyte[,] InputSends { get; private set; }

      /// <summary>
      /// Same shape as InputSends. SetFronts sets every cell to 1.
      /// </summary>
      public sbyte[,] InputSendsPolarity { get; private set; }

      /// <summary>
      /// Id of the chosen preset tile. 0 is the user-defined preset, and only then are the channel
      /// name combos enabled for editing.
      /// </summary>
      public byte SelectedInputConfigurationId { get; set; }

      /// <summary>
      /// Stored derive choice. It is reset to FrontInputs whenever the mode or the preset changes,
      /// and otherwise it is written only by the derive combo.
      /// </summary>
      public DerivationSub DeriveSub { get; set; }

      /// <summary>
      /// Sizes follow Source.InputChannels.Length at construction, and every loop in this class
      /// uses that same length as its bound. Every name starts at 0, and the mode, preset and
      /// derive choice start at high level, preset 0 and FrontInputs.
      /// </summary>
      public FrontInputMix(CSource source)
      {
        this.Source = source;
        this.InputSends = new sbyte[this.Source.InputChannels.Length, FRONT_COUNT];
        this.InputSendsPolarity = new sbyte[this.Source.InputChannels.Length, FRONT_COUNT];
        this.InputChannelNames = new ObservableCollection<byte>();
        for (int i = 0; i < this.Source.InputChannels.Length; i++)
        {
          this.InputChannelNames.Add(0);
        }
        this.IsHighLevel = true;
        this.SelectedInputConfigurationId = 0;
        this.DeriveSub = DerivationSub.FrontInputs;
      }

      #region Events

      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// Raises PropertyChanged with this object as sender. A null handler list is allowed and
      /// raises nothing.
      /// </summary>
      protected virtual void OnPropertyChanged(string propertyName)
      {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }

      /// <summary>
      /// Assigns only when the default equality comparer sees a change, then raises PropertyChanged
      /// with the calling member's name. For an equal value it returns false and raises nothing, so
      /// setting a property to its current value is silent.
      /// </summary>
      protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
      {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
          return false;
        }

        field = value;

        this.OnPropertyChanged(propertyName);

        return true;
      }

      /// <summary>
      /// Same equality test and assignment as SetField, without raising PropertyChanged. It returns
      /// true only when the field changed.
      /// </summary>
      protected bool SetFieldNoEvent<T>(ref T field, T value)
      {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
          return false;
        }

        field = value;

        return true;
      }
      #endregion

      /// <summary>
      /// Sets every name back to 0 and leaves the matrices alone. The level switch and preset
      /// handlers call it before names are assigned again.
      /// </summary>
      public void ResetInputChannels()
      {
        for (int i = 0; i < this.Source.InputChannels.Length; i++)
        {
          this.InputChannelNames[i] = 0;
        }
      }

      /// <summary>
      /// Turns the names into the matrices for one source. DoNext calls it for every source just
      /// before the wizard moves on.
      /// </summary>
      public bool SetFronts()
      {
        // A disabled or NonRemovableDisabled source is left untouched and returns false. DoNext
        // does not read the result.
        if ((this.Source.IsEnabled == (byte)TargetEnableStatus.IsDisabled) || (this.Source.IsEnabled == (byte)TargetEnableStatus.NonRemovableDisabled))
        {
          return false;
        }

        // Every row of both matrices is rewritten on each call, so no earlier send survives. All
        // ten sends become 0 and all ten polarities become 1, and only then does the name decide a
        // column.
        for (int i = 0; i < this.Source.InputChannels.Length; i++)
        {
          this.InputSends[i, FRONT_LEFT_INDEX] = 0;
          this.InputSends[i, FRONT_RIGHT_INDEX] = 0;

          this.InputSends[i, REAR_LEFT_INDEX] = 0;
          this.InputSends[i, REAR_RIGHT_INDEX] = 0;

          this.InputSends[i, CENTER_INDEX] = 0;

          this.InputSends[i, SUBWOOFER_INDEX] = 0;

          this.InputSends[i, SUBWOOFER_LEFT_INDEX] = 0;
          this.InputSends[i, SUBWOOFER_RIGHT_INDEX] = 0;

          this.InputSends[i, SURROUND_LEFT_INDEX] = 0;
          this.InputSends[i, SURROUND_RIGHT_INDEX] = 0;

          this.InputSendsPolarity[i, FRONT_LEFT_INDEX] = 1;
          this.InputSendsPolarity[i, FRONT_RIGHT_INDEX] = 1;
          this.InputSendsPolarity[i, REAR_LEFT_INDEX] = 1;
          this.InputSendsPolarity[i, REAR_RIGHT_INDEX] = 1;
          this.InputSendsPolarity[i, CENTER_INDEX] = 1;
          this.InputSendsPolarity[i, SUBWOOFER_INDEX] = 1;
          this.InputSendsPolarity[i, SUBWOOFER_LEFT_INDEX] = 1;
          this.InputSendsPolarity[i, SUBWOOFER_RIGHT_INDEX] = 1;
          this.InputSendsPolarity[i, SURROUND_LEFT_INDEX] = 1;
          this.InputSendsPolarity[i, SURROUND_RIGHT_INDEX] = 1;

          // NonRemovableDisabled channels keep the all-zero sends just written, and their
          // IsEnabled value is not changed.
          if (this.Source.InputChannels[i].IsEnabled != (byte)TargetEnableStatus.NonRemovableDisabled)
          {
            // IsEnabled is written back into the CSource channel, so the source objects passed in
            // through Sources change. Each recognised code sets exactly one column of the row to
            // 0x64 and marks the channel Default. An unknown code, including 0, marks it
            // IsDisabled.
            if (this.IsHighLevel)
            {
              switch (this.InputChannelNames[i])
              {
                // High-level mode maps four codes to each front and rear column and three codes to
                // center. Example: InputChannelNames[i] = 0x6B routes to FRONT_RIGHT_INDEX, so row
                // i becomes 0, 0x64 and then eight zeros.
                case 0x50:
                case 0x57:
                case 0x5B:
                case 0x5C:
                  this.Source.InputChannels[i].IsEnabled = (byte)TargetEnableStatus.Default;
                  this.InputSends[i, FRONT_LEFT_INDEX] = 0x64;
                  break;

                case 0x60:
                case 0x67:
                case 0x6B:
                case 0x6C:
                  this.Source.InputChannels[i].IsEnabled = (byte)TargetEnableStatus.Default;
                  this.InputSends[i, FRONT_RIGHT_INDEX] = 0x64;
                  break;

                case 0x90:
                case 0x97:
                case 0x9B:
                case 0x9C:
                  this.Source.InputChannels[i].IsEnabled = (byte)TargetEnableStatus.Default;
                  this.InputSends[i, REAR_LEFT_INDEX] = 0x64;
                  break;

                case 0xA0:
                case 0xA7:
                case 0xAB:
                case 0xAC:
                  this.Source.InputChannels[i].IsEnabled = (byte)TargetEnableStatus.Default;
                  this.InputSends[i, REAR_RIGHT_INDEX] = 0x64;
                  break;

                case 0x70:
                case 0x77:
                case 0x7C:
                  this.Source.InputChannels[i].IsEnabled = (byte)TargetEnableStatus.Default;
                  this.InputSends[i, CENTER_INDEX] = 0x64;
                  break;

                case 0xF0:
                  this.Source.InputChannels[i].IsEnabled = (byte)TargetEnableStatus.Default;
                  this.InputSends[i, SUBWOOFER_INDEX] = 0x64;
                  break;

                case 0xD0:
                  this.Source.InputChannels[i].IsEnabled = (byte)TargetEnableStatus.Default;
                  this.InputSends[i, SUBWOOFER_LEFT_INDEX] = 0x64;
                  break;

                case 0xE0:
                  this.Source.InputChannels[i].IsEnabled = (byte)TargetEnableStatus.Default;
                  this.InputSends[i, SUBWOOFER_RIGHT_INDEX] = 0x64;
                  break;

                case 0xB1:
                  this.Source.InputChannels[i].IsEnabled = (byte)TargetEnableStatus.Default;
                  this.InputSends[i, SURROUND_LEFT_INDEX] = 0x64;
                  break;

                case 0xB2:
                  this.Source.InputChannels[i].IsEnabled = (byte)TargetEnableStatus.Default;
                  this.InputSends[i, SURROUND_RIGHT_INDEX] = 0x64;
                  break;

                default:
                  this.Source.InputChannels[i].IsEnabled = (byte)TargetEnableStatus.IsDisabled;
                  break;

              }
            }
            else
            {
              // Low-level mode accepts only one code per column. A high-level variant such as 0x5C
              // falls to default here and disables the channel. The level switch handlers also
              // reset the names to 0 when the mode changes.
              switch (this.InputChannelNames[i])
              {
                case 0x50:
                  this.Source.InputChannels[i].IsEnabled = (byte)TargetEnableStatus.Default;
                  this.InputSends[i, FRONT_LEFT_INDEX] = 0x64;
                  break;

                case 0x60:
                  this.Source.InputChannels[i].IsEnabled = (byte)TargetEnableStatus.Default;
                  this.InputSends[i, FRONT_RIGHT_INDEX] = 0x64;
                  break;

                case 0x90:
                  this.Source.InputChannels[i].IsEnabled = (byte)TargetEnableStatus.Default;
                  this.InputSends[i, REAR_LEFT_INDEX] = 0x64;
                  break;

                case 0xA0:
                  this.Source.InputChannels[i].IsEnabled = (byte)TargetEnableStatus.Default;
                  this.InputSends[i, REAR_RIGHT_INDEX] = 0x64;
                  break;

                case 0x70:
                  this.Source.InputChannels[i].IsEnabled = (byte)TargetEnableStatus.Default;
                  this.InputSends[i, CENTER_INDEX] = 0x64;
                  break;

                case 0xF0:
                  this.Source.InputChannels[i].IsEnabled = (byte)TargetEnableStatus.Default;
                  this.InputSends[i, SUBWOOFER_INDEX] = 0x64;
                  break;

                case 0xD0:
                  this.Source.InputChannels[i].IsEnabled = (byte)TargetEnableStatus.Default;
                  this.InputSends[i, SUBWOOFER_LEFT_INDEX] = 0x64;
                  break;

                case 0xE0:
                  this.Source.InputChannels[i].IsEnabled = (byte)TargetEnableStatus.Default;
                  this.InputSends[i, SUBWOOFER_RIGHT_INDEX] = 0x64;
                  break;

                case 0xB1:
                  this.Source.InputChannels[i].IsEnabled = (byte)TargetEnableStatus.Default;
                  this.InputSends[i, SURROUND_LEFT_INDEX] = 0x64;
                  break;

                case 0xB2:
                  this.Source.InputChannels[i].IsEnabled = (byte)TargetEnableStatus.Default;
                  this.InputSends[i, SURROUND_RIGHT_INDEX] = 0x64;
                  break;

                default:
                  this.Source.InputChannels[i].IsEnabled = (byte)TargetEnableStatus.IsDisabled;
                  break;
              }
            }
          }
        }

        // True means both matrices and the channel IsEnabled values have been rewritten for this
        // source.
        return true;
      }

      /// <summary>
      /// True when no channel has a non-zero send in column frontIndex, and a source with no
      /// channels also gives true. The answer reflects the last SetFronts run, and before any run
      /// every cell is 0.
      /// </summary>
      public bool IsFrontEmpty(int frontIndex)
      {
        for (int i = 0; i < this.Source.InputChannels.Length; i++)
        {
          if (this.InputSends[i, frontIndex] != 0)
          {
            return false;
          }
        }

        return true;
      }

      /// <summary>
      /// Decides whether Next is enabled for the current source. It counts codes in
      /// InputChannelNames only, so it works before SetFronts has run. A source with no input
      /// channels fails in both modes.
      /// </summary>
      public bool CheckConfiguration()
      {
        if (IsHighLevel)
        {
          // High level needs at least one name whose upper four bits are 0x5 and one whose upper
          // four bits are 0x6. The match uses the upper four bits, so 0x5C on one channel and 0x6C
          // on another pass this first test.
          if ((this.InputChannelNames.Where(x => (x & 0xF0) == 0x50).Count() == 0) || (this.InputChannelNames.Where(x => (x & 0xF0) == 0x60).Count() == 0))
          {
            return false;
          }

          // Each following check compares the count of a left code with its right partner, and any
          // mismatch fails. Example: names 0x5C, 0x6C and 0x57 pass the family test and the
          // 0x5C/0x6C test, then fail on 0x57 against 0x67 (1 against 0). Center codes are not
          // counted in this branch.
          if (this.InputChannelNames.Where(x => x == 0x50).Count() != this.InputChannelNames.Where(x => x == 0x60).Count())
          {
            return false;
          }

          if (this.InputChannelNames.Where(x => x == 0x5C).Count() != this.InputChannelNames.Where(x => x == 0x6C).Count())
          {
            return false;
          }

          if (this.InputChannelNames.Where(x => x == 0x5B).Count() != this.InputChannelNames.Where(x => x == 0x6B).Count())
          {
            return false;
          }

          if (this.InputChannelNames.Where(x => x == 0x57).Count() != this.InputChannelNames.Where(x => x == 0x67).Count())
          {
            return false;
          }

          if (this.InputChannelNames.Where(x => x == 0x90).Count() != this.InputChannelNames.Where(x => x == 0xA0).Count())
          {
            return false;
          }

          if (this.InputChannelNames.Where(x => x == 0x9C).Count() != this.InputChannelNames.Where(x => x == 0xAC).Count())
          {
            return false;
          }

          if (this.InputChannelNames.Where(x => x == 0x9B).Count() != this.InputChannelNames.Where(x => x == 0xAB).Count())
          {
            return false;
          }

          if (this.InputChannelNames.Where(x => x == 0x97).Count() != this.InputChannelNames.Where(x => x == 0xA7).Count())
          {
            return false;
          }

          if (this.InputChannelNames.Where(x => x == 0xD0).Count() != this.InputChannelNames.Where(x => x == 0xE0).Count())
          {
            return false;
          }

          if (this.InputChannelNames.Where(x => x == 0xB1).Count() != this.InputChannelNames.Where(x => x == 0xB2).Count())
          {
            return false;
          }
        }
        else
        {
          // Low level needs exactly one 0x50 and exactly one 0x60. Two 0x50 channels fail even
          // when two 0x60 channels are present.
          if ((this.InputChannelNames.Where(x => x == 0x50).Count() != 1) || (this.InputChannelNames.Where(x => x == 0x60).Count() != 1))
          {
            return false;
          }

          // Rear, sub pair and surround pairs must match in count, so having none of either side
          // also passes.
          if (this.InputChannelNames.Where(x => x == 0x90).Count() != this.InputChannelNames.Where(x => x == 0xA0).Count())
          {
            return false;
          }

          // Center 0x70 and single sub 0xF0 may each appear at most once, and none at all is
          // accepted.
          if (this.InputChannelNames.Where(x => x == 0x70).Count() > 1)
          {
            return false;
          }

          if (this.InputChannelNames.Where(x => x == 0xF0).Count() > 1)
          {
            return false;
          }

          if (this.InputChannelNames.Where(x => x == 0xD0).Count() != this.InputChannelNames.Where(x => x == 0xE0).Count())
          {
            return false;
          }

          if (this.InputChannelNames.Where(x => x == 0xB1).Count() != this.InputChannelNames.Where(x => x == 0xB2).Count())
          {
            return false;
          }
        }

        return true;
      }
    }

    /// <summary>
    /// One combo entry. Value is the code stored in InputChannelNames, Name is the text shown, and
    /// Priority fixes the entry's place when it is put back into a list.
    /// </summary>
    protected class ValueItem
    {
      public byte Value { get; private set; }

      public string Name { get; private set; }

      public byte Priority { get; private set; }

      public ValueItem(byte value, string name, byte priority)
      {
        this.Value = value;
        this.Name = name;
        this.Priority = priority;
      }
    }

    /// <summary>
    /// What a preset connects at one position. Front, rear and center use Full, TwoWay or ThreeWay,
    /// the sub position uses Subwoofer or SubwooferLR, and surround uses Surround. Other values at
    /// a position are ignored by ConfigurationItem and by OemConfiguration_ComboBoxCompilation.
    /// </summary>
    protected enum InputFrontType : byte
    {
      NotConnected = 0,
      Full = 1,
      TwoWay = 2,
      ThreeWay = 3,
      Subwoofer = 4,
      SubwooferLR = 5,
      Surround = 6,
    }

    /// <summary>
    /// A preset tile. Its four texts fill the content slots of a TextRadioButton, and
    /// InputChannelsCount is compared with the usable channel count to decide whether the preset is
    /// offered.
    /// </summary>
    protected class ConfigurationItem
    {
      public ILanguagePack CurrentLanguage { get; private set; }

      public byte Id { get; private set; }

      public string Description { get; private set; }

      public InputFrontType Front { get; private set; }

      public InputFrontType Rear { get; private set; }

      public InputFrontType Center { get; private set; }

      public InputFrontType Subwoofer { get; private set; }

      public InputFrontType Surround { get; private set; }

      public string TopText { get; private set; }

      public string UpperText { get; private set; }

      public string LowerText { get; private set; }

      public string BottomText { get; private set; }

      public byte InputChannelsCount { get; private set; }

      /// <summary>
      /// Builds the tile texts and adds up the channels the preset needs. Example: front TwoWay,
      /// rear Full, center Full and sub Subwoofer give 4 + 2 + 1 + 1 = 8 channels, with UpperText,
      /// LowerText, TopText and BottomText all set.
      /// </summary>
      public ConfigurationItem(byte id, string description, ILanguagePack languagePack, InputFrontType front, InputFrontType rear, InputFrontType center, InputFrontType sub, InputFrontType surround)
      {
        this.CurrentLanguage = languagePack;
        // Without a language pack the constructor stops here. Id and InputChannelsCount then stay
        // 0 and the texts stay null, so such an item also passes the channel-count filter.
        if (this.CurrentLanguage == null)
        {
          return; 
        }

        this.Id = id;
        this.Description = description;
        this.Front = front;
        this.Rear = rear;
        this.Center = center;
        this.Subwoofer = sub;
        this.Surround = surround;

        this.TopText = string.Empty;
        this.UpperText = string.Empty;
        this.LowerText = string.Empty;
        this.BottomText = string.Empty;
        this.InputChannelsCount = 0;

        // All positions NotConnected mark the user-defined preset. It gets only TopText and a
        // count of 0, so the channel-count filter keeps it for any source.
        if ((front == InputFrontType.NotConnected) && (rear == InputFrontType.NotConnected) && (center == InputFrontType.NotConnected) && (sub == InputFrontType.NotConnected) && (surround == InputFrontType.NotConnected))
        {
          this.TopText = CultureManager.GetString(this.CurrentLanguage, "3.5.0"); //UserDefined
          return;
        }

        // Front ignores Subwoofer, SubwooferLR and Surround, and NotConnected matches no inner
        // case and adds nothing. Full adds 2 channels, TwoWay 4 and ThreeWay 6.
        switch (front)
        {
          case InputFrontType.Subwoofer:
          case InputFrontType.SubwooferLR:
          case InputFrontType.Surround:
            break;

          default:
            switch (front)
            {
              case InputFrontType.Full:
                this.UpperText = CultureManager.GetString(this.CurrentLanguage, "3.5.1");
                this.InputChannelsCount += 2;
                break;
              case InputFrontType.TwoWay:
                this.UpperText = CultureManager.GetString(this.CurrentLanguage, "3.5.2");
                this.InputChannelsCount += 4;
                break;
              case InputFrontType.ThreeWay:
                this.UpperText = CultureManager.GetString(this.CurrentLanguage, "3.5.3");
                this.InputChannelsCount += 6;
                break;
            }
            break;
        }

        // Rear follows the same rule and counts as front, but writes LowerText.
        switch (rear)
        {
          case InputFrontType.Subwoofer:
          case InputFrontType.SubwooferLR:
          case InputFrontType.Surround:
            break;

          default:
            switch (rear)
            {
              case InputFrontType.Full:
                this.LowerText = CultureManager.GetString(this.CurrentLanguage, "3.5.4");
                this.InputChannelsCount += 2;
                break;
              case InputFrontType.TwoWay:
                this.LowerText = CultureManager.GetString(this.CurrentLanguage, "3.5.5");
                this.InputChannelsCount += 4;
                break;
              case InputFrontType.ThreeWay:
                this.LowerText = CultureManager.GetString(this.CurrentLanguage, "3.5.6");
                this.InputChannelsCount += 6;
                break;
            }
            break;
        }

        // Center adds fewer channels: Full adds 1 and TwoWay adds 2. ThreeWay has no case here, so
        // it adds nothing and sets no text.
        switch (center)
        {
          case InputFrontType.Subwoofer:
          case InputFrontType.SubwooferLR:
          case InputFrontType.Surround:
            break;

          default:
            switch (center)
            {
              case InputFrontType.Full:
                this.TopText = CultureManager.GetString(this.CurrentLanguage, "3.5.7");
                this.InputChannelsCount += 1;
                break;
              case InputFrontType.TwoWay:
                this.TopText = CultureManager.GetString(this.CurrentLanguage, "3.5.8");
                this.InputChannelsCount += 2;
                break;
            }
            break;
        }

        // At the sub position, Subwoofer adds 1 channel and SubwooferLR adds 2. Any other value
        // leaves BottomText empty for the surround step.
        if ((sub == InputFrontType.Subwoofer) || (sub == InputFrontType.SubwooferLR))
        {
          switch (sub)
          {
            case InputFrontType.Subwoofer:
              this.BottomText = CultureManager.GetString(this.CurrentLanguage, "3.5.9");
              this.InputChannelsCount += 1;
              break;
            case InputFrontType.SubwooferLR:
              this.BottomText = CultureManager.GetString(this.CurrentLanguage, "3.5.10");
              this.InputChannelsCount += 2;
              break;
          }
        }

        // Surround shares BottomText with the sub. Example: for Front+Rear+Center+Sub+Surround,
        // BottomText becomes the sub text, then ' + ', then the surround text, and the count is 2
        // + 2 + 1 + 1 + 2 = 8.
        if (surround == InputFrontType.Surround)
        {
          if (string .IsNullOrEmpty(this.BottomText))
          {
            this.BottomText = CultureManager.GetString(this.CurrentLanguage, "3.5.11");
          }
          else
          {
            this.BottomText = this.BottomText + " + " + CultureManager.GetString(this.CurrentLanguage, "3.5.11");
          }

          this.InputChannelsCount += 2;
        }
      }
    }

    /// <summary>
    /// Choice stored per source in FrontInputMix.DeriveSub and offered in the derive combo.
    /// FrontRearInputs (0x03) is numerically FrontInputs | RearInputs. The byte values double as
    /// the combo's SelectedValue, which DeriveSubComboBox_SelectionChanged casts back.
    /// </summary>
    public enum DerivationSub : byte
    {
      FrontInputs = 0x01,
      RearInputs = 0x02,
      FrontRearInputs = 0x03,
    }
    #endregion
    //==============================================================================================================================================
    private int sourceIndex;

    /// <summary>
    /// Master list of name items for the current mode, rebuilt by each LoadPage. Its ValueItem
    /// objects are shared by reference with every per-channel list, which lets Remove on a channel
    /// list find the same item.
    /// </summary>
    private ObservableCollection<ValueItem> InputChannelNameCollection;

    /// <summary>
    /// Per-channel option lists keyed by channel index. Each starts as a copy of the master list,
    /// and NonRemovableDisabled channels get null. A name picked on one channel is removed from the
    /// other lists and returned to them when released.
    /// </summary>
    private SortedList<int, ObservableCollection<ValueItem>> InputChannelNameSortList;

    /// <summary>
    /// Preset tiles for the current mode, minus the presets that need more channels than the source
    /// can show.
    /// </summary>
    private ObservableCollection<ConfigurationItem> OemConfigurationCollection;

    /// <summary>
    /// Items for the derive combo, one per DerivationSub value.
    /// </summary>
    private ObservableCollection<ValueItem> SubDerivationCollection;

    //==============================================================================================================================================

    public CompleteSetup_P03_InputConfiguration()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Returns with Title unchanged while no language pack is set.
    /// </summary>
    private void SetStrings()
    {
      if (this.LanguagePack == null)
      {
        return;
      }

      this.Title = CultureManager.GetString(this.LanguagePack, "3.0");
    }

    /// <summary>
    /// Rebuilds the whole page for Sources[sourceIndex], starting each time from an empty
    /// ContentGrid. The wizard calls it, and so do DoNext, DoBack and both level switch handlers.
    /// It returns 0 when it completes.
    /// </summary>
    public int LoadPage()
    {
      this.Wizard.Button1.Text = CultureManager.GetString(this.LanguagePack, "BTN_next");
      this.Wizard.Button1.IsVisible = true;
      this.Wizard.Button1.IsEnabled = true;
      // The can-execute delegate always returns true. Button1 is instead enabled or disabled
      // directly, at the end of LoadPage and in the handlers.
      this.Wizard.Button1.Command = new RelayCommand((object p) => {return true;}, (object p) =>
      {
        this.DoNext();
      });


      this.Wizard.Button2.Text = CultureManager.GetString(this.LanguagePack, "BTN_back");
      this.Wizard.Button2.IsVisible = true;
      this.Wizard.Button2.IsEnabled = true;
      this.Wizard.Button2.Command = new RelayCommand((object p) => { return true; }, (object p) =>
      {
        this.DoBack();
      });

      // The third wizard button is hidden on this page and has no command.
      this.Wizard.Button3.Text = string.Empty;
      this.Wizard.Button3.IsVisible = false;
      this.Wizard.Button3.IsEnabled = false;
      this.Wizard.Button3.Command = null;

      this.Wizard.Button4.Text = CultureManager.GetString(this.LanguagePack, "BTN_cancel");
      this.Wizard.Button4.IsVisible = true;
      this.Wizard.Button4.IsEnabled = true;
      this.Wizard.Button4.Command = new RelayCommand((object p) => { return true; }, (object p) =>
      {
        this.DoCancel();
      });

      // Clearing rows, columns and children here lets LoadPage run repeatedly without stacking
      // another set of rows on every call.
      if (this.ContentGrid != null)
      {
        this.ContentGrid.Children.Clear();
        this.ContentGrid.RowDefinitions.Clear();
        this.ContentGrid.ColumnDefinitions.Clear();

        this.ContentGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
      }

      // Must run before any Sources[sourceIndex] access below, because DoNext and DoBack can leave
      // sourceIndex one past either end. Example: after DoNext leaves with sourceIndex equal to
      // Sources.Length, a later LoadPage clamps it to the last source.
      this.SetSourceIndex();

      var parLayoutInfo = new TextBlock()
      {
        Text = CultureManager.GetString(this.LanguagePack, "3.1"),
        Margin = new Thickness(4.0),
        VerticalAlignment = VerticalAlignment.Top,
        HorizontalAlignment = HorizontalAlignment.Left,
        Foreground = (Brush)this.TryFindResource("Qualenia.LightGray.Foreground"),
        TextWrapping = TextWrapping.Wrap,
      };

      // Row 0 holds the general text and row 1 the current source's Tag. PlotPageLayout adds rows
      // from 2 on, so these two rows must exist first.
      this.ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = System.Windows.GridLength.Auto });
      Grid.SetRow(parLayoutInfo, 0);
      Grid.SetColumn(parLayoutInfo, 0);
      this.ContentGrid.Children.Add(parLayoutInfo);

      var currentSourceName = new TextBlock()
      {
        Tag = this.sourceIndex,
        Text = this.Sources[this.sourceIndex].Tag.ToString(),
        FontSize = 20.0,
        Foreground = (Brush)this.TryFindResource("Qualenia.LightGray.Foreground"),
        HorizontalAlignment = HorizontalAlignment.Left,
        VerticalAlignment = VerticalAlignment.Top,
        Margin = new Thickness(8.0, 8.0, 0.0, 0.0),
      };

      this.ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = System.Windows.GridLength.Auto });
      Grid.SetRow(currentSourceName, 1);
      Grid.SetColumn(currentSourceName, 0);
      this.ContentGrid.Children.Add(currentSourceName);

      // The three collections are rebuilt in the current mode before PlotPageLayout, which binds
      // the combos and tiles to them.
      this.InitializeInputChannelName_SortedList_Collections(this.Fronts[this.sourceIndex].IsHighLevel);
      this.Initialize_OemConfigurationCollection(this.Fronts[this.sourceIndex].IsHighLevel);
      this.Initialize_SubDerivationCollection();

      this.PlotPageLayout();

      // Next starts enabled only when the stored names already pass CheckConfiguration, for
      // example when returning to a source configured earlier.
      this.Wizard.Button1.IsEnabled = this.Fronts[this.sourceIndex].CheckConfiguration();

      return 0;
    }

    /// <summary>
    /// Moves to the next source if it exists and is enabled, and otherwise leaves this page.
    /// Example with three enabled sources: Next on source 0 or 1 reloads the page, while Next on
    /// source 2 sets sourceIndex to 3 and leaves. A disabled source right after the current one
    /// also leaves, whatever follows it.
    /// </summary>
    private void DoNext()
    {
      this.sourceIndex++;
      if ((this.sourceIndex < this.Sources.Length) && (this.Sources[this.sourceIndex].IsEnabled != (byte)TargetEnableStatus.IsDisabled) && (this.Sources[this.sourceIndex].IsEnabled != (byte)TargetEnableStatus.NonRemovableDisabled))
      {
        this.LoadPage();
      }
      else
      {
        // SetFronts runs for every source. Disabled ones return false at once, so the matrices and
        // channel IsEnabled values of each enabled source are set before the next page.
        for (int i = 0; i < this.Sources.Length; i++)
        {
          this.Fronts[i].SetFronts();
        }

        // SetChannelName writes the localized names into the channel Tags of every enabled source.
        this.SetChannelName();

        // The wait cursor is set just before the wizard moves on and is not cleared anywhere on
        // this page.
        this.SetCursorWait();
        this.Wizard.GoToNextPage();
      }
    }

    /// <summary>
    /// Mirror of DoNext. Reaching index -1 or a disabled source hands control to the previous
    /// wizard page without rebuilding. sourceIndex keeps that value, and SetSourceIndex clamps it
    /// on the next LoadPage.
    /// </summary>
    private void DoBack()
    {
      this.sourceIndex--;
      if ((this.sourceIndex >= 0) && (this.Sources[this.sourceIndex].IsEnabled != (byte)TargetEnableStatus.IsDisabled) && (this.Sources[this.sourceIndex].IsEnabled != (byte)TargetEnableStatus.NonRemovableDisabled))
      {
        this.LoadPage();
      }
      else
      {
        this.Wizard.GoToPreviousPage();
      }
    }

    private void DoCancel()
    {
      this.Wizard.Cancel();
    }

    /// <summary>
    /// Clamps sourceIndex into 0 to Length-1 and, if that source is disabled, steps back once.
    /// Example: Length 3 and sourceIndex 3 give 2, and if source 2 is disabled the result is 1,
    /// whatever the state of source 1.
    /// </summary>
    private void SetSourceIndex()
    {
      if (this.Sources == null)
      {
        return;
      }

      if (this.sourceIndex >= this.Sources.Length)
      {
        this.sourceIndex = this.Sources.Length - 1;
      }

      if (this.sourceIndex < 0)
      {
        this.sourceIndex = 0;
      }

      if ((this.Sources[this.sourceIndex].IsEnabled == (byte)TargetEnableStatus.IsDisabled) || (this.Sources[this.sourceIndex].IsEnabled == (byte)TargetEnableStatus.NonRemovableDisabled))
      {
        if (this.sourceIndex > 0)
        {
          this.sourceIndex--;
        }
      }
    }

    /// <summary>
    /// Returns true when the current enabled source has any channel with a non-zero
    /// DigitalClipEnabled or a non-empty SensitivityScale. A null SensitivityScale counts as empty.
    /// For a disabled source or an out-of-range index it returns false. PlotPageLayout uses it to
    /// choose between its two layouts.
    /// </summary>
    private bool ChannelsHaveSensitivity()
    {
      var result = true;

      if ((this.sourceIndex < this.Sources.Length) && (this.Sources[this.sourceIndex].IsEnabled != (byte)TargetEnableStatus.IsDisabled) && (this.Sources[this.sourceIndex].IsEnabled != (byte)TargetEnableStatus.NonRemovableDisabled))
      {
        var network = this.Sources[this.sourceIndex];

        foreach (var ich in network.InputChannels)
        {
          if ((ich.DigitalClipEnabled != 0) || (ich.SensitivityScale?.Length > 0))
          {
            result = false;
            break;
          }
        }
      }

      return !result;
}

    /// <summary>
    /// Adds rows from 2 on. A source with exactly two channels and no sensitivity data gets a fixed
    /// layout. Any other source gets the mode switch, the presets, the derive panel and one combo
    /// per shown channel. Both layouts end with the exclusivity pass and the one-shot focus
    /// handler.
    /// </summary>
    private void PlotPageLayout()
    {
      if (this.Sources == null)
      {
        return;
      }

      // Row 2 is added in both branches, and the two-channel grid or the top text lands in it.
      this.ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = System.Windows.GridLength.Auto });

      if ((this.Sources[this.sourceIndex].InputChannels.Length == 2) && !this.ChannelsHaveSensitivity())
      {
        // The fixed layout forces channel 0 to 0x50 and channel 1 to 0x60 in the model, which
        // passes CheckConfiguration in either mode. IsHighLevel keeps the value it had, since no
        // switch is shown.
        this.Fronts[this.sourceIndex].InputChannelNames[0] = 0x50;
        this.Fronts[this.sourceIndex].InputChannelNames[1] = 0x60;

        var inputChannelsConfigurationGrid2Channels = new Grid()
        {
          HorizontalAlignment = HorizontalAlignment.Stretch,
          VerticalAlignment = VerticalAlignment.Stretch,
          Margin = new Thickness(8.0)
        };

        inputChannelsConfigurationGrid2Channels.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(90) });
        inputChannelsConfigurationGrid2Channels.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(200) });
        Grid.SetRow(inputChannelsConfigurationGrid2Channels, 2);
        Grid.SetColumn(inputChannelsConfigurationGrid2Channels, 0);
        this.ContentGrid.Children.Add(inputChannelsConfigurationGrid2Channels);

        inputChannelsConfigurationGrid2Channels.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
        var leftChannelSourceNameTextBlock2Channels = new TextBlock
        {
          Tag = 1,
          Text = CultureManager.GetString(this.LanguagePack, "3.4") + " 1",
          Foreground = (Brush)this.TryFindResource("Qualenia.LightGray.Foreground"),
          HorizontalAlignment = HorizontalAlignment.Stretch,
          TextAlignment = TextAlignment.Left,
          VerticalAlignment = VerticalAlignment.Center,
          Margin = new Thickness(4.0, 4.0, 4.0, 4.0),
          TextWrapping = TextWrapping.WrapWithOverflow,
        };

        Grid.SetRow(leftChannelSourceNameTextBlock2Channels, 0);
        Grid.SetColumn(leftChannelSourceNameTextBlock2Channels, 0);
        inputChannelsConfigurationGrid2Channels.Children.Add(leftChannelSourceNameTextBlock2Channels);

        // Read-only combos with no SelectionChanged handler. Their names do not start with
        // 'channelName', so the FindChild lookups for channel combos elsewhere do not find them.
        var leftChannelSourceNameComboBox2Channels = new ComboBox
        {
          Name = "channelLeftNameComboBox",
          Text = CultureManager.GetString(this.LanguagePack, "3.2.2"),
          ItemsSource = this.InputChannelNameSortList.Where(o => o.Key == 0).First().Value,
          SelectedValuePath = "Value",
          DisplayMemberPath = "Name",
          SelectedValue = this.Fronts[this.sourceIndex].InputChannelNames[0],
          IsEnabled = false,
          HorizontalAlignment = HorizontalAlignment.Stretch,
          HorizontalContentAlignment = HorizontalAlignment.Left,
          VerticalAlignment = VerticalAlignment.Center,
          Margin = new Thickness(4.0, 4.0, 4.0, 4.0),
          Padding = new Thickness(2.0, 2.0, 2.0, 2.0),
          Foreground = (Brush)this.TryFindResource("Qualenia.LightGray.Foreground"),
          Background = (Brush)this.TryFindResource("Qualenia.Main.Background"),
          Style = (Style)this.TryFindResource("Qualenia.ComboBoxStyle"),
        };

        Grid.SetRow(leftChannelSourceNameComboBox2Channels, 0);
        Grid.SetColumn(leftChannelSourceNameComboBox2Channels, 1);
        inputChannelsConfigurationGrid2Channels.Children.Add(leftChannelSourceNameComboBox2Channels);

        inputChannelsConfigurationGrid2Channels.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
        var rightChannelSourceNameTextBlock2Channels = new TextBlock
        {
          Tag = 2,
          Text = CultureManager.GetString(this.LanguagePack, "3.4") + " 2",
          Foreground = (Brush)this.TryFindResource("Qualenia.LightGray.Foreground"),
          HorizontalAlignment = HorizontalAlignment.Stretch,
          TextAlignment = TextAlignment.Left,
          VerticalAlignment = VerticalAlignment.Center,
          Margin = new Thickness(4.0, 4.0, 4.0, 4.0),
          TextWrapping = TextWrapping.WrapWithOverflow
        };

        Grid.SetRow(rightChannelSourceNameTextBlock2Channels, 1);
        Grid.SetColumn(rightChannelSourceNameTextBlock2Channels, 0);
        inputChannelsConfigurationGrid2Channels.Children.Add(rightChannelSourceNameTextBlock2Channels);

        var rightChannelSourceNameComboBox2Channels = new ComboBox
        {
          Name = "channelRightNameComboBox",
          Text = CultureManager.GetString(this.LanguagePack, "3.2.3"),
          ItemsSource = this.InputChannelNameSortList.Where(o => o.Key == 1).First().Value,
          SelectedValuePath = "Value",
          DisplayMemberPath = "Name",
          SelectedValue = this.Fronts[this.sourceIndex].InputChannelNames[1],
          IsEnabled = false,
          HorizontalAlignment = HorizontalAlignment.Stretch,
          HorizontalContentAlignment = HorizontalAlignment.Left,
          VerticalAlignment = VerticalAlignment.Center,
          Margin = new Thickness(4.0, 4.0, 4.0, 4.0),
          Padding = new Thickness(2.0, 2.0, 2.0, 2.0),
          Foreground = (Brush)this.TryFindResource("Qualenia.LightGray.Foreground"),
          Background = (Brush)this.TryFindResource("Qualenia.Main.Background"),
          Style = (Style)this.TryFindResource("Qualenia.ComboBoxStyle"),
        };

        Grid.SetRow(rightChannelSourceNameComboBox2Channels, 1);
        Grid.SetColumn(rightChannelSourceNameComboBox2Channels, 1);
        inputChannelsConfigurationGrid2Channels.Children.Add(rightChannelSourceNameComboBox2Channels);
      }
      else
      {
        // Full layout: rows 3 to 6 follow, each added just before its content.
        var parTopLayout = new TextBlock()
        {
          Text = CultureManager.GetString(this.LanguagePack, "3.1.1"),
          Margin = new Thickness(8.0, 8.0, 0.0, 0.0),
          VerticalAlignment = VerticalAlignment.Top,
          HorizontalAlignment = HorizontalAlignment.Left,
          Foreground = (Brush)this.TryFindResource("Qualenia.LightGray.Foreground"),
          TextWrapping = TextWrapping.Wrap,
        };

        Grid.SetRow(parTopLayout, 2);
        Grid.SetColumn(parTopLayout, 0);
        this.ContentGrid.Children.Add(parTopLayout);

        this.ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = System.Windows.GridLength.Auto });
        var parPrimaryLayout = new StackPanel()
        {
          Orientation = Orientation.Horizontal,
          HorizontalAlignment = HorizontalAlignment.Stretch,
          VerticalAlignment = VerticalAlignment.Stretch,
          Margin = new Thickness(8.0)
        };

        var parPrimaryLayoutLeft = new TextBlock()
        {
          Text = CultureManager.GetString(this.LanguagePack, "3.3"),
          Foreground = (Brush)this.TryFindResource("Qualenia.LightGray.Foreground"),
          VerticalAlignment = VerticalAlignment.Center,
          Margin = new Thickness(0.0, 0.0, 8.0, 0.0),
          FontWeight = FontWeights.Bold,
        };

        // IsChecked is set before the Checked and Unchecked handlers are attached, so building the
        // switch fires neither. Once they are attached, each toggle reloads the page.
        var parLayoutSwitch = new SwitchToggleButton()
        {
          IsChecked = this.Fronts[this.sourceIndex].IsHighLevel,
          Width = 60.0,
          Height = 30.0,
          Style = (Style)this.TryFindResource("Qualenia.SwitchToggleButtonStyle"),
        };

        // The switch is drawn rotated 180 degrees about its own center. Only its look changes, and
        // the IsChecked to IsHighLevel mapping stays as set above.
        var parLayoutSwitchTransform = new RotateTransform(180.0);
        parLayoutSwitchTransform.CenterX = parLayoutSwitch.Width / 2.0;
        parLayoutSwitchTransform.CenterY = parLayoutSwitch.Height / 2.0;
        parLayoutSwitch.RenderTransform = parLayoutSwitchTransform;
        parLayoutSwitch.Checked += this.LevelSwitch_Checked;
        parLayoutSwitch.Unchecked += this.LevelSwitch_Unchecked;

        var parPrimaryLayoutRight = new TextBlock()
        {
          Text = CultureManager.GetString(this.LanguagePack, "3.2"),
          Foreground = (Brush)this.TryFindResource("Qualenia.LightGray.Foreground"),
          VerticalAlignment = VerticalAlignment.Center,
          Margin = new Thickness(8.0, 0.0, 0.0, 0.0),
          FontWeight = FontWeights.Bold,
        };

        parPrimaryLayout.Children.Add(parPrimaryLayoutLeft);
        parPrimaryLayout.Children.Add(parLayoutSwitch);
        parPrimaryLayout.Children.Add(parPrimaryLayoutRight);

        Grid.SetRow(parPrimaryLayout, 3);
        Grid.SetColumn(parPrimaryLayout, 0);
        this.ContentGrid.Children.Add(parPrimaryLayout);

        this.ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = System.Windows.GridLength.Auto });
        var parLayoutFrameOem = new Border()
        {
          HorizontalAlignment = HorizontalAlignment.Stretch,
          VerticalAlignment = VerticalAlignment.Stretch,
          BorderBrush = (Brush)this.TryFindResource("Qualenia.LightGray.Foreground"),
          BorderThickness = new Thickness(0.5),
          Margin = new Thickness(8.0),
          Padding = new Thickness(0, 4, 0, 4)
        };

        var parLayoutFrameOemInner = new ScrollViewer()
        {
          HorizontalAlignment = HorizontalAlignment.Stretch,
          VerticalAlignment = VerticalAlignment.Stretch,
          HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
          VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };

        // Horizontal row of preset tiles inside a scroll viewer, so a long preset list scrolls
        // sideways instead of widening the page.
        var parLayoutOemConfigTextRadioButtonPanel = new StackPanel()
        {
          Orientation = Orientation.Horizontal,
          HorizontalAlignment = HorizontalAlignment.Stretch,
          VerticalAlignment = VerticalAlignment.Stretch,
        };

        for (var i = 0; i < this.OemConfigurationCollection.Count; i++)
        {
          // Tag carries the preset Id as a byte, which OemConfigTextRadioButton_Checked casts back
          // with (byte). Names use 'oemConfiguration' plus the list position rather than the Id,
          // because the focus handler searches by position.
          var parLayoutOemConfigTextRadioButton = new TextRadioButton()
          {
            Tag = this.OemConfigurationCollection[i].Id,
            Name = "oemConfiguration" + i.ToString(),
            Width = 100.0,
            Height = 100.0,
            Margin = new Thickness(2.0, 2.0, 2.0, 2.0),
            GroupName = "InputConfiguration",
            IsChecked = this.Fronts[this.sourceIndex].SelectedInputConfigurationId == this.OemConfigurationCollection[i].Id ? true : false,
            TopContent = this.OemConfigurationCollection[i].TopText,
            UpperContent = this.OemConfigurationCollection[i].UpperText,
            LowerContent = this.OemConfigurationCollection[i].LowerText,
            BottomContent = this.OemConfigurationCollection[i].BottomText,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Foreground = (Brush)this.TryFindResource("Qualenia.White.Foreground"),
            Style = (Style)this.FindResource("QualeniaWizards.TextRadioButtonStyle"),
          };
          // Attached after IsChecked is set, so the initial check mark does not reset the names
          // already stored for this source.
          parLayoutOemConfigTextRadioButton.Checked += this.OemConfigTextRadioButton_Checked;

          parLayoutOemConfigTextRadioButtonPanel.Children.Add(parLayoutOemConfigTextRadioButton);
        }

        parLayoutFrameOemInner.Content = parLayoutOemConfigTextRadioButtonPanel;
        parLayoutFrameOem.Child = parLayoutFrameOemInner;

        Grid.SetRow(parLayoutFrameOem, 4);
        Grid.SetColumn(parLayoutFrameOem, 0);
        this.ContentGrid.Children.Add(parLayoutFrameOem);

        
        this.ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = System.Windows.GridLength.Auto });
        var deriveSubStackPanel = new StackPanel()
        {
          Name = "deriveSubStackPanel",
          Orientation = Orientation.Horizontal,
          HorizontalAlignment = HorizontalAlignment.Stretch,
          VerticalAlignment = VerticalAlignment.Stretch,
          Margin = new Thickness(8.0, 0.0, 0.0, 0.0),
        };

        var deriveSubTextBlock = new TextBlock()
        {
          Text = CultureManager.GetString(this.LanguagePack, "3.6.0"),
          Foreground = (Brush)this.TryFindResource("Qualenia.LightGray.Foreground"),
          VerticalAlignment = VerticalAlignment.Center,
          Margin = new Thickness(0.0, 0.0, 8.0, 0.0),
        };

        // SelectedValue comes from the stored DeriveSub as a byte, matching the byte Value of each
        // SubDerivationCollection item.
        var deriveSubComboBox = new ComboBox
        {
          Name = "deriveSubComboBox",
          ItemsSource = this.SubDerivationCollection,
          SelectedValuePath = "Value",
          DisplayMemberPath = "Name",
          SelectedValue = (byte)this.Fronts[this.sourceIndex].DeriveSub,
          Width = 180,
          HorizontalAlignment = HorizontalAlignment.Stretch,
          HorizontalContentAlignment = HorizontalAlignment.Left,
          VerticalAlignment = VerticalAlignment.Center,
          Margin = new Thickness(4.0, 4.0, 4.0, 4.0),
          Padding = new Thickness(2.0, 2.0, 2.0, 2.0),
          Foreground = (Brush)this.TryFindResource("Qualenia.LightGray.Foreground"),
          Background = (Brush)this.TryFindResource("Qualenia.Main.Background"),
          Style = (Style)this.TryFindResource("Qualenia.ComboBoxStyle"),
        };
        // Attached after SelectedValue is set, so the initial selection does not write back into
        // the model.
        deriveSubComboBox.SelectionChanged += this.DeriveSubComboBox_SelectionChanged;

        deriveSubStackPanel.Children.Add(deriveSubTextBlock);
        deriveSubStackPanel.Children.Add(deriveSubComboBox);

        Grid.SetRow(deriveSubStackPanel, 5);
        Grid.SetColumn(deriveSubStackPanel, 0);
        this.ContentGrid.Children.Add(deriveSubStackPanel);

        // Runs after the panel is in ContentGrid, because SetDerivationSubStackPanelVisibility
        // finds it by name through FindChild.
        this.SetDerivationSubStackPanelVisibility();

        // Row 6 is the only star-sized row and takes the remaining height, so the channel list
        // scrolls inside it.
        this.ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
        var inputChannelsScrollViewer = new ScrollViewer()
        {
          HorizontalAlignment = HorizontalAlignment.Stretch,
          VerticalAlignment = VerticalAlignment.Stretch,
          HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
          VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
          Margin = new Thickness(8.0),
        };

        Grid.SetRow(inputChannelsScrollViewer, 6);
        Grid.SetColumn(inputChannelsScrollViewer, 0);
        this.ContentGrid.Children.Add(inputChannelsScrollViewer);

        var inputChannelsConfigurationGrid = new Grid()
        {
          HorizontalAlignment = HorizontalAlignment.Stretch,
          VerticalAlignment = VerticalAlignment.Stretch
        };

        inputChannelsScrollViewer.Content = inputChannelsConfigurationGrid;

        inputChannelsConfigurationGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(90) });
        inputChannelsConfigurationGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(200) });

        // row counts only the channels shown, so hidden channels leave no gaps, while control
        // names and Tags use the channel index i. Example: with channel 1 hidden, channel 2 sits
        // in grid row 1 but is still named channelName2 with Tag 2.
        var row = 0;
        for (int i = 0; i < this.Sources[this.sourceIndex].InputChannels.Length; i++)
        {
          if (this.Sources[this.sourceIndex].InputChannels[i].IsEnabled != (byte)TargetEnableStatus.NonRemovableDisabled)
          {
            var inputChannelType = this.Sources[this.sourceIndex].InputChannels[i].GetInputChannelType();
            // In low-level mode SpeakerIn channels get no controls. In high-level mode every
            // channel that is not NonRemovableDisabled is shown.
            if (this.Fronts[this.sourceIndex].IsHighLevel || (inputChannelType != InputChannelType.SpeakerIn))
            {
              inputChannelsConfigurationGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
              var channelSourceNameTextBlock = new TextBlock
              {
                Tag = i,
                Text = CultureManager.GetString(this.LanguagePack, "3.4") + " " + (i + 1).ToString(),
                Foreground = (Brush)this.TryFindResource("Qualenia.LightGray.Foreground"),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                TextAlignment = TextAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(4.0, 4.0, 4.0, 4.0),
                TextWrapping = TextWrapping.WrapWithOverflow
              };

              Grid.SetRow(channelSourceNameTextBlock, row);
              Grid.SetColumn(channelSourceNameTextBlock, 0);
              inputChannelsConfigurationGrid.Children.Add(channelSourceNameTextBlock);

              // Each combo binds to its own channel's list in InputChannelNameSortList, with Value
              // as the selected value. Its SelectedValue must therefore be a byte present in that
              // list. Combos are enabled only for the user-defined preset 0.
              var channelSourceNameComboBox = new ComboBox
              {
                Tag = i,
                Name = "channelName" + i.ToString(),
                ItemsSource = this.InputChannelNameSortList.Where(o => o.Key == i).First().Value,
                SelectedValuePath = "Value",
                DisplayMemberPath = "Name",
                SelectedValue = this.Fronts[this.sourceIndex].InputChannelNames[i],
                IsEnabled = this.Fronts[this.sourceIndex].SelectedInputConfigurationId == 0x00 ? true : false,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(4.0, 4.0, 4.0, 4.0),
                Padding = new Thickness(2.0, 2.0, 2.0, 2.0),
                Foreground = (Brush)this.TryFindResource("Qualenia.LightGray.Foreground"),
                Background = (Brush)this.TryFindResource("Qualenia.Main.Background"),
                Style = (Style)this.TryFindResource("Qualenia.ComboBoxStyle"),
              };
              // Attached after SelectedValue is set, so restoring the stored name fires no change.
              channelSourceNameComboBox.SelectionChanged += this.InputChannelNameComboBox_SelectionChanged;

              Grid.SetRow(channelSourceNameComboBox, row);
              Grid.SetColumn(channelSourceNameComboBox, 1);
              inputChannelsConfigurationGrid.Children.Add(channelSourceNameComboBox);

              row++;
            }
          }
        }
      }

      // Exclusivity pass: each non-zero name already held by a channel is removed from all other
      // channels' lists so it cannot be picked twice. Example: channel 0 holds 0x50, so 0x50
      // leaves the lists of channels 1, 2 and so on. The pass skips code 0, so it stays selectable
      // in every list.
      if (this.InputChannelNameSortList != null)
      {
        for (int i = 0; i < this.Sources[this.sourceIndex].InputChannels.Length; i++)
        {
          if (this.Sources[this.sourceIndex].InputChannels[i].IsEnabled != (byte)TargetEnableStatus.NonRemovableDisabled)
          {
            var keyIndex = this.InputChannelNameSortList.IndexOfKey(i);
            // The item comes from the master list. The per-channel lists hold the same ValueItem
            // objects, so Remove below finds it by reference.
            var valueOfIndex = this.InputChannelNameCollection.First(o => o.Value == this.Fronts[this.sourceIndex].InputChannelNames[i]);

            if ((valueOfIndex.Value != 0x00) && (valueOfIndex.Value != 0x00))
            {
              for (int j = 0; j < this.InputChannelNameSortList.Count; j++)
              {
                if (j != keyIndex)
                {
                  // Null entries belong to NonRemovableDisabled channels and are skipped.
                  if (this.InputChannelNameSortList.ElementAt(j).Value != null)
                  {
                    this.InputChannelNameSortList.ElementAt(j).Value.Remove(valueOfIndex);
                  }
                }
              }
            }
          }
        }
      }

      // The handler unsubscribes itself after one run, so each PlotPageLayout leads to a single
      // focus attempt.
      this.LayoutUpdated += this.CompleteSetup_P03_InputConfiguration_LayoutUpdated;
    }

    /// <summary>
    /// Runs after a layout pass has built the visual tree, where FindChild can reach the tiles
    /// inside the scroll viewer, and moves focus to the checked preset tile.
    /// </summary>
    private void CompleteSetup_P03_InputConfiguration_LayoutUpdated(object sender, EventArgs e)
    {
      if (this.OemConfigurationCollection != null)
      {
        for (int i = 0; i < this.OemConfigurationCollection.Count; i++)
        {
          // The lookup matches by name prefix, so 'oemConfiguration1' could also match
          // 'oemConfiguration10'. Tiles are added in list order, so the lower-numbered tile is met
          // first in the search.
          var txtRadBtn = FindChild<TextRadioButton>(this.ContentGrid, "oemConfiguration" + i.ToString());

          if (txtRadBtn != null)
          {
            if (txtRadBtn.IsChecked == true)
            {
              txtRadBtn.Focus();
              break;
            }
          }
        }
      }

      // Unsubscribes even when no tile was found or checked.
      this.LayoutUpdated -= this.CompleteSetup_P03_InputConfiguration_LayoutUpdated;
    }

    /// <summary>
    /// Writes a localized name into the Tag of every channel of each enabled source, using that
    /// source's own mode. A name longer than the channel's TagLength is cut. Example: a
    /// 12-character name with TagLength 8 keeps its first 8 characters. Code 0 maps to its own
    /// string, '3.3.1' or '3.2.1', so unnamed channels also get a Tag.
    /// </summary>
    private void SetChannelName()
    {
      if (this.Sources == null)
      {
        return;
      }

      var tag = string.Empty;

      for (int i = 0; i < this.Sources.Length; i++)
      {
        if ((this.Sources[i].IsEnabled != (byte)TargetEnableStatus.IsDisabled) && (this.Sources[i].IsEnabled != (byte)TargetEnableStatus.NonRemovableDisabled))
        {
          for (int j = 0; j < this.Sources[i].InputChannels.Length; j++)
          {
            // A code with no text in the source's mode gives an empty string, and the channel
            // keeps its previous Tag.
            tag = this.GetInputChannelNameString(this.Fronts[i].InputChannelNames[j], this.Fronts[i].IsHighLevel);
            if (!string.IsNullOrEmpty(tag))
            {
              this.Sources[i].InputChannels[j].Tag = tag.Length <= this.Sources[i].InputChannels[j].TagLength ? tag : tag.Substring(0, (int)this.Sources[i].InputChannels[j].TagLength);
            }
          }
        }
      }
    }

    /// <summary>
    /// Switching to low-level mode clears the current source's names, preset and derive choice,
    /// then rebuilds the page. The name codes, the presets and the visible channels all depend on
    /// the mode.
    /// </summary>
    private void LevelSwitch_Unchecked(object sender, RoutedEventArgs e)
    {
      this.Fronts[this.sourceIndex].IsHighLevel = false;
      this.Fronts[this.sourceIndex].ResetInputChannels();
      this.Fronts[this.sourceIndex].SelectedInputConfigurationId = 0x00;
      this.Fronts[this.sourceIndex].DeriveSub = DerivationSub.FrontInputs;

      this.Wizard.Button1.IsEnabled = this.Fronts[this.sourceIndex].CheckConfiguration();

      // LoadPage recreates the switch, so the control that raised this event is replaced by a new
      // one.
      this.LoadPage();
    }

    /// <summary>
    /// Same reset and rebuild as the Unchecked handler, for high-level mode.
    /// </summary>
    private void LevelSwitch_Checked(object sender, RoutedEventArgs e)
    {
      this.Fronts[this.sourceIndex].IsHighLevel = true;
      this.Fronts[this.sourceIndex].ResetInputChannels();
      this.Fronts[this.sourceIndex].SelectedInputConfigurationId = 0x00;
      this.Fronts[this.sourceIndex].DeriveSub = DerivationSub.FrontInputs;

      this.Wizard.Button1.IsEnabled = this.Fronts[this.sourceIndex].CheckConfiguration();

      this.LoadPage();
    }

    /// <summary>
    /// Applies a preset tile. Every channel is first reset to 0, in the model and in its combo,
    /// which returns every held name to the other lists. Only then does
    /// OemConfiguration_ComboBoxCompilation select the preset's names, so each one is still present
    /// in its target combo's list.
    /// </summary>
    private void OemConfigTextRadioButton_Checked(object sender, RoutedEventArgs e)
    {
      // Dispatcher.Invoke called on the UI thread runs the delegate at once, so the handler
      // finishes before the Checked event returns.
      this.Dispatcher.Invoke(new Action(() =>
      {
        if (sender is TextRadioButton)
        {
          TextRadioButton txtr = (TextRadioButton)sender;
          if ((this.Sources != null) && (this.sourceIndex < this.Sources.Length) && (this.Sources[this.sourceIndex].InputChannels != null) && (this.InputChannelNameSortList != null) && (this.OemConfigurationCollection != null))
          {
            this.Fronts[this.sourceIndex].ResetInputChannels();
            // The tile's Tag holds the preset Id boxed as a byte, so this cast must match the type
            // PlotPageLayout stored.
            this.Fronts[this.sourceIndex].SelectedInputConfigurationId = (byte)txtr.Tag;
            this.Fronts[this.sourceIndex].DeriveSub = DerivationSub.FrontInputs;

            // Setting the derive combo fires DeriveSubComboBox_SelectionChanged when the value
            // differs, which writes the same FrontInputs value back.
            var deriveSubComboBox = FindChild<ComboBox>(this.ContentGrid, "deriveSubComboBox");
            if (deriveSubComboBox != null)
            {
              deriveSubComboBox.SelectedValue = (byte)this.Fronts[this.sourceIndex].DeriveSub;
            }

            for (int i = 0; i < this.Sources[this.sourceIndex].InputChannels.Length; i++)
            {
              if (this.Sources[this.sourceIndex].InputChannels[i].IsEnabled != (byte)TargetEnableStatus.NonRemovableDisabled)
              {
                // Setting SelectedValue to 0 fires InputChannelNameComboBox_SelectionChanged for
                // each combo that held a name. That handler stores 0 and returns the old name to
                // the other lists.
                var channelSourceNameComboBox = FindChild<ComboBox>(this.ContentGrid, "channelName" + i.ToString());
                if (channelSourceNameComboBox != null)
                {
                  if (this.Fronts[this.sourceIndex].IsHighLevel)
                  {
                    channelSourceNameComboBox.SelectedValue = (byte)0x00;
                  }
                  else
                  {
                    channelSourceNameComboBox.SelectedValue = (byte)0x00;
                  }

                  // Manual editing is allowed only for the user-defined preset. Any other preset
                  // locks the combos it fills.
                  if ((byte)txtr.Tag == 0x00)
                  {
                    channelSourceNameComboBox.IsEnabled = true;
                  }
                  else
                  {
                    channelSourceNameComboBox.IsEnabled = false;
                  }
                }
              }
            }

            // Preset 0 stops after clearing. Other Ids look up their ConfigurationItem in the
            // current mode's list.
            if ((byte)txtr.Tag != 0x00)
            {
              if (this.OemConfigurationCollection.Where(o => o.Id == (byte)txtr.Tag).Count() > 0)
              {
                var oemConfig = this.OemConfigurationCollection.Where(o => o.Id == (byte)txtr.Tag).First();
                if (oemConfig != null)
                {
                  this.OemConfiguration_ComboBoxCompilation(oemConfig, this.Fronts[this.sourceIndex].IsHighLevel);
                }
              }
            }
          }
        }
      }));
    }

    /// <summary>
    /// Fills the channel combos in preset order: front, rear, center, sub and surround, each name
    /// going to the next shown channel. It stops at the first name that finds no channel left.
    /// Example, high level, 2wayFront+Rear on six shown channels: 0x5C, 0x6C, 0x57 and 0x67 go to
    /// channels 0 to 3, then 0x90 and 0xA0 to channels 4 and 5.
    /// </summary>
    private void OemConfiguration_ComboBoxCompilation(ConfigurationItem oemConfig, bool isHighLevelConfig)
    {
      // nextChannelIndex is passed through every call, so one preset never gives a channel two
      // names.
      var nextChannelIndex = 0;
      // Front, rear and center skip the sub and surround types and NotConnected, matching
      // ConfigurationItem's channel count.
      if ((oemConfig.Front != InputFrontType.NotConnected) && (oemConfig.Front != InputFrontType.Subwoofer) && (oemConfig.Front != InputFrontType.SubwooferLR) && (oemConfig.Front != InputFrontType.Surround))
      {
        if (isHighLevelConfig)
        {
          switch (oemConfig.Front)
          {
            case InputFrontType.Full:
              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x50))
              {
                return;
              }

              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x60))
              {
                return;
              }

              break;
            case InputFrontType.TwoWay:
              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x5C))
              {
                return;
              }

              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x6C))
              {
                return;
              }

              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x57))
              {
                return;
              }

              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x67))
              {
                return;
              }

              break;
            case InputFrontType.ThreeWay:
              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x5C))
              {
                return;
              }

              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x6C))
              {
                return;
              }

              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x5B))
              {
                return;
              }

              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x6B))
              {
                return;
              }

              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x57))
              {
                return;
              }

              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x67))
              {
                return;
              }

              break;
          }
        }
        else
        {
          // Low level handles only Full at front, rear and center. The low-level preset list has
          // no other type at those positions.
          if (oemConfig.Front == InputFrontType.Full)
          {
            if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x50))
            {
              return;
            }

            if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x60))
            {
              return;
            }
          }
        }
      }

      if ((oemConfig.Rear != InputFrontType.NotConnected) && (oemConfig.Rear != InputFrontType.Subwoofer) && (oemConfig.Rear != InputFrontType.SubwooferLR) && (oemConfig.Rear != InputFrontType.Surround))
      {
        if (isHighLevelConfig)
        {
          switch (oemConfig.Rear)
          {
            case InputFrontType.Full:
              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x90))
              {
                return;
              }

              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0xA0))
              {
                return;
              }

              break;
            case InputFrontType.TwoWay:
              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x9C))
              {
                return;
              }

              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0xAC))
              {
                return;
              }

              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x97))
              {
                return;
              }

              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0xA7))
              {
                return;
              }

              break;
            case InputFrontType.ThreeWay:
              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x9C))
              {
                return;
              }

              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0xAC))
              {
                return;
              }

              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x9B))
              {
                return;
              }

              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0xAB))
              {
                return;
              }

              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x97))
              {
                return;
              }

              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0xA7))
              {
                return;
              }

              break;
          }
        }
        else
        {
          if (oemConfig.Rear == InputFrontType.Full)
          {
            if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x90))
            {
              return;
            }

            if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0xA0))
            {
              return;
            }
          }
        }
      }

      if ((oemConfig.Center != InputFrontType.NotConnected) && (oemConfig.Center != InputFrontType.Subwoofer) && (oemConfig.Center != InputFrontType.SubwooferLR) && (oemConfig.Center != InputFrontType.Surround))
      {
        if (isHighLevelConfig)
        {
          switch (oemConfig.Center)
          {
            case InputFrontType.Full:
              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x70))
              {
                return;
              }

              break;
            // A TwoWay center takes two channels, 0x7C and then 0x77.
            case InputFrontType.TwoWay:
              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x7C))
              {
                return;
              }

              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x77))
              {
                return;
              }

              break;
          }
        }
        else
        {
          if (oemConfig.Center == InputFrontType.Full)
          {
            if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0x70))
            {
              return;
            }
          }
        }
      }

      // Both modes use the same sub codes: 0xF0 for Subwoofer, and 0xD0 then 0xE0 for SubwooferLR.
      if ((oemConfig.Subwoofer == InputFrontType.Subwoofer) || (oemConfig.Subwoofer == InputFrontType.SubwooferLR))
      {
        if (isHighLevelConfig)
        {
          switch (oemConfig.Subwoofer)
          {
            case InputFrontType.Subwoofer:
              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0xF0))
              {
                return;
              }

              break;
            case InputFrontType.SubwooferLR:
              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0xD0))
              {
                return;
              }

              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0xE0))
              {
                return;
              }

              break;
          }
        }
        else
        {
          switch (oemConfig.Subwoofer)
          {
            case InputFrontType.Subwoofer:
              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0xF0))
              {
                return;
              }

              break;
            case InputFrontType.SubwooferLR:
              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0xD0))
              {
                return;
              }

              if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0xE0))
              {
                return;
              }

              break;
          }
        }
      }

      // Surround takes two channels, 0xB1 and then 0xB2, in both modes.
      if (oemConfig.Surround == InputFrontType.Surround)
      {
        if (isHighLevelConfig)
        {
          if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0xB1))
          {
            return;
          }

          if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0xB2))
          {
            return;
          }
        }
        else
        {
          if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0xB1))
          {
            return;
          }

          if (!this.GetAndSetInputChannelNameComboBox(nextChannelIndex, out nextChannelIndex, 0xB2))
          {
            return;
          }
        }
      }
    }

    /// <summary>
    /// Returns false only when channelIndex is past the last channel, and then sets
    /// nextChannelIndex to the channel count so later calls fail too. NonRemovableDisabled channels
    /// and channels hidden on the low-level page are passed over, and the code goes to the next
    /// shown channel. This method never writes InputChannelNames itself. The stored value
    /// changes only through the combo box's SelectionChanged handler.
    /// </summary>
    private bool GetAndSetInputChannelNameComboBox(int channelIndex, out int nextChannelIndex, byte channelNameToSelect)
    {
      // Example: in low-level mode with channels 0 and 1 of type SpeakerIn, a call with
      // channelIndex 0 lands on channel 2 and returns nextChannelIndex 3.
      while ((channelIndex < this.Sources[this.sourceIndex].InputChannels.Length) && ((this.Sources[this.sourceIndex].InputChannels[channelIndex].IsEnabled == (byte)TargetEnableStatus.NonRemovableDisabled) || (!this.Fronts[this.sourceIndex].IsHighLevel && (this.Sources[this.sourceIndex].InputChannels[channelIndex].GetInputChannelType() == InputChannelType.SpeakerIn))))
      {
        channelIndex++;
      }

      if (channelIndex >= this.Sources[this.sourceIndex].InputChannels.Length)
      {
        nextChannelIndex = this.Sources[this.sourceIndex].InputChannels.Length;
        return false;
      }

      // The lookup matches by prefix, so 'channelName1' could also match 'channelName10'. Combos
      // are added in channel order, so channel 1's combo is met first when it exists.
      var channelSourceNameComboBox = FindChild<ComboBox>(this.ContentGrid, "channelName" + channelIndex.ToString());
      if (channelSourceNameComboBox != null)
      {
        channelSourceNameComboBox.SelectedValue = channelNameToSelect;
      }

      nextChannelIndex = channelIndex + 1;
      return true;
    }

    /// <summary>
    /// Keeps the model and the option lists in step with a channel combo. Tag holds the channel
    /// index set in PlotPageLayout. A change that adds no item is ignored.
    /// </summary>
    private void InputChannelNameComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (sender is ComboBox)
      {
        ComboBox channelNameComboBox = (ComboBox)sender;
        if ((this.Sources != null) && (this.sourceIndex < this.Sources.Length) && (this.Sources[this.sourceIndex].InputChannels != null) && (this.InputChannelNameSortList != null) && ((int)channelNameComboBox.Tag < this.Sources[this.sourceIndex].InputChannels.Length) && (e.AddedItems.Count > 0))
        {
          byte value = ((ValueItem)e.AddedItems[0]).Value;
          // The model is updated before the lists, so CheckConfiguration below reads the new
          // value.
          this.Fronts[this.sourceIndex].InputChannelNames[(int)channelNameComboBox.Tag] = value;

          // Only a change from an earlier selection adjusts the other lists. The first selection
          // of a combo has no removed item.
          if (e.RemovedItems.Count > 0)
          {
            this.UpdateInputChannelNameSortedList(channelNameComboBox, (ValueItem)e.RemovedItems[0]);
          }

          // A name change can add or remove the front, rear or sub groups that decide whether the
          // derive panel is shown.
          this.SetDerivationSubStackPanelVisibility();

          this.Wizard.Button1.IsEnabled = this.Fronts[this.sourceIndex].CheckConfiguration();
        }
      }
    }

    /// <summary>
    /// Stores the derive choice for the current source.
    /// </summary>
    private void DeriveSubComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (sender is ComboBox)
      {
        ComboBox rdd = (ComboBox)sender;
        if ((this.Sources != null) && (this.sourceIndex < this.Sources.Length))
        {
          // SelectedValue is the boxed byte Value of a ValueItem. Unboxing it as DerivationSub
          // works because the enum's underlying type is byte.
          this.Fronts[this.sourceIndex].DeriveSub = (DerivationSub)rdd.SelectedValue;          
        }
      }
    }

    /// <summary>
    /// The checks run in order, and the first that matches hides the panel: all names 0, any sub
    /// code, front names without rear names, and rear names without front names. Anything else
    /// shows it. Hidden keeps the row's space, so the channel list below does not move.
    /// </summary>
    private void SetDerivationSubStackPanelVisibility()
    {
      if ((this.ContentGrid != null) && (this.Sources != null) && (this.sourceIndex < this.Sources.Length))
      {
        var deriveSubStackPanel = FindChild<StackPanel>(this.ContentGrid, "deriveSubStackPanel");
        if (deriveSubStackPanel != null)
        {
          // High level groups codes by their upper four bits, so 0x5C and 0x57 count as front
          // names. The low-level branch compares exact codes.
          if (this.Fronts[this.sourceIndex].IsHighLevel)
          {
            // A source with no channels also lands here, since both counts are 0.
            if (this.Fronts[this.sourceIndex].InputChannelNames.Where(x => x == 0x00).Count() == this.Fronts[this.sourceIndex].InputChannelNames.Count())
            {
              deriveSubStackPanel.Visibility = System.Windows.Visibility.Hidden;
              return;
            }

            // Any sub code hides the panel, whatever else is named.
            if ((this.Fronts[this.sourceIndex].InputChannelNames.Where(x => x == 0xF0).Count() != 0) || (this.Fronts[this.sourceIndex].InputChannelNames.Where(x => x == 0xD0).Count() != 0) || (this.Fronts[this.sourceIndex].InputChannelNames.Where(x => x == 0xE0).Count() != 0))
            {
              deriveSubStackPanel.Visibility = System.Windows.Visibility.Hidden;
              return;
            }

            // Example, high level: names 0x5C, 0x6C, 0x90 and 0xA0 are not all zero, include no
            // sub code and have both front and rear, so the panel is shown. Names 0x50, 0x60, 0
            // and 0 hide it at this check.
            if ((this.Fronts[this.sourceIndex].InputChannelNames.Where(x => (x & 0xF0) == 0x50).Count() != 0) || (this.Fronts[this.sourceIndex].InputChannelNames.Where(x => (x & 0xF0) == 0x60).Count() != 0))
            {
              if (this.Fronts[this.sourceIndex].InputChannelNames.Where(x => (x & 0xF0) == 0x90).Count() == 0)
              {
                if (this.Fronts[this.sourceIndex].InputChannelNames.Where(x => (x & 0xF0) == 0xA0).Count() == 0)
                {
                  deriveSubStackPanel.Visibility = System.Windows.Visibility.Hidden;
                  return;
                }
              }
            }

            if ((this.Fronts[this.sourceIndex].InputChannelNames.Where(x => (x & 0xF0) == 0x90).Count() != 0) || (this.Fronts[this.sourceIndex].InputChannelNames.Where(x => (x & 0xF0) == 0xA0).Count() != 0))
            {
              if (this.Fronts[this.sourceIndex].InputChannelNames.Where(x => (x & 0xF0) == 0x50).Count() == 0)
              {
                if (this.Fronts[this.sourceIndex].InputChannelNames.Where(x => (x & 0xF0) == 0x60).Count() == 0)
                {
                  deriveSubStackPanel.Visibility = System.Windows.Visibility.Hidden;
                  return;
                }
              }
            }

            deriveSubStackPanel.Visibility = System.Windows.Visibility.Visible;
          }
          else
          {
            if (this.Fronts[this.sourceIndex].InputChannelNames.Where(x => x == 0x00).Count() == this.Fronts[this.sourceIndex].InputChannelNames.Count())
            {
              deriveSubStackPanel.Visibility = System.Windows.Visibility.Hidden;
              return;
            }

            if ((this.Fronts[this.sourceIndex].InputChannelNames.Where(x => x == 0xF0).Count() != 0) || (this.Fronts[this.sourceIndex].InputChannelNames.Where(x => x == 0xD0).Count() != 0) || (this.Fronts[this.sourceIndex].InputChannelNames.Where(x => x == 0xE0).Count() != 0))
            {
              deriveSubStackPanel.Visibility = System.Windows.Visibility.Hidden;
              return;
            }

            if ((this.Fronts[this.sourceIndex].InputChannelNames.Where(x => x == 0x50).Count() != 0) || (this.Fronts[this.sourceIndex].InputChannelNames.Where(x => x == 0x60).Count() != 0))
            {
              if (this.Fronts[this.sourceIndex].InputChannelNames.Where(x => x == 0x90).Count() == 0)
              {
                if (this.Fronts[this.sourceIndex].InputChannelNames.Where(x => x == 0xA0).Count() == 0)
                {
                  deriveSubStackPanel.Visibility = System.Windows.Visibility.Hidden;
                  return;
                }
              }
            }

            if ((this.Fronts[this.sourceIndex].InputChannelNames.Where(x => x == 0x90).Count() != 0) || (this.Fronts[this.sourceIndex].InputChannelNames.Where(x => x == 0xA0).Count() != 0))
            {
              if (this.Fronts[this.sourceIndex].InputChannelNames.Where(x => x == 0x50).Count() == 0)
              {
                if (this.Fronts[this.sourceIndex].InputChannelNames.Where(x => x == 0x60).Count() == 0)
                {
                  deriveSubStackPanel.Visibility = System.Windows.Visibility.Hidden;
                  return;
                }
              }
            }

            deriveSubStackPanel.Visibility = System.Windows.Visibility.Visible;
          }
        }
      }
    }

    /// <summary>
    /// Maps a name code to its localized text for the given mode. A code outside that mode's table
    /// returns string.Empty, for example 0x5C in low-level mode. The same keys label the combo
    /// entries built in InitializeInputChannelName_SortedList_Collections, so the two tables must
    /// stay alike.
    /// </summary>
    public string GetInputChannelNameString(byte channelName, bool isHighLevelChannel)
    {
      if (isHighLevelChannel)
      {
        switch (channelName)
        {
          case 0x00:
            return CultureManager.GetString(this.LanguagePack, "3.3.1");

          case 0x50:
            return CultureManager.GetString(this.LanguagePack, "3.3.2");
          case 0x5C:
            return CultureManager.GetString(this.LanguagePack, "3.3.3");
          case 0x5B:
            return CultureManager.GetString(this.LanguagePack, "3.3.4");
          case 0x57:
            return CultureManager.GetString(this.LanguagePack, "3.3.5");
          case 0x60:
            return CultureManager.GetString(this.LanguagePack, "3.3.6");
          case 0x6C:
            return CultureManager.GetString(this.LanguagePack, "3.3.7");
          case 0x6B:
            return CultureManager.GetString(this.LanguagePack, "3.3.8");
          case 0x67:
            return CultureManager.GetString(this.LanguagePack, "3.3.9");
          case 0x90:
            return CultureManager.GetString(this.LanguagePack, "3.3.10");
          case 0x9C:
            return CultureManager.GetString(this.LanguagePack, "3.3.11");
          case 0x9B:
            return CultureManager.GetString(this.LanguagePack, "3.3.12");
          case 0x97:
            return CultureManager.GetString(this.LanguagePack, "3.3.13");
          case 0xA0:
            return CultureManager.GetString(this.LanguagePack, "3.3.14");
          case 0xAC:
            return CultureManager.GetString(this.LanguagePack, "3.3.15");
          case 0xAB:
            return CultureManager.GetString(this.LanguagePack, "3.3.16");
          case 0xA7:
            return CultureManager.GetString(this.LanguagePack, "3.3.17");
          case 0x70:
            return CultureManager.GetString(this.LanguagePack, "3.3.18");
          case 0x7C:
            return CultureManager.GetString(this.LanguagePack, "3.3.19");
          case 0x77:
            return CultureManager.GetString(this.LanguagePack, "3.3.20");

          case 0xF0:
            return CultureManager.GetString(this.LanguagePack, "3.3.21");
          case 0xD0:
            return CultureManager.GetString(this.LanguagePack, "3.3.22");
          case 0xE0:
            return CultureManager.GetString(this.LanguagePack, "3.3.23");

          case 0xB1:
            return CultureManager.GetString(this.LanguagePack, "3.3.24");
          case 0xB2:
            return CultureManager.GetString(this.LanguagePack, "3.3.25");
        }
      }
      else
      {
        switch (channelName)
        {
          case 0x00:
            return CultureManager.GetString(this.LanguagePack, "3.2.1");

          case 0x50:
            return CultureManager.GetString(this.LanguagePack, "3.2.2");
          case 0x60:
            return CultureManager.GetString(this.LanguagePack, "3.2.3");

          case 0x90:
            return CultureManager.GetString(this.LanguagePack, "3.2.4");
          case 0xA0:
            return CultureManager.GetString(this.LanguagePack, "3.2.5");

          case 0x70:
            return CultureManager.GetString(this.LanguagePack, "3.2.6");

          case 0xF0:
            return CultureManager.GetString(this.LanguagePack, "3.2.7");
          case 0xD0:
            return CultureManager.GetString(this.LanguagePack, "3.2.8");
          case 0xE0:
            return CultureManager.GetString(this.LanguagePack, "3.2.9");

          case 0xB1:
            return CultureManager.GetString(this.LanguagePack, "3.2.10");
          case 0xB2:
            return CultureManager.GetString(this.LanguagePack, "3.2.11");
        }
      }

      return string.Empty;
    }

    /// <summary>
    /// Builds the master list for the mode and one list per channel of the current source. Priority
    /// follows list order from 0 upward, and InsertItem_OrderSortedList uses it to put a returned
    /// name back in its place.
    /// </summary>
    private void InitializeInputChannelName_SortedList_Collections(bool isHighLevelChannel)
    {
      this.InputChannelNameCollection = new ObservableCollection<ValueItem>();

      // Any exception raised while building is caught and dropped, so the fields stay as far as
      // they were built.
      try
      {
        if (isHighLevelChannel)
        {
          // Code 0 comes first with Priority 0, so a returned item is never inserted before it.
          InputChannelNameCollection.Add(new ValueItem(0x00, CultureManager.GetString(this.LanguagePack, "3.3.1"), 0x00));

          InputChannelNameCollection.Add(new ValueItem(0x50, CultureManager.GetString(this.LanguagePack, "3.3.2"), 0x01));
          InputChannelNameCollection.Add(new ValueItem(0x5C, CultureManager.GetString(this.LanguagePack, "3.3.3"), 0x02));
          InputChannelNameCollection.Add(new ValueItem(0x5B, CultureManager.GetString(this.LanguagePack, "3.3.4"), 0x03));
          InputChannelNameCollection.Add(new ValueItem(0x57, CultureManager.GetString(this.LanguagePack, "3.3.5"), 0x04));
          InputChannelNameCollection.Add(new ValueItem(0x60, CultureManager.GetString(this.LanguagePack, "3.3.6"), 0x05));
          InputChannelNameCollection.Add(new ValueItem(0x6C, CultureManager.GetString(this.LanguagePack, "3.3.7"), 0x06));
          InputChannelNameCollection.Add(new ValueItem(0x6B, CultureManager.GetString(this.LanguagePack, "3.3.8"), 0x07));
          InputChannelNameCollection.Add(new ValueItem(0x67, CultureManager.GetString(this.LanguagePack, "3.3.9"), 0x08));

          InputChannelNameCollection.Add(new ValueItem(0x90, CultureManager.GetString(this.LanguagePack, "3.3.10"), 0x09));
          InputChannelNameCollection.Add(new ValueItem(0x9C, CultureManager.GetString(this.LanguagePack, "3.3.11"), 0x0A));
          InputChannelNameCollection.Add(new ValueItem(0x9B, CultureManager.GetString(this.LanguagePack, "3.3.12"), 0x0B));
          InputChannelNameCollection.Add(new ValueItem(0x97, CultureManager.GetString(this.LanguagePack, "3.3.13"), 0x0C));
          InputChannelNameCollection.Add(new ValueItem(0xA0, CultureManager.GetString(this.LanguagePack, "3.3.14"), 0x0D));
          InputChannelNameCollection.Add(new ValueItem(0xAC, CultureManager.GetString(this.LanguagePack, "3.3.15"), 0x0E));
          InputChannelNameCollection.Add(new ValueItem(0xAB, CultureManager.GetString(this.LanguagePack, "3.3.16"), 0x0F));
          InputChannelNameCollection.Add(new ValueItem(0xA7, CultureManager.GetString(this.LanguagePack, "3.3.17"), 0x10));

          InputChannelNameCollection.Add(new ValueItem(0x70, CultureManager.GetString(this.LanguagePack, "3.3.18"), 0x11));
          InputChannelNameCollection.Add(new ValueItem(0x7C, CultureManager.GetString(this.LanguagePack, "3.3.19"), 0x12));
          InputChannelNameCollection.Add(new ValueItem(0x77, CultureManager.GetString(this.LanguagePack, "3.3.20"), 0x13));

          InputChannelNameCollection.Add(new ValueItem(0xF0, CultureManager.GetString(this.LanguagePack, "3.3.21"), 0x14));
          InputChannelNameCollection.Add(new ValueItem(0xD0, CultureManager.GetString(this.LanguagePack, "3.3.22"), 0x15));
          InputChannelNameCollection.Add(new ValueItem(0xE0, CultureManager.GetString(this.LanguagePack, "3.3.23"), 0x16));

          InputChannelNameCollection.Add(new ValueItem(0xB1, CultureManager.GetString(this.LanguagePack, "3.3.24"), 0x17));
          InputChannelNameCollection.Add(new ValueItem(0xB2, CultureManager.GetString(this.LanguagePack, "3.3.25"), 0x18));
        }
        else
        {
          InputChannelNameCollection.Add(new ValueItem(0x00, CultureManager.GetString(this.LanguagePack, "3.2.1"), 0x00));

          InputChannelNameCollection.Add(new ValueItem(0x50, CultureManager.GetString(this.LanguagePack, "3.2.2"), 0x01));
          InputChannelNameCollection.Add(new ValueItem(0x60, CultureManager.GetString(this.LanguagePack, "3.2.3"), 0x02));

          InputChannelNameCollection.Add(new ValueItem(0x90, CultureManager.GetString(this.LanguagePack, "3.2.4"), 0x03));
          InputChannelNameCollection.Add(new ValueItem(0xA0, CultureManager.GetString(this.LanguagePack, "3.2.5"), 0x04));

          InputChannelNameCollection.Add(new ValueItem(0x70, CultureManager.GetString(this.LanguagePack, "3.2.6"), 0x05));

          InputChannelNameCollection.Add(new ValueItem(0xF0, CultureManager.GetString(this.LanguagePack, "3.2.7"), 0x06));
          InputChannelNameCollection.Add(new ValueItem(0xD0, CultureManager.GetString(this.LanguagePack, "3.2.8"), 0x07));
          InputChannelNameCollection.Add(new ValueItem(0xE0, CultureManager.GetString(this.LanguagePack, "3.2.9"), 0x08));

          InputChannelNameCollection.Add(new ValueItem(0xB1, CultureManager.GetString(this.LanguagePack, "3.2.10"), 0x09));
          InputChannelNameCollection.Add(new ValueItem(0xB2, CultureManager.GetString(this.LanguagePack, "3.2.11"), 0x0A));
        }

        // The sort list is replaced on each call, and the combos built afterwards bind to the new
        // per-channel lists.
        this.InputChannelNameSortList = new SortedList<int, ObservableCollection<ValueItem>>();

        if (this.Sources != null)
        {
          for (int i = 0; i < this.Sources[this.sourceIndex].InputChannels.Length; i++)
          {
            // NonRemovableDisabled channels get a null list. The exclusivity pass skips null
            // entries, and the other loops skip these channels.
            if (this.Sources[this.sourceIndex].InputChannels[i].IsEnabled == (byte)TargetEnableStatus.NonRemovableDisabled)
            {
              this.InputChannelNameSortList.Add(i, null);
            }
            else
            {
              // Each list is a new collection over the same ValueItem objects, so removing an item
              // from one channel's list leaves the other lists and the master list intact.
              this.InputChannelNameSortList.Add(i, new ObservableCollection<ValueItem>(InputChannelNameCollection));
            }
          }
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Builds the preset tiles for the mode. Ids are reused between modes for different presets:
    /// 0x05 is Front+Rear+Center at high level and Front+Rear+Center+Sub at low level. The level
    /// switch handlers reset the stored Id to 0.
    /// </summary>
    private void Initialize_OemConfigurationCollection(bool isHighLevelChannel)
    {
      this.OemConfigurationCollection = new ObservableCollection<ConfigurationItem>();

      if (isHighLevelChannel)
      {
        // High-level channel counts from ConfigurationItem: Front 2, Front+Rear 4,
        // 2wayFront+2wayRear 8, and 3wayFront+Center+Sub 6 + 1 + 1 = 8.
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x00, "UserDefined", this.LanguagePack, InputFrontType.NotConnected, InputFrontType.NotConnected, InputFrontType.NotConnected, InputFrontType.NotConnected, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x01, "Front", this.LanguagePack, InputFrontType.Full, InputFrontType.NotConnected, InputFrontType.NotConnected, InputFrontType.NotConnected, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x02, "Front+Rear", this.LanguagePack, InputFrontType.Full, InputFrontType.Full, InputFrontType.NotConnected, InputFrontType.NotConnected, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x03, "Front+Rear+Sub", this.LanguagePack, InputFrontType.Full, InputFrontType.Full, InputFrontType.NotConnected, InputFrontType.Subwoofer, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x04, "Front+Rear+SubL/R", this.LanguagePack, InputFrontType.Full, InputFrontType.Full, InputFrontType.NotConnected, InputFrontType.SubwooferLR, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x05, "Front+Rear+Center", this.LanguagePack, InputFrontType.Full, InputFrontType.Full, InputFrontType.Full, InputFrontType.NotConnected, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x06, "Front+Rear+Center+Sub", this.LanguagePack, InputFrontType.Full, InputFrontType.Full, InputFrontType.Full, InputFrontType.Subwoofer, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x07, "Front+Rear+Center+SubL/R", this.LanguagePack, InputFrontType.Full, InputFrontType.Full, InputFrontType.Full, InputFrontType.SubwooferLR, InputFrontType.NotConnected));

        this.OemConfigurationCollection.Add(new ConfigurationItem(0x08, "2wayFront+Rear", this.LanguagePack, InputFrontType.TwoWay, InputFrontType.Full, InputFrontType.NotConnected, InputFrontType.NotConnected, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x09, "2wayFront+Rear+Sub", this.LanguagePack, InputFrontType.TwoWay, InputFrontType.Full, InputFrontType.NotConnected, InputFrontType.Subwoofer, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x0A, "2wayFront+Rear+SubL/R", this.LanguagePack, InputFrontType.TwoWay, InputFrontType.Full, InputFrontType.NotConnected, InputFrontType.SubwooferLR, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x0B, "2wayFront+Rear+Center", this.LanguagePack, InputFrontType.TwoWay, InputFrontType.Full, InputFrontType.Full, InputFrontType.NotConnected, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x0C, "2wayFront+Rear+Center+Sub", this.LanguagePack, InputFrontType.TwoWay, InputFrontType.Full, InputFrontType.Full, InputFrontType.Subwoofer, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x0D, "2wayFront+Center+Sub", this.LanguagePack, InputFrontType.TwoWay, InputFrontType.NotConnected, InputFrontType.Full, InputFrontType.Subwoofer, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x0E, "2wayFront+2wayRear", this.LanguagePack, InputFrontType.TwoWay, InputFrontType.TwoWay, InputFrontType.NotConnected, InputFrontType.NotConnected, InputFrontType.NotConnected));

        this.OemConfigurationCollection.Add(new ConfigurationItem(0x0F, "3wayFront", this.LanguagePack, InputFrontType.ThreeWay, InputFrontType.NotConnected, InputFrontType.NotConnected, InputFrontType.NotConnected, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x10, "3wayFront+Rear", this.LanguagePack, InputFrontType.ThreeWay, InputFrontType.Full, InputFrontType.NotConnected, InputFrontType.NotConnected, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x11, "3wayFront+Sub", this.LanguagePack, InputFrontType.ThreeWay, InputFrontType.NotConnected, InputFrontType.NotConnected, InputFrontType.Subwoofer, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x12, "3wayFront+SubL/R", this.LanguagePack, InputFrontType.ThreeWay, InputFrontType.NotConnected, InputFrontType.NotConnected, InputFrontType.SubwooferLR, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x13, "3wayFront+Center+Sub", this.LanguagePack, InputFrontType.ThreeWay, InputFrontType.NotConnected, InputFrontType.Full, InputFrontType.Subwoofer, InputFrontType.NotConnected));
      }
      else
      {
        // Low-level presets use only Full at front, rear and center. Example counts:
        // Front+Surround needs 2 + 2 = 4 channels, and Front+Center+Sub+Surround needs 2 + 1 + 1 +
        // 2 = 6.
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x00, "UserDefined", this.LanguagePack, InputFrontType.NotConnected, InputFrontType.NotConnected, InputFrontType.NotConnected, InputFrontType.NotConnected, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x01, "Front", this.LanguagePack, InputFrontType.Full, InputFrontType.NotConnected, InputFrontType.NotConnected, InputFrontType.NotConnected, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x02, "Front+Rear", this.LanguagePack, InputFrontType.Full, InputFrontType.Full, InputFrontType.NotConnected, InputFrontType.NotConnected, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x03, "Front+Rear+Sub", this.LanguagePack, InputFrontType.Full, InputFrontType.Full, InputFrontType.NotConnected, InputFrontType.Subwoofer, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x04, "Front+Rear+SubL/R", this.LanguagePack, InputFrontType.Full, InputFrontType.Full, InputFrontType.NotConnected, InputFrontType.SubwooferLR, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x05, "Front+Rear+Center+Sub", this.LanguagePack, InputFrontType.Full, InputFrontType.Full, InputFrontType.Full, InputFrontType.Subwoofer, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x06, "Front+Rear+Center+SubL/R", this.LanguagePack, InputFrontType.Full, InputFrontType.Full, InputFrontType.Full, InputFrontType.SubwooferLR, InputFrontType.NotConnected));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x07, "Front+Rear+Center+Sub+Surround", this.LanguagePack, InputFrontType.Full, InputFrontType.Full, InputFrontType.Full, InputFrontType.Subwoofer, InputFrontType.Surround));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x08, "Front+Surround", this.LanguagePack, InputFrontType.Full, InputFrontType.NotConnected, InputFrontType.NotConnected, InputFrontType.NotConnected, InputFrontType.Surround));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x09, "Front+Center+Sub+Surround", this.LanguagePack, InputFrontType.Full, InputFrontType.NotConnected, InputFrontType.Full, InputFrontType.Subwoofer, InputFrontType.Surround));
        this.OemConfigurationCollection.Add(new ConfigurationItem(0x0A, "Front+Rear+Center+Sub+Surround", this.LanguagePack, InputFrontType.Full, InputFrontType.Full, InputFrontType.Full, InputFrontType.Subwoofer, InputFrontType.Surround));
      }

      // Presets that need more channels than the source has usable ones are removed.
      // NonRemovableDisabled channels, and SpeakerIn channels on the low-level page, are not
      // counted. Example with 4 usable channels: "Front" (2) and "Front+Rear" (4) stay, and
      // "Front+Rear+Sub" (5) is removed.
      if ((this.Sources != null) && (this.sourceIndex < this.Sources.Length) && (this.Sources[this.sourceIndex].InputChannels != null))
      {
        // Usable channels are counted by the same rule PlotPageLayout uses to decide which
        // channels get a combo.
        var inputChannelsCount = 0;
        for (int i = 0; i < this.Sources[this.sourceIndex].InputChannels.Length; i++)
        {
          if ((this.Sources[this.sourceIndex].InputChannels[i].IsEnabled != (byte)TargetEnableStatus.NonRemovableDisabled) && (isHighLevelChannel || (this.Sources[this.sourceIndex].InputChannels[i].GetInputChannelType() != InputChannelType.SpeakerIn)))
          {
            inputChannelsCount++;
          }
        }

        for (int i = 0; i < this.OemConfigurationCollection.Count; i++)
        {
          if (this.OemConfigurationCollection[i].InputChannelsCount > inputChannelsCount)
          {
            this.OemConfigurationCollection.RemoveAt(i);
            i--; //force the 'for' to repeat this index number, since on the remove, the objects shift to left by one
          }
        }
      }
    }

    /// <summary>
    /// Moves names between the other channels' lists after one combo changes from removedItem to
    /// its current item. For each other shown channel there are three cases. If the old name was 0,
    /// only the new name is removed. If the new name is 0, only the old name is put back. Otherwise
    /// the old name is put back and the new one removed. Example: channel 2 changes 0x50 to 0x60,
    /// so every other list regains 0x50 and loses 0x60.
    /// </summary>
    private void UpdateInputChannelNameSortedList(ComboBox currentChannelNameComboBox, ValueItem removedItem)
    {
      // With no current item the lists stay as they are.
      ValueItem currentValueItem = (ValueItem)currentChannelNameComboBox.SelectedItem;

      if (currentValueItem != null)
      {
        for (int i = 0; i < this.Sources[this.sourceIndex].InputChannels.Length; i++)
        {
          if (this.Sources[this.sourceIndex].InputChannels[i].IsEnabled != (byte)TargetEnableStatus.NonRemovableDisabled)
          {
            var channelNameComboBox = FindChild<ComboBox>(this.ContentGrid, "channelName" + i.ToString());
            // Other channels are found by combo name. Channels without a combo, hidden on the
            // low-level page or NonRemovableDisabled, are left alone.
            if ((channelNameComboBox != null) && (channelNameComboBox.Name != currentChannelNameComboBox.Name))
            {
              // removedItem is the combo's previous selection, and when it was 0 there is nothing
              // to put back.
              if ((removedItem.Value == 0x00) || (removedItem.Value == 0x00))
              {
                this.InputChannelNameSortList.Where(o => o.Key == i).First().Value.Remove(currentValueItem);
              }
              else if ((currentValueItem.Value == 0x00) || (currentValueItem.Value == 0x00))
              {
                InsertItem_OrderSortedList(this.InputChannelNameSortList.Where(o => o.Key == i).First().Value, removedItem);
              }
              else
              {
                InsertItem_OrderSortedList(this.InputChannelNameSortList.Where(o => o.Key == i).First().Value, removedItem);
                this.InputChannelNameSortList.Where(o => o.Key == i).First().Value.Remove(currentValueItem);
              }
            }
          }
        }
      }        
    }

    /// <summary>
    /// Inserts item before the first entry whose Priority is equal or higher, or appends it when
    /// none is. Example: priorities 0, 1, 3, 5 with an item of priority 2 give 0, 1, 2, 3, 5.
    /// Returns false only when collection or item is null.
    /// </summary>
    private bool InsertItem_OrderSortedList(ObservableCollection<ValueItem> collection, ValueItem item)
    {
      if ((collection != null) && (item != null))
      {
        for (int i = 0; i < collection.Count; i++)
        {
          if (item.Priority <= collection[i].Priority)
          {
            collection.Insert(i, item);
            return true;
          }
        }

        collection.Add(item);
        return true;
      }

      return false;
    }

    /// <summary>
    /// One entry per DerivationSub value, each Value being the enum's byte so it matches the
    /// (byte)DeriveSub used as SelectedValue. Enum.GetValues returns the values sorted, so the
    /// order is FrontInputs, RearInputs, FrontRearInputs.
    /// </summary>
    private void Initialize_SubDerivationCollection()
    {
      this.SubDerivationCollection = new ObservableCollection<ValueItem>();
      foreach (DerivationSub derSub in Enum.GetValues(typeof(DerivationSub)))
      {
        if (derSub == DerivationSub.FrontInputs)
        {
          this.SubDerivationCollection.Add(new ValueItem((byte)DerivationSub.FrontInputs, CultureManager.GetString(this.LanguagePack, "3.6.1"), 0x00));
        }

        if (derSub == DerivationSub.RearInputs)
        {
          this.SubDerivationCollection.Add(new ValueItem((byte)DerivationSub.RearInputs, CultureManager.GetString(this.LanguagePack, "3.6.2"), 0x00));
        }

        if (derSub == DerivationSub.FrontRearInputs)
        {
          // The combined entry joins the two single texts with ' + '.
          this.SubDerivationCollection.Add(new ValueItem((byte)DerivationSub.FrontRearInputs, CultureManager.GetString(this.LanguagePack, "3.6.1") + " + " + CultureManager.GetString(this.LanguagePack, "3.6.2"), 0x00));
        }
      }
    }

    /// <summary>
    /// Lazily yields every descendant of type T, depth first, each parent before its own
    /// descendants.
    /// </summary>
    private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
    {
      if (depObj != null)
      {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
        {
          DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
          if ((child != null) && (child is T))
          {
            yield return (T)child;
          }

          foreach (T childOfChild in FindVisualChildren<T>(child))
          {
            yield return childOfChild;
          }
        }
      }
    }

    /// <summary>
    /// Depth-first search for the first T whose Name starts with childName, or for the first T at
    /// all when childName is null or empty. Returns null when nothing matches. A T whose name does
    /// not match is not searched inside, so a named target nested in another T is not found.
    /// deriveSubStackPanel is a direct child of ContentGrid, so this does not hide it.
    /// </summary>
    public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
    {
      // Confirm parent exists.
      if (parent == null)
      {
        return null;
      }

      T foundChild = null;
      int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
      for (int i = 0; i < childrenCount; i++)
      {
        var child = VisualTreeHelper.GetChild(parent, i);

        // If the child is not of the request child type child
        T childType = child as T;
        if (childType == null)
        {
          // recursively drill down the tree
          foundChild = FindChild<T>(child, childName);

          // If the child is found, break so we do not overwrite the found child.
          if (foundChild != null) break;
        }
        else if (!string.IsNullOrEmpty(childName))
        {
          // Matching is by prefix, not equality, so callers depend on the order in which similarly
          // named controls were added.
          var frameworkElement = child as FrameworkElement;
          // If the child's name is set for search
          if (frameworkElement != null && frameworkElement.Name.StartsWith(childName))
          {
            // if the child's name is of the requested name
            foundChild = (T)child;
            break;
          }
        }
        else
        {
          // child element found.
          foundChild = (T)child;
          break;
        }
      }

      return foundChild;
    }

    /// <summary>
    /// Iterator form of FindChild. It yields one element, which is null when nothing matched, and
    /// yields nothing when parent is null. Its recursion goes through FindChild, so it never
    /// returns more than that one element.
    /// </summary>
    public static IEnumerable<T> FindChilds<T>(DependencyObject parent, string childName) where T : DependencyObject
    {
      // Confirm parent exists.
      if (parent == null)
      {
        yield break;
      }

      T foundChild = null;
      int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
      for (int i = 0; i < childrenCount; i++)
      {
        var child = VisualTreeHelper.GetChild(parent, i);

        // If the child is not of the request child type child
        T childType = child as T;
        if (childType == null)
        {
          // recursively drill down the tree
          foundChild = FindChild<T>(child, childName);

          // If the child is found, break so we do not overwrite the found child.
          if (foundChild != null) break;
        }
        else if (!string.IsNullOrEmpty(childName))
        {
          var frameworkElement = child as FrameworkElement;
          // If the child's name is set for search
          if (frameworkElement != null && frameworkElement.Name.StartsWith(childName))
          {
            // if the child's name is of the requested name
            foundChild = (T)child;
            break;
          }
        }
        else
        {
          // child element found.
          foundChild = (T)child;
          break;
        }
      }

      // Reached after the loop whether or not anything was found.
      yield return foundChild;
    }

    /// <summary>
    /// Sets the wait cursor for both WinForms and WPF, synchronously at Send priority, before the
    /// wizard moves on. Mouse.OverrideCursor then applies to the whole application until it is set
    /// back.
    /// </summary>
    private void SetCursorWait()
    {
      this.Dispatcher.Invoke(new Action(() =>
      {
        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
        Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
      }), System.Windows.Threading.DispatcherPriority.Send);
    }
  }
}
