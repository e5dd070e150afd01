/*
 * Code-behind that connects wizard page changes, device checkboxes and the finish button to the
 * view model held in DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Vector.HardwareConfigurator.Plugins;

namespace Vector.HardwareConfigurator.Migration
{
    /// <summary>
    /// Interaction logic for MigrationWizardWindow.xaml
    /// </summary>
    public partial class MigrationWizardWindow : Window
    {
        /// <summary>
        /// Null when DataContext is not a MigrationWizardViewModel.
        /// </summary>
        private MigrationWizardViewModel MigrationWizardViewModel => DataContext as MigrationWizardViewModel;

        public MigrationWizardWindow()
        {
            InitializeComponent();

            Wizard.FinishButtonText = "Finish";
            Wizard.NextButtonText = "Next >";
            Wizard.BackButtonText = "< Back";
            Wizard.CancelButtonText = "Cancel";
        }

        private void wizard_SelectedPageChanged(object sender, ActiproSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            // Runs the merge on every arrival at the issues page, so going back and changing
            // devices refreshes the report.
            if (e.NewSelectedPage == IssuesPage)
            {
                MigrationWizardViewModel.OnIssuesPageCommand.Execute(null);
            }
            // Device setup is triggered only when moving forward from the welcome page.
            if (e.NewSelectedPage == DevicePage && e.OldSelectedPage == WelcomePage)
            {
                MigrationWizardViewModel.OnDevicePageCommand.Execute(null);
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Only checkboxes bound to a MigrationDevice forward the change; all others are
            // ignored.
            if (sender is CheckBox checkbox && checkbox.DataContext is MigrationDevice device)
            {
                MigrationWizardViewModel.SelectDeviceCommand.Execute(device);
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox checkbox && checkbox.DataContext is MigrationDevice device)
            {
                MigrationWizardViewModel.UnselectDeviceCommand.Execute(device);
            }
        }

        private void Wizard_Finish(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }
    }
}
