/*
 * Keeps an INI file in memory as a list of raw text lines, so sections and keys can be read and
 * changed without a disk access on each call. The constructor loads the file as Shift_JIS. Each
 * reader and writer scans that one list in order: it finds a "[section]" header, then walks
 * forward until the next header. UpdateFile writes the whole list back over the file. MemIniFile
 * saves only when UpdateFile is called, while IniFile overrides the public mutators so each change
 * is followed by a full rewrite.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.DirectoryServices;

/* ===============================================
 * ファイル：MemIni.cs
 * 
 * 機　能：リストにメモリ上にiniファイルの内容を
 * 　　　　保存して高速に読み書きする
 */
namespace ADW
{
    /// <summary>
    /// iniファイル･クラス
    /// </summary>
    public class MemIniFile
    {
        /// <summary>
        /// Path given to the constructor; UpdateFile writes back to it, creating the file if it did
        /// not exist at load time.
        /// </summary>
        private string fileName;
        /// <summary>
        /// Every line of the file in order, without line terminators, including blanks and lines
        /// without "="; all lookups return indexes into this list.
        /// </summary>
        private List<string> Line = new List<string>();

        #region コンストラクタ
        /// <summary>
        /// iniファイル読み込み
        /// </summary>
        /// <param name="filename">iniファイルパス</param>
        public MemIniFile(string filename)
        {
            fileName = filename;
            // A missing file is not an error: the list stays empty, reads return defaults, and the
            // first UpdateFile creates the file.
            if (!File.Exists(filename)) { return; }

            StreamReader sr = new StreamReader(filename, Encoding.GetEncoding("Shift_JIS"));

            // Peek returns -1 at end of stream, so each remaining line, including a final empty
            // one, is added; ReadLine strips the CR/LF.
            while (sr.Peek() > -1)
            {
                Line.Add(sr.ReadLine());
            }
            sr.Close();
        }
        #endregion
        #region UpdateFile
        /// <summary>
        /// iniファイルにListにある情報を取り込む
        /// </summary>
        public void UpdateFile()
        {
            // Passing false for append truncates the file, so the output holds exactly the current
            // list with each line ended by the platform newline.
            StreamWriter sw = new StreamWriter(fileName, false, System.Text.Encoding.GetEncoding("Shift_JIS"));

            for (int i = 0; i < Line.Count; i++)
            {
                sw.WriteLine(Line[i]);
            }
            sw.Flush();
            sw.Close();
        }
        #endregion
        #region SearchSection
        /// <summary>
        /// 指定されたセクションが始まる行番号を返す
        /// 存在しない場合は-1を返す
        /// </summary>
        /// <param name="sec">セクション</param>
        /// <returns>指定されたセクションが始まる行番号</returns>
        private int SearchSection(string sec)
        {
            for (int i = 0; i < Line.Count; i++)
            {
                // The empty check must come first, because Substring(0, 1) on an empty line would
                // throw.
                if (Line[i] == "") { continue; }

                // The whole line must equal "[" + sec + "]" apart from letter case, so "[Main]"
                // matches sec "main", but "[Main] " with a trailing space or a header with a
                // comment after it does not; the first matching header wins.
                if (Line[i].Substring(0, 1) == "[" && string.Compare(Line[i], "[" + sec + "]", true) == 0)
                {
                    return i; //行番号を返す
                }
            }            
            return -1;
        }
        #endregion

        #region セクション関連
      

        #region ReadSection
        /// <summary>
        /// セクション内の キー=値のデータを文字列で返す
        /// </summary>
        /// <param name="sec">セクション</param>
        /// <returns>キー=値の文字列</returns>
        public string ReadSection(string sec)
        {
            //セクションが存在するか
            int sec_num = SearchSection(sec);
            if (sec_num == -1) { return ""; }           

            StringBuilder s = new StringBuilder();

            // Scans from the line after the header up to the next line starting with "[" or the
            // end of the list; the same walk is repeated in ReadKeys, ReadSectionKeyValues,
            // ReadValueKey, SearchKey, EraseSection and Write.
            for (int i = sec_num + 1; i < Line.Count; i++)
            {
                if (Line[i] == "") { continue;}

                if (Line[i].Substring(0, 1) == "[")
                {
                    //次セクション
                    break;
                } 

                // IndexOf > 0 requires at least one character before "=", so "=x" and lines with
                // no "=" are left out; kept lines are returned whole, each followed by CRLF.
                if (Line[i].IndexOf('=') > 0)
                {                    
                    s.Append(Line[i] + "\r\n");
                }    
            }

            return s.ToString();
        }
        #endregion

        #region ReadSections
        /// <summary>
        /// このiniファイルに存在するセクション名の文字列
        /// セクション名は改行区切り
        /// </summary>
        /// <returns>存在するセクション名</returns>
        public string ReadSections()
        {
            StringBuilder s = new StringBuilder();

            for (int i = 0; i < Line.Count; i++)
            {
                if (Line[i] == "") { continue; }

                if (Line[i].Substring(0, 1) == "[")
                {
                    // Drops only the first and last characters of the header line, so "[Main]"
                    // gives "Main"; headers are not checked for a closing bracket here.
                    string tmpstr = Line[i].Remove(0, 1);
                    s.Append(tmpstr.Remove(tmpstr.Length - 1, 1) + "\r\n");
                }
            }
            return s.ToString();
        }
        #endregion

        #region ReadKeys
        /// <summary>
        /// セクション内に存在するキー名を文字列で返す
        /// </summary> 
        /// <param name="sec">存在するキーを調べるセクション名</param>
        /// <returns>存在するキー名改行区切り</returns>
        public string ReadKeys(string sec)
        {            
            int sec_num = SearchSection(sec);
            if (sec_num == -1) { return "";}

            StringBuilder s = new StringBuilder();

            for (int i = sec_num + 1; i < Line.Count; i++)
            {
                if (Line[i] == "") { continue; }

                if (Line[i].Substring(0,1) == "[")
                {
                    //次セクションに入ると終了
                    break;
                }

                if (Line[i].IndexOf("=", 0) > 0)
                {
                    // The key is everything before the first "=", so "a=b=c" gives key "a"; spaces
                    // around the key are kept as written.
                    s.Append(Line[i].Substring(0, Line[i].IndexOf('=')) + "\r\n");
                    
                }
            }
            return s.ToString();
        }
        #endregion

        #region ReadSectionKeyValues
        /// <summary>
        /// セクション内のキー名(キーの無い行は行そのもの)を文字列で返す
        /// </summary>
        /// <param name="sec">調べるセクション名</param>
        /// <returns>キー名または行の文字列</returns>
        public string ReadSectionKeyValues(string sec)
        {
            int sec_num = SearchSection(sec);
            if (sec_num == -1) { return ""; }

            StringBuilder s = new StringBuilder();

            for (int i = sec_num + 1; i < Line.Count; i++)
            {
                if (Line[i] == "") { continue; }
                    
                if (Line[i].Substring(0,1) == "[")
                {
                    //次セクションに入ると終了
                    break;
                }

                if (Line[i].IndexOf("=", 0) > 0)
                {
                    s.Append(Line[i].Substring(0, Line[i].IndexOf('=')) + "\r\n");
                }
                else
                {
                    // Lines without a usable "=" (for example bare words or comments) are returned
                    // whole, while key lines contribute only their key.
                    s.Append(Line[i] + "\r\n");
                }
            }
     
            return s.ToString();
        }
        #endregion

        #region ReadValueKey
        /// <summary>
        /// keyに関連付けられた値を探す
        /// </summary>
        /// <param name="sec">調べるセクション名</param>
        /// <param name="value">キーの値</param>
        /// <param name="caseSensitive">大文字小文字区別するか</param>
        /// <returns>関連付けられたキー名</returns>
        public string ReadValueKey(string sec, string value, bool caseSensitive)
        {
            int sec_num = SearchSection(sec);
            if (sec_num == -1) { return ""; }

            StringBuilder s = new StringBuilder();

            for (int i = sec_num + 1; i < Line.Count; i++)
            {
                if (Line[i] == "") { continue; }

                if (Line[i].Substring(0, 1) == "[")
                {
                    //次セクション
                    break;
                }

                if (Line[i].IndexOf("=", 0) > 0)
                {
                    //キーの値はあるか
                    string tmpstr = Line[i].Substring(Line[i].IndexOf('=') + 1); //"="以降を切り出し

                    if (caseSensitive)
                    {
                        if (tmpstr == value)
                        {
                            //一致したらキー名を返す
                            return Line[i].Substring(0, Line[i].IndexOf('='));
                        }
                    }
                    else
                    {
                        if (string.Compare(tmpstr,value,true)==0)
                        {
                            return Line[i].Substring(0, Line[i].IndexOf('='));
                        }
                    }
                }
            }
            return "";
        }
        #endregion
        #endregion

        #region キー関連

        #region SearchKey
        /// <summary>
        /// 指定されたキーが存在するかを調べ行数を返す
        /// 存在しない場合、-1を返す
        /// </summary>
        /// <param name="sec">セクション</param>
        /// <param name="key">キー</param>
        /// <returns>行数</returns>
        private int SearchKey(string sec, string key)
        {
            //セクションが存在するか
            int sec_num = SearchSection(sec);
            if (sec_num == -1) { return -1; }

            for (int i = sec_num + 1; i < Line.Count; i++)
            {
                if (Line[i] == "") { continue; }

                if (Line[i].Substring(0,1) == "[")
                {
                    //次セクションへ入ると終了
                    break;
                }

                if (Line[i].IndexOf("=", 0) > 0)
                {
                    // Key comparison ignores letter case, so "Width" and "WIDTH" find the same
                    // line; only the first match in the section is reported.
                    if (string.Compare(Line[i].Substring(0, Line[i].IndexOf('=')), key, true) == 0)
                    {
                        return i;
                    }
                }                               
            }
            return -1;
        }
        #endregion        

        #region ExistsKey
        /// <summary>
        /// キーが存在するか
        /// </summary>
        /// <param name="sec">セクション</param>
        /// <param name="key">キー</param>
        /// <returns>キーが存在するか</returns>
        public bool ExistsKey(string sec, string key)
        {
            int num = SearchKey(sec, key);
            return !(num == -1);
        }
        #endregion

        #region ExistsSection
        /// <summary>
        /// セクションを使用しているか
        /// </summary>
        /// <param name="sec">セクション</param>
        /// <returns>セクションを使用しているか</returns>
        public bool ExistsSection(string sec)
        {
            int num = SearchSection(sec);
            return !(num == -1); 
        }
        #endregion

        #endregion

        #region データ削除関連
        #region EraseSection
        /// <summary>
        /// セクションの削除
        /// </summary>
        /// <param name="sec">セクション</param>
        public virtual void EraseSection(string sec)
        {
            //セクションが存在するか
            int sec_num = SearchSection(sec);
            if (sec_num == -1){ return;}
            
            // Finds the end of the section, which is the index of the next header or Line.Count;
            // blank lines inside the section are skipped over and are removed along with it.
            int i = sec_num + 1;

            for (; i < Line.Count; i++)
            {
                if (Line[i] == "") { continue; }

                if (Line[i].Substring(0, 1) == "[")
                {
                    //次セクション
                    break;
                }
            }
            //変数iは1行超えているので戻しておく
            i--;

            // Removes from the last line of the section back to the header, going downward so
            // earlier indexes stay valid. With "[A]","x=1","","[B]" and sec "A": i stops at 3,
            // becomes 2, and indexes 2, 1, 0 are removed, leaving "[B]".
            for (; i >= sec_num; i--)
            {                
                Line.RemoveAt(i);
            }
        }
        #endregion
      
        #region Clear
        /// <summary>
        /// キー、データ削除
        /// </summary>
        public virtual void Clear()
        {
            Line.Clear();
        }
        #endregion       
        #endregion

        #region 書き込み関連
      
        #region Write
        /// <summary>
        /// 書き込む
        /// </summary>
        /// <param name="sec">セクション</param>
        /// <param name="key">キー</param>
        /// <param name="val">値</param>
        internal void Write(string sec, string key, string val)
        {
            //セクションのチェック
            int sec_num = SearchSection(sec);

            // An unknown section is appended at the end of the list with the caller's spelling,
            // followed by its single key.
            if (sec_num == -1)
            {
                //なかったら末尾に追加
                Line.Add("[" + sec + "]");
                Line.Add(key + "=" + val);
                return;
            }

            //セクションの終わりを探す
            int i = sec_num + 1;

            for (; i < Line.Count; i++)
            {
                if (Line[i] == "") { continue; }

                if (Line[i].Substring(0, 1) == "[")
                {
                    //次セクションに入ると終了
                    i--;
                    break;
                }

                if (Line[i].IndexOf("=", 0) > 0)
                {
                    //"="より前の文字列と比較
                    if (string.Compare(Line[i].Substring(0, Line[i].IndexOf('=')), key, true) == 0)
                    {
                        // An existing key is replaced in place with the caller's spelling of the
                        // key, so writing "WIDTH" over "Width=1" leaves "WIDTH=val".
                        Line[i] = key + "=" + val;
                        return;
                    }
                }                 
            }

            //末尾の空行(空白)を探す
            i = sec_num + 1;
            for (; i < Line.Count; i++)
            {
                if (Line[i] == "" || Line[i].Substring(0, 1) == "[")
                {
                    //次セクションに入ると終了
                    break;
                }
            }
            Line.Insert(i, key + "=" + val);
        }
        #endregion

        #region WriteString
        /// <summary>
        /// 文字列の書き込み
        /// </summary>
        /// <param name="sec">セクション</param>
        /// <param name="key">キー</param>
        /// <param name="val">値</param>
        public virtual void WriteString(string sec, string key, string val)
        {
            // Write is internal and not virtual, so only calls through WriteString, WriteInteger
            // and WriteBool reach the IniFile overrides that save to disk.
            Write(sec, key, val);
        }
        #endregion

        #region WriteInteger
        /// <summary>
        /// 数値の書き込み
        /// </summary>
        /// <param name="sec">セクション</param>
        /// <param name="key">キー</param>
        /// <param name="val">値</param>
        public virtual void WriteInteger(string sec, string key, int val)
        {
            // The number is stored with int.ToString, which ReadInteger parses back with
            // int.Parse.
            Write(sec, key, val.ToString());
        }
        #endregion

        #region WriteBool
        /// <summary>
        /// bool値の書き込み
        /// trueは1
        /// falseは0として書き込み
        /// </summary>
        /// <param name="sec">セクション</param>
        /// <param name="key">キー</param>
        /// <param name="b">真偽値</param>
        public virtual void WriteBool(string sec, string key, bool b)
        {
            string temp;
            if (b)
            {
                temp = "1";
            }
            else
            {
                temp = "0";
            }
            // Stores "1" or "0", the only form ReadBool maps back to true.
            Write(sec, key, temp);
            
        }
        #endregion
      
        #endregion

        #region 読み込み関連
       
        #region Read
        /// <summary>
        /// 読み取る
        /// </summary>
        /// <param name="sec">セクション</param>
        /// <param name="key">キー</param>
        /// <returns>値</returns>
        internal string Read(string sec, string key)
        {
            //キーの存在を調べる
            int num = SearchKey(sec, key);
            if (num == -1)
            {
                //無かったら空文字列
                return "";
            }

            // Returns the text after the first "="; an existing key with nothing after "=" also
            // yields "", the same as a missing key.
            return Line[num].Substring(Line[num].IndexOf('=') + 1);   //キーの値を返す
        }
        #endregion

        #region ReadString
        /// <summary>
        /// 文字列読み取り
        /// </summary>
        /// <param name="sec">セクション</param>
        /// <param name="key">キー</param>
        /// <param name="defaultStr">デフォルト値</param>
        /// <returns>キーの値 or デフォルト値</returns>
        public string ReadString(string sec, string key, string defaultStr)
        {
            string ret = Read(sec, key); //文字列として読み込む
            // An empty value is treated the same as a missing key, so "key=" also returns
            // defaultStr.
            if (ret == "")
            {
                //読み込み失敗はデフォルト値を使用
                return defaultStr;
            }
            else
            {
                return ret;   //キーの値を返す
            }
        }
        #endregion

        #region ReadInteger
        /// <summary>
        /// 数値読み取り
        /// </summary>
        /// <param name="sec">セクション</param>
        /// <param name="key">キー</param>
        /// <param name="defaultInt">デフォルト値</param>
        /// <returns>キーの値 or デフォルト値</returns>
        public int ReadInteger(string sec, string key, int defaultInt)
        {
            string ret = Read(sec, key); //文字列として読み込む
            if (ret == "")
            {
                //読み込み失敗はデフォルト値を使用
                return defaultInt;
            }
            else
            {
                // Any non-empty value that is not a valid integer, such as "abc" or " 5" with a
                // space, makes int.Parse throw instead of returning the default.
                return int.Parse(ret);   //数値はキーの値を返す
            }
        }
        #endregion

        #region ReadBool
        /// <summary>
        /// bool値の読みとり、"1"がtrue、"0"がfalse
        /// </summary>
        /// <param name="sec">セクション</param>
        /// <param name="key">キー</param>
        /// <param name="defaultBool">デフォルト値</param>
        /// <returns>キーの値(true|false)</returns>
        public bool ReadBool(string sec, string key, bool defaultBool)
        {
            string ret = Read(sec, key); //文字列として読み込む
            if (ret == "")
            {
                //読み込み失敗はデフォルト値を使用
                return defaultBool;
            }
            else
            {
                // Only the exact text "1" is true; "0", "true" or "yes" all give false, and the
                // default is used only when the value is empty or missing.
                return ret == "1"; //"1"かどうかをBool値で返す
            }
        }
        #endregion

        #endregion        
        #region キー削除
        /// <summary>
        /// キー削除
        /// </summary>
        /// <param name="sec">セクション</param>
        /// <param name="key">キー</param>
        public virtual void DeleteKey(string sec, string key)
        {
            int num = SearchKey(sec, key);

            //キーが無かったら抜け出す
            if (num == -1) { return;}

            // Removes only the first line matching the key without regard to letter case; any
            // later duplicate in the same section stays.
            Line.RemoveAt(num);               
        }
        #endregion

        #region Text
        /// <summary>
        /// 元ファイルを操作せずMemIniの内容を文字列で取得or設定する
        /// </summary>
        public string Text
        {
            get        
            {
                StringBuilder s = new StringBuilder();
                //Lineリストの内容を文字列に
                for (int i = 0; i < Line.Count; i++)
                {
                    // Each line is followed by CRLF, including the last, so a three-line list
                    // gives text ending in "\r\n".
                    s.Append(Line[i] + "\r\n");
                }
                return s.ToString();
            }
            set
            {
                //元にあるリストの内容をクリアする
                Line.Clear();
                //改行で区切って1行づつ配列に格納する
                StringReader sr = new StringReader(value);
                // The setter replaces the whole list with the lines of the given text and never
                // touches the file; it is not virtual, so even on IniFile the change reaches disk
                // only through a later UpdateFile or mutator.
                while (sr.Peek() > -1)
                {
                    Line.Add(sr.ReadLine());
                }
                sr.Close();
            }
        }
        #endregion

    }//MemIni

    #region IniFile
    /// <summary>
    /// iniファイルデータクリアなどを実行したとき－＞
    /// メモリだけでなく、iniファイルにも反映させる
    /// </summary>
    class IniFile : MemIniFile
    {
        /// <summary>
        /// Wraps MemIniFile so each public mutator call is followed by UpdateFile, which rewrites
        /// the entire file. A series of writes therefore costs one full file write per call, and
        /// reads still come from memory.
        /// </summary>
        public IniFile(string filename)
            : base(filename)
        {
        }

        /// <summary>
        /// The base method changes the list first, and the file is then overwritten with the
        /// result; when the section is missing the list is unchanged but the file is still
        /// rewritten.
        /// </summary>
        public override void EraseSection(string sec)
        {
            base.EraseSection(sec);
            UpdateFile();
        }

        public override void Clear()
        {
            // Clearing and then saving leaves an empty file on disk.
            base.Clear();
            UpdateFile();
        }

        public override void WriteString(string sec, string key, string val)
        {
            // Each override calls the base method before UpdateFile so the saved file includes the
            // new value.
            base.WriteString(sec, key, val);
            UpdateFile();
        }

        public override void WriteInteger(string sec, string key, int val)
        {
            base.WriteInteger(sec, key, val);
            UpdateFile();
        }

        public override void WriteBool(string sec, string key, bool val)
        {
            base.WriteBool(sec, key, val);
            UpdateFile();
        }

        public override void DeleteKey(string sec, string key)
        {
            // The file is rewritten even when the key was not found.
            base.DeleteKey(sec, key);
            UpdateFile();
        }
    }
    #endregion
}
