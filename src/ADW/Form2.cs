using System;
using System.Windows.Forms;

namespace ADW
{
    /// <summary>
    /// メイン画面
    /// </summary>
    partial class Form2 : Form
    {
        public const string dncache_FileName = "dncache.ini";
        internal static IniFile dncache;

        public Form2()
        {
            InitializeComponent();
        }
    }
}
