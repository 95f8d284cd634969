using System.Windows;

namespace TORREBEX.WPF.UpdateManager
{
    /// <summary>
    /// Edits the manager window's application path, backup path and backup count.
    /// </summary>
    public partial class UpdateSetting : Window
    {
        private ManagerWindow _managerWindow;

        public UpdateSetting(ManagerWindow managerWindow)
        {
            InitializeComponent();
            _managerWindow = managerWindow;
            txtApplicationPath.Text = managerWindow.ApplicationPath;
            txtBackupPath.Text = managerWindow.BackupPath;
            txtBackupCount.Text = managerWindow.BackupCount.ToString();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            _managerWindow.ApplicationPath = txtApplicationPath.Text;
            _managerWindow.BackupPath = txtBackupPath.Text;
            // A count that is not a whole number leaves the count as it was; BackupCount keeps
            // it within 1..20.
            int count;
            if (int.TryParse(txtBackupCount.Text, out count)) _managerWindow.BackupCount = count;
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
