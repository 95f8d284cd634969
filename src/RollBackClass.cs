/*
 * Tells backup archive names from other files by the form version_date_time.zip.
 */
namespace TORREBEX.WPF.UpdateManager
{
    internal static class RollBackClass
    {
        internal static bool CheckBackupFile(string fileName)
        {
            // Each of the four dotted parts holds up to four digits, or five starting 0–6.
            string reg = @"^(?:(?:[0-6]\d{4}|(\d{0,4}))\.){3}(?:[0-6]\d{4}|(\d{0,4}))_\d{4}-\d{2}-\d{2}_\d{6}\.zip$";
            System.Text.RegularExpressions.Regex rex = new System.Text.RegularExpressions.Regex(reg);
            return rex.IsMatch(fileName);
        }
    }
}
