namespace AutomapServerGUI.SetupWizard
{
    /// <summary>
    /// What a wizard page may change on the dialog around it.
    /// </summary>
    public interface IWizardButtonStatus
    {
        void EnableContinueBack(bool IsEnabled);
        void SetProgressText(string ProgressText);
    }
}
