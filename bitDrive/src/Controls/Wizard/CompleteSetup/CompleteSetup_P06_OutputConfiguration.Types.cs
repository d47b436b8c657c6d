/*
 * Registers the dependency properties through which the output configuration wizard page holds its
 * state: the host wizard, title, device, output channels, channel names, loudspeaker models,
 * sources, mixers, crossovers, memories, groups and the selected car setup id. It also defines two
 * small nested record types whose properties can only be set through their constructors. Outputs
 * is the only property here with a change callback, so it is the one place where assigning a value
 * runs page code by itself.
 */
using DataModels;
using System.Windows;
using System.Windows.Controls;
using Extensions;
using Culture;

namespace Controls.Wizard.CompleteSetup
{
  /// <summary>
  /// Interaction logic for CompleteSetup_P06_OutputConfiguration.xaml
  /// </summary>
  public partial class CompleteSetup_P06_OutputConfiguration : UserControl, IWizardPage, ILanguage
  {
    #region Dependency Properties
    /// <summary>
    /// Defaults to null, so anything that reads Wizard before the host assigns it gets null.
    /// </summary>
    public static readonly DependencyProperty WizardProperty = DependencyProperty.Register("Wizard", typeof(IWizard), typeof(CompleteSetup_P06_OutputConfiguration), new PropertyMetadata(null));
    public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(CompleteSetup_P06_OutputConfiguration), new PropertyMetadata(string.Empty));
    public static readonly DependencyProperty DeviceProperty = DependencyProperty.Register("Device", typeof(CDevice), typeof(CompleteSetup_P06_OutputConfiguration), new FrameworkPropertyMetadata());
    /// <summary>
    /// OnOutputsChanged runs only when a different value is stored, and WPF compares arrays by
    /// reference. Replacing an element inside the current array therefore does not call it, while
    /// assigning a new array does.
    /// </summary>
    public static readonly DependencyProperty OutputsProperty = DependencyProperty.Register("Outputs", typeof(COutputChannel[]), typeof(CompleteSetup_P06_OutputConfiguration), new FrameworkPropertyMetadata(OnOutputsChanged));
    public static readonly DependencyProperty OutputChannelNamesProperty = DependencyProperty.Register("OutputChannelNames", typeof(byte[]), typeof(CompleteSetup_P06_OutputConfiguration), new FrameworkPropertyMetadata());
    public static readonly DependencyProperty LoudspeakerModelsProperty = DependencyProperty.Register("LoudspeakerModels", typeof(string[]), typeof(CompleteSetup_P06_OutputConfiguration), new FrameworkPropertyMetadata());
    public static readonly DependencyProperty SourcesProperty = DependencyProperty.Register("Sources", typeof(CSource[]), typeof(CompleteSetup_P06_OutputConfiguration), new FrameworkPropertyMetadata());
    /// <summary>
    /// Mixers and Crossovers are two-dimensional arrays, so elements are read with two indices.
    /// </summary>
    public static readonly DependencyProperty MixersProperty = DependencyProperty.Register("Mixers", typeof(CMixer[,]), typeof(CompleteSetup_P06_OutputConfiguration), new FrameworkPropertyMetadata());
    public static readonly DependencyProperty CrossoversProperty = DependencyProperty.Register("Crossovers", typeof(CCrossover[,]), typeof(CompleteSetup_P06_OutputConfiguration), new FrameworkPropertyMetadata());
    public static readonly DependencyProperty MemoriesProperty = DependencyProperty.Register("Memories", typeof(CMemory[]), typeof(CompleteSetup_P06_OutputConfiguration), new FrameworkPropertyMetadata());
    public static readonly DependencyProperty GroupsProperty = DependencyProperty.Register("Groups", typeof(CGroup[]), typeof(CompleteSetup_P06_OutputConfiguration), new FrameworkPropertyMetadata());
    /// <summary>
    /// The default is cast to byte because a dependency property's default value must match its
    /// registered type. An int literal 0 would make the registration throw.
    /// </summary>
    public static readonly DependencyProperty SelectedCarSetupIdProperty = DependencyProperty.Register("SelectedCarSetupId", typeof(byte), typeof(CompleteSetup_P06_OutputConfiguration), new FrameworkPropertyMetadata((byte)0));
    #endregion

    /// <summary>
    /// Because the setters are private, an item cannot change after it is constructed. Being
    /// protected, the type is visible only to this page and to classes derived from it.
    /// </summary>
    protected class ValueItem
    {
      public byte Value { get; private set; }
      public string Name { get; private set; }
      public byte Priority { get; private set; }

      public ValueItem(byte value, string name, byte priority)
      {
        Value = value;
        Name = name;
        Priority = priority;
      }
    }

    /// <summary>
    /// Stores one crossover channel's placement and frequency settings as a read-only snapshot.
    /// </summary>
    public class OutputCrossoverFront
    {
      public OutputChannelPosition Position { get; private set; }
      public OutputLoudspeakerType LoudspeakerType { get; private set; }

      public int CrossoverChannelIndex { get; private set; }
      /// <summary>
      /// Xo* hold the crossover cut frequencies, and Ch* hold the channel's allowed high-pass and
      /// low-pass limits.
      /// </summary>
      public float XoHighPassFrequency { get; private set; }
      public float XoLowPassFrequency { get; private set; }
      public float ChHighPassLimit { get; private set; }
      public float ChLowPassLimit { get; private set; }

      /// <summary>
      /// The four float parameters arrive in the order crossover high-pass, crossover low-pass,
      /// channel high-pass limit, channel low-pass limit. Swapping two of them still compiles, so
      /// check call sites carefully.
      /// </summary>
      public OutputCrossoverFront(int crossoverChannelIndex, OutputChannelPosition position, OutputLoudspeakerType loudspeakerType, float xover_hp_cutFreq, float xover_lp_cutFreq, float channel_hp_limit, float channel_lp_limit)
      {
        Position = position;
        LoudspeakerType = loudspeakerType;
        CrossoverChannelIndex = crossoverChannelIndex;
        XoHighPassFrequency = xover_hp_cutFreq;
        XoLowPassFrequency = xover_lp_cutFreq;
        ChHighPassLimit = channel_hp_limit;
        ChLowPassLimit = channel_lp_limit;
      }
    }
    
  }
}
