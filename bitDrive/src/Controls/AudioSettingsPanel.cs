/*
 * Builds a settings panel that lets the user pick a real-time analysis input source, a band count
 * and an averaging level, and writes the choices into a shared settings manager. Assigning the
 * DravoNixHelper property rebuilds all three choice lists. The source list comes from probing each
 * audio engine, driver, sample format and capture device in turn. The band and averaging lists are
 * fixed values with captions looked up in the current language pack. ApplyChanges copies the
 * selected items' values into the manager. SourceItem packs the four identifiers of a source into
 * one colon-joined string and parses them back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Settings;
using Culture;
using Collections = System.Collections.ObjectModel;
using System.IO;
using DravoNix;

namespace Controls
{
	internal class AudioSettingsPanel : SettingsPanelBase, ILanguage
	{
		#region Private fields

		private ILanguagePack languagePack = null;

		private AudioAndGraphSettingsManager audioAndGraphSettingsManager = null;

		/// <summary>
		/// Shared by every probing call in GetSourceList, which selects and releases engines,
		/// drivers and devices on it in a strict nesting order.
		/// </summary>
		private DravoNixHelper dravoNixHelper;

		#endregion

		#region ILanguage properties

		public ILanguagePack LanguagePack
		{
			get { return this.languagePack; }
			set
			{
				this.languagePack = value;
				// Only the three titles are refreshed. List captions keep the language they were
				// built with until DravoNixHelper is set again.
				this.SetStrings();
			}
		}

		#endregion

		#region Public properties

		public AudioAndGraphSettingsManager AudioAndGraphSettingsManager
		{
			get { return this.audioAndGraphSettingsManager; }
			set
			{
				this.audioAndGraphSettingsManager = value;
			}
		}

		public DravoNixHelper DravoNixHelper
		{
			get { return dravoNixHelper; }
			set
			{
				// Setting the helper rescans devices and rebuilds every list, so LanguagePack
				// should be assigned first or the band and average captions are looked up with no
				// pack.
				dravoNixHelper = value;
				this.InitializeRtaSourceCollection();
				this.InitializeRtaBandsCollection();
				this.InitializeRtaAverageCollection();
			}
		}

		#region Dependency properties

		/// <summary>
		/// Item lists for the template's three combo boxes; each Initialize method replaces the
		/// whole collection instead of clearing it, so bindings see a new instance.
		/// </summary>
		public static readonly DependencyProperty RtaSourceCollectionProperty = DependencyProperty.Register("RtaSourceCollection", typeof(Collections.ObservableCollection<ValueItem<string>>), typeof(AudioSettingsPanel), new PropertyMetadata());
		public Collections.ObservableCollection<ValueItem<string>> RtaSourceCollection
		{
			get { return (Collections.ObservableCollection<ValueItem<string>>)GetValue(RtaSourceCollectionProperty); }
			set { SetValue(RtaSourceCollectionProperty, value); }
		}

		public static readonly DependencyProperty RtaBandsCollectionProperty = DependencyProperty.Register("RtaBandsCollection", typeof(Collections.ObservableCollection<ValueItem<string>>), typeof(AudioSettingsPanel), new PropertyMetadata());
		public Collections.ObservableCollection<ValueItem<string>> RtaBandsCollection
		{
			get { return (Collections.ObservableCollection<ValueItem<string>>)GetValue(RtaBandsCollectionProperty); }
			set { SetValue(RtaBandsCollectionProperty, value); }
		}

		public static readonly DependencyProperty RtaAverageCollectionProperty = DependencyProperty.Register("RtaAverageCollection", typeof(Collections.ObservableCollection<ValueItem<string>>), typeof(AudioSettingsPanel), new PropertyMetadata());
		public Collections.ObservableCollection<ValueItem<string>> RtaAverageCollection
		{
			get { return (Collections.ObservableCollection<ValueItem<string>>)GetValue(RtaAverageCollectionProperty); }
			set { SetValue(RtaAverageCollectionProperty, value); }
		}
		#endregion

		#endregion

		#region Public dependency properties

		/// <summary>
		/// Caption properties are read-only from outside and are filled only by SetStrings.
		/// </summary>
		public static readonly DependencyProperty TitleRtaSourceProperty = DependencyProperty.Register("TitleRtaSource", typeof(string), typeof(AudioSettingsPanel), new FrameworkPropertyMetadata());
		public string TitleRtaSource
		{
			get { return (string)GetValue(TitleRtaSourceProperty); }
			private set { SetValue(TitleRtaSourceProperty, value); }
		}

		public static readonly DependencyProperty TitleRtaBandsProperty = DependencyProperty.Register("TitleRtaBands", typeof(string), typeof(AudioSettingsPanel), new FrameworkPropertyMetadata());
		public string TitleRtaBands
		{
			get { return (string)GetValue(TitleRtaBandsProperty); }
			private set { SetValue(TitleRtaBandsProperty, value); }
		}

		public static readonly DependencyProperty TitleRtaAverageProperty = DependencyProperty.Register("TitleRtaAverage", typeof(string), typeof(AudioSettingsPanel), new FrameworkPropertyMetadata());
		public string TitleRtaAverage
		{
			get { return (string)GetValue(TitleRtaAverageProperty); }
			private set { SetValue(TitleRtaAverageProperty, value); }
		}

		#endregion

		#region Private strings

		private void SetStrings()
		{
			// With no pack the titles keep whatever values they already had.
			if (LanguagePack == null) return;
			this.TitleRtaSource = CultureManager.GetString(LanguagePack, "11.2.1");
			this.TitleRtaBands = CultureManager.GetString(LanguagePack, "11.2.2");
			this.TitleRtaAverage = CultureManager.GetString(LanguagePack, "11.2.3");
		}

		/// <summary>
		/// Returns 0 with the collected sources, -2 when no helper is set, and -1 when the helper
		/// is not in the BLANK state or an engine library cannot be selected.
		/// </summary>
		private int GetSourceList(out SourceItem[] availableSources)
		{
			availableSources = null;

			List<SourceItem> tempSources = new List<SourceItem>();

			if(dravoNixHelper == null)
				return -2;

			if (dravoNixHelper.FrameworkState == FrameworkStates.BLANK)
			{
				// ASIO + WASAPI
				EngineItem[] engines = new EngineItem[]
				{
					new EngineItem("aw.driver.asio", "ASIO", "aw.driver.asio.dll"),
					new EngineItem("aw.driver.wasapi", "WASAPI", "aw.driver.wasapi.dll"),
				};

				foreach(EngineItem engineItem in engines)
				{
					// Engines are loaded from a drivers folder under the application's audio path,
					// one at a time, and released before the next is selected.
					if(dravoNixHelper.SelectEngine(Path.Combine(bitComposer.App.AUDIO_PATH, "drivers", engineItem.Library)) != 0)
						return -1;

					// The result lands in the shared drivers field; an engine that cannot list
					// drivers is skipped.
					if (dravoNixHelper.GetDriverList(out drivers) != 0)
					{
						continue;
					}

					foreach (DriverItem driverItem in drivers)
					{
						// A driver that fails to open is skipped, so CloseDriver is reached only
						// for drivers that were opened.
						if (dravoNixHelper.OpenDriver(driverItem.Id) != 0)
							continue;

						List<SampleFormatItem> sampleFormats = new List<SampleFormatItem>();

						{
							int sampleFormatCount = 0;
							// Collects every format the driver reports, skipping indexes whose
							// lookup fails.
							if (dravoNixHelper.GetSampleFormatCount(out sampleFormatCount) == 0)
							{
								for (int i = 0; i < sampleFormatCount; i++)
								{
									SampleFormatItem sampleFormatItem;
									if (dravoNixHelper.GetSampleFormat(i, out sampleFormatItem) == 0)
									{
										sampleFormats.Add(sampleFormatItem);
									}
								}

								// Each engine has its own fixed list of wanted format IDs; an
								// engine matching neither ID gets an empty list and contributes no
								// sources.
								List<string> sampleFormatIds = new List<string>();
								if (engineItem.Id == "aw.driver.asio")
								{
									sampleFormatIds.Add("048000");
								}
								else if (engineItem.Id == "aw.driver.wasapi")
								{
									sampleFormatIds.Add("04800016");
									sampleFormatIds.Add("04800024");
								}

								foreach (string sampleFormatId in sampleFormatIds)
								{
									// A wanted ID is used only if the driver reported it, so under
									// WASAPI one device can yield two sources, one for each
									// format.
									if (sampleFormats.Exists(o => o.Id.Equals(sampleFormatId)))
									{
										if (dravoNixHelper.SelectSampleFormat(sampleFormatId) != 0)
											continue;

										List<CaptureItem> captureDevices = new List<CaptureItem>();

										int captureDeviceCount = 0;
										if (dravoNixHelper.GetInputDeviceCount(out captureDeviceCount) == 0)
										{
											for (int i = 0; i < captureDeviceCount; i++)
											{
												CaptureItem captureItem;
												if (dravoNixHelper.GetInputDevice(i, out captureItem) == 0)
												{
													captureDevices.Add(captureItem);
												}
											}
										}

										foreach (CaptureItem captureDevice in captureDevices)
										{
											// Capture devices whose name contains this fixed text
											// are never offered.
											if (captureDevice.Name.Contains("Qualenia Link+"))
											{
												continue;
											}

											// Selecting the device is a test open; only devices
											// that open are listed, and they are released right
											// away so the next one can be tried.
											if (dravoNixHelper.SelectInputDevice(captureDevice.Id) == 0)
											{
												// For a device named "Mic" under ASIO the caption is
												// "Mic (ASIO)".
												string sourceName = captureDevice.Name + " (" + engineItem.Name + ")";

												tempSources.Add(new SourceItem(engineItem.Id, driverItem.Id, captureDevice.Id, sampleFormatId, sourceName));

												dravoNixHelper.ReleaseInputDevice(captureDevice.Id);
											}
										}
									}
								}
							}
						}

						dravoNixHelper.CloseDriver();
					}

					dravoNixHelper.ReleaseEngine();
				}

				// The array can be empty when no device passed every step; that still counts as
				// success.
				availableSources = tempSources.ToArray();

				return 0;
			}

			return -1;
		}

		/// <summary>
		/// Offers three fixed band choices with values "1" to "3"; only the captions depend on the
		/// language pack.
		/// </summary>
		private int GetAvailableBands(out ValueItem<string>[] bands)
		{
			bands = null;

			List<ValueItem<string>> tempBands = new List<ValueItem<string>>();

			try
			{
				tempBands.Add(new ValueItem<string>("1", CultureManager.GetString(this.LanguagePack, "32.4.1")));

				tempBands.Add(new ValueItem<string>("2", CultureManager.GetString(this.LanguagePack, "32.4.2")));

				tempBands.Add(new ValueItem<string>("3", CultureManager.GetString(this.LanguagePack, "32.4.3")));
			}
			catch (Exception ex)
			{
				// Any lookup failure drops the whole list: bands stays null, the exception's
				// HResult is returned and the collection remains empty.
				Console.WriteLine(ex.Message);
				return ex.HResult;
			}

			bands = tempBands.ToArray();

			return 0;
		}

		/// <summary>
		/// Same pattern as GetAvailableBands, with four averaging choices valued "0" to "3".
		/// </summary>
		private int GetAvailableAverages(out ValueItem<string>[] averages)
		{
			averages = null;

			List<ValueItem<string>> tempAverages = new List<ValueItem<string>>();

			try
			{
				tempAverages.Add(new ValueItem<string>("0", CultureManager.GetString(this.LanguagePack, "32.5.0")));
				tempAverages.Add(new ValueItem<string>("1", CultureManager.GetString(this.LanguagePack, "32.5.1")));
				tempAverages.Add(new ValueItem<string>("2", CultureManager.GetString(this.LanguagePack, "32.5.2")));
				tempAverages.Add(new ValueItem<string>("3", CultureManager.GetString(this.LanguagePack, "32.5.3")));
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
				return ex.HResult;
			}

			averages = tempAverages.ToArray();

			return 0;
		}

		/// <summary>
		/// Overwritten by each engine's GetDriverList call during probing.
		/// </summary>
		private DriverItem[] drivers;

		/// <summary>
		/// If probing fails the new collection stays empty, and the old choices are gone.
		/// </summary>
		private void InitializeRtaSourceCollection()
		{
			this.RtaSourceCollection = new Collections.ObservableCollection<ValueItem<string>>();

			SourceItem[] availables;
			if (this.GetSourceList(out availables) == 0)
			{
				foreach (SourceItem source in availables)
				{
					// The item value is the colon-joined SourceId, which ApplyChanges stores as
					// the audio source.
					this.RtaSourceCollection.Add(new ValueItem<string>(source.SourceId, source.Name));
				}
			}
		}

		private void InitializeRtaBandsCollection()
		{
			this.RtaBandsCollection = new Collections.ObservableCollection<ValueItem<string>>();

			ValueItem<string>[] availables;
			if (this.GetAvailableBands(out availables) == 0)
			{
				foreach (ValueItem<string> bands in availables)
				{
					this.RtaBandsCollection.Add(new ValueItem<string>(bands.Value, bands.Name));
				}
			}
		}

		private void InitializeRtaAverageCollection()
		{
			this.RtaAverageCollection = new Collections.ObservableCollection<ValueItem<string>>();

			ValueItem<string>[] availables;
			if (this.GetAvailableAverages(out availables) == 0)
			{
				foreach (ValueItem<string> averages in availables)
				{
					this.RtaAverageCollection.Add(new ValueItem<string>(averages.Value, averages.Name));
				}
			}
		}

		#endregion

		#region Constructor and destructor

		/// <summary>
		/// Makes the control look up its default style by its own type, so its template comes from
		/// the theme entry for AudioSettingsPanel.
		/// </summary>
		static AudioSettingsPanel()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AudioSettingsPanel), new FrameworkPropertyMetadata(typeof(AudioSettingsPanel)));
		}

		public AudioSettingsPanel()
		{

		}

		#endregion

		#region Public components

		public System.Windows.Controls.ComboBox PART_RtaSource;
		public System.Windows.Controls.ComboBox PART_RtaBands;
		public System.Windows.Controls.ComboBox PART_RtaAverage;

		#endregion

		#region Public override methods

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The "as" casts leave a field null when the template has no element of that name or
			// it is not a ComboBox.
			this.PART_RtaSource = this.Template.FindName("PART_RtaSource", this) as System.Windows.Controls.ComboBox;
			this.PART_RtaBands = this.Template.FindName("PART_RtaBands", this) as System.Windows.Controls.ComboBox;
			this.PART_RtaAverage = this.Template.FindName("PART_RtaAverage", this) as System.Windows.Controls.ComboBox;
		}

		/// <summary>
		/// Nothing is written without a manager, and a combo box with no selection leaves its
		/// existing setting unchanged.
		/// </summary>
		public override void ApplyChanges()
		{
			if (this.AudioAndGraphSettingsManager != null)
			{
				if (this.PART_RtaSource.SelectedItem != null)
				{
					// The stored value is the colon-joined SourceId built by SourceItem.
					this.AudioAndGraphSettingsManager.AudioSettings.Source = ((ValueItem<string>)this.PART_RtaSource.SelectedItem).Value;
				}

				if (this.PART_RtaBands.SelectedItem != null)
				{
					this.AudioAndGraphSettingsManager.AcousticGraphSettings.RtaBands = ((ValueItem<string>)this.PART_RtaBands.SelectedItem).Value;
				}

				if (this.PART_RtaAverage.SelectedItem != null)
				{
					this.AudioAndGraphSettingsManager.AcousticGraphSettings.RtaAverage = ((ValueItem<string>)this.PART_RtaAverage.SelectedItem).Value;
				}
			}
		}

		#endregion
	}

	/// <summary>
	/// Identifies one capture source by engine, driver, device and sample format, plus a display
	/// name.
	/// </summary>
	public class SourceItem
	{
		public string SourceId
		{
			// Joins the four parts with colons, e.g. engine "e", driver "d", device "v", format
			// "f" gives "e:d:v:f".
			get { return EngineId + ":" + DriverId + ":" + DeviceId + ":" + SampleFormatId; }
			private set { SourceId = value; }
		}

		public string EngineId { get; private set; }

		public string DriverId { get; private set; }

		public string DeviceId { get; private set; }

		public string SampleFormatId { get; private set; }

		public string Name { get; private set; }

		/// <summary>
		/// Parses a joined SourceId; Name is not set here.
		/// </summary>
		public SourceItem(string sourceId)
		{
			// Empty entries are removed, so "e::v:f" gives three tokens and falls to the all-empty
			// branch, just like an ID with five parts.
			string[] tokens = sourceId.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
			if (tokens != null && tokens.Length == 4)
			{
				this.EngineId = tokens[0];
				this.DriverId = tokens[1];
				this.DeviceId = tokens[2];
				this.SampleFormatId = tokens[3];
			}
			else
			{
				this.EngineId = string.Empty;
				this.DriverId = string.Empty;
				this.DeviceId = string.Empty;
				this.SampleFormatId = string.Empty;
			}
		}

		/// <summary>
		/// Used by GetSourceList for each device that opened successfully.
		/// </summary>
		public SourceItem(string engineId, string driverId, string deviceId, string sampleFormatId, string name)
		{
			this.EngineId = engineId;
			this.DriverId = driverId;
			this.DeviceId = deviceId;
			this.SampleFormatId = sampleFormatId;
			this.Name = name;
		}
	}
}
