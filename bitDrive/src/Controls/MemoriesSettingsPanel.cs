/*
 * Builds an editable list of memory settings: one MemorySettingsCluster for each entry of Memories
 * that is not always disabled, each with a name box, an enable toggle and a check box per entry of
 * Sources. Assigning Memories stores Clone snapshots and resets the per-memory change flags. A new
 * Memories or Sources array, or the template being applied, redraws the list, and nothing is drawn
 * until both arrays and the PART_Content panel exist. ApplyChanges compares each cluster with its
 * memory, writes the differences back into Memories, sends one command per kind of change and
 * raises DataChanged with the snapshot and the edited memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Culture;
using DataInterfaces;
using DataModels;

using CommandRequest;

namespace Controls
{
  class MemoriesSettingsPanel : SettingsPanelBase, ILanguage, INotifyDataChanged
  {
    /// <summary>
    /// Only assigning a new array runs OnMemoriesChanged; editing elements of the current array
    /// does not.
    /// </summary>
    public static readonly DependencyProperty MemoriesProperty =
          DependencyProperty.Register(
            "Memories",
            typeof(CMemory[]),
            typeof(MemoriesSettingsPanel),
            new FrameworkPropertyMetadata(OnMemoriesChanged));

    public static readonly DependencyProperty SourcesProperty =
          DependencyProperty.Register(
            "Sources",
            typeof(CSource[]),
            typeof(MemoriesSettingsPanel),
            new FrameworkPropertyMetadata(OnSourcesChanged));

    public static readonly DependencyProperty TitleProperty =
          DependencyProperty.Register(
            "Title",
            typeof(string),
            typeof(MemoriesSettingsPanel),
            new FrameworkPropertyMetadata());


    private ILanguagePack languagePack;
    /// <summary>
    /// Clone snapshots taken when Memories was last assigned, indexed like Memories, and passed to
    /// DataChanged as the earlier state.
    /// </summary>
    private CMemory[] prevMemories;
    /// <summary>
    /// Container found as "PART_Content" in OnApplyTemplate; while it is null, DrawControl and
    /// ApplyChanges do nothing.
    /// </summary>
    public StackPanel PART_ContentPanelMemories = null;

    static MemoriesSettingsPanel()
    {
      DefaultStyleKeyProperty.OverrideMetadata(
          typeof(MemoriesSettingsPanel),
          new FrameworkPropertyMetadata(typeof(MemoriesSettingsPanel)));
    }

    public MemoriesSettingsPanel()
      : base()
    { }

    public CMemory[] Memories
    {
      get { return (CMemory[])GetValue(MemoriesProperty); }
      set { SetValue(MemoriesProperty, value); }
    }

    /// <summary>
    /// Sizes prevMemories and the three flag arrays to Memories.Length and clears the flags; each
    /// snapshot is a separate CMemory object from its entry in Memories. When Memories becomes
    /// null, the old snapshots and flags are kept and DrawControl only empties the panel.
    /// </summary>
    private static void OnMemoriesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      MemoriesSettingsPanel memoriesSettingsPanel = d as MemoriesSettingsPanel;

      if (memoriesSettingsPanel.Memories != null)
      {
        memoriesSettingsPanel.prevMemories = new CMemory[memoriesSettingsPanel.Memories.Length];
        memoriesSettingsPanel.IsNameChanged = new bool[memoriesSettingsPanel.Memories.Length];
        memoriesSettingsPanel.IsEnableChanged = new bool[memoriesSettingsPanel.Memories.Length];
        memoriesSettingsPanel.IsSourcesChanged = new bool[memoriesSettingsPanel.Memories.Length];
        for (int i = 0; i < memoriesSettingsPanel.Memories.Length; i++)
        {
          memoriesSettingsPanel.prevMemories[i] = (CMemory)memoriesSettingsPanel.Memories[i].Clone();
          memoriesSettingsPanel.IsNameChanged[i] = false;
          memoriesSettingsPanel.IsEnableChanged[i] = false;
          memoriesSettingsPanel.IsSourcesChanged[i] = false;
        }
      }
      memoriesSettingsPanel.DrawControl();
    }

    public CSource[] Sources
    {
      get { return (CSource[])GetValue(SourcesProperty); }
      set { SetValue(SourcesProperty, value); }
    }

    /// <summary>
    /// Sources feeds the check boxes of every cluster, so the whole list is rebuilt.
    /// </summary>
    private static void OnSourcesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      MemoriesSettingsPanel memoriesSettingsPanel = d as MemoriesSettingsPanel;
      memoriesSettingsPanel.DrawControl();
    }


    public string Title
    {
      get { return (string)GetValue(TitleProperty); }
      private set { SetValue(TitleProperty, value); }
    }


    public ILanguagePack LanguagePack
    {
      get { return this.languagePack; }
      set
      {
        this.languagePack = value;
        SetStrings();
      }
    }

    public RelayCommand<CommandArgsMemoryTag> TagChangedCommand { get; set; }
    public RelayCommand<CommandArgsMemoryIsEnabled> IsEnabledChangedCommand { get; set; }
    public RelayCommand<CommandArgsMemorySource> SourceChangedCommand { get; set; }


    /// <summary>
    /// Indexed like Memories and set by the last ApplyChanges to show which kinds of change were
    /// applied to each memory; entries with no cluster keep their earlier value.
    /// </summary>
    public event DataChangedEventHandler DataChanged;
    public bool[] IsNameChanged { get; private set; }
    public bool[] IsEnableChanged { get; private set; }
    public bool[] IsSourcesChanged { get; private set; }



    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      PART_ContentPanelMemories = Template.FindName("PART_Content", this) as StackPanel;

      // Draws now in case Memories and Sources were set before the template supplied the panel.
      DrawControl();
    }

    public override void ApplyChanges()
    {
      if (PART_ContentPanelMemories != null)
      {
        foreach (MemorySettingsCluster memoriesSettingCluster in PART_ContentPanelMemories.Children.OfType<MemorySettingsCluster>())
        {
          bool isChanged = false;
          if (memoriesSettingCluster != null)
          {
            // The cluster's Tag is its index into Memories, set in DrawControl, so skipped
            // always-disabled memories do not shift the mapping.
            int i = (int)memoriesSettingCluster.Tag;
            IsNameChanged[i] = false;

            if (memoriesSettingCluster.NameTextBox.Text != this.Memories[i].Tag)
            {
              // A new name is applied only while the cluster's enable toggle is checked; otherwise
              // the edit is dropped and IsNameChanged[i] stays false.
              if (memoriesSettingCluster.PART_IsEnabledToggleButton.IsChecked == true)
              {
                this.Memories[i].Tag = memoriesSettingCluster.NameTextBox.Text;
                if (this.TagChangedCommand != null)
                {
                  var args = new CommandArgsMemoryTag {  MemoryRef = this.Memories[i].Key, TagLength = this.Memories[i].TagLength, Tag = this.Memories[i].Tag };
                  if (this.TagChangedCommand.CanExecute(null))
                  {
                    this.TagChangedCommand.Execute(args);
                    // After each executed command the calling thread sleeps for
                    // WAIT_DELAY_COMMAND_INMS, spacing commands apart; several changes make
                    // ApplyChanges block for a multiple of that delay.
                    System.Threading.Thread.Sleep((int)bitComposer.MainWindow.WAIT_DELAY_COMMAND_INMS);
                  }
                }
                isChanged = true;
                IsNameChanged[i] = true;
              }
            }


            IsEnableChanged[i] = false;
            // Only a switch between MEMORY_ENABLED and MEMORY_DISABLED counts; an always-enabled
            // or always-disabled memory matches neither side, so its state is left alone.
            if ((memoriesSettingCluster.PART_IsEnabledToggleButton.IsChecked == true && this.Memories[i].IsEnabled == CMemory.MEMORY_DISABLED)
                    || (memoriesSettingCluster.PART_IsEnabledToggleButton.IsChecked == false && this.Memories[i].IsEnabled == CMemory.MEMORY_ENABLED)
                    )
            {
              if (memoriesSettingCluster.PART_IsEnabledToggleButton.IsChecked == true)
              {
                this.Memories[i].IsEnabled = CMemory.MEMORY_ENABLED;
              }
              else
              {
                this.Memories[i].IsEnabled = CMemory.MEMORY_DISABLED;
              }
              if (IsEnabledChangedCommand != null)
              {
                var args = new CommandArgsMemoryIsEnabled { MemoryRef = this.Memories[i].Key, IsEnabled = this.Memories[i].IsEnabled };
                if (this.IsEnabledChangedCommand.CanExecute(null))
                {
                  this.IsEnabledChangedCommand.Execute(args);
                  System.Threading.Thread.Sleep((int)bitComposer.MainWindow.WAIT_DELAY_COMMAND_INMS);
                }
              }
              isChanged = true;
              IsEnableChanged[i] = true;
            }


            IsSourcesChanged[i] = false;
            // Source membership can only be edited for memories that are neither always enabled
            // nor always disabled.
            if (this.Memories[i].IsEnabled != CMemory.MEMORY_ALWAYS_ENABLED && this.Memories[i].IsEnabled != CMemory.MEMORY_ALWAYS_DISABLED)
            {
              List<byte> tmpSourceRefs = new List<byte>();
              tmpSourceRefs.AddRange(this.Memories[i].MemorySourceRefs);
              bool isChangedInvolvedSources = false;
              foreach (CheckBox checkBox in memoriesSettingCluster.PART_ContentPanelSources.Children.OfType<CheckBox>())
              {
                if (checkBox != null)
                {
                  // Check box Tags are 1-based positions in Sources, hence j - 1.
                  int j = (int)checkBox.Tag;
                  // Checked and missing adds the source key, unchecked and present removes it, and
                  // any other case leaves the list as it is.
                  if (checkBox.IsChecked == true)
                  {
                    if (!this.Memories[i].MemorySourceRefs.Contains(this.Sources[j - 1].Key))
                    {
                      tmpSourceRefs.Add(this.Sources[j - 1].Key);
                      isChangedInvolvedSources = true;
                    }
                  }
                  else
                  {
                    if (this.Memories[i].MemorySourceRefs.Contains(this.Sources[j - 1].Key))
                    {
                      tmpSourceRefs.Remove(this.Sources[j - 1].Key);
                      isChangedInvolvedSources = true;
                    }
                  }
                }
              }

              //Order Sources (by Key)
              if (isChangedInvolvedSources)
              {
                // After a change, the stored list is rebuilt in ascending key order. E.g. stored
                // [1, 3] with source key 2 newly checked: tmp is [1, 3, 2], stored becomes [1, 2,
                // 3]. With no change the stored order is kept.
                this.Memories[i].MemorySourceRefs.Clear();
                this.Memories[i].MemorySourceRefs.AddRange(tmpSourceRefs.OrderBy(o => o).ToList());
              }

              if ((tmpSourceRefs != null) && (isChangedInvolvedSources == true))
              {
                if (SourceChangedCommand != null)
                {
                  // SourceRefs is the memory's own list object, not a copy.
                  var args = new CommandArgsMemorySource { MemoryRef = this.Memories[i].Key, SourceRefs = this.Memories[i].MemorySourceRefs };
                  if (this.SourceChangedCommand.CanExecute(null))
                  {
                    this.SourceChangedCommand.Execute(args);
                    System.Threading.Thread.Sleep((int)bitComposer.MainWindow.WAIT_DELAY_COMMAND_INMS);
                  }
                }
                isChanged = true;
                IsSourcesChanged[i] = true;
              }
            }


            if (isChanged)
            {
              if (this.DataChanged != null)
              {
                // Listeners get the snapshot from the last Memories assignment as the old value
                // and the edited memory as the new one.
                this.DataChanged(
                  this,
                  new DataChangedEventArgs(
                    this.prevMemories[i],
                    this.Memories[i]));

              }
              // Only the snapshot's Tag is brought up to date; its enable state and source list
              // keep their values from the last Memories assignment.
              prevMemories[i].Tag = this.Memories[i].Tag;
            }
          }
        }
      }
    }


    private void SetStrings()
    {
      if (this.LanguagePack == null) return;

      this.Title = CultureManager.GetString(LanguagePack, "8.2.1");
    }


    /// <summary>
    /// Rebuilds every cluster on each call, so edits not yet applied are lost. FindResource throws
    /// when the style key cannot be found.
    /// </summary>
    private void DrawControl()
    {
      if (PART_ContentPanelMemories != null)
      {
        PART_ContentPanelMemories.Children.Clear();

        if (this.Memories != null && this.Sources != null)
        {
          for (int i = 0; i < this.Memories.Length; i++)
          {
            // Always-disabled memories get no cluster, so ApplyChanges never visits them.
            if (this.Memories[i].IsEnabled != CMemory.MEMORY_ALWAYS_DISABLED)
            {

              MemorySettingsCluster cluster = new MemorySettingsCluster
              {
                Tag = i,
                Margin = new Thickness(4),
                LanguagePack = LanguagePack,
                Style = (Style)this.FindResource("Qualenia.MemorySettingsClusterStyle"),
                Sources = this.Sources,
                Memory = this.Memories[i]
              };

              PART_ContentPanelMemories.Children.Add(cluster);
            }
          }
        }
      }
    }

  }
}
