#region - Namespaces -
#endregion

namespace Controls.Wizard
{
    /// <summary>
    /// A page of a wizard setup. The wizard calls LoadPage each time the page becomes current and
    /// shows Title in its list of steps.
    /// </summary>
    public interface IWizardPage
    {
        string Title { get; }

        int LoadPage();
    }
}
