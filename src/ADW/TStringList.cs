/*
 * Holds lines that join into and split from CRLF text, load from and save to Shift_JIS files, and
 * can be searched as name=value pairs. Loading goes through the Text setter, which also accepts
 * bare LF line ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ADW
{
    /// <summary>
    /// Delphi風の文字列リスト。1要素1行で、ファイルはShift_JIS、改行はCRLFで扱う。
    /// </summary>
    class TStringList
    {
        public List<string> Strings = new List<string>();

        public int Count()
        {
            return Strings.Count;
        }

        public void Add(string s)
        {
            Strings.Add(s);
        }

        public void Insert(int index, string s)
        {
            Strings.Insert(index, s);
        }

        public void Delete(int index)
        {
            Strings.RemoveAt(index);
        }

        public void Clear()
        {
            Strings.Clear();
        }

        // 取得はCRLF区切り、設定は末尾の改行で空要素を作らない
        public string Text
        {
            get { return string.Join("\r\n", Strings); }
            set
            {
                Strings.Clear();
                if (string.IsNullOrEmpty(value)) return;
                Strings.AddRange(value.Replace("\r\n", "\n").Split('\n'));
                // Split leaves one empty element after a final newline, so "a\r\nb\r\n" gives a,
                // b, "" and this drops the last one. Only one is dropped, so "a\n\n" keeps a and
                // "".
                if (value.EndsWith("\n")) Strings.RemoveAt(Strings.Count - 1);
            }
        }

        public void LoadFromFile(string fileName)
        {
            Text = File.ReadAllText(fileName, Encoding.GetEncoding("Shift_JIS"));
        }

        public void SaveToFile(string fileName)
        {
            // The final CRLF makes a reload give back the same lines, including a trailing empty
            // line.
            File.WriteAllText(fileName, Strings.Count == 0 ? "" : Text + "\r\n", Encoding.GetEncoding("Shift_JIS"));
        }

        // name=値 の行から最初の一致の値を返す(無ければ"")
        public string Value(string name)
        {
            foreach (string s in Strings)
            {
                int p = s.IndexOf('=');
                // Case is ignored and the name ends at the first '=', so "Key=a=b" gives "a=b".
                if (p >= 0 && string.Compare(s.Substring(0, p), name, true) == 0) return s.Substring(p + 1);
            }
            return "";
        }
    }
}
