#region - Namespaces -
using System;
#endregion

namespace Controls.Wizard
{
    /// <summary>
    /// Class to define the result codes of the wizard.
    /// </summary>
    public enum WizardResult
    {
        /// <summary>
        /// Normal completion of the wizard.
        /// </summary>
        WizardCompleted = 0,

        /// <summary>
        /// Wizard canceled by user.
        /// </summary>
        WizardCanceled,

        /// <summary>
        /// Abnormal wizard termination.
        /// </summary>
        WizardFailed
    }

    /// <summary>
    /// Class to define the arguments of the wizard event.
    /// </summary>
    public class WizardEventArgs: EventArgs
    {
        /// <summary>
        /// Set once by the constructor. WizardCompleted has the value 0, so it is the enum's
        /// default value.
        /// </summary>
        public WizardResult ReturnCode { get; private set; }
        public WizardEventArgs(WizardResult returnCode)
        {
            this.ReturnCode = returnCode;
        }
    }
}
