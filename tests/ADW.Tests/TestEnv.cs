/*
 * Sets up a fresh temp folder the way program start does. It deletes any old folder, copies every
 * .ini found next to the Form2 assembly, points CommonFunc.crd there, and opens param and dncache
 * from it. The folder path it returns ends with a separator. Parallel runs are turned off because
 * tests share these statics, one LDAP connection and the DC.
 */
using System.IO;
using ADW;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ADW.Tests
{
    // プログラムの開始と同じ設定を、テスト用のフォルダで行う
    static class TestEnv
    {
        public static string Start()
        {
            string dir = Path.Combine(Path.GetTempPath(), "adw_test") + Path.DirectorySeparatorChar;
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            string exeDir = Path.GetDirectoryName(typeof(Form2).Assembly.Location);
            foreach (string f in Directory.GetFiles(exeDir, "*.ini")) File.Copy(f, dir + Path.GetFileName(f));
            CommonFunc.crd = dir;
            Form2.paramTable = new IniFile(dir + Form2.paramTable_FileName);
            Form2.dncache = new IniFile(dir + Form2.dncache_FileName);
            return dir;
        }
    }
}
