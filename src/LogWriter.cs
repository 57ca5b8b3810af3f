/*
 * Appends a timestamped line to a log file in the user's application data folder, opening and
 * closing the file on every call so no handle is kept between calls. Failures are swallowed and
 * show a dialog only when debug is on and silent is off.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace SynoFen
{
    class LogWriter
    {
        public static void WriteLine(string log, bool silentFlag, bool debugFlag)
        {
            // The folder is created on first use; if that fails, the write below also fails and is
            // handled by its own catch.
            string appPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\OptoInstaller";
            //C#でフォルダの存在チェック
            if (!Directory.Exists(appPath))
            {
                //C#でフォルダ作成
                try
                {
                    Directory.CreateDirectory(appPath);
                }
                catch (Exception er)
                {
                    if (!silentFlag)
                    {
                        if (debugFlag)
                        {
                            MessageBox.Show(er.ToString(), "Exception InitializeLogDirectory", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                    }
                }
            }

            try
            {
                // The true argument opens in append mode, so the log grows across runs; the text
                // is encoded as Shift_JIS.
                StreamWriter sw = new StreamWriter(appPath + @"\USBDriverInstallLog.txt", true, System.Text.Encoding.GetEncoding("Shift_JIS"));
                DateTime dt = System.DateTime.Now;
                // The format already ends in CRLF and WriteLine adds another, so the entries are
                // separated by blank lines.
                string st = String.Format("time = {0}, result = {1}\r\n", dt, log);
                sw.WriteLine(st);
                sw.Close();
            }
            catch (Exception er)
            {
                if (!silentFlag)
                {
                    if (debugFlag)
                    {
                        MessageBox.Show(er.ToString(), "Please create as administrator.", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
            }
        }
    }
}
