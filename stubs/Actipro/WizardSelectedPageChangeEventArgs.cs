// Stand-in for the wizard control library's page change arguments (see README).
using System;

namespace ActiproSoftware.Windows.Controls.Wizard
{
    public class WizardSelectedPageChangeEventArgs : EventArgs
    {
        public WizardSelectedPageChangeEventArgs(WizardPage oldSelectedPage, WizardPage newSelectedPage)
        {
            OldSelectedPage = oldSelectedPage;
            NewSelectedPage = newSelectedPage;
        }

        public WizardPage OldSelectedPage { get; }
        public WizardPage NewSelectedPage { get; }
    }
}
