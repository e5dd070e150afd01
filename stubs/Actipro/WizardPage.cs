// Stand-in for the wizard control library's page (see README): one page of a Wizard.
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Wizard
{
    public class WizardPage : ContentControl
    {
    }
}
