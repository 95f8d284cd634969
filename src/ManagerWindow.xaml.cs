/*
 * Shows the backup archives found in a backup folder as a grid and lets the user roll the
 * application folder back to one of them, delete chosen archives, or change and save the settings.
 * The constructor stores the logger and paths, then fills the bound collection by scanning the
 * backup folder, and every later action rebuilds that collection from disk. A rollback extracts
 * the chosen zip over the application path, and a per-file callback clears each existing target
 * first, falling back to renaming a file that cannot be deleted.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TORREBEX.Log;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Runtime.InteropServices;

namespace TORREBEX.WPF.UpdateManager
{
    /// <summary>
    /// Interaction logic for ManagerWindow.xaml
    /// </summary>
    public partial class ManagerWindow : Window
    {
        private enum OpenMode : int
        {
            ReadWrite = 0x2,
            ShareDenyNone = 0x40
        }

        [DllImport("kernel32.dll", EntryPoint = "_lopen")]
        private static extern IntPtr TryOpen(string fileName, int openMode);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle")]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Prefix joined with a method name to build the source tag passed with every log entry.
        /// </summary>
        private string module = "TORREBEX.UpdateManager.";

        private string applicationPath = string.Empty;

        private string backupPath = string.Empty;
        private int backupCount = 5;

        internal IHsLogger log;

        /// <summary>
        /// Bound to the grid in the constructor, so each Clear and Add made while rescanning shows
        /// in the grid at once.
        /// </summary>
        ObservableCollection<BackupInfo> _backupInfos = new ObservableCollection<BackupInfo>();
        private string tempFileSuffix;

        private readonly IntPtr HFILE_ERROR = new IntPtr(-1);

        /// <summary>
        /// InitializeComponent has to run first because it creates backUpGrid. InitEnv then scans
        /// the folder and logs through the logger it has just stored.
        /// </summary>
        public ManagerWindow(IHsLogger log, string backupPath, string appPath, int backupCount)
        {
            InitializeComponent();

            backUpGrid.ItemsSource = _backupInfos;
            InitEnv(log, backupPath, appPath, backupCount);
        }

        internal string ApplicationPath
        {
            get { return applicationPath; }
            set { applicationPath = value; }
        }

        internal string BackupPath
        {
            get { return backupPath; }
            set { backupPath = value; }
        }

        public string TempFileSuffix
        {
            get { return tempFileSuffix; }
            set { tempFileSuffix = value; }
        }

        /// <summary>
        /// Clamps to the range 1 to 20, so setting 25 stores 20 and setting 0 stores 1. InitEnv
        /// writes the field directly, so the constructor's value does not pass through this setter.
        /// </summary>
        internal int BackupCount
        {
            get { return backupCount; }
            set
            {
                if (value > 20)
                    backupCount = 20;
                else if (value < 1)
                    backupCount = 1;
                else
                    backupCount = value;
            }
        }

        /// <summary>
        /// The logger is stored before InitPackageInfos runs, since that method logs through it.
        /// </summary>
        void InitEnv(IHsLogger log, string backupPath, string appPath, int backupCount)
        {
            this.log = log;
            this.backupCount = backupCount;
            this.applicationPath = appPath;
            log.SetIoLogLevel(HSLogLevel.All, false);

            this.backupPath = backupPath;
            InitPackageInfos(this.backupPath);
        }

        /// <summary>
        /// Empties the list first, so a missing or empty folder leaves the grid empty and returns
        /// false. Otherwise it returns true, even when every file fails CheckBackupFile and is
        /// skipped with a warning.
        /// </summary>
        bool InitPackageInfos(string backupPath)
        {
            string message = string.Empty;
            string strMethod = module + "ManagerForm.InitPackageInfos(string)";
            _backupInfos.Clear();

            if (!Directory.Exists(backupPath))
            {
                message = "BackUp path not exists!";
                log.LogWarn(message, strMethod);
                return false;
            }

            string[] files = Directory.GetFiles(backupPath);
            if (files.Length == 0)
            {
                message = "No backup file!";
                log.LogInfo(message, strMethod);
                return false;
            }

            FileInfo fi;
            string version;
            string date;
            string time;

            int index1;
            int index2;
            foreach (string file in files)
            {
                fi = new FileInfo(file);
                if (!RollBackClass.CheckBackupFile(fi.Name))
                {
                    message = "BackUp file illegal!";
                    log.LogWarn(message, strMethod);
                    continue;
                }
                // The name is split at its first two underscores: the text before the first is the
                // version, the 10 characters after it are the date, and the 6 characters after the
                // second are the time. These substrings assume CheckBackupFile accepted the name
                // in that shape.
                index1 = fi.Name.IndexOf("_", StringComparison.Ordinal);
                index2 = fi.Name.IndexOf("_", index1 + 1, StringComparison.Ordinal);
                version = fi.Name.Substring(0, index1);
                date = fi.Name.Substring(index1 + 1, 10);
                time = fi.Name.Substring(index2 + 1, 6);

                BackupInfo fileItem = new BackupInfo();
                fileItem.Version = version;
                fileItem.FullName = fi.FullName;
                // The six time digits become a clock time, so "134501" is shown as "13:45:01"
                // after the date.
                fileItem.Date = string.Format("{0} {1}:{2}:{3}", date, time.Substring(0, 2), time.Substring(2, 2), time.Substring(4, 2));
                fileItem.Size = GetSizeDesc(fi.Length);
                _backupInfos.Add(fileItem);
            }
            return true;
        }

        /// <summary>
        /// Divides by 1024 step by step and stops at the first unit under 1024, with GB as the
        /// largest unit. For example, 1023 gives "1023 B" and 1536 gives 1536/1024 = 1.5, shown as
        /// "1.50 KB". The two decimals follow the current culture's number format.
        /// </summary>
        public string GetSizeDesc(long size)
        {
            if (size < 1024)
                return size.ToString() + " B";
            else
            {
                double kbSize = 1024;
                double fileSize = size / kbSize;

                if (fileSize < 1024)
                {
                    return fileSize.ToString("0.00") + " KB";
                }
                else
                {
                    fileSize /= kbSize;//KB->MB
                    if (fileSize < 1024)
                    {
                        return fileSize.ToString("0.00") + " MB";
                    }
                    else
                    {
                        fileSize /= kbSize;//MB->GB
                        return fileSize.ToString("0.00") + " GB";
                    }
                }
            }
        }

        private void tsbtnRollback_Click(object sender, RoutedEventArgs e)
        {
            // A rollback needs exactly one checked row: none checked shows a hint and more than
            // one shows an error, both before anything is logged.
            if (_backupInfos.All(b => !b.IsChecked))
            {
                MessageBox.Show("请选择需要回滚程序版本", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (_backupInfos.Count(b => b.IsChecked) > 1)
            {
                MessageBox.Show("只支持回滚单个程序版本", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            string message = string.Empty;
            string strMethod = module + "ManagerForm.tsbtnRollback_Click";
            message = "Begin rollback...";
            log.LogInfo(message, strMethod);

            BackupInfo selItem = _backupInfos.First(b => b.IsChecked);
            string filename = selItem.FullName;
            string backupFileName = Path.GetFileName(filename);
            string confirmMsg = string.Format("将要回滚到版本{0}, 是否继续?", backupFileName);
            if (MessageBox.Show(confirmMsg, "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
            {
                message = string.Format("Cancel rollback to version {0}", backupFileName);
                log.LogWarn(message, strMethod);
                return;
            }

            FastZip fastZip = new FastZip();
            try
            {
                // With Overwrite.Prompt, FastZip calls ConfirmOverwriteHandler for each entry
                // whose target file already exists, and it skips that entry when the handler
                // returns false. Any exception ends the rollback after logging and showing it, so
                // App.RollBackFileVersion is called only when extraction finishes.
                fastZip.ExtractZip(filename, applicationPath, FastZip.Overwrite.Prompt, ConfirmOverwriteHandler, "", "", false);
            }
            catch (Exception ex)
            {
                message = string.Format("RollBack to version {0} error! ({1})", backupFileName, ex.ToString());
                log.LogError(message, strMethod);
                MessageBox.Show(ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            message = string.Format("RollBack to version {0} success", backupFileName);
            log.LogInfo(message, strMethod);
            App.RollBackFileVersion();
            MessageBox.Show("回滚成功", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Returns true to let the archive entry be written. If the existing file can't be deleted,
        /// it clears any earlier temp copy and moves the file aside to
        /// "&lt;name&gt;.&lt;TempFileSuffix&gt;", which frees the original path for the new file.
        /// Only when both the delete and the move fail does it warn the user and return false, so
        /// that one file stays at its old content.
        /// </summary>
        private bool ConfirmOverwriteHandler(string fileName)
        {
            string message = string.Empty;
            string strMethod = module + "ManagerForm.ConfirmOverwriteHandler(string)";
            if (File.Exists(fileName))
            {
                try
                {
                    File.Delete(fileName);
                }
                catch (Exception ex)
                {
                    message = string.Format("Delete file {0} fail before overwrite! ({1})", fileName, ex.ToString());
                    log.LogWarn(message, strMethod);
                    string tempFileName = fileName + "." + this.tempFileSuffix;
                    try
                    {
                        File.Delete(tempFileName);
                        File.Move(fileName, tempFileName);
                        return true;
                    }
                    catch(Exception ex1)
                    {
                        message = string.Format("尝试重命名文件 {0} 失败! ({1})", fileName, ex1.ToString());
                        log.LogWarn(message, strMethod);
                    }

                    string errMsg = string.Format("还原文件{0}时出错, 请手动回滚该文件!\r\n详细信息请参看更新日志...", fileName);
                    MessageBox.Show(errMsg, "警告", MessageBoxButton.OK, MessageBoxImage.Warning);

                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes every checked archive after one confirmation and stops at the first failure. The
        /// failure is logged and shown, and the list is then rebuilt from disk so the grid shows
        /// the files that were already removed.
        /// </summary>
        private void tsbtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (_backupInfos.All(b => !b.IsChecked))
            {
                MessageBox.Show("未选中任何版本", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (MessageBox.Show("确定要删除版本 ?", "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
                return;

            string message = string.Empty;
            string strMethod = module + "ManagerForm.tsbtnDelete_Click";
            log.LogInfo("Begin Delete backup files...", strMethod);
            // The loop only reads the collection. InitPackageInfos, which clears and refills it,
            // runs only after the loop has been left, so the enumeration is not changed while it
            // runs.
            foreach (BackupInfo backupItem in _backupInfos.Where(b => b.IsChecked))
            {
                string file = backupItem.FullName;
                try
                {
                    File.Delete(file);
                    message = string.Format("File {0} deleted!", file);
                    log.LogInfo(message, strMethod);
                }
                catch (Exception ex)
                {
                    message = string.Format("File {0} delete fail! ({1})", file, ex.ToString());
                    log.LogError(message, strMethod);

                    MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    InitPackageInfos(backupPath);
                    return;
                }
            }

            string msg = "Delete Files Success";
            log.LogInfo(msg, strMethod);
            MessageBox.Show("版本删除成功", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            InitPackageInfos(backupPath);
        }

        /// <summary>
        /// The dialog gets this window as its argument. Only a true dialog result saves the
        /// settings and rescans backupPath, using whatever value that field holds at that point.
        /// </summary>
        private void tsbtnSetting_Click(object sender, RoutedEventArgs e)
        {
            UpdateSetting settingForm = new UpdateSetting(this);
            settingForm.Owner = this;
            if (settingForm.ShowDialog() == true)
            {
                SaveSettings();
                InitPackageInfos(backupPath);
            }
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Writes the three values under the keys "applicationPath", "backupPath" and
        /// "backupCount". The count is stored as decimal text.
        /// </summary>
        void SaveSettings()
        {
            AppconfigManager.SetAppSetting("applicationPath", ApplicationPath);
            AppconfigManager.SetAppSetting("backupPath", backupPath);
            AppconfigManager.SetAppSetting("backupCount", BackupCount.ToString());
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

    /// <summary>
    /// One grid row per backup archive. FullName is the path used to extract or delete the file,
    /// and the other text fields are for display. The properties raise no change notifications, so
    /// the list is refreshed by rebuilding the collection rather than by editing rows in place.
    /// </summary>
    public class BackupInfo
    {
        public string Version { get; set; }
        public string Date { get; set; }
        public string Size { get; set; }
        public string FullName { get; set; }
        public bool IsChecked { get; set; }
    }
}
