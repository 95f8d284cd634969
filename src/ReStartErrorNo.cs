using System.Windows.Forms;
using TORREBEX.Log;
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Zip;

namespace TORREBEX.WPF.UpdateManager
{
    /// <summary>
    /// 返回程序退出码
    /// </summary>
    public enum ReStartErrorNo
    {
        /// <summary>
        /// 成功
        /// </summary>
        Success = 0,

        /// <summary>
        /// 参数非法
        /// </summary>
        IllegalParam = 33,

        /// <summary>
        /// 补丁临时目录不存在
        /// </summary>
        SourcePathNotFound = 34,

        /// <summary>
        /// 拷贝文件出错
        /// </summary>
        CopyFilesError = 35,

        /// <summary>
        /// 删除文件出错
        /// </summary>
        DeleteFilesError = 36,

        /// <summary>
        /// 重启应用程序错误
        /// </summary>
        ReStartError = 37,

        /// <summary>
        /// 父应用程序文件不存在
        /// </summary>
        ParentAppfileNotExists = 38,

        /// <summary>
        /// 补丁临时目录不存在
        /// </summary>
        SourcePathNotExist = 39
    }
}
