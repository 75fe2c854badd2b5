/*
 * Records the program folder, points Form2's two static IniFile fields at files in that folder,
 * then runs Form2 as the main window.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ADW
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイント
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Trimming and then appending leaves exactly one trailing separator, so file names can
            // be appended directly.
            CommonFunc.crd = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Form2.paramTable = new IniFile(CommonFunc.crd + Form2.paramTable_FileName);
            Form2.dncache = new IniFile(CommonFunc.crd + Form2.dncache_FileName);
            Application.Run(new Form2());
        }
    }
}
