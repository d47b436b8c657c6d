/*
 * A WPF templated control for editing a device feature record of type CFeatureVolatileDefault. The
 * record holds a main volume, a current source, a current memory, one volume per group and per
 * zone, and a user tuning flag. Assigning FeatureVolatileDefault stores a clone as the baseline.
 * OnApplyTemplate then finds the template parts, fills the source and memory pick lists, and
 * builds a row for each eligible group and zone, with a numeric box bound two-way into the
 * record's volume arrays. ApplyChanges compares the edited record with the baseline, raises
 * DataChanged, takes a new baseline and sends the packed bytes through FeatureDataChangedCommand.
 * NotApplyChanges copies the baseline values back into the record.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;
using CommandRequest;
using Culture;
using DataInterfaces;
using DataModels;

namespace Controls.Feature
{
	/// <summary>
	/// Implements ILanguage through LanguagePack, which fills the title strings. Implements
	/// INotifyDataChanged through the DataChanged event, which ApplyChanges raises.
	/// </summary>
	internal class FeatureVolatileDefaultPanel : System.Windows.Controls.Control, ILanguage, INotifyDataChanged
	{
		/// <summary>
		/// The five title properties have private setters and default to an empty string. Only
		/// SetStrings fills them, so they stay empty until a LanguagePack is assigned.
		/// </summary>
		public static readonly System.Windows.DependencyProperty VolatileDefaultTitleProperty;

		public static readonly System.Windows.DependencyProperty MainVolumeTitleProperty;

		public static readonly System.Windows.DependencyProperty CurrentSourceTitleProperty;

		public static readonly System.Windows.DependencyProperty CurrentMemoryTitleProperty;

		public static readonly System.Windows.DependencyProperty UserTuningEnableTitleProperty;

		/// <summary>
		/// This is the only property registered with a change callback. OnFeatureChanged uses it to
		/// take a fresh baseline whenever a new record object is assigned.
		/// </summary>
		public static readonly System.Windows.DependencyProperty FeatureVolatileDefaultProperty;

		public static readonly System.Windows.DependencyProperty DeviceProperty;

		public static readonly System.Windows.DependencyProperty SourcesProperty;

		public static readonly System.Windows.DependencyProperty MemoriesProperty;

		public static readonly System.Windows.DependencyProperty ZonesProperty;

		public static readonly System.Windows.DependencyProperty GroupsProperty;

		public static readonly System.Windows.DependencyProperty UserTuningProperty;

		/// <summary>
		/// Both item collections are replaced with new instances on each template application.
		/// Bindings must therefore follow the property, not hold on to a collection instance.
		/// </summary>
		public static readonly System.Windows.DependencyProperty SourcesItemCollectionProperty;

		public static readonly System.Windows.DependencyProperty MemoriesItemCollectionProperty;

		private ILanguagePack languagePack;

		/// <summary>
		/// The PART_ fields stay null when the template has no element of that name, or a different
		/// element type, because the lookups use "as". DrawControl skips any section whose parts
		/// are missing.
		/// </summary>
		private System.Windows.Controls.Grid PART_ContentGrid;

		private System.Windows.Controls.Border PART_DeviceBorder;

		private System.Windows.Controls.Border PART_GroupsBorder;

		private System.Windows.Controls.Border PART_ZonesBorder;

		private System.Windows.Controls.Grid PART_GroupsContentGrid;

		private System.Windows.Controls.Grid PART_ZonesContentGrid;

		private System.Windows.Controls.Border PART_UserTuningBorder;

		/// <summary>
		/// Baseline copy of the feature record. CheckChanges compares against it, ApplyChanges
		/// replaces it, and NotApplyChanges restores values from it. It is null until a non-null
		/// record is assigned.
		/// </summary>
		private CFeatureVolatileDefault prevFeatureVolatileDefault;

		public string VolatileDefaultTitle
		{
			get => (string)GetValue(VolatileDefaultTitleProperty);
			private set => SetValue(VolatileDefaultTitleProperty, value);
		}

		public string MainVolumeTitle
		{
			get => (string)GetValue(MainVolumeTitleProperty);
			private set => SetValue(MainVolumeTitleProperty, value);
		}

		public string CurrentSourceTitle
		{
			get => (string)GetValue(CurrentSourceTitleProperty);
			private set => SetValue(CurrentSourceTitleProperty, value);
		}

		public string CurrentMemoryTitle
		{
			get => (string)GetValue(CurrentMemoryTitleProperty);
			private set => SetValue(CurrentMemoryTitleProperty, value);
		}

		public string UserTuningEnableTitle
		{
			get => (string)GetValue(UserTuningEnableTitleProperty);
			private set => SetValue(UserTuningEnableTitleProperty, value);
		}

		public CFeatureVolatileDefault FeatureVolatileDefault { get=> (CFeatureVolatileDefault)GetValue(FeatureVolatileDefaultProperty); set => SetValue(FeatureVolatileDefaultProperty, value); }

		/// <summary>
		/// Runs only when the property value changes, and stores a clone of the new record. If the
		/// new value is null, the baseline becomes null and CheckChanges then reports no change.
		/// Within this class, DrawControl is called only from OnApplyTemplate, so assigning a new
		/// record here does not rebuild the rows.
		/// </summary>
		private static void OnFeatureChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			(d as FeatureVolatileDefaultPanel).prevFeatureVolatileDefault = (CFeatureVolatileDefault)(d as FeatureVolatileDefaultPanel).FeatureVolatileDefault?.Clone();
		}

		public CDevice Device { get=> (CDevice)GetValue(DeviceProperty); set => SetValue(DeviceProperty, value); }

		public CSource[] Sources { get=> (CSource[])GetValue(SourcesProperty); set => SetValue(SourcesProperty, value); }

		public CMemory[] Memories { get=> (CMemory[])GetValue(MemoriesProperty); set => SetValue(MemoriesProperty, value); }

		public CZone[] Zones { get=> (CZone[])GetValue(ZonesProperty); set => SetValue(ZonesProperty, value); }

		public CGroup[] Groups { get=> (CGroup[])GetValue(GroupsProperty); set => SetValue(GroupsProperty, value); }

		public CUserTuning UserTuning { get=> (CUserTuning)GetValue(UserTuningProperty); set => SetValue(UserTuningProperty, value); }

		public System.Collections.ObjectModel.ObservableCollection<ValueItem> SourcesItemCollection { get=> (System.Collections.ObjectModel.ObservableCollection<ValueItem>)GetValue(SourcesItemCollectionProperty); set => SetValue(SourcesItemCollectionProperty, value); }

		public System.Collections.ObjectModel.ObservableCollection<ValueItem> MemoriesItemCollection { get=> (System.Collections.ObjectModel.ObservableCollection<ValueItem>)GetValue(MemoriesItemCollectionProperty); set => SetValue(MemoriesItemCollectionProperty, value); }

		public event DataChangedEventHandler DataChanged;

		/// <summary>
		/// Assigning a pack refreshes the title properties at once. DrawControl reads the backing
		/// field directly for the row label format.
		/// </summary>
		public ILanguagePack LanguagePack
		{
			get
			{
				return languagePack;
			}
			set
			{
				languagePack = value;
				SetStrings();
			}
		}

		/// <summary>
		/// Not invoked by any method in this class except FeatureIsEnabledChanged.
		/// </summary>
		public RelayCommand<CommandArgsFeatureSetField> FeatureFieldChangedCommand { get; set; }

		/// <summary>
		/// FeatureDataChanged executes this command after a successful ApplyChanges, and only when
		/// it is set and CanExecute(null) returns true.
		/// </summary>
		public RelayCommand<CommandArgsFeatureSetData> FeatureDataChangedCommand { get; set; }

		/// <summary>
		/// Registers every dependency property. It then overrides DefaultStyleKey so the theme
		/// style keyed to this type supplies the control template that holds the PART_ elements.
		/// </summary>
		static FeatureVolatileDefaultPanel()
		{
			VolatileDefaultTitleProperty = System.Windows.DependencyProperty.Register("VolatileDefaultTitle", typeof(string), typeof(FeatureVolatileDefaultPanel), new System.Windows.FrameworkPropertyMetadata(string.Empty));
			MainVolumeTitleProperty = System.Windows.DependencyProperty.Register("MainVolumeTitle", typeof(string), typeof(FeatureVolatileDefaultPanel), new System.Windows.FrameworkPropertyMetadata(string.Empty));
			CurrentSourceTitleProperty = System.Windows.DependencyProperty.Register("CurrentSourceTitle", typeof(string), typeof(FeatureVolatileDefaultPanel), new System.Windows.FrameworkPropertyMetadata(string.Empty));
			CurrentMemoryTitleProperty = System.Windows.DependencyProperty.Register("CurrentMemoryTitle", typeof(string), typeof(FeatureVolatileDefaultPanel), new System.Windows.FrameworkPropertyMetadata(string.Empty));
			UserTuningEnableTitleProperty = System.Windows.DependencyProperty.Register("UserTuningEnableTitle", typeof(string), typeof(FeatureVolatileDefaultPanel), new System.Windows.FrameworkPropertyMetadata(string.Empty));
			FeatureVolatileDefaultProperty = System.Windows.DependencyProperty.Register("FeatureVolatileDefault", typeof(CFeatureVolatileDefault), typeof(FeatureVolatileDefaultPanel), new System.Windows.FrameworkPropertyMetadata(OnFeatureChanged));
			DeviceProperty = System.Windows.DependencyProperty.Register("Device", typeof(CDevice), typeof(FeatureVolatileDefaultPanel), new System.Windows.FrameworkPropertyMetadata());
			SourcesProperty = System.Windows.DependencyProperty.Register("Sources", typeof(CSource[]), typeof(FeatureVolatileDefaultPanel), new System.Windows.FrameworkPropertyMetadata());
			MemoriesProperty = System.Windows.DependencyProperty.Register("Memories", typeof(CMemory[]), typeof(FeatureVolatileDefaultPanel), new System.Windows.FrameworkPropertyMetadata());
			ZonesProperty = System.Windows.DependencyProperty.Register("Zones", typeof(CZone[]), typeof(FeatureVolatileDefaultPanel), new System.Windows.FrameworkPropertyMetadata());
			GroupsProperty = System.Windows.DependencyProperty.Register("Groups", typeof(CGroup[]), typeof(FeatureVolatileDefaultPanel), new System.Windows.FrameworkPropertyMetadata());
			UserTuningProperty = System.Windows.DependencyProperty.Register("UserTuning", typeof(CUserTuning), typeof(FeatureVolatileDefaultPanel), new System.Windows.FrameworkPropertyMetadata());
			SourcesItemCollectionProperty = System.Windows.DependencyProperty.Register("SourcesItemCollection", typeof(System.Collections.ObjectModel.ObservableCollection<ValueItem>), typeof(FeatureVolatileDefaultPanel), new System.Windows.PropertyMetadata());
			MemoriesItemCollectionProperty = System.Windows.DependencyProperty.Register("MemoriesItemCollection", typeof(System.Collections.ObjectModel.ObservableCollection<ValueItem>), typeof(FeatureVolatileDefaultPanel), new System.Windows.PropertyMetadata());
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FeatureVolatileDefaultPanel), new FrameworkPropertyMetadata(typeof(FeatureVolatileDefaultPanel)));
		}

		public FeatureVolatileDefaultPanel()
		{
			prevFeatureVolatileDefault = null;
		}

		/// <summary>
		/// The order matters. The parts must be resolved first because DrawControl checks them, and
		/// the pick lists are rebuilt before the rows are drawn. Everything here reads Device, the
		/// arrays and FeatureVolatileDefault as they are at the time the template is applied.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			PART_ContentGrid = Template.FindName("PART_ContentGrid", this) as System.Windows.Controls.Grid;
			PART_DeviceBorder = Template.FindName("PART_DeviceBorder", this) as System.Windows.Controls.Border;
			PART_ZonesBorder = Template.FindName("PART_ZonesBorder", this) as System.Windows.Controls.Border;
			PART_GroupsBorder = Template.FindName("PART_GroupsBorder", this) as System.Windows.Controls.Border;
			PART_ZonesContentGrid = Template.FindName("PART_ZonesContentGrid", this) as System.Windows.Controls.Grid;
			PART_GroupsContentGrid = Template.FindName("PART_GroupsContentGrid", this) as System.Windows.Controls.Grid;
			PART_UserTuningBorder = Template.FindName("PART_UserTuningBorder", this) as System.Windows.Controls.Border;
			InitializeSourcesItemCollection();
			InitializeMemoriesItemCollection();
			DrawControl();
		}

		/// <summary>
		/// Returns without change when no pack is set, leaving the previous titles in place. Each
		/// title is looked up by its fixed resource key through CultureManager.
		/// </summary>
		private void SetStrings()
		{
			if (LanguagePack == null)
			{
				return;
			}
			VolatileDefaultTitle = CultureManager.GetString(LanguagePack, "fea.2.4.1");
			MainVolumeTitle = CultureManager.GetString(LanguagePack, "fea.2.4.2");
			CurrentSourceTitle = CultureManager.GetString(LanguagePack, "fea.2.4.3");
			CurrentMemoryTitle = CultureManager.GetString(LanguagePack, "fea.2.4.4");
			UserTuningEnableTitle = CultureManager.GetString(LanguagePack, "fea.2.4.6");
		}

		/// <summary>
		/// Builds the visible layout from the current data. The device and user tuning sections are
		/// only shown or hidden, while the group and zone sections are generated row by row in
		/// code.
		/// </summary>
		private void DrawControl()
		{
			if (PART_DeviceBorder != null)
			{
				// Shown only when both the device and the feature record exist; otherwise
				// collapsed.
				PART_DeviceBorder.Visibility = ((Device != null && FeatureVolatileDefault != null) ? Visibility.Visible : Visibility.Collapsed);
			}
			if (PART_GroupsBorder != null && PART_GroupsContentGrid != null)
			{
				// Removes rows created earlier before building new ones. Row and column
				// definitions are added to the grid below.
				PART_GroupsContentGrid.Children.Clear();
				// Requires the Groups array to match GroupsVolume in length, so index i of a group
				// also indexes its volume. On a mismatch, or when either is null, the whole groups
				// section is collapsed.
				if (Groups != null && FeatureVolatileDefault != null && Groups.Length == FeatureVolatileDefault.GroupsVolume.Length)
				{
					PART_GroupsContentGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition
					{
						Width = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star)
					});
					PART_GroupsContentGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition
					{
						Width = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star)
					});
					// Counts only the rows actually added, so the layout has no gaps for skipped
					// groups. For example, if only groups 1 and 3 out of four qualify, they fill
					// grid rows 0 and 1, but their boxes still bind GroupsVolume[1] and
					// GroupsVolume[3].
					int num = 0;
					for (int i = 0; i < Groups.Length; i++)
					{
						// A group gets a row only when IsEnabled is non-zero and its Key equals 5.
						if (Groups[i].IsEnabled != 0 && Groups[i].Key == 5)
						{
							PART_GroupsContentGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition
							{
								Height = System.Windows.GridLength.Auto
							});
							num++;
							// Left-column label. The group's Tag is inserted into the localized
							// format string for key fea.2.4.5.
							System.Windows.Controls.TextBlock textBlock = new System.Windows.Controls.TextBlock
							{
								Text = string.Format(CultureManager.GetString(languagePack, "fea.2.4.5"), Groups[i].Tag),
								Foreground = (System.Windows.Media.Brush)TryFindResource("Qualenia.LightGray.Foreground"),
								HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
								VerticalAlignment = System.Windows.VerticalAlignment.Center,
								Margin = new System.Windows.Thickness(0.0, 0.0, 10.0, 0.0)
							};
							System.Windows.Controls.Grid.SetRow(textBlock, num - 1);
							System.Windows.Controls.Grid.SetColumn(textBlock, 0);
							PART_GroupsContentGrid.Children.Add(textBlock);
							System.Windows.Controls.StackPanel stackPanel = new System.Windows.Controls.StackPanel
							{
								Orientation = System.Windows.Controls.Orientation.Horizontal,
								HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
								VerticalAlignment = System.Windows.VerticalAlignment.Center
							};
							// Tag and Name keep the original array index, not the row number.
							// Minimum and Maximum are the group's byte limits converted to dB by
							// VolumeHelper, and edits move in 0.5 dB steps shown with one decimal
							// place.
							NumericTextBox numericTextBox = new NumericTextBox
							{
								Tag = i,
								Name = "groupVolumeNumericTextBox" + i,
								Margin = new System.Windows.Thickness(8.0),
								Padding = new System.Windows.Thickness(0.0),
								MinWidth = 70.0,
								Height = 30.0,
								VerticalAlignment = System.Windows.VerticalAlignment.Center,
								HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
								VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
								HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
								Minimum = VolumeHelper.FromByteTodB(Groups[i].MinimumVolume),
								Maximum = VolumeHelper.FromByteTodB(Groups[i].MaximumVolume),
								Step = 0.5,
								DecimalPlaces = 1,
								FontFamily = FontFamily,
								FontSize = FontSize,
								Foreground = (System.Windows.Media.Brush)TryFindResource("Qualenia.LightGray.Foreground"),
								Style = (System.Windows.Style)TryFindResource("Qualenia.NumericTextBoxStyle")
							};
							string path = i.ToString();
							// The indexed path binds straight to one element of
							// FeatureVolatileDefault.GroupsVolume, with VolumeConverter
							// translating between the stored value and dB. Edits therefore change
							// the live record at once, and the baseline is what lets CheckChanges
							// detect them and NotApplyChanges undo them.
							numericTextBox.SetBinding(NumericTextBox.ValueProperty, new System.Windows.Data.Binding("GroupsVolume[" + path + "]")
							{
								Mode = System.Windows.Data.BindingMode.TwoWay,
								Source = FeatureVolatileDefault,
								Converter = new VolumeConverter()
							});
							// Fixed unit label placed after the numeric box in the same horizontal
							// stack.
							System.Windows.Controls.TextBlock element = new System.Windows.Controls.TextBlock
							{
								Margin = new System.Windows.Thickness(4.0, 0.0, 0.0, 0.0),
								Padding = new System.Windows.Thickness(0.0),
								VerticalAlignment = System.Windows.VerticalAlignment.Center,
								HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
								Text = "dB",
								FontFamily = FontFamily,
								FontSize = FontSize,
								Foreground = (System.Windows.Media.Brush)TryFindResource("Qualenia.LightGray.Foreground")
							};
							stackPanel.Children.Add(numericTextBox);
							stackPanel.Children.Add(element);
							System.Windows.Controls.Grid.SetRow(stackPanel, num - 1);
							System.Windows.Controls.Grid.SetColumn(stackPanel, 1);
							PART_GroupsContentGrid.Children.Add(stackPanel);
						}
					}
				}
				else
				{
					PART_GroupsBorder.Visibility = System.Windows.Visibility.Collapsed;
				}
			}
			// Same layout as the groups section, but for zones paired with ZonesVolume by index.
			// On a length mismatch or null data, the zones section is collapsed.
			if (PART_ZonesBorder != null && PART_ZonesContentGrid != null)
			{
				PART_ZonesContentGrid.Children.Clear();
				if (Zones != null && FeatureVolatileDefault != null && Zones.Length == FeatureVolatileDefault.ZonesVolume.Length)
				{
					PART_ZonesContentGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition
					{
						Width = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star)
					});
					PART_ZonesContentGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition
					{
						Width = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star)
					});
					// Row counter for zones. Unlike groups, a zone needs only a non-zero
					// IsEnabled, with no key condition.
					int num2 = 0;
					for (int j = 0; j < Zones.Length; j++)
					{
						if (Zones[j].IsEnabled != 0)
						{
							PART_ZonesContentGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition
							{
								Height = System.Windows.GridLength.Auto
							});
							num2++;
							System.Windows.Controls.TextBlock textBlock2 = new System.Windows.Controls.TextBlock
							{
								Text = string.Format(CultureManager.GetString(languagePack, "fea.2.4.5"), Zones[j].Tag),
								Foreground = (System.Windows.Media.Brush)TryFindResource("Qualenia.LightGray.Foreground"),
								HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
								VerticalAlignment = System.Windows.VerticalAlignment.Center,
								Margin = new System.Windows.Thickness(0.0, 0.0, 10.0, 0.0)
							};
							System.Windows.Controls.Grid.SetRow(textBlock2, num2 - 1);
							System.Windows.Controls.Grid.SetColumn(textBlock2, 0);
							PART_ZonesContentGrid.Children.Add(textBlock2);
							System.Windows.Controls.StackPanel stackPanel2 = new System.Windows.Controls.StackPanel
							{
								Orientation = System.Windows.Controls.Orientation.Horizontal,
								HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
								VerticalAlignment = System.Windows.VerticalAlignment.Center
							};
							// Box limits come from the zone's own minimum and maximum bytes
							// converted to dB. Tag and Name carry the zone's array index.
							NumericTextBox numericTextBox2 = new NumericTextBox
							{
								Tag = j,
								Name = "zoneVolumeNumericTextBox" + j,
								Margin = new System.Windows.Thickness(8.0),
								Padding = new System.Windows.Thickness(0.0),
								MinWidth = 70.0,
								Height = 30.0,
								VerticalAlignment = System.Windows.VerticalAlignment.Center,
								HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
								VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
								HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
								Minimum = VolumeHelper.FromByteTodB(Zones[j].MinimumVolume),
								Maximum = VolumeHelper.FromByteTodB(Zones[j].MaximumVolume),
								Step = 0.5,
								DecimalPlaces = 1,
								FontFamily = FontFamily,
								FontSize = FontSize,
								Foreground = (System.Windows.Media.Brush)TryFindResource("Qualenia.LightGray.Foreground"),
								Style = (System.Windows.Style)TryFindResource("Qualenia.NumericTextBoxStyle")
							};
							string path = j.ToString();
							// Two-way binding into ZonesVolume[j] of the current record object,
							// through the same converter as the groups.
							numericTextBox2.SetBinding(NumericTextBox.ValueProperty, new System.Windows.Data.Binding("ZonesVolume[" + path + "]")
							{
								Mode = System.Windows.Data.BindingMode.TwoWay,
								Source = FeatureVolatileDefault,
								Converter = new VolumeConverter()
							});
							System.Windows.Controls.TextBlock element2 = new System.Windows.Controls.TextBlock
							{
								Margin = new System.Windows.Thickness(4.0, 0.0, 0.0, 0.0),
								VerticalAlignment = System.Windows.VerticalAlignment.Center,
								HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
								Text = "dB",
								FontFamily = FontFamily,
								FontSize = FontSize,
								Foreground = (System.Windows.Media.Brush)TryFindResource("Qualenia.LightGray.Foreground")
							};
							stackPanel2.Children.Add(numericTextBox2);
							stackPanel2.Children.Add(element2);
							System.Windows.Controls.Grid.SetRow(stackPanel2, num2 - 1);
							System.Windows.Controls.Grid.SetColumn(stackPanel2, 1);
							PART_ZonesContentGrid.Children.Add(stackPanel2);
						}
					}
				}
				else
				{
					PART_ZonesBorder.Visibility = System.Windows.Visibility.Collapsed;
				}
			}
			// Shown only when both user tuning data and the feature record exist.
			if (PART_UserTuningBorder != null)
			{
				PART_UserTuningBorder.Visibility = ((UserTuning != null && FeatureVolatileDefault != null) ? Visibility.Visible : Visibility.Collapsed);
			}
		}

		/// <summary>
		/// Returns true when any of the six edited fields differs from the baseline. The volume
		/// arrays are compared element by element with SequenceEqual. Returns false whenever the
		/// record or the baseline is null.
		/// </summary>
		private bool CheckChanges()
		{
			if (FeatureVolatileDefault != null && prevFeatureVolatileDefault != null)
			{
				if (FeatureVolatileDefault.MainVolume != prevFeatureVolatileDefault.MainVolume || FeatureVolatileDefault.CurrentSource != prevFeatureVolatileDefault.CurrentSource || FeatureVolatileDefault.CurrentMemory != prevFeatureVolatileDefault.CurrentMemory || !FeatureVolatileDefault.ZonesVolume.SequenceEqual(prevFeatureVolatileDefault.ZonesVolume) || !FeatureVolatileDefault.GroupsVolume.SequenceEqual(prevFeatureVolatileDefault.GroupsVolume) || FeatureVolatileDefault.UserTuningEnable != prevFeatureVolatileDefault.UserTuningEnable)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Does nothing when CheckChanges finds no difference. The event is raised before the
		/// baseline is replaced, so handlers receive the old values alongside the edited record.
		/// Re-cloning afterwards makes later calls see no change until the user edits again, and
		/// only then are the bytes sent to the device command.
		/// </summary>
		public void ApplyChanges()
		{
			if (CheckChanges())
			{
				this.DataChanged?.Invoke(this, new DataChangedEventArgs(prevFeatureVolatileDefault, FeatureVolatileDefault));
				prevFeatureVolatileDefault = (CFeatureVolatileDefault)FeatureVolatileDefault.Clone();
				FeatureDataChanged();
			}
		}

		/// <summary>
		/// Restores the record in place from the baseline and leaves the baseline itself unchanged.
		/// The volume arrays are written element by element into the existing arrays, and only when
		/// their lengths match the baseline's; otherwise those arrays keep their edited values.
		/// </summary>
		public void NotApplyChanges()
		{
			if (CheckChanges())
			{
				FeatureVolatileDefault.MainVolume = prevFeatureVolatileDefault.MainVolume;
				FeatureVolatileDefault.CurrentSource = prevFeatureVolatileDefault.CurrentSource;
				FeatureVolatileDefault.CurrentMemory = prevFeatureVolatileDefault.CurrentMemory;
				if (FeatureVolatileDefault.ZonesVolume.Length == prevFeatureVolatileDefault.ZonesVolume.Length)
				{
					for (int i = 0; i < FeatureVolatileDefault.ZonesVolume.Length; i++)
					{
						FeatureVolatileDefault.ZonesVolume[i] = prevFeatureVolatileDefault.ZonesVolume[i];
					}
				}
				if (FeatureVolatileDefault.GroupsVolume.Length == prevFeatureVolatileDefault.GroupsVolume.Length)
				{
					for (int j = 0; j < FeatureVolatileDefault.GroupsVolume.Length; j++)
					{
						FeatureVolatileDefault.GroupsVolume[j] = prevFeatureVolatileDefault.GroupsVolume[j];
					}
				}
				FeatureVolatileDefault.UserTuningEnable = prevFeatureVolatileDefault.UserTuningEnable;
			}
		}

		/// <summary>
		/// Builds a field command for the feature key with offset 0, length 0 and an empty data
		/// array. It does nothing when the record or the command is missing. CanExecute is queried
		/// with null, while Execute receives the built argument.
		/// </summary>
		private void FeatureIsEnabledChanged()
		{
			if (FeatureVolatileDefault != null && FeatureFieldChangedCommand != null)
			{
				CommandArgsFeatureSetField parameter = new CommandArgsFeatureSetField
				{
					FeatureKey = FeatureVolatileDefault.Key,
					Offset = 0,
					DataLength = 0,
					Data = new byte[0]
				};
				if (FeatureFieldChangedCommand.CanExecute(null))
				{
					FeatureFieldChangedCommand.Execute(parameter);
				}
			}
		}

		/// <summary>
		/// Packs the whole record into bytes in this order: main volume, current source, current
		/// memory, then a group count followed by one key and volume pair per group, then a zone
		/// count followed by one key and volume pair per zone, and finally the user tuning flag.
		/// For example, 2 groups and 3 zones give 3 + 1 + 4 + 1 + 6 + 1 = 16 bytes, so DataLength
		/// is 16. Nothing is sent if Groups, Zones, the record or the command is null.
		/// </summary>
		private void FeatureDataChanged()
		{
			if (FeatureVolatileDefault != null && Groups != null && Zones != null && FeatureDataChangedCommand != null)
			{
				List<byte> list = new List<byte>();
				list.Add(FeatureVolatileDefault.MainVolume);
				list.Add(FeatureVolatileDefault.CurrentSource);
				list.Add(FeatureVolatileDefault.CurrentMemory);
				// Every group is packed here, including those DrawControl hid. When the lengths
				// differ, only a single zero count byte is written for the groups block.
				if (FeatureVolatileDefault.GroupsVolume.Length == Groups.Length)
				{
					// The count is narrowed to a byte, so 256 entries would be written as 0 while
					// 256 pairs still follow.
					list.Add((byte)FeatureVolatileDefault.GroupsVolume.Length);
					for (int i = 0; i < FeatureVolatileDefault.GroupsVolume.Length; i++)
					{
						list.Add(Groups[i].Key);
						list.Add(FeatureVolatileDefault.GroupsVolume[i]);
					}
				}
				else
				{
					list.Add(0);
				}
				// Zones follow the same rule: a count byte plus pairs when lengths match,
				// otherwise a single zero byte.
				if (FeatureVolatileDefault.ZonesVolume.Length == Zones.Length)
				{
					list.Add((byte)FeatureVolatileDefault.ZonesVolume.Length);
					for (int j = 0; j < FeatureVolatileDefault.ZonesVolume.Length; j++)
					{
						list.Add(Zones[j].Key);
						list.Add(FeatureVolatileDefault.ZonesVolume[j]);
					}
				}
				else
				{
					list.Add(0);
				}
				list.Add(FeatureVolatileDefault.UserTuningEnable);
				// DataLength is the byte count of the packed list, so the list's length and Data
				// always agree.
				CommandArgsFeatureSetData parameter = new CommandArgsFeatureSetData
				{
					FeatureKey = FeatureVolatileDefault.Key,
					DataLength = (ushort)list.Count,
					Data = list.ToArray()
				};
				if (FeatureDataChangedCommand.CanExecute(null))
				{
					FeatureDataChangedCommand.Execute(parameter);
				}
			}
		}

		/// <summary>
		/// Replaces SourcesItemCollection with a new list of enabled sources, leaving it empty when
		/// Sources is null. Entries in either the disabled or the always-disabled state are
		/// skipped, and each item pairs the source Key with its Tag.
		/// </summary>
		private void InitializeSourcesItemCollection()
		{
			SourcesItemCollection = new System.Collections.ObjectModel.ObservableCollection<ValueItem>();
			if (Sources != null)
			{
				for (int i = 0; i < Sources.Length; i++)
				{
					if (Sources[i].IsEnabled != CSource.SOURCE_DISABLED && Sources[i].IsEnabled != CSource.SOURCE_ALWAYS_DISABLED)
					{
						SourcesItemCollection.Add(new ValueItem(Sources[i].Key, Sources[i].Tag));
					}
				}
			}
		}

		/// <summary>
		/// Same rule for memories: a new collection each call, leaving out both disabled states,
		/// with the Key used as the value and the Tag as the name.
		/// </summary>
		private void InitializeMemoriesItemCollection()
		{
			MemoriesItemCollection = new System.Collections.ObjectModel.ObservableCollection<ValueItem>();
			if (Memories != null)
			{
				for (int i = 0; i < Memories.Length; i++)
				{
					if (Memories[i].IsEnabled != CMemory.MEMORY_DISABLED && Memories[i].IsEnabled != CMemory.MEMORY_ALWAYS_DISABLED)
					{
						MemoriesItemCollection.Add(new ValueItem(Memories[i].Key, Memories[i].Tag));
					}
				}
			}
		}

		/// <summary>
		/// Value and display name pair used as an entry in the source and memory pick lists. Both
		/// properties are set only by the constructor.
		/// </summary>
		public class ValueItem
		{
			public byte Value { get; private set; }

			public string Name { get; private set; }

			public ValueItem(byte value, string name)
			{
				Value = value;
				Name = name;
			}
		}
	}
}
