/*
 * Finishes an update from the command line: it backs up the installed files as a zip, copies the
 * update folder over the install folder, deletes the update folder and starts the main program
 * again. With no arguments it only rolls back, restoring a zip from the backup folder into the
 * configured application folder. OnStartup first loads the config settings into static fields, and
 * every later step reads them from there. FinishUpdate returns 0 or a ReStartErrorNo code, and
 * OnStartup answers most failures with a rollback and then exits with that code. In
 * quick-comparison mode a deferred task zips a given folder after startup and ends the process
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using System.Xml;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Text;

using TORREBEX.Log;
using System.CodeDom;
using ICSharpCode.SharpZipLib.Zip;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Reflection;

namespace TORREBEX.WPF.UpdateManager
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Shared by every static and instance method here. OnStartup may move its folder with
        /// args[4] and sets its file log level to Info before any update step runs.
        /// </summary>
        internal static TORREBEX.Log.IHsLogger log = new TORREBEX.Log.HsLogger(TORREBEX.Log.HSLogType.LocalTxt);
        /// <summary>
        /// Prefix for the method names passed to the logger, so each entry reads as this module
        /// plus a method name.
        /// </summary>
        internal static string module = "TORREBEX.UpdateManager.";

        /// <summary>
        /// Win32 shell notification entry point, called only from RefreshDesktop just before the
        /// main program is restarted.
        /// </summary>
        [DllImport("Shell32.dll")]
        internal static extern int SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);

        /// <summary>
        /// Arguments by position: 0 culture, 1 update folder, 2 install folder, 3 main program
        /// path, 4 log folder, 5 version-file folder, 6 quick-comparison flag, 7 restart arguments,
        /// 8 folder to zip in quick mode. In arguments from position 4 on, and in those
        /// FinishUpdate reads, every '?' is turned back into a space.
        /// </summary>
        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            // Explicit mode keeps the process alive until Shutdown and Environment.Exit are
            // called. Without it, closing a window such as the wait or manager window could end
            // the application before the deferred zip task or the restart has run.
            base.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            base.OnStartup(e);

            // Registered before FinishUpdate or the rollback first needs SharpZipLib, so the
            // library can still be loaded from the NoHostPath folder.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);

            // Must exist before the arguments are read, because args[5] is stored into it and
            // FinishUpdate and SaveBackInfo read it later.
            BackFileInfo = new BackInfo();

            string actionMethod = module + "Program.Main()";
            string actionInfo = string.Empty;

            // 首先从Appsetting.config文件中获取设置
            LoadSetting();

            // 兼容绝对路径
            if (!backupPath.Contains(":"))
                backupPath = AppDomain.CurrentDomain.BaseDirectory + "\\" + backupPath;
            DirectoryInfo di = new DirectoryInfo(backupPath);
            backupPath = di.FullName;

            // Default UI culture for the resource strings when no argument is given. args[0]
            // overrides it, and an unknown culture name makes the CultureInfo constructor throw
            // here, before any try block.
            string strCultureName = "zh-CN";
            if (e != null && e.Args.Length != 0)
            {
                strCultureName = e.Args[0];
            }
            // Set before any resource string is read, so logged and shown messages use the
            // requested language.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(strCultureName);
            //日志目录
            if (e.Args.Length > 4)
            {
                // Spaces in paths arrive as '?', a character Windows file names cannot hold, and
                // are turned back into spaces here and for each later path argument.
                string strLogPath = e.Args[4];
                strLogPath = strLogPath.Replace("?", " ");
                log.SetLogDir(strLogPath);
            }
            log.SetIoLogLevel(HSLogLevel.Info, false);
            //版本文件下载目录
            if (e.Args.Length > 5)
            {
                //版本文件路径
                BackFileInfo.FileVersionPath = e.Args[5];
                BackFileInfo.FileVersionPath = BackFileInfo.FileVersionPath.Replace("?", " ");
            }

            string strStartMessage = string.Empty;
            // No arguments means a rollback-only start. After RollBackMethod the process ends with
            // code 0 and never reaches FinishUpdate.
            if (e.Args.Length == 0)
            {
                // 回滚版本
                RollBackMethod();

                // 回滚成功后退出
                Application.Current.Shutdown();
                // Environment.Exit is needed as well as Shutdown, because Shutdown returns and
                // OnStartup would otherwise go on into the update path.
                System.Environment.Exit(0);
            }

            strStartMessage = TORREBEX.WPF.UpdateManager.Properties.Resources.infoRestart;
            log.LogInfo(strStartMessage, actionMethod);

            // Stays 0 if FinishUpdate throws, so the process then exits with 0 after the rollback
            // in the catch block.
            int iRet = 0;
            try
            {
                // Returns 0 on success or a ReStartErrorNo code. A thrown exception lands in the
                // catch block below.
                iRet = FinishUpdate(e.Args);
                if (iRet == 0)
                {
                    strStartMessage = string.Format("{0} {1}",
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoRestart,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoSuccess);
                    log.LogInfo(strStartMessage, actionMethod);
                }
                else
                {
                    strStartMessage = string.Format("{0} {1}",
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoRestart,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.errFail);
                    log.LogError(strStartMessage, actionMethod);
                    // 35 and 36 roll back at once, since files may already be partly overwritten
                    // by then. 33 and 38 return before any file is touched: nothing to roll back.
                    if (iRet != (int)ReStartErrorNo.IllegalParam && iRet != (int)ReStartErrorNo.ParentAppfileNotExists) RollBackMethod();
                }
            }
            catch (System.Exception ex)
            {
                // 完成更新失败
                strStartMessage = string.Format("{0} {1}",
                    TORREBEX.WPF.UpdateManager.Properties.Resources.infoRestart,
                    TORREBEX.WPF.UpdateManager.Properties.Resources.errFail);
                log.LogError(strStartMessage + " Exception:" + ex.Message, actionMethod);
                // Any exception escaping FinishUpdate, even one raised while the arguments are
                // still being read, leads to a rollback.
                RollBackMethod();
            }

            Thread.Sleep(100);
            // ZipTask is set only in quick-comparison mode with backups enabled. It is started
            // even when FinishUpdate failed, and its callback ends the process with code 0, so
            // iRet is then not used as the exit code.
            if (ZipTask != null)
            {
                //启动压缩备份任务
                ZipTask.Start();
            }
            else
            {
                Application.Current.Shutdown();
                // The process ends here with FinishUpdate's result as its exit code, which is 0 on
                // success.
                System.Environment.Exit(iRet);
            }
        }

        #region Main

        /// <summary>
        /// 完成更新操作
        /// </summary>
        /// <param name="args"></param>
        private static int FinishUpdate(string[] args)
        {
            // Folder given by args[8]. In quick mode the deferred task zips it into a file with
            // the same name plus '.zip'.
            string BackUpFile;
            string actionInfo = string.Empty;
            string actionMethod = module + "Program.FinishUpdate(string[])";
            // Fewer than four arguments cannot name the update folder, install folder and main
            // program. The method then ends before touching any file and logs the arguments it did
            // get.
            if (args.Length < 4)
            {
                actionInfo = string.Format("{0} (args.Length = {1}, args is: ", TORREBEX.WPF.UpdateManager.Properties.Resources.errParaCountIllegal, args.Length);
                foreach (string arg in args)
                {
                    actionInfo += arg;
                    actionInfo += " ";
                }
                actionInfo += ")";
                log.LogError(actionInfo, actionMethod);
                return (int)ReStartErrorNo.IllegalParam;
            }

            // 源路径及目的路径
            string sourcePath = args[1];
            sourcePath = sourcePath.Replace("?", " ");
            // Both folders get a trailing backslash so later code can append names directly. This
            // also makes the sourcePath.Equals(destPath) test compare like with like.
            if (!sourcePath.EndsWith("\\")) sourcePath += "\\";
            string destPath = args[2];
            destPath = destPath.Replace("?", " ");
            if (!destPath.EndsWith("\\")) destPath += "\\";

            // 应用程序文件路径
            mainAppFilename = args[3];
            mainAppFilename = mainAppFilename.Replace("?", " ");
            // The main program must exist before anything changes. It supplies the version used in
            // the backup name and is the process restarted at the end.
            if (!File.Exists(mainAppFilename))
            {
                actionInfo = string.Format("{0}(AppFilename: {1})",
                    TORREBEX.WPF.UpdateManager.Properties.Resources.errAppFileNotExists,
                    mainAppFilename);
                log.LogError(actionInfo, actionMethod);
                MessageBox.Show(TORREBEX.WPF.UpdateManager.Properties.Resources.errAppFileNotExists,
                    TORREBEX.WPF.UpdateManager.Properties.Resources.ShowError,
                    MessageBoxButton.OK, MessageBoxImage.Error);

                return (int)ReStartErrorNo.ParentAppfileNotExists;
            }

            string strQuickAlgorithm = "";
            if (args.Length > 6)
            {
                strQuickAlgorithm = args[6];
                strQuickAlgorithm = strQuickAlgorithm.Replace("?", " ");
            }
            // Only the exact lowercase text 'true' turns quick mode on. 'True' or a missing
            // argument leaves it off.
            IsQuickComparison = strQuickAlgorithm == "true";

            // 参数
            string strParameters = "";
            // Passed to the restarted main program. Empty text or the literal 'null' means no
            // arguments, as handled in Restart.
            if (args.Length > 7)
            {
                strParameters = args[7];
                strParameters = strParameters.Replace("?", " ");
            }
            // 备份文件路径
            BackUpFile = "";
            if (args.Length > 8)
            {
                BackUpFile = args[8];
                BackUpFile = BackUpFile.Replace("?", " ");
            }

            // Without args[5], the version files live in the update folder itself. That is why the
            // copy step later holds them in memory before deleting that folder.
            if (string.IsNullOrEmpty(BackFileInfo.FileVersionPath))
            {
                BackFileInfo.FileVersionPath = sourcePath;
            }
            // Times the backup stage. It is restarted further down to time the copy stage.
            var sw = new Stopwatch();
            sw.Start();
            // Quick mode skips the in-process backup and leaves the update list file in place. Any
            // backup comes from the folder given in args[8], zipped after startup by ZipTask.
            if (IsQuickComparison)
            {
                // No task is made when backups are off or no folder was given, so OnStartup then
                // exits right after FinishUpdate.
                if (backupMode != BackupMode.None && !string.IsNullOrEmpty(BackUpFile))
                {
                    // 压缩备份任务
                    ZipTask = new Task(() =>
                    {
                        // The task only posts the work to the UI dispatcher. The zipping, pruning
                        // and exit therefore run on the UI thread once OnStartup has returned and
                        // the message loop is running.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            FastZip fz = new FastZip();
                            string strnewFileName = BackUpFile + ".zip";
                            // Makes a recursive zip of the whole folder, with empty file and
                            // folder filters, written next to it. For example, folder 'bak\v2'
                            // becomes 'bak\v2.zip'.
                            fz.CreateZip(strnewFileName, BackUpFile, true, "", "");
                            fz = null;
                            try
                            {
                                // The folder is removed only after the zip has been written. A
                                // failed removal is logged and the exit still happens.
                                if (Directory.Exists(BackUpFile)) Directory.Delete(BackUpFile, true);
                            }
                            catch (System.Exception ex)
                            {
                                log.LogException(ex, module + "FinishUpdate(string[] args)", HSLogLevel.Error);
                            }
                            //检查文件个数
                            FileInfo zipFileInfo = new FileInfo(strnewFileName);
                            // Pruning runs on the folder that holds the new zip, cutting it back
                            // to BackupCount archives.
                            string strBackupPath = zipFileInfo.Directory.FullName;
                            DeleteZip(strBackupPath);
                            Application.Current.Shutdown();
                            // In quick mode the process ends here with code 0, whatever
                            // FinishUpdate returned.
                            System.Environment.Exit(0);
                        }));
                    });
                }
            }
            else
            {
                //清除使用到的临时文件
                string filelistfilepath = Path.Combine(sourcePath, filelistFilename);
                // Increment mode backs up only the installed copies of the files named in the
                // update list, plus the BackVersionTemp folder, instead of the whole install.
                if (backupMode == BackupMode.Increment)
                {
                    string tempPath = string.Format("{0}{1}", sourcePath, "ucf_incbackup_temp");
                    CloneUpdateFiles(filelistfilepath, tempPath);

                    // Written into the staging folder so that the zip carries BackVersionTemp.
                    // RollBackFileVersion looks for that folder after extraction into
                    // applicationPath.
                    SaveBackInfo(tempPath);

                    // 备份文件名
                    string strAppVersion = GetMainAppVersion(mainAppFilename);
                    DateTime now = DateTime.Now;
                    string strBackupFileName = string.Format("{0}\\{1}_{2}.zip",
                        backupPath, strAppVersion, now.ToString("yyyy-MM-dd_HHmmss"));

                    actionInfo = string.Format("{0} {1}{2}...", TORREBEX.WPF.UpdateManager.Properties.Resources.infoBegin,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoIncrement,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoBackup);
                    log.LogInfo(actionInfo, actionMethod);

                    // BackUp always returns 0, so a failed zip does not stop the update and shows
                    // only in the log.
                    BackUp(strBackupFileName, tempPath, "", "");
                    Thread.Sleep(500);
                    try
                    {
                        // A failed delete is only logged. The staging folder lies inside the
                        // update folder, which is deleted after the copy anyway.
                        Directory.Delete(tempPath, true);
                    }
                    catch (System.Exception ex)
                    {
                        log.LogException(ex, module + "FinishUpdate(string[] args)", HSLogLevel.Error);
                    }

                    actionInfo = string.Format("{0}{1} {2}...", TORREBEX.WPF.UpdateManager.Properties.Resources.infoIncrement,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoBackup, "结束");
                    log.LogInfo(actionInfo, actionMethod);
                }
                else if (backupMode == BackupMode.Full)
                {
                    // Full mode zips the whole install folder. If that folder is missing there is
                    // nothing to back up, and only a warning is logged.
                    if (!Directory.Exists(destPath))
                    {
                        actionInfo = string.Format("{0}", TORREBEX.WPF.UpdateManager.Properties.Resources.errDestpathNotExists);
                        log.LogWarn(actionInfo, actionMethod);
                    }
                    else
                    {
                        // 备份文件名
                        string strAppVersion = GetMainAppVersion(mainAppFilename);
                        DateTime now = DateTime.Now;
                        string strBackupFileName = string.Format("{0}\\{1}_{2}.zip",
                            backupPath, strAppVersion, now.ToString("yyyy-MM-dd_HHmmss"));
                        string strBackupFileFilter = AppconfigManager.GetAppSetting("backupFilter", "");
                        // The leading minus marks the pattern as an exclusion for SharpZipLib's
                        // name filter. The alternatives exclude names holding a digit before
                        // '.log', GlobalMapEx.dat, .pdb files and files renamed with the temp
                        // suffix. The backupFilter setting is appended with no separator, so it
                        // must start with '|' to add its own alternatives.
                        string strFileFilter = "-\\d\\.log|GlobalMapEx\\.dat|\\.pdb|\\." + tempFileSuffix + strBackupFileFilter;
                        DirectoryInfo sourceDirInfo = new DirectoryInfo(sourcePath);
                        DirectoryInfo backupDirInfo = new DirectoryInfo(backupPath);
                        // Folders named Log, or named like the backup folder or the update folder,
                        // are excluded, so the backup leaves out earlier backups and the staged
                        // update.
                        string strBackupDirFilter = string.Format("-Log|{0}|{1}", backupDirInfo.Name, sourceDirInfo.Name);
                        // Backslashes are doubled so they stay literal inside the regular
                        // expression.
                        strBackupDirFilter = strBackupDirFilter.Replace("\\", "\\\\");

                        actionInfo = string.Format("{0} {1}...", TORREBEX.WPF.UpdateManager.Properties.Resources.infoBegin,
                            TORREBEX.WPF.UpdateManager.Properties.Resources.infoBackup);
                        log.LogInfo(actionInfo, actionMethod);

                        BackUp(strBackupFileName, destPath,
                            strFileFilter, strBackupDirFilter);

                        actionInfo = string.Format("{0} {1}...", TORREBEX.WPF.UpdateManager.Properties.Resources.infoBackup,
                            "结束");
                        log.LogInfo(actionInfo, actionMethod);
                    }
                }

                // 删除Update文件
                try
                {
                    // The update list is deleted in every normal-mode case, including when backups
                    // are off, once the backup step has had the chance to use it.
                    File.Delete(filelistfilepath);
                }
                catch (System.Exception ex)
                {
                    actionInfo = string.Format("{0} [{1}].", "Delete update file list failure!", ex.Message);
                    log.LogError(actionInfo, actionMethod);
                }
            }
            sw.Stop();

            log.LogInfo("备份耗时：" + sw.ElapsedMilliseconds, actionMethod);

            // 删除稍后删除的文件列表
            actionInfo = string.Format("{0} {1}...", TORREBEX.WPF.UpdateManager.Properties.Resources.infoBegin,
                TORREBEX.WPF.UpdateManager.Properties.Resources.logCleanLaterDeleteFiles);
            log.LogInfo(actionInfo, actionMethod);
            // A relative name, so it is looked up in the current directory. Each non-empty line of
            // the file names a file to delete.
            string laterDelFilelist = "UCF_LaterDeleteFilelist.dat";
            // Runs before the copy, so files queued for later deletion are gone before the new
            // files are written.
            DeleteLaterFilelist(laterDelFilelist);
            actionInfo = string.Format("{0} {1}...", TORREBEX.WPF.UpdateManager.Properties.Resources.logCleanLaterDeleteFiles,
                TORREBEX.WPF.UpdateManager.Properties.Resources.infoSuccess);
            log.LogInfo(actionInfo, actionMethod);

            sw.Restart();

            // 执行文件拷贝
            if (!Directory.Exists(sourcePath))
            {
                // A missing update folder is logged but is not treated as a failure. The method
                // still restarts the program and returns 0.
                actionInfo = string.Format("{0}", TORREBEX.WPF.UpdateManager.Properties.Resources.errSourcePathNotExists);
                log.LogError(actionInfo, actionMethod);
            }
            else if (sourcePath.Equals(destPath))
            {
                // When the update folder and install folder are the same, nothing is copied, and
                // the update folder is not deleted either.
                actionInfo = string.Format("{0}", TORREBEX.WPF.UpdateManager.Properties.Resources.errSourcePathEqualsDestPath);
                log.LogWarn(actionInfo, actionMethod);
            }
            else
            {
                actionInfo = string.Format("{0} {1}...", TORREBEX.WPF.UpdateManager.Properties.Resources.infoBegin,
                    TORREBEX.WPF.UpdateManager.Properties.Resources.infoCopy);
                log.LogInfo(actionInfo, actionMethod);

                // The copy runs inside a wait window with a minimum display time. Result is read
                // right after Show returns, so Show must have run Copy to completion by then.
                WaitWindowService waitWindowService = new WaitWindowService();
                waitWindowService.LeastShowTime = 3000;
                WaitWindowEventArgs args1 = new WaitWindowEventArgs(waitWindowService, new List<object> { sourcePath,destPath });
                string strWaitMessage = string.Format("{0}", TORREBEX.WPF.UpdateManager.Properties.Resources.infoRestarting);
                waitWindowService.Show(Copy, strWaitMessage, false, args1, null);
                waitWindowService = null;

                // Copy stores either 0 or CopyFilesError. A Cancel chosen in CopyFiles lands here
                // and ends the update with that code, and OnStartup answers it with a rollback.
                int iRet = (int)args1.Result;
                if (iRet != 0)
                {
                    actionInfo = string.Format("{0} {1}!",
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoCopy,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.errFail);
                    log.LogError(actionInfo, actionMethod);
                    MessageBox.Show(actionInfo,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.ShowError,
                        MessageBoxButton.OK, MessageBoxImage.Error);

                    return (int)ReStartErrorNo.CopyFilesError;
                }

                //复制新版本文件
                string strNewXMLPath = Path.Combine(sourcePath, "fileversion.xml");
                string strFileXMLPath = Path.Combine(BackFileInfo.FileVersionPath, "fileversion.xml");

                string strNewFilePath = Path.Combine(sourcePath, "filelist.xml");
                string strFilePath = Path.Combine(BackFileInfo.FileVersionPath, "filelist.xml");

                // These hold the encoded contents across the deletion of the update folder. Null
                // marks a file that was not there.
                String strNewXMLFile = null;
                String strNewListFile = null;
                try
                {
                    // Each version file present is read and encoded before the update folder is
                    // deleted. The encoded copies are the only ones left when the version folder is
                    // the update folder itself. Trailing NUL characters are trimmed first.
                    if (System.IO.File.Exists(strNewXMLPath)) strNewXMLFile = DESCryptoService.Encode(System.IO.File.ReadAllText(strNewXMLPath, Encoding.UTF8).TrimEnd('\0'));
                    if (System.IO.File.Exists(strNewFilePath)) strNewListFile = DESCryptoService.Encode(System.IO.File.ReadAllText(strNewFilePath, Encoding.UTF8).TrimEnd('\0'));
                    // When the version folder is a different folder, the old files there are
                    // replaced at once. If a new file is missing, the old one is still deleted and
                    // nothing takes its place.
                    if (BackFileInfo.FileVersionPath != sourcePath)
                    {
                        //检查版本文件到指定目录
                        if (!Directory.Exists(BackFileInfo.FileVersionPath))
                        {
                            Directory.CreateDirectory(BackFileInfo.FileVersionPath);
                        }
                        if (System.IO.File.Exists(strFileXMLPath))
                        {
                            System.IO.File.Delete(strFileXMLPath);
                        }
                        if (System.IO.File.Exists(strNewXMLPath))
                        {
                            System.IO.File.WriteAllText(strFileXMLPath, strNewXMLFile);
                        }
                        if (System.IO.File.Exists(strFilePath))
                        {
                            System.IO.File.Delete(strFilePath);
                        }
                        if (System.IO.File.Exists(strNewFilePath))
                        {
                            System.IO.File.WriteAllText(strFilePath, strNewListFile);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure here is only logged, and the update goes on to delete the update
                    // folder.
                    actionInfo = "copy file version file fail: " + ex.ToString();
                    log.LogError(actionInfo, actionMethod);
                }

                actionInfo = string.Format("{0} {1}.",
                    TORREBEX.WPF.UpdateManager.Properties.Resources.infoCopy,
                    TORREBEX.WPF.UpdateManager.Properties.Resources.infoSuccess);
                log.LogInfo(actionInfo, actionMethod);

                // 删除临时目录
                actionInfo = string.Format("{0} {1}...", TORREBEX.WPF.UpdateManager.Properties.Resources.infoBegin,
                    TORREBEX.WPF.UpdateManager.Properties.Resources.infoDelete);
                log.LogInfo(actionInfo, actionMethod);
                // The recursive delete asks the user about each file it cannot remove. Choosing
                // Abort fails the update with DeleteFilesError, and OnStartup then rolls back
                // although the new files are already in place.
                if (!DeleteDirectory(sourcePath, true))
                {
                    actionInfo = string.Format("{0} {1}!",
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoDelete,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.errFail);
                    log.LogError(actionInfo, actionMethod);
                    MessageBox.Show(actionInfo,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.ShowError,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    return (int)ReStartErrorNo.DeleteFilesError;
                }
                actionInfo = string.Format("{0} {1}.",
                    TORREBEX.WPF.UpdateManager.Properties.Resources.infoDelete,
                    TORREBEX.WPF.UpdateManager.Properties.Resources.infoSuccess);
                log.LogInfo(actionInfo, actionMethod);

                try
                {
                    // The version folder was the update folder and has just been deleted. The
                    // folder is recreated and the encoded files that were read are written back.
                    if (BackFileInfo.FileVersionPath == sourcePath)
                    {
                        // FileInfo is used only to reach the parent folder, which is recreated
                        // because the update folder was just deleted.
                        FileInfo sFileInfo = new FileInfo(strFileXMLPath);
                        if (!sFileInfo.Directory.Exists)
                        {
                            sFileInfo.Directory.Create();
                        }
                        // A null value means the file was not in the update folder, so nothing is
                        // written for it.
                        if (strNewXMLFile != null) System.IO.File.WriteAllText(strFileXMLPath, strNewXMLFile, UTF8Encoding.UTF8);
                        if (strNewListFile != null) System.IO.File.WriteAllText(strFilePath, strNewListFile, UTF8Encoding.UTF8);
                    }
                    // 迁移旧位置的备份目录
                    string strRelativeBackupPath = backupPath.ToLower().Replace(sourcePath.ToLower(), "");
                    string strOldBackupPath = destPath + strRelativeBackupPath;
                    // Old backups are moved only when the new backup folder does not exist yet.
                    // They are then pruned to BackupCount.
                    if (!Directory.Exists(backupPath) && Directory.Exists(strOldBackupPath))
                    {
                        CopyFiles(strOldBackupPath, backupPath);
                        DeleteDirectory(strOldBackupPath, true);
                        DeleteZip(backupPath);
                    }
                }
                catch (System.Exception ex)
                {
                    log.LogError("write file version file fail: " + ex.ToString(), actionMethod);
                }
            }
            sw.Stop();
            log.LogInfo("拷贝耗时：" + sw.ElapsedMilliseconds, actionMethod);

            // A config value of 1 removes the whole backup folder after the copy, including the
            // zip just made. Any other value keeps it.
            if (IsAutoDelbackup == 1)
            {
                //删除备份目录
                DeleteDirectory(backupPath, true);
            }

            // 重启应用程序
            Restart(mainAppFilename, strParameters);

            // Returns 0 even if the restart failed, because Restart only logs such a failure.
            return 0;
        }

        /// <summary>
        /// 备份应用程序
        /// </summary>
        /// <param name="zipFilename"></param>
        /// <param name="destPath"></param>
        /// <param name="filefilter"></param>
        /// <param name="dirfilter"></param>
        /// <returns></returns>
        private static int BackUp(string zipFilename, string destPath, string filefilter, string dirfilter)
        {
            string actionInfo = string.Empty;
            string actionMethod = module + "Program.BackUp(string , string , string , string)";

            // The archive's folder is created if missing. For the full and increment backups this
            // is backupPath.
            FileInfo fi = new FileInfo(zipFilename);
            string strDirPath = fi.Directory.FullName;
            try
            {
                if (!Directory.Exists(strDirPath))
                {
                    actionInfo = string.Format("{0}{1}{2}, {3}...",
                        TORREBEX.WPF.UpdateManager.Properties.Resources.logBackupPath,
                        strDirPath,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.errNotExists,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.logCreatePath);
                    log.LogInfo(actionInfo, actionMethod);
                    Directory.CreateDirectory(strDirPath);
                }


                // Runs BackUp(object) with four values packed in this order: zip name, source
                // folder, file filter, folder filter.
                WaitWindowService waitWindowService = new WaitWindowService();
                WaitWindowEventArgs args1 = new WaitWindowEventArgs(waitWindowService,
                    new List<object> { zipFilename, destPath, filefilter, dirfilter });
                string strWaitMessage = string.Format("{0}", TORREBEX.WPF.UpdateManager.Properties.Resources.infoBeingBackup);
                waitWindowService.Show(BackUp, strWaitMessage, false, args1, null);
                waitWindowService = null;

                // BackUp(object) sets Result to 0 or 1. A failure is logged as a warning and is
                // not passed on to the caller.
                int iRet = (int)args1.Result;
                if (iRet == 0)
                {
                    actionInfo = string.Format("{0} {1}.",
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoBackup,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoSuccess);
                    log.LogInfo(actionInfo, actionMethod);
                }
                else
                {
                    actionInfo = string.Format("{0} {1}.",
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoBackup,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.errFail);
                    log.LogWarn(actionInfo, actionMethod);
                }
            }
            catch (System.Exception ex)
            {
                actionInfo = string.Format("{0}{1}! ({2})",
                    TORREBEX.WPF.UpdateManager.Properties.Resources.infoBackup,
                    TORREBEX.WPF.UpdateManager.Properties.Resources.errFail, ex.ToString());
                log.LogError(actionInfo, actionMethod);
            }

            // Pruning runs even after a failed zip, so the folder is cut back to BackupCount
            // archives every time.
            DeleteZip(strDirPath);

            // Always 0, so callers cannot see a failed backup.
            return 0;
        }

        /// <summary>
        /// Worker run by the wait window. Result starts at 0 and becomes 1 only if CreateZip
        /// throws. The argument must be a WaitWindowEventArgs whose list holds at least four items.
        /// </summary>
        private static void BackUp(object arg)
        {
            WaitWindowEventArgs e = arg as WaitWindowEventArgs;
            List<object> parameters = e.Arguments;

            e.Result = 0;

            string zipFilename = parameters[0] as string;
            string destPath = parameters[1] as string;
            string filefilter = parameters[2] as string;
            string dirfilter = parameters[3] as string;

            FastZip fz = new FastZip();
            try
            {
                // Makes a recursive zip of destPath into zipFilename, applying the exclusion
                // filters built in FinishUpdate. Empty filter strings keep every file.
                fz.CreateZip(zipFilename, destPath, true, filefilter, dirfilter);
            }
            catch (System.Exception ex)
            {
                e.Result = 1;
                string actionMethod = module + "Program.BackUp(object)";
                string actionInfo = string.Format("{0} {1}! ({2})", TORREBEX.WPF.UpdateManager.Properties.Resources.infoBackup,
                    TORREBEX.WPF.UpdateManager.Properties.Resources.errFail, ex.Message);
                log.LogError(actionInfo, actionMethod);
            }
            fz = null;
        }

        /// <summary>
        /// 复制更新文件
        /// </summary>
        /// <param name="listFilename"></param>
        /// <param name="destPath"></param>
        private static void CloneUpdateFiles(string listFilename, string destPath)
        {
            // With no update list there is nothing to clone and the staging folder is not created
            // here. SaveBackInfo still creates its subfolder afterwards.
            if (!File.Exists(listFilename)) return;

            // Any leftover staging folder is wiped first so the backup holds only this update's
            // files. If the wipe fails it is logged and the old content stays.
            if (Directory.Exists(destPath))
            {
                try
                {
                    Directory.Delete(destPath, true);
                }
                catch (System.Exception ex)
                {
                    log.LogException(ex, module + "CloneUpdateFiles(string listFilename, string destPath)", HSLogLevel.Error);
                }
            }
            // If the folder cannot be created, the clone is abandoned with nothing copied.
            if (!Directory.Exists(destPath))
            {
                try
                {
                    Directory.CreateDirectory(destPath);
                }
                catch (System.Exception ex)
                {
                    log.LogException(ex, module + "CloneUpdateFiles(string listFilename, string destPath)", HSLogLevel.Error);
                    return;
                }
            }

            XmlDocument doc = new XmlDocument();
            try
            {
                // Each child of the root element must carry filename, subpath and status
                // attributes. A missing attribute throws, which is logged and stops all remaining
                // entries.
                doc.Load(listFilename);
                XmlNodeList ndlst = doc.DocumentElement.ChildNodes;
                foreach (XmlNode nd in ndlst)
                {
                    string fileName = nd.Attributes["filename"].Value;
                    string subDirPath = nd.Attributes["subpath"].Value;
                    string status = nd.Attributes["status"].Value;

                    string targetPath = string.Format("{0}\\{1}", destPath, subDirPath);
                    if (!Directory.Exists(targetPath)) Directory.CreateDirectory(targetPath);
                    string targetFile = string.Format("{0}\\{1}", targetPath, fileName);

                    // Source files come from Environment.CurrentDirectory, mirrored by subpath.
                    // For example, subpath 'bin' and name 'a.dll' copy '<current>\bin\a.dll' to
                    // '<staging>\bin\a.dll'.
                    string sourceFile = string.Format("{0}\\{1}\\{2}", Environment.CurrentDirectory, subDirPath, fileName);

                    // Listed files that do not exist at the source are skipped, but the subfolder
                    // created for them stays.
                    if(File.Exists(sourceFile)) File.Copy(sourceFile, targetFile, true);
                }
            }
            catch (System.Exception ex)
            {
                log.LogException(ex, module + "CloneUpdateFiles(string listFilename, string destPath)", HSLogLevel.Error);
            }
        }

        /// <summary>
        /// Recursive copy whose filters are plain substring tests on the filter text. For example,
        /// file filter '.pdb|.log' skips 'a.pdb' by its extension, and a folder is skipped when its
        /// name appears in the folder filter. A file with no extension has an empty Extension,
        /// which every filter text contains, so such files are never copied. Exceptions reach the
        /// caller.
        /// </summary>
        static void CopyDir(string srcPath, string aimPath, string fileFilter = "", string directoryFilter = "")
        {
            try
            {
                // 检查目标目录是否以目录分割字符结束如果不是则添加之
                if (aimPath[aimPath.Length - 1] != Path.DirectorySeparatorChar)
                    aimPath += Path.DirectorySeparatorChar;
                // 判断目标目录是否存在如果不存在则新建之
                if (!Directory.Exists(aimPath))
                    Directory.CreateDirectory(aimPath);
                // 得到源目录的文件列表，该里面是包含文件以及目录路径的一个数组
                string[] fileList = Directory.GetFileSystemEntries(srcPath);
                //遍历所有的文件和目录
                foreach (string file in fileList)
                {
                    //先当作目录处理如果存在这个目录就递归Copy该目录下面的文件

                    if (Directory.Exists(file))
                    {
                        DirectoryInfo directoryInfo = new DirectoryInfo(file);
                        if (!directoryFilter.Contains(directoryInfo.Name))
                            CopyDir(file, aimPath + Path.GetFileName(file), fileFilter, directoryFilter);
                    }
                    //否则直接Copy文件
                    else
                    {
                        FileInfo fileInfo = new FileInfo(file);
                        if ((!fileFilter.Contains(fileInfo.Extension)) && (!fileFilter.Contains(fileInfo.Name)))
                            File.Copy(file, aimPath + Path.GetFileName(file), true);
                        else continue;
                    }
                }
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// 删除后期删除的列表
        /// </summary>
        /// <param name="filelist"></param>
        private static void DeleteLaterFilelist(string filelist)
        {
            // A missing list file means there is nothing to delete.
            if (!File.Exists(filelist)) return;

            string strContent = File.ReadAllText(filelist);
            string[] filearr = strContent.Split('\n');
            foreach (string filename in filearr)
            {
                if (string.IsNullOrEmpty(filename))
                {
                    continue;
                }
                DeleteFile(filename);
            }

            // The list file itself is deleted last, with the same rename fallback, so the same
            // list is not processed again on the next run.
            DeleteFile(filelist);
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="fileName"></param>
        private static void DeleteFile(string fileName)
        {
            string actionInfo = string.Empty;
            string actionMethod = module + "Program.DeleteFile(string)";
            if (File.Exists(fileName))
            {
                try
                {
                    // Attributes are cleared first so read-only files can be deleted.
                    SetNormalAttribute(fileName);
                    File.Delete(fileName);
                    actionInfo = string.Format("{0}《{1}》{2}",
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoDeleteFile,
                        fileName,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoSuccess);
                    log.LogInfo(actionInfo, actionMethod);
                }
                catch (System.Exception ex)
                {
                    actionInfo = string.Format("{0}《{1}》{2} ({3})",
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoDeleteFile,
                        fileName,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.errFail, ex.Message);
                    log.LogError(actionInfo, actionMethod);
                    // If the delete fails, any older temp copy is removed and the file is renamed.
                    // For example, 'a.dll' becomes 'a.dll.C#UCF_TEMP', which the full backup
                    // filter excludes and CopyFiles clears on a later copy.
                    string strTempName = fileName + "." + tempFileSuffix;
                    try
                    {
                        File.Delete(strTempName);
                        File.Move(fileName, strTempName);
                    }
                    catch (System.Exception ex1)
                    {
                        actionInfo = string.Format("{0}【{1}】{2}! ({3})",
                            TORREBEX.WPF.UpdateManager.Properties.Resources.logRenameFile,
                            fileName,
                            TORREBEX.WPF.UpdateManager.Properties.Resources.errFail,
                            ex1.ToString());
                        log.LogWarn(actionInfo, actionMethod);
                    }
                }
            }
        }

        /// <summary>
        /// Wait-window worker for the file copy. The first two list items are the source and
        /// destination folders, and Result becomes 0 or CopyFilesError depending on CopyFiles.
        /// </summary>
        private static void Copy(object arg)
        {
            WaitWindowEventArgs e = arg as WaitWindowEventArgs;
            List<object> parameters = e.Arguments;

            e.Result = 0;

            string sourcePath = parameters[0] as string;
            string destPath = parameters[1] as string;
            if (CopyFiles(sourcePath, destPath))
            {
                e.Result = 0;
            }
            else
            {
                e.Result = (int)ReStartErrorNo.CopyFilesError;
            }
        }

        /// <summary>
        /// 删除临时文件
        /// </summary>
        /// <param name="fileName"></param>
        private static void DeleteTempFile(string fileName)
        {
            string actionInfo = string.Empty;
            string actionMethod = module + "Program.DeleteTempFile(string)";
            // Works like DeleteFile but has no rename fallback. A temp file that cannot be removed
            // is only logged, and CopyFiles goes on regardless.
            if (File.Exists(fileName))
            {
                try
                {
                    SetNormalAttribute(fileName);
                    File.Delete(fileName);
                    actionInfo = string.Format("{0}《{1}》{2}",
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoDeleteFile,
                        fileName,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoSuccess);
                    log.LogInfo(actionInfo, actionMethod);
                }
                catch (System.Exception ex)
                {
                    actionInfo = string.Format("{0}《{1}》{2} ({3})",
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoDeleteFile,
                        fileName,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.errFail, ex.Message);
                    log.LogError(actionInfo, actionMethod);
                }
            }
        }

        /// <summary>
        /// 设置文件属性为一般
        /// </summary>
        /// <param name="fileName"></param>
        private static void SetNormalAttribute(string fileName)
        {
            string actionInfo = string.Empty;
            string actionMethod = module + "Program.SetNormalAttribute(string)";
            if (File.Exists(fileName))
            {
                try
                {
                    // Normal clears the read-only, hidden and system flags, so File.Copy can
                    // overwrite the file and File.Delete can remove it.
                    File.SetAttributes(fileName, FileAttributes.Normal);
                    actionInfo = string.Format("《{0}》{1} {2}", fileName,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.SetNormalAttribute,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoSuccess);
                    log.LogInfo(actionInfo, actionMethod);
                }
                catch (System.Exception ex)
                {
                    actionInfo = string.Format("《{0}》{1} {2} ({3})", fileName,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.SetNormalAttribute,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.errFail, ex.Message);
                    log.LogError(actionInfo, actionMethod);
                }
            }
        }

        /// <summary>
        /// 复制文件
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="destPath"></param>
        /// <returns></returns>
        private static bool CopyFiles(string sourcePath, string destPath)
        {
            string actionInfo = string.Empty;
            string actionMethod = module + "Program.CopyFiles(string, string)";

            // Creates the destination folder, including missing parents. A failure ends the whole
            // copy with false.
            if (!Directory.Exists(destPath))
            {
                try
                {
                    Directory.CreateDirectory(destPath);
                }
                catch (System.Exception ex)
                {
                    actionInfo = string.Format("{0} {1} {2} ({3})",
                        TORREBEX.WPF.UpdateManager.Properties.Resources.logCreatePath,
                        destPath, TORREBEX.WPF.UpdateManager.Properties.Resources.errFail, ex.ToString());
                    log.LogError(actionInfo, actionMethod);
                    return false;
                }
            }

            // Trailing backslashes let file names and subfolder parts be joined below by plain
            // concatenation.
            if (!sourcePath.EndsWith("\\")) sourcePath = sourcePath + "\\";
            if (!destPath.EndsWith("\\")) destPath = destPath + "\\";
            string[] sourceFilenameArr = Directory.GetFiles(sourcePath);
            if (sourceFilenameArr.Length > 0)
            {
                foreach (string sourceFileFullname in sourceFilenameArr)
                {
                    // Version files stay in the update folder, and FinishUpdate moves them after
                    // the copy. EndsWith also matches longer names with the same ending, such as
                    // 'myfilelist.xml'.
                    if (sourceFileFullname.EndsWith("fileversion.xml")
                        || sourceFileFullname.EndsWith("filelist.xml")
                        || sourceFileFullname.EndsWith("fileversion_old.xml"))
                    {
                        continue;
                    }
                    FileInfo fi = new FileInfo(sourceFileFullname);
                    string destFilename = fi.Name;
                    string destFile = destPath + destFilename;

                    // A temp file left by an earlier rename is removed, and the target's
                    // attributes are cleared before it is overwritten.
                    string tempFile = destFile + "." + tempFileSuffix;
                    DeleteTempFile(tempFile);
                    SetNormalAttribute(destFile);
                    // Loop per file: copy it, and on failure rename the existing target to the
                    // temp name and try again. If the rename also fails, the user chooses Retry or
                    // Cancel, and Cancel aborts the whole copy with false.
                    while (true)
                    {
                        try
                        {
                            File.Copy(sourceFileFullname, destFile, true);
                            actionInfo = string.Format("{0}《{1}》{2}",
                                TORREBEX.WPF.UpdateManager.Properties.Resources.infoCopyFile,
                                destFilename,
                                TORREBEX.WPF.UpdateManager.Properties.Resources.infoSuccess);
                            log.LogInfo(actionInfo, actionMethod);
                            break;
                        }
                        catch (System.Exception ex)
                        {
                            actionInfo = string.Format("{0}《{1}》{2}, {3}... ({4})",
                                TORREBEX.WPF.UpdateManager.Properties.Resources.infoCopyFile, destFilename,
                                TORREBEX.WPF.UpdateManager.Properties.Resources.errFail,
                                TORREBEX.WPF.UpdateManager.Properties.Resources.logRenameFile, ex.Message);
                            log.LogError(actionInfo, actionMethod);
                            try
                            {
                                // Renaming the target frees its name, so the next pass copies to a
                                // name that is no longer in use. The old file keeps the temp
                                // suffix.
                                File.Move(destFile, tempFile);
                                continue;
                            }
                            catch (System.Exception ex1)
                            {
                                actionInfo = string.Format("{0}《{1}》{2}... ({3})",
                                    TORREBEX.WPF.UpdateManager.Properties.Resources.logRenameFile,
                                    destFilename, TORREBEX.WPF.UpdateManager.Properties.Resources.errFail,
                                    ex1.Message);
                                log.LogError(actionInfo, actionMethod);
                            }

                            // Uses a Windows Forms dialog. Retry repeats the copy of this same
                            // file, and any other result counts as Cancel.
                            if (System.Windows.Forms.MessageBox.Show(actionInfo,
                                TORREBEX.WPF.UpdateManager.Properties.Resources.ShowWarning,
                                System.Windows.Forms.MessageBoxButtons.RetryCancel,
                                System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Retry)
                            {
                                actionInfo = string.Format("{0} {1}", TORREBEX.WPF.UpdateManager.Properties.Resources.infoUserSelect,
                                    TORREBEX.WPF.UpdateManager.Properties.Resources.infoRetry);
                                log.LogInfo(actionInfo, actionMethod);
                                continue;
                            }
                            else
                            {
                                actionInfo = string.Format("{0} {1}", TORREBEX.WPF.UpdateManager.Properties.Resources.infoUserSelect,
                                    TORREBEX.WPF.UpdateManager.Properties.Resources.infoCancel);
                                log.LogInfo(actionInfo, actionMethod);

                                return false;
                            }
                        }
                    }
                }
            }

            // Subfolders are copied after the files of this level, depth first. A false from any
            // subfolder stops all remaining work.
            string[] sourceDirArr = Directory.GetDirectories(sourcePath);
            if (sourceDirArr.Length > 0)
            {
                foreach (string sourceDirFullname in sourceDirArr)
                {
                    // The source prefix is cut off to get the subfolder name, which is then joined
                    // to destPath. For example, 'upd\bin' minus 'upd\' gives 'bin'.
                    string destDirName = sourceDirFullname.Replace(sourcePath, "");
                    string destDir = destPath + destDirName;
                    if (!CopyFiles(sourceDirFullname, destDir)) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        private static bool DeleteFiles(string[] files)
        {
            string actionInfo = string.Empty;
            string actionMethod = module + "Program.DeleteFiles(string[] )";
            // Null or empty input counts as success. Each file is confirmed with Yes/No, and No
            // skips it. A failed delete offers Retry or Cancel, Cancel skips the file, and the
            // method returns true in every case.
            if (files == null || files.Length == 0) return true;

            foreach (string file in files)
            {
                FileInfo fi = new FileInfo(file);
                string filename = fi.Name;
                bool bLoop = true;
                while (true)
                {
                    try
                    {
                        // bLoop makes the Yes/No question appear once per file rather than again
                        // on each retry.
                        if (bLoop)
                        {
                            bLoop = false;
                            string strFile = string.Format("发现需要删除的文件: \n\t{0}\n是否删除?", file);
                            MessageBoxResult result = MessageBox.Show(strFile,
                                TORREBEX.WPF.UpdateManager.Properties.Resources.ShowWarning,
                                MessageBoxButton.YesNo, MessageBoxImage.Warning);
                            if (result == MessageBoxResult.No) break;
                        }
                        File.Delete(file);
                        actionInfo = string.Format("{0}《{1}》{2}",
                            TORREBEX.WPF.UpdateManager.Properties.Resources.infoDeleteFile,
                            filename,
                            TORREBEX.WPF.UpdateManager.Properties.Resources.infoSuccess);
                        log.LogInfo(actionInfo, actionMethod);
                        break;
                    }
                    catch (System.Exception ex)
                    {
                        actionInfo = string.Format("{0}《{1}》{2} ({3})",
                            TORREBEX.WPF.UpdateManager.Properties.Resources.infoDeleteFile,
                            filename,
                            TORREBEX.WPF.UpdateManager.Properties.Resources.errFail, ex.Message);
                        log.LogError(actionInfo, actionMethod);

                        System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(actionInfo,
                            TORREBEX.WPF.UpdateManager.Properties.Resources.ShowWarning,
                            System.Windows.Forms.MessageBoxButtons.RetryCancel,
                            System.Windows.Forms.MessageBoxIcon.Warning);

                        if (result == System.Windows.Forms.DialogResult.Retry)
                        {
                            actionInfo = string.Format("{0} {1}", TORREBEX.WPF.UpdateManager.Properties.Resources.infoUserSelect,
                                TORREBEX.WPF.UpdateManager.Properties.Resources.infoRetry);
                            log.LogInfo(actionInfo, actionMethod);
                            continue;
                        }

                        if (result == System.Windows.Forms.DialogResult.Cancel)
                        {
                            actionInfo = string.Format("{0} {1}", TORREBEX.WPF.UpdateManager.Properties.Resources.infoUserSelect,
                                TORREBEX.WPF.UpdateManager.Properties.Resources.infoIgnore);
                            log.LogWarn(actionInfo, actionMethod);

                            break;
                        }
                        continue;
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// 删除目录
        /// </summary>
        /// <param name="path"></param>
        /// <param name="recurse"></param>
        /// <returns></returns>
        private static bool DeleteDirectory(string path, bool recurse)
        {
            string actionInfo = string.Empty;
            string actionMethod = module + "Program.DeleteDirectory(string, bool)";
            // A missing folder counts as already deleted. Files at this level go first. Each
            // failure asks Abort, Retry or Ignore: Abort returns false at once, and Ignore leaves
            // the file and moves on.
            if (!Directory.Exists(path))
            {
                return true;
            }

            string[] filenames = Directory.GetFiles(path);
            if (filenames.Length > 0)
            {
                foreach (string file in filenames)
                {
                    FileInfo fi = new FileInfo(file);
                    string filename = fi.Name;
                    while (true)
                    {
                        try
                        {
                            File.Delete(file);
                            actionInfo = string.Format("{0}《{1}》{2}",
                                TORREBEX.WPF.UpdateManager.Properties.Resources.infoDeleteFile,
                                filename,
                                TORREBEX.WPF.UpdateManager.Properties.Resources.infoSuccess);
                            log.LogInfo(actionInfo, actionMethod);
                            break;
                        }
                        catch (System.Exception ex)
                        {
                            actionInfo = string.Format("{0}《{1}》{2} ({3})",
                                TORREBEX.WPF.UpdateManager.Properties.Resources.infoDeleteFile,
                                filename,
                                TORREBEX.WPF.UpdateManager.Properties.Resources.errFail, ex.Message);
                            log.LogError(actionInfo, actionMethod);

                            System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(actionInfo,
                                TORREBEX.WPF.UpdateManager.Properties.Resources.ShowWarning,
                                System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore,
                                System.Windows.Forms.MessageBoxIcon.Warning);
                            if (result == System.Windows.Forms.DialogResult.Retry)
                            {
                                actionInfo = string.Format("{0} {1}", TORREBEX.WPF.UpdateManager.Properties.Resources.infoUserSelect,
                                    TORREBEX.WPF.UpdateManager.Properties.Resources.infoRetry);
                                log.LogInfo(actionInfo, actionMethod);
                                continue;
                            }
                            if (result == System.Windows.Forms.DialogResult.Ignore)
                            {
                                actionInfo = string.Format("{0} {1}", TORREBEX.WPF.UpdateManager.Properties.Resources.infoUserSelect,
                                    TORREBEX.WPF.UpdateManager.Properties.Resources.infoIgnore);
                                log.LogInfo(actionInfo, actionMethod);
                                break;
                            }
                            actionInfo = string.Format("{0} {1}", TORREBEX.WPF.UpdateManager.Properties.Resources.infoUserSelect,
                                TORREBEX.WPF.UpdateManager.Properties.Resources.infoAbort);
                            log.LogInfo(actionInfo, actionMethod);
                            return false;
                        }
                    }
                }
            }
            // Without recurse, only the files at this level are removed, and the folder and its
            // subfolders stay.
            if (recurse)
            {
                string[] subdirNames = Directory.GetDirectories(path);
                if (subdirNames.Length > 0)
                {
                    foreach (string subdirname in subdirNames)
                    {
                        // Subfolders are emptied the same way first, so the user is asked about
                        // every file that cannot be removed before the final folder delete.
                        if (!DeleteDirectory(subdirname, true)) return false;
                    }
                }
                try
                {
                    // A failure here is only a warning, and the result is still true. One cause is
                    // a file the user chose to ignore.
                    Directory.Delete(path, true);
                }
                catch (System.Exception ex)
                {
                    actionInfo = string.Format("{0}{1}! ({2})",
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoDeleteDirectory,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.errFail, ex.ToString());
                    log.LogWarn(actionInfo, actionMethod);
                }
            }
            return true;
        }

        /// <summary>
        /// 重启应用程序
        /// </summary>
        /// <param name="appFilename"></param>
        /// <param name="parameters"></param>
        private static int Restart(string appFilename, string parameters)
        {
            // Before the program starts, the shell gets an association-changed notice so it
            // refreshes its icons.
            RefreshDesktop();

            string actionInfo = string.Empty;
            string actionMethod = module + "Program.Restart(string)";

            actionInfo = string.Format("{0} {1}...", TORREBEX.WPF.UpdateManager.Properties.Resources.infoBegin,
                TORREBEX.WPF.UpdateManager.Properties.Resources.infoRestart);
            log.LogInfo(actionInfo, actionMethod);


            try
            {
                // Starts the static mainAppFilename set in FinishUpdate, not the appFilename
                // parameter. appFilename appears only in the log text.
                ProcessStartInfo startInfo = new ProcessStartInfo(mainAppFilename);
                // Empty text or the literal 'null' means no arguments. For example, args[7] 'null'
                // starts the program with no arguments, while 'a?b' passes 'a b'.
                if (!string.IsNullOrEmpty(parameters) && parameters != "null") startInfo.Arguments = parameters;
                Process appProcess = new Process();
                appProcess.StartInfo = startInfo;
                if (appProcess.Start())
                {
                    actionInfo = string.Format("{0} \"{1}\" {2}",
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoRestart,
                        appFilename,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoSuccess);
                    log.LogInfo(actionInfo, actionMethod);
                }
                else
                {
                    actionInfo = string.Format("{0} \"{1}\" {2}",
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoRestart,
                        appFilename,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.errFail);
                    log.LogError(actionInfo, actionMethod);
                }
            }
            catch (System.Exception ex)
            {
                actionInfo = string.Format("{0} \"{1}\" {2} ({3})", TORREBEX.WPF.UpdateManager.Properties.Resources.infoRestart,
                    appFilename,
                    TORREBEX.WPF.UpdateManager.Properties.Resources.errFail, ex.ToString());
                log.LogInfo(actionInfo, actionMethod);
            }
            // Always returns 0, and a failed start is only logged, so the update still counts as
            // successful.
            return 0;
        }

        /// <summary>
        /// Refresh the WindowsXP desktop icon
        /// </summary>
        private static void RefreshDesktop()
        {
            // SHCNE_ASSOCCHANGED with no items tells the shell that file associations changed.
            // SHCNF_FLUSH makes the call wait until the notice has been handled.
            SHChangeNotify(0x08000000, //SHCNE_ASSOCCHANGED 
             0x1000, //SHCNF_FLUSH 
             IntPtr.Zero,
             IntPtr.Zero);
        }

        /// <summary>
        /// 获取应用程序版本
        /// </summary>
        /// <param name="appFilename"></param>
        /// <returns></returns>
        private static string GetMainAppVersion(string appFilename)
        {
            // 默认版本
            string strAppVersion = "1.0.0.0";
            if (File.Exists(appFilename))
            {
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(appFilename);
                if (!string.IsNullOrEmpty(fvi.FileVersion)) strAppVersion = fvi.FileVersion;
            }
            return strAppVersion;
        }


        #endregion
        #region AppSetting
        /// <summary>
        /// Created in OnStartup. It carries FileVersionPath, taken from args[5] or else the update
        /// folder, and SaveBackInfo serializes it into the increment backup.
        /// </summary>
        private static BackInfo BackFileInfo
        {
            get;
            set;
        }

        /// <summary>
        /// 主程序文件名
        /// </summary>
        private static string mainAppFilename;
        /// <summary>
        /// 应用程序路径
        /// </summary>
        private static string applicationPath = string.Empty;
        /// <summary>
        /// 备份目录
        /// </summary>
        private static string backupPath = "updatebackup";
        /// <summary>
        /// 备份的数量
        /// </summary>
        internal static int BackupCount
        {
            get { return backupCount; }
            set
            {
                // Clamped to the range 1 to 20. For example, 0 becomes 1 and 35 becomes 20.
                if (value > 20) backupCount = 20;
                else if (value < 1) backupCount = 1;
                else backupCount = value;
            }
        }
        /// <summary>
        /// 备份模式
        /// </summary>
        private static BackupMode backupMode = BackupMode.Full;
        /// <summary>
        /// 文件列表XML文件名
        /// </summary>
        private static string filelistFilename = "ucf_update_filelist.xml";
        /// <summary>
        /// 临时文件后缀
        /// </summary>
        private static string tempFileSuffix = "C#UCF_TEMP";
        /// <summary>
        /// 压缩备份文件
        /// </summary>
        private static Task ZipTask
        {
            // Created but not started in FinishUpdate's quick mode. OnStartup starts it and leaves
            // the process exit to it.
            get;
            set;
        }

        /// <summary>
        /// True only when args[6] is 'true'. It chooses between the deferred zip and the in-process
        /// backup.
        /// </summary>
        private static bool IsQuickComparison { get; set; }

        /// <summary>
        /// 保存备份需要的内容
        /// </summary>
        private static void SaveBackInfo(string tempPath)
        {
            // The BackVersionTemp folder inside the staging folder holds the serialized BackInfo
            // and the previous version file, so an extracted backup has both where
            // RollBackFileVersion looks.
            string BackInfoPath = string.Format("{0}\\{1}", tempPath, "BackVersionTemp");
            if (!Directory.Exists(BackInfoPath))
                Directory.CreateDirectory(BackInfoPath);
            string backString = BackFileInfo.Serialize();
            string strBackInfoPath = Path.Combine(BackInfoPath, "BackUpInfo.xml");
            File.WriteAllText(strBackInfoPath, backString, Encoding.UTF8);

            // The previous version file, if there is one, is moved rather than copied and renamed
            // to fileversion.xml. Without it, only BackUpInfo.xml is saved.
            string fileversion_old = string.Format("{0}\\{1}", BackFileInfo.FileVersionPath, "fileversion_old.xml");
            if (!File.Exists(fileversion_old))
                return;
            string strNewBackFileVersion = string.Format("{0}\\{1}", BackInfoPath, "fileversion.xml");
            File.Move(fileversion_old, strNewBackFileVersion);

        }

        #region Rollback method

        /// <summary>
        /// 获取回滚文件
        /// </summary>
        /// <returns></returns>
        private string[] GetBackFile()
        {
            // Lists every file in the backup folder, zip or not. Returns an empty array when the
            // folder is missing.
            string[] strFileNameArr = new string[0];
            if (Directory.Exists(backupPath))
            {
                strFileNameArr = Directory.GetFiles(backupPath);
            }
            return strFileNameArr;
        }


        /// <summary>
        /// 回滚文件
        /// </summary>
        /// <param name="file"></param>
        private bool RollBackFile(string file)
        {
            string actionMethod = "RollBackFile()";
            log.LogInfo("开始回滚文件", actionMethod);
            FileInfo fileinfo = new FileInfo(file);

            // RollBackClass decides whether the file name is acceptable. A rejected name is
            // reported to the user, and nothing is extracted.
            if (!RollBackClass.CheckBackupFile(fileinfo.Name))
            {
                log.LogWarn("回滚文件名称异常", actionMethod);
                MessageBox.Show("回滚文件名称异常", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            string fileName = fileinfo.FullName;
            string zipFileVersion = Path.GetFileName(fileName);
            // Extracts into applicationPath and asks ConfirmOverwriteHandler about each file that
            // already exists. The empty filters take every entry, and file times are not restored.
            FastZip fz = new FastZip();
            try
            {
                // Extract the filename 
                fz.ExtractZip(fileName, applicationPath, FastZip.Overwrite.Prompt, ConfirmOverwriteHandler, "", "", false);
            }
            catch (System.Exception ex)
            {
                // Any extraction error returns false, even one raised partway through, and files
                // already written stay in place.
                log.LogError("回滚到版本 " + zipFileVersion + " 失败! (" + ex.ToString() + ")", actionMethod);
                MessageBox.Show(ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            log.LogInfo(string.Format("回滚到版本 {0} 成功", zipFileVersion), actionMethod);
            return true;
        }
        /// <summary>
        /// Prompt the user to confirm overwrite
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool ConfirmOverwriteHandler(string fileName)
        {
            string actionInfo = string.Empty;
            string actionMethod = module + "FastZip.ConfirmOverwriteHandler(string)";
            // Returning true lets the extractor write the file, and false skips that entry. A
            // missing file needs no clearing. Otherwise the file is deleted, or renamed with the
            // temp suffix if the delete fails, and the user is told to restore it by hand only
            // when both fail.
            if (!File.Exists(fileName)) return true;
            try
            {
                File.Delete(fileName);
            }
            catch (System.Exception ex)
            {
                actionInfo = string.Format("Delete file {0} fail before overwrite! ({1})", fileName, ex.ToString());
                log.LogWarn(actionInfo, actionMethod);

                string strTempName = fileName + "." + tempFileSuffix;

                try
                {
                    File.Delete(strTempName);
                    File.Move(fileName, strTempName);
                    return true;
                }
                catch (System.Exception ex1)
                {
                    actionInfo = string.Format("尝试重命名文件 {0} 失败! ({1})", fileName, ex1.ToString());
                    log.LogWarn(actionInfo, actionMethod);
                }
                string strInfo = string.Format("还原文件{0}时出错, 请手动回滚该文件!\r\n详细信息请参看更新日志...", fileName);
                System.Windows.MessageBox.Show(strInfo, "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 还原版本文件
        /// </summary>
        public static void RollBackFileVersion()
        {
            // Reads the BackVersionTemp folder that an extracted increment backup leaves under
            // applicationPath. If that folder or its BackUpInfo.xml is missing, nothing happens.
            string BackInfoPath = string.Format("{0}\\{1}", applicationPath, "BackVersionTemp");
            if (!Directory.Exists(BackInfoPath)) return;

            string strBackInfoPath = Path.Combine(BackInfoPath, "BackUpInfo.xml");
            if (!File.Exists(strBackInfoPath)) return;

            string backString = File.ReadAllText(strBackInfoPath, Encoding.UTF8);
            // The saved FileVersionPath decides where the version file goes back to. The current
            // command-line arguments play no part.
            BackInfo curBackFileInfo = BackInfo.Deserialize(backString);

            if (!Directory.Exists(curBackFileInfo.FileVersionPath)) Directory.CreateDirectory(curBackFileInfo.FileVersionPath);

            string strFileVersion = string.Format("{0}\\{1}", curBackFileInfo.FileVersionPath, "fileversion.xml");
            // The current version file is deleted even when the backup holds none, which leaves no
            // version file in that case.
            if (File.Exists(strFileVersion)) File.Delete(strFileVersion);

            string strNewFileVersion = string.Format("{0}\\{1}", BackInfoPath, "fileversion.xml");
            if (File.Exists(strNewFileVersion)) File.Move(strNewFileVersion, strFileVersion);

            log.LogInfo("回滚版本文件成功", "RollBackMethod()");
        }

        /// <summary>
        /// 此方法中包括进行回滚操作
        /// </summary>
        /// <returns></returns>
        private void RollBackMethod()
        {
            string[] strFileNameArr = GetBackFile();
            // With exactly one backup it is restored directly. With none or several, the user
            // picks one in the manager window. The version file is restored and "success" shown
            // only when the extraction succeeded.
            if (strFileNameArr.Length == 1)
            {
                bool isSuccess = RollBackFile(strFileNameArr[0]);
                if (isSuccess)
                {
                    RollBackFileVersion();
                    MessageBox.Show("回滚成功", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }

            }
            else
            {
                // This branch also covers an empty backup folder. Any restore here happens inside
                // ManagerWindow, and this method neither restores the version file nor shows a
                // success message.
                ManagerWindow mw = new ManagerWindow(log, backupPath, applicationPath, backupCount);
                mw.TempFileSuffix = tempFileSuffix;
                mw.ShowDialog();
            }
        }

        #endregion
        private static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // The setting is read on every resolve request. Only SharpZipLib is redirected, to
            // NoHostPath\ICSharpCode.SharpZipLib.dll. Any other name, or an empty setting, returns
            // null and the load fails as usual.
            string strPath = AppconfigManager.GetAppSetting("NoHostPath", string.Empty);
            if (!string.IsNullOrEmpty(strPath) && new AssemblyName(args.Name).Name == "ICSharpCode.SharpZipLib")
            {
                return Assembly.LoadFile(strPath + "\\ICSharpCode.SharpZipLib.dll");
            }
            return null;
        }
        /// <summary>
        /// 备份模式
        /// </summary>
        private enum BackupMode
        {
            /// <summary>
            /// 全量
            /// </summary>
            Full = 0,
            /// <summary>
            /// 增量
            /// </summary>
            Increment = 1,
            /// <summary>
            /// 不备份
            /// </summary>
            None = 2
        }

        /// <summary>
        /// 备份的数量
        /// </summary>
        private static int backupCount = 5;
        // 更新后是否删除备份文件
        private static int IsAutoDelbackup = 0;

        private static void LoadSetting()
        {
            // Each setting falls back to the field's current value, so the defaults above apply
            // when a key is missing.
            applicationPath = AppconfigManager.GetAppSetting("applicationPath", applicationPath);
            backupPath = AppconfigManager.GetAppSetting("backupPath", backupPath);
            // Goes through the property, so the configured count is clamped to the range 1 to 20.
            BackupCount = AppconfigManager.GetAppSetting("backupCount", BackupCount);
            // Stored as an int: 0 is Full, 1 is Increment and 2 is None. Any other number reaches
            // FinishUpdate as no named mode, so normal mode makes no backup while quick mode still
            // zips.
            backupMode = (BackupMode)AppconfigManager.GetAppSetting("backupMode", (int)backupMode);

            // Only the value 1 turns on deleting the backup folder after the update.
            IsAutoDelbackup = AppconfigManager.GetAppSetting("isAutoDelbackup", IsAutoDelbackup);
        }

        /// <summary>
        /// 检查压缩文件数
        /// </summary>
        /// <param name="zipPath"></param>
        /// <returns></returns>
        private static void DeleteZip(string zipPath)
        {
            string actionInfo = string.Empty;
            string actionMethod = module + "Program.DeleteZip(string)";

            // A missing folder is left alone.
            if (Directory.Exists(zipPath))
            {
                // The first test counts all files, but the loop counts only .zip files. For
                // example, BackupCount 5 with 7 zips deletes the two oldest, while 4 zips plus 2
                // other files pass the test but nothing is deleted.
                if (Directory.GetFiles(zipPath).Length > BackupCount)
                {
                    actionInfo = string.Format("{0} {1}...", TORREBEX.WPF.UpdateManager.Properties.Resources.infoBegin,
                        TORREBEX.WPF.UpdateManager.Properties.Resources.infoClean);
                    log.LogInfo(actionInfo, actionMethod);

                    try
                    {
                        // Each pass removes one archive. A delete that throws leaves the loop
                        // through the catch block, so a locked oldest zip stops the pruning.
                        while (Directory.GetFiles(zipPath).Count(s => s.EndsWith(".zip")) > BackupCount)
                        {
                            CleanUpBackFiles(zipPath);
                        }
                        actionInfo = string.Format("{0} {1}.", TORREBEX.WPF.UpdateManager.Properties.Resources.infoClean,
                            TORREBEX.WPF.UpdateManager.Properties.Resources.infoSuccess);

                        log.LogInfo(actionInfo, actionMethod);
                    }
                    catch (System.Exception ex)
                    {
                        actionInfo = string.Format("{0} {1}! (Catched Exception: {2})", TORREBEX.WPF.UpdateManager.Properties.Resources.infoClean,
                            TORREBEX.WPF.UpdateManager.Properties.Resources.errFail, ex.ToString());
                        log.LogInfo(actionInfo, actionMethod);
                    }
                }
            }
        }

        /// <summary>
        /// 清除最早的备份文件
        /// </summary>
        /// <param name="backupPath"></param>
        private static void CleanUpBackFiles(string backupPath)
        {
            // 1. 获取目标目录下的所有文件列表
            string[] files = Directory.GetFiles(backupPath);
            // Starting at long.MaxValue means the first .zip file always becomes the candidate.
            string strOldestFile = string.Empty;
            long lDefaultTime = long.MaxValue;
            foreach (string file in files)
            {
                // Only archives are taken as the oldest backup, so version files and any other
                // files are kept. The oldest creation time wins.
                if (!file.EndsWith(".zip"))
                {
                    continue;
                }

                long lCreationTime = System.IO.File.GetCreationTime(file).Ticks;
                if (lCreationTime < lDefaultTime)
                {
                    lDefaultTime = lCreationTime;
                    strOldestFile = file;
                }
            }
            // DeleteZip calls this only while there are more .zip files than BackupCount, so at
            // least one .zip exists and a candidate is found.
            File.Delete(strOldestFile);
        }
        #endregion
    }
}
