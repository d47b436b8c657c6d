/*
 * Fills an about panel's text blocks with the application name, version, description and company,
 * with the version and company lines prefixed by localized labels. The text is set once, when the
 * template is applied.
 */
using DataModels;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Culture;
using System.Reflection;

namespace Controls
{
    public class InfoPanel : Control, ILanguage
    {
        private ILanguagePack languagePack;
        /// <summary>
        /// Setting the pack does not refresh the texts, so it must be set before the template is
        /// applied for the labels to use it.
        /// </summary>
        public ILanguagePack LanguagePack
        {
            get => languagePack;
            set
            {
                languagePack = value;
            }
        }

        public TextBlock PART_AppName;
        public TextBlock PART_AppVersion;
        public TextBlock PART_Description;
        public TextBlock PART_AppDeveloper;

        static InfoPanel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InfoPanel),
                new FrameworkPropertyMetadata(typeof(InfoPanel)));
        }

        public InfoPanel() : base()
        {

        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each part is optional; a missing one is skipped below.
            PART_AppName = Template.FindName("PART_AppName", this) as TextBlock;
            PART_AppVersion = Template.FindName("PART_AppVersion", this) as TextBlock;
            PART_Description = Template.FindName("PART_Description", this) as TextBlock;
            PART_AppDeveloper = Template.FindName("PART_AppDeveloper", this) as TextBlock;

            if (PART_AppName != null)
                PART_AppName.Text = bitComposer.App.APP_NAME;
            // Version, description and company are read from the executing assembly, which is the
            // one containing this control.
            if (PART_AppVersion != null)
                PART_AppVersion.Text = CultureManager.GetString(LanguagePack, "20.1") + " " + AssemblyHelper.GetAssemblyVersion(Assembly.GetExecutingAssembly());
            if (PART_Description != null)
                PART_Description.Text = AssemblyHelper.GetDescription(Assembly.GetExecutingAssembly());
            if (PART_AppDeveloper != null)
                PART_AppDeveloper.Text = CultureManager.GetString(LanguagePack, "20.2") + " " + AssemblyHelper.GetCompany(Assembly.GetExecutingAssembly());
        }
    }
}
