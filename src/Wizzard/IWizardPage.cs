using System.Windows.Forms;

namespace SupportCollector.Wizzard
{
    /// <summary>
    /// A page the WizardHost shows in its content panel.
    /// </summary>
    public interface IWizardPage
    {
        UserControl Content { get; }
        void Load();
        void Save();
        void Cancel();
        bool isBusy { get; }
        bool PageValid { get; }
        string ValidationMessage { get; }
    }

    public enum WizardPageLocation
    {
        Start,
        Middle,
        End
    }
}
