#region - Namespaces -
#endregion

namespace Controls.Wizard
{
    /// <summary>
    /// What a wizard page sees of the wizard that hosts it: the four buttons it configures, the
    /// navigation, and the setup that holds all pages.
    /// </summary>
    public interface IWizard
    {
        WizardButtonConfiguration Button1 { get; }
        WizardButtonConfiguration Button2 { get; }
        WizardButtonConfiguration Button3 { get; }
        WizardButtonConfiguration Button4 { get; }

        WizardSetupBase WizardSetup { get; }

        void GoToNextPage();
        void GoToPreviousPage();
        void Cancel();
        void Done();
    }
}
