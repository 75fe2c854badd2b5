/*
 * Writes one named attribute to a group DirectoryEntry, matching the lower-cased name against
 * managedby, info, grouptype, groupscope and object_name. Each handled name sets or clears the
 * value and, except groupscope, commits. Any other name leaves ret false. Exceptions are logged
 * and return false.
 */
using System;
using System.Windows.Forms;
using System.DirectoryServices;

using ADW;

namespace AdsiEdit
{
	/// <summary>
	/// グループオブジェクトの属性編集です。
	/// </summary>
	class GrpInfoObjEdit : AdObjEdit
	{
		protected override bool PutInfo_StrExF(DirectoryEntry AdObj, string param, string value)
		{
			bool ret = false;
			param = param.ToLower();
			string errAttribute;
			
			try
			{
				if (param == "managedby")
				{
					// An empty value clears the attribute instead of writing an empty string.
					if (value == "")
					{
						AdObj.Properties[param].Value = null;
					}
					else
					{
						AdObj.Properties[param].Value = CommonFunc.RemovalQuota(value);
					}
					AdObj.CommitChanges();
					ret = true;
				}

				if (param == "info")
				{
					// The line-break marker becomes CRLF and a doubled single quote becomes a
					// double quote.
					value = value.Replace(AdwParamValue.returnCode, "\r\n");
					value = value.Replace("''", "\"");
					if (value == "")
					{
						AdObj.Properties[param].Value = null;
					}
					else
					{
						AdObj.Properties[param].Value = value;
					}
					AdObj.CommitChanges();
					ret = true;
				}
				if (param == "grouptype")
				{
					if (!(GrpInfoObjEditProc.SetGrpType(AdObj, value)))
					{
						errLogAdd(param, "「グループの種類」の指定が正しくありません[" + value + "]", AdObj.Path, "");
						return(false);
					}
					AdObj.CommitChanges();
					ret = true;
				}
				if (param == "groupscope")
				{
					errAttribute = "";
					if (!(GrpInfoObjEditProc.SetGrpScope(AdObj, value, ref errAttribute)))
					{
						errLogAdd(param, errAttribute, AdObj.Path, "");
						return(false);
					}
					ret = true;
				}
				if (param == "object_name")
				{
						value = "CN=" + value;
						// The new path keeps the current parent and swaps only the CN.
						string newPath = "LDAP://" + value + "," + CommonFunc.GetParentDN(AdObj.Path);
						string errAtr = "";
						bool  nameUsed = false;
					    DirectoryEntry targetde = null;
						if (de_exists_getObj(newPath, ref errAtr, out targetde) == true)
						{
							string targetAccount = targetde.Properties["sAMAccountName"].Value.ToString();
							string ownAccount = AdObj.Properties["sAMAccountName"].Value.ToString();
							targetde.Dispose();
							if (targetAccount != ownAccount)//上記の処理でnewPathのオブジェクトが存在エラーで戻らなかった場合、自分自身のパスを変更している可能性があるので、その場合を除外する
								nameUsed = true;//指定した上位グループの下にすでにすでに同じ名前が命名に使用されている
						}
						if (nameUsed)//指定した上位グループの下にすでにすでに同じ名前が命名に使用されている
						{
							errLogAdd("オブジェクト名変更", "オブジェクト名はすでに使用されています[" + value + "]", AdObj.Path, "");
						}
						else
						{
							// The rename runs only when no other account already holds that name
							// under the same parent.
							AdObj.Rename(value);
							AdObj.CommitChanges();
							ret = true;
						}
				}
			}
			catch
			{
				ret = false;
				errLogAdd(param, "設定できませんでした [" + value + "]", AdObj.Path, "");
			}
			return(ret);
		}
	}
}
