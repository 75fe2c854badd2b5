/*
 * Shows an import CSV file as a preview and maps its columns to attribute names, with at most
 * max_item (10) columns. ReadOnCSV fills a ListView from every data line, pads short rows, and
 * shows the first row in the text boxes through SelectedPreview. ColumnSetting fills the column
 * combo boxes with cb_itm and, when a "#adspath" header line is present, preselects each box
 * through CommboBoxSet. CommboBoxSet falls back to translating the header name with paramTable and
 * typeIndex, so these fields must be set before ColumnSetting is called. Lines that start with '#'
 * are never treated as data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ADW
{
    class preview
    {
        //----------------------------------------
        //クラス変数
        public IniFile paramTable;
        public string[] cb_itm;
        public int typeIndex;       // 見出しの属性名を変換する表の種別 (0 ユーザ, 1 グループ, 2 コンピュータ)

        //プロパティ
        static int max_item = 10;
        /// <summary>
        /// The static form always returns the base cap, while the virtual instance form below may
        /// be overridden.
        /// </summary>
        public static int get_max_item_static()
        {
            return (preview.max_item);
        }

        public virtual int get_max_item()
        {
            return (preview.max_item);
        }
        public static string non_use = "（使用しない）";
        //----------------------------------------



        public int ReadOnCSV(string fn, ListView lv,TextBox[] txt)
        {
            //戻り値は表示データのレコード数（失敗の場合は-1）
            int ret_val = -1;

            TStringList csv = new TStringList();
            csv.LoadFromFile(fn);

            //データ部を取得
            string tmp="";
            //前から順に探す。
            //初めて見つかる空でなく、行頭が「#」じゃない行をデータ部とみなす。
            for (int i = 0; i < csv.Count(); i++)
            {
                // The first non-empty line not starting with '#' sets the initial column count,
                // for example 14 fields give 10 columns.
                if ((csv.Strings[i] != "") && (csv.Strings[i].Substring(0, 1) != "#"))
                {
                    tmp = csv.Strings[i];
                    break;
                }
            }

            //データ部を項目に分割し、カラム数を求める
            TStringList sl = new TStringList();
            CommonFunc.DivCommna(tmp, ref sl);
            //項目数分のカラムを追加する（最大項目数まで）
            for (int i = 0; i < sl.Count(); i++)
            {
                if (i >= get_max_item()) break;
                lv.Columns.Add("");
            }



            lv.BeginUpdate();

            for (int i = 0; i < csv.Count(); i++)
            {
                // Data lines must be at least two characters long and must not start with '#' or
                // with a quoted '#'.
                if (csv.Strings[i].Length >= 2 && csv.Strings[i] != "" && csv.Strings[i].Substring(0, 1) != "#" &&
                    csv.Strings[i].Substring(0, 2) != "\"#")
                {
                    CommonFunc.DivCommna(csv.Strings[i],ref sl);
                    //項目数がカラム数より多いか少ないかをチェック 多いなら、表示用のカラムを追加して表示データカラム数を増やす 少ないなら、足りない項目は空白にする
                    if (sl.Count() > lv.Columns.Count)
                    {
                        int tmp1 = lv.Columns.Count;
                        // Rows with more fields than existing columns add columns only until the
                        // cap is reached.
                        for (int j = 1; j <= sl.Count() - tmp1; j++)
                        {
                            if (lv.Columns.Count >= get_max_item()) break;
                            lv.Columns.Add("");
                        }
                    }

                    // A row whose first field is empty is left out of the list.
                    if (sl.Strings[0] != "")
                    {
                        ListViewItem lvItm = lv.Items.Add(sl.Strings[0]);
                        for (int j = 1; j < sl.Count(); j++)
                        {
                            // The first field is the item text, so with a cap of 10 a row shows at
                            // most 9 further fields.
                            if (j >= get_max_item()) break;//サブアイテムはmaxitem-1
                            lvItm.SubItems.Add(sl.Strings[j]);
                        }
                    }
                }

            }

            //不足しているデータを補完
            int columnNum = lv.Columns.Count;
            // SubItems.Count includes the item text, so a row with one field under 3 columns gets
            // two blank subitems added.
            for (int i = 0; i < lv.Items.Count; i++)
            {
                int tmp2 = lv.Items[i].SubItems.Count;
                for (int j = tmp2; j < columnNum; j++) lv.Items[i].SubItems.Add("");
            }

            lv.EndUpdate();

            //表示
            if (lv.Items.Count > 0)
            {
                // Returns the row count, or -1 when no row was shown.
                this.SelectedPreview(lv.Items[0], txt);
                ret_val = lv.Items.Count;
            }
            return ret_val;
        }

        public void ColumnSetting(string fn, ComboBox[] cb)
        {
            TStringList csv = new TStringList();
            csv.LoadFromFile(fn);

            //前から順に探す 「,」の前まで見て「#ADSPATH」の行をcsv設定行とみなす・見つからなければcsvの設定行は「無し」
            string tmp = "";
            string pro = "";
            for (int i = 0; i < csv.Count(); i++)
            {
                pro = csv.Strings[i];
                // Only lines containing a comma are considered; when a comma line after index 9 is
                // not the header, the search stops there.
                if (pro != "" && pro.IndexOf(',') >= 0)
                {
                    pro = pro.Substring(0, pro.IndexOf(','));
                    if (String.Compare("#adspath", pro, true) == 0)
                    {
                        tmp = csv.Strings[i];
                        break;
                    }
                    else if (i > 9)
                    {
                        break;
                    }
                }
            }
            // The first combo box's first entry is always replaced with "AdsPath", so that box
            // needs at least one item.
            cb[0].Items[0] = "AdsPath";


            //カラムの行を探す 前から順に探す 初めて見つかる空でなく、行頭が「#」じゃない行をカラム部とみなす
            for (int i = 0; i < csv.Count(); i++)
            {
                if ((csv.Strings[i] != "") && (csv.Strings[i].Substring(0, 1) != "#"))
                {
                    pro = csv.Strings[i];
                    break;
                }
            }
            //カラム部分を項目に分割し、カラム数を求める
            CommonFunc.DivCommna(pro, ref csv);

            //先頭項目は「AdsPath」なので除外
            for (int i = 1; i < csv.Count(); i++)
            {
                // Boxes from index 1 are filled, so cb must hold at least as many boxes as the
                // capped field count.
                if (i >= get_max_item()) break;
                cb[i].BeginUpdate();
                cb[i].Items.AddRange(this.cb_itm);
                cb[i].EndUpdate();
            }

            // Without a header line, the filled boxes are left with no selection.
            if (tmp != "")
            {
                CommonFunc.DivCommna(tmp, ref csv);
                for (int i = 1; i < csv.Count(); i++)
                {
                    if (i >= get_max_item()) return;
                    CommboBoxSet(cb[i], csv.Strings[i]);
                }
            }
        }

        public void CommboBoxSet(ComboBox cb, string param)
        {
            // Tries the header name as written, then its translated form, and falls back to the
            // first item when neither matches.
            int i = cb.FindStringExact(param);
            if (i == -1)
            {
                //見つからなければ、取り込む項目名の変換を使って探す
                param = CommonFunc.ParamTablePtr(typeIndex, param, paramTable);
                i = cb.FindStringExact(param);
                if (i == -1)
                {
                    //リストに存在しなければ、（使用しない）を選択する
                    i = 0;
                }
            }
            cb.SelectedIndex = i;
        }

        /// <summary>
        /// Copies item text into txt[0] and each subitem into the box with the same index, stopping
        /// at the cap.
        /// </summary>
        public void SelectedPreview(ListViewItem lvItm, TextBox[] txt)
        {
            txt[0].Text = lvItm.Text;
            for (int i = 1; i < lvItm.SubItems.Count; i++)
            {
                if (i >= get_max_item()) return;
                txt[i].Text = lvItm.SubItems[i].Text;
            }
        }
    }
}
