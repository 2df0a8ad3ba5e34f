/*
 * Runs the executable named by the WinRARPath app setting in a hidden window. Rar passes "m -ep1"
 * with the archive first and then the source file. unRar passes "x" with the archive and then the
 * target folder. doRar blocks until the process exits and returns true once it has started and
 * exited, without reading the exit code. Only an exception yields false.
 */
using System.Configuration;
using System.Diagnostics;

namespace Branebex.Common
{
    public class WinRAR
    {
        private static string _RarPath = ConfigurationManager.AppSettings["WinRARPath"];

        public static bool Rar(string sourceFile, string RarFile)
        {
            string str = "m -ep1 \"{0}\" \"{1}\"";
            str = string.Format(str, RarFile, sourceFile);
            return doRar(str);
        }
        public static bool unRar(string sourceFile, string unUrlPath)
        {
            string str = "x \"{0}\" \"{1}\"";
            str = string.Format(str, sourceFile, unUrlPath);
            return doRar(str);
        }

        public static bool doRar(string DOSstr)
        {
            bool hasSuccess = false;
            Process p = new Process();
            // The path is read once into a static field, so a changed setting only takes effect
            // after an application restart.
            p.StartInfo.FileName = _RarPath;
            p.StartInfo.UseShellExecute = true;
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            try
            {
                p.StartInfo.Arguments = DOSstr;
                p.Start();
                // Calls block the caller for the whole run of the external tool.
                p.WaitForExit();
                p.Close();
                hasSuccess = true;
            }
            catch
            {
                p.Close();
            }
            return hasSuccess;
        }
    }
}
