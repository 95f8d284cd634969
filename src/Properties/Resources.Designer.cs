namespace TORREBEX.WPF.UpdateManager.Properties
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("TORREBEX.WPF.UpdateManager.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string errAppFileNotExists
        {
            get { return ResourceManager.GetString("errAppFileNotExists", resourceCulture); }
        }

        public static string errDestpathNotExists
        {
            get { return ResourceManager.GetString("errDestpathNotExists", resourceCulture); }
        }

        public static string errFail
        {
            get { return ResourceManager.GetString("errFail", resourceCulture); }
        }

        public static string errNotExists
        {
            get { return ResourceManager.GetString("errNotExists", resourceCulture); }
        }

        public static string errParaCountIllegal
        {
            get { return ResourceManager.GetString("errParaCountIllegal", resourceCulture); }
        }

        public static string errSourcePathEqualsDestPath
        {
            get { return ResourceManager.GetString("errSourcePathEqualsDestPath", resourceCulture); }
        }

        public static string errSourcePathNotExists
        {
            get { return ResourceManager.GetString("errSourcePathNotExists", resourceCulture); }
        }

        public static string infoAbort
        {
            get { return ResourceManager.GetString("infoAbort", resourceCulture); }
        }

        public static string infoBackup
        {
            get { return ResourceManager.GetString("infoBackup", resourceCulture); }
        }

        public static string infoBegin
        {
            get { return ResourceManager.GetString("infoBegin", resourceCulture); }
        }

        public static string infoBeingBackup
        {
            get { return ResourceManager.GetString("infoBeingBackup", resourceCulture); }
        }

        public static string infoBeingCopy
        {
            get { return ResourceManager.GetString("infoBeingCopy", resourceCulture); }
        }

        public static string infoCancel
        {
            get { return ResourceManager.GetString("infoCancel", resourceCulture); }
        }

        public static string infoClean
        {
            get { return ResourceManager.GetString("infoClean", resourceCulture); }
        }

        public static string infoCopy
        {
            get { return ResourceManager.GetString("infoCopy", resourceCulture); }
        }

        public static string infoCopyFile
        {
            get { return ResourceManager.GetString("infoCopyFile", resourceCulture); }
        }

        public static string infoDelete
        {
            get { return ResourceManager.GetString("infoDelete", resourceCulture); }
        }

        public static string infoDeleteDirectory
        {
            get { return ResourceManager.GetString("infoDeleteDirectory", resourceCulture); }
        }

        public static string infoDeleteFile
        {
            get { return ResourceManager.GetString("infoDeleteFile", resourceCulture); }
        }

        public static string infoIgnore
        {
            get { return ResourceManager.GetString("infoIgnore", resourceCulture); }
        }

        public static string infoIncrement
        {
            get { return ResourceManager.GetString("infoIncrement", resourceCulture); }
        }

        public static string infoRestart
        {
            get { return ResourceManager.GetString("infoRestart", resourceCulture); }
        }

        public static string infoRestarting
        {
            get { return ResourceManager.GetString("infoRestarting", resourceCulture); }
        }

        public static string infoRetry
        {
            get { return ResourceManager.GetString("infoRetry", resourceCulture); }
        }

        public static string infoSuccess
        {
            get { return ResourceManager.GetString("infoSuccess", resourceCulture); }
        }

        public static string infoUserSelect
        {
            get { return ResourceManager.GetString("infoUserSelect", resourceCulture); }
        }

        public static string logBackupPath
        {
            get { return ResourceManager.GetString("logBackupPath", resourceCulture); }
        }

        public static string logCleanLaterDeleteFiles
        {
            get { return ResourceManager.GetString("logCleanLaterDeleteFiles", resourceCulture); }
        }

        public static string logCreatePath
        {
            get { return ResourceManager.GetString("logCreatePath", resourceCulture); }
        }

        public static string logRenameFile
        {
            get { return ResourceManager.GetString("logRenameFile", resourceCulture); }
        }

        public static string NoWorkerMethod
        {
            get { return ResourceManager.GetString("NoWorkerMethod", resourceCulture); }
        }

        public static string SetNormalAttribute
        {
            get { return ResourceManager.GetString("SetNormalAttribute", resourceCulture); }
        }

        public static string ShowConfirm
        {
            get { return ResourceManager.GetString("ShowConfirm", resourceCulture); }
        }

        public static string ShowError
        {
            get { return ResourceManager.GetString("ShowError", resourceCulture); }
        }

        public static string ShowTips
        {
            get { return ResourceManager.GetString("ShowTips", resourceCulture); }
        }

        public static string ShowWarning
        {
            get { return ResourceManager.GetString("ShowWarning", resourceCulture); }
        }

        public static string WaitingMsg
        {
            get { return ResourceManager.GetString("WaitingMsg", resourceCulture); }
        }
    }
}
