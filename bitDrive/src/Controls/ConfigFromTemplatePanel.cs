/*
 * A templated panel that lists device template files (.tml) from a per-product folder under the
 * app data path, lets the user import more of them, and previews the image of the selected one.
 * Setting ProductCode picks the folder. OnApplyTemplate finds the named parts, fills the list
 * through DrawControl, and then applies localized strings. Choosing an item stores the matching
 * template in DeviceConfigurationSelected and redraws the preview, and a double-click raises
 * TemplateSelected. The deviceTemplates array and the list box items are kept index-aligned, and
 * TaskStarting and TaskEnding bracket each reload and each preview decode.
 */
using Culture;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DataModels;
using System.IO;
using TaskInterfaces;

namespace Controls
{
	public class ConfigFromTemplatePanel : Control, ILanguage, ITaskAdvisor
	{
		public static readonly DependencyProperty TitleTemplatesListProperty = DependencyProperty.Register(
								"TitleTemplatesList",
								typeof(string),
								typeof(ConfigFromTemplatePanel),
								new FrameworkPropertyMetadata(string.Empty));

		public static readonly DependencyProperty TitlePreviewProperty = DependencyProperty.Register(
								"TitlePreview",
								typeof(string),
								typeof(ConfigFromTemplatePanel),
								new FrameworkPropertyMetadata(string.Empty));

		public static readonly DependencyProperty ProductCodeProperty = DependencyProperty.Register(
								"ProductCode",
								typeof(string),
								typeof(ConfigFromTemplatePanel),
								new FrameworkPropertyMetadata(string.Empty, OnProductCodeChange));

		/// <summary>
		/// The extension has no dot. It builds the "*.tml" search pattern, the dialog filter and
		/// the dialog's default extension.
		/// </summary>
		public static readonly string TEMPLATES_EXT = "tml";

		/// <summary>
		/// This is the root folder for all templates; each product code gets its own subfolder
		/// beneath it.
		/// </summary>
		private static readonly string TEMPLATES_PATH = Path.Combine(bitComposer.App.APPDATA_PATH, "Templates");

		public string TitleTemplatesList
		{
			get => (string)GetValue(TitleTemplatesListProperty);
			private set => SetValue(TitleTemplatesListProperty, value);
		}

		public string TitlePreview
		{
			get => (string)GetValue(TitlePreviewProperty);
			private set => SetValue(TitlePreviewProperty, value);
		}

		public string ProductCode
		{
			get => (string)GetValue(ProductCodeProperty);
			set => SetValue(ProductCodeProperty, value);
		}

		/// <summary>
		/// This only sets the folder path and does not reload the list. A change after the template
		/// is applied shows up only when DrawControl runs again, through refresh or import.
		/// </summary>
		private static void OnProductCodeChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ConfigFromTemplatePanel sender = d as ConfigFromTemplatePanel;
			sender.templateDevicePath = Path.Combine(TEMPLATES_PATH, sender.ProductCode);
		}

		public event EventHandler TaskStarting;
		public event EventHandler TaskEnding;
		public event EventHandler TemplateSelected;

		private ILanguagePack languagePack;
		/// <summary>
		/// Setting the pack reapplies titles and tooltips at once. OnApplyTemplate also calls
		/// SetStrings, so either order of setup works.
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

		static ConfigFromTemplatePanel()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ConfigFromTemplatePanel),
				new FrameworkPropertyMetadata(typeof(ConfigFromTemplatePanel)));
		}

		/// <summary>
		/// Only OnProductCodeChange sets this path.
		/// </summary>
		string templateDevicePath = "";
		/// <summary>
		/// These are the loaded templates, in the same order as the list box items, so the list's
		/// SelectedIndex indexes straight into this array.
		/// </summary>
		DeviceTemplate[] deviceTemplates;
		private ListBox PART_TemplatesListBox;
		private Button PART_AddTemplatesButton;
		private Button PART_RefreshTemplatesButton;
		private Image PART_ImagePreview;


		public ConfigFromTemplatePanel() : base()
		{
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Every part is looked up with "as", so a part missing from the template just skips
			// its wiring.
			PART_TemplatesListBox = Template.FindName("PART_TemplatesListBox", this) as ListBox;
			if(PART_TemplatesListBox != null)
			{
				PART_TemplatesListBox.SelectionChanged += TemplatesListBox_SelectionChanged;
				PART_TemplatesListBox.MouseDoubleClick += TemplatesListBox_MouseDoubleClick;
			}

			PART_AddTemplatesButton = Template.FindName("PART_AddTemplatesButton", this) as Button;
			if (PART_AddTemplatesButton != null)
			{
				// Tooltips stay visible even while the buttons are disabled.
				ToolTipService.SetShowOnDisabled(PART_AddTemplatesButton, true);
				PART_AddTemplatesButton.Click += AddTemplatesButton_Click;
			}

			PART_RefreshTemplatesButton = Template.FindName("PART_RefreshTemplatesButton", this) as Button;
			if (PART_RefreshTemplatesButton != null)
			{
				ToolTipService.SetShowOnDisabled(PART_RefreshTemplatesButton, true);
				PART_RefreshTemplatesButton.Click += RefreshTemplatesButton_Click;
			}


			// The image part is found before DrawControl runs, because selecting index 0 there
			// raises SelectionChanged and so reaches UpdatePreview.
			PART_ImagePreview = Template.FindName("PART_ImagePreview", this) as Image;

			DrawControl();
			SetStrings();
		}

		/// <summary>
		/// Without a pack this does nothing, and the titles keep their empty defaults.
		/// </summary>
		private void SetStrings()
		{
			if (LanguagePack == null)
				return;

			TitleTemplatesList = CultureManager.GetString(LanguagePack, "35.1");
			TitlePreview = CultureManager.GetString(LanguagePack, "35.2");
			SetToolTips();
		}

		private void SetToolTips()
		{
			if(PART_AddTemplatesButton != null)
				PART_AddTemplatesButton.ToolTip = CultureManager.GetString(LanguagePack, "100.49");

			if(PART_RefreshTemplatesButton != null)
				PART_RefreshTemplatesButton.ToolTip = CultureManager.GetString(LanguagePack, "100.44");
		}

		/// <summary>
		/// Clearing a list that has a selection raises SelectionChanged with index -1, which only
		/// blanks the preview. Selecting index 0 afterwards stores that template and draws its
		/// preview. An empty folder leaves no selection.
		/// </summary>
		private void DrawControl()
		{
			if(PART_TemplatesListBox != null)
			{
				TaskStarting?.Invoke(this, new EventArgs());
				PART_TemplatesListBox.Items.Clear();
				deviceTemplates = GetAvailableDeviceTemplatesList();
				if (deviceTemplates != null)
				{
					for (int i = 0; i < deviceTemplates.Length; i++)
					{
						PART_TemplatesListBox.Items.Add(deviceTemplates[i].Tag);
					}
					if (PART_TemplatesListBox.Items.Count > 0)
					{
						PART_TemplatesListBox.SelectedIndex = 0;
					}
				}
				TaskEnding?.Invoke(this, new EventArgs());
			}
		}

		/// <summary>
		/// Missing root and product folders are created first so GetFiles can run on first use. A
		/// file is kept only if LoadFromFile succeeds and its device ProductCode equals the current
		/// one. Files that fail to load and files for other products are skipped silently.
		/// </summary>
		private DeviceTemplate[] GetAvailableDeviceTemplatesList()
		{
			if (!Directory.Exists(TEMPLATES_PATH))
				Directory.CreateDirectory(TEMPLATES_PATH);

			if (!Directory.Exists(templateDevicePath))
			{
				Directory.CreateDirectory(templateDevicePath);
			}

			// With a three-letter extension, this pattern also matches longer extensions such as
			// "a.tmlx". Such files are still kept only if they load.
			string[] files = Directory.GetFiles(templateDevicePath, "*." + TEMPLATES_EXT);
			List<DeviceTemplate> deviceInfos = new List<DeviceTemplate>();
			for (int i = 0; i < files.Length; i++)
			{
				if (DeviceTemplate.LoadFromFile(out DeviceTemplate deviceInfo, files[i]))
				{
					if (deviceInfo.Device.ProductCode == ProductCode)
					{
						deviceInfos.Add(deviceInfo);
					}
				}
			}
			return deviceInfos.ToArray();
		}

		/// <summary>
		/// The preview is cleared first, so a template without an image, or an index out of range,
		/// leaves it blank.
		/// </summary>
		private void UpdatePreview()
		{
			PART_ImagePreview.Source = null;
			if (PART_TemplatesListBox.SelectedIndex > -1 &&
							deviceTemplates != null &&
							deviceTemplates.Length > PART_TemplatesListBox.SelectedIndex &&
							deviceTemplates[PART_TemplatesListBox.SelectedIndex].ImageStream != null)
			{
				TaskStarting?.Invoke(this, new EventArgs());
				// The same stream is decoded again whenever the item is reselected, so it is
				// rewound to the start each time.
				deviceTemplates[PART_TemplatesListBox.SelectedIndex].ImageStream.Seek(0, SeekOrigin.Begin);

				System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
				bitmapImage.BeginInit();
				// OnLoad reads the whole stream during EndInit, so the bitmap does not keep
				// reading the stream later.
				bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
				bitmapImage.StreamSource = deviceTemplates[PART_TemplatesListBox.SelectedIndex].ImageStream;
				bitmapImage.EndInit();
				PART_ImagePreview.Source = bitmapImage;
				TaskEnding?.Invoke(this, new EventArgs());
			}
		}

		/// <summary>
		/// Each chosen file is copied into the product folder under its bare file name. An existing
		/// name asks Yes/No and overwrites only on Yes. The list is then reloaded and a completion
		/// message is shown, even if every overwrite was declined. Files for another product are
		/// copied too, but the reload filters them out of the list.
		/// </summary>
		private void AddTemplatesButton_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
			{
				Filter = "Configuration files (*." + TEMPLATES_EXT + ")|*." + TEMPLATES_EXT + "|All files (*.*)|*.*",
				AddExtension = true,
				CheckPathExists = true,
				DefaultExt = TEMPLATES_EXT,
				FilterIndex = 0,
				RestoreDirectory = true,
				ValidateNames = true,
				SupportMultiDottedExtensions = true,
				AutoUpgradeEnabled = true,
				Multiselect = true
			};

			if (LanguagePack != null)
				openFileDialog.Title = CultureManager.GetString(LanguagePack, "35.3");

			if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// FileNames and SafeFileNames are parallel arrays: one holds full source paths,
				// the other names only.
				for (int i = 0; i < openFileDialog.SafeFileNames.Length; i++)
				{
					string sourceFile = openFileDialog.FileNames[i];
					string destFile = openFileDialog.SafeFileNames[i];
					if (File.Exists(Path.Combine(templateDevicePath, destFile)))
					{
						// String "35.5" is formatted with the file name as its {0} argument.
						if(DialogMessageBox.Show(
							string.Format(CultureManager.GetString(LanguagePack, "35.5"), destFile),
							CultureManager.GetString(LanguagePack, "35.4"),
							CultureManager.GetButtonsString(LanguagePack),
							DialogBase.DialogBaseVisibleButtons.YesNo,
							DialogBase.DialogBaseButtonsPosition.Center,
							Window.GetWindow(this)) == DialogBase.DialogBaseResult.Yes)
						{
							File.Copy(sourceFile, Path.Combine(templateDevicePath, destFile), true);
						}
					}
					else
					{
						File.Copy(sourceFile, Path.Combine(templateDevicePath, destFile));
					}
				}
				DrawControl();
				DialogMessageBox.Show(
					CultureManager.GetString(LanguagePack, "35.6"),
					CultureManager.GetString(LanguagePack, "35.4"),
					CultureManager.GetButtonsString(LanguagePack),
					DialogBase.DialogBaseVisibleButtons.Ok,
					DialogBase.DialogBaseButtonsPosition.Center,
					Window.GetWindow(this));
			}

			openFileDialog.Dispose();
		}

		private void RefreshTemplatesButton_Click(object sender, RoutedEventArgs e)
		{
			DrawControl();
		}

		/// <summary>
		/// A selection of -1 or an index out of range keeps the previous
		/// DeviceConfigurationSelected. The preview is redrawn in every case.
		/// </summary>
		private void TemplatesListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (PART_TemplatesListBox.SelectedIndex > -1 &&
				deviceTemplates != null &&
				deviceTemplates.Length > PART_TemplatesListBox.SelectedIndex)
			{
				DeviceConfigurationSelected = deviceTemplates[PART_TemplatesListBox.SelectedIndex];
			}
			UpdatePreview();
		}

		private void TemplatesListBox_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// The sender is the list box, not this panel. The event fires on any double-click on
			// the list, including one where no item is hit.
			TemplateSelected?.Invoke(sender, e);
		}

		/// <summary>
		/// This holds the last valid selection, and is null until one has been made.
		/// </summary>
		public DeviceData.DeviceConfiguration DeviceConfigurationSelected
		{
			get;
			private set;
		}
	}
}
