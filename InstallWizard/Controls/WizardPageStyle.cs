/*
 * Names the layouts a wizard page can take: standard, welcome, finish and custom.
 */
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace InstallWizard.Controls
{
    public enum WizardPageStyle
    {
        Standard,
        Welcome,
        Finish,
        Custom
    }
}
