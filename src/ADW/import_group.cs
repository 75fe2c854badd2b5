/*
 * Creates one Active Directory group under a given parent entry from the key/value settings held
 * in the importer's parameter section. It first rejects unrecognised group scope or group type
 * values, then builds a CN child, sets its groupType flags, sets sAMAccountName and commits, so
 * the object exists before any other attribute is written. Every remaining key in the section is
 * then handed to GrpInfoObjEdit.paramSet. editGrp is created in Set_msgTitle, so that must have
 * run before Create_Account uses it. A failed check or commit returns false at once, while a
 * failed later attribute only marks the result false and the loop continues.
 */
using System;
using System.Windows.Forms;
using System.DirectoryServices;

using ADW;
using AdsiEdit;

namespace ADW
{
	/// <summary>
	/// グループのインポートです。
	/// </summary>
	class import_group : import_obj
	{
		//import_adsi インターフェースよりの抜粋
		private string msg_title_str = "インポート[グループ]";
		protected override string msg_title()
		{
			return (msg_title_str);
		}

		GrpInfoObjEdit editGrp;
		//グループ作成時に使用
		protected override void Set_msgTitle()//コンストラクタから分離した
		{
			editGrp = new GrpInfoObjEdit();

			// The editor shares this importer's settings file and log delegates, so its errors go
			// to the same logs.
			editGrp.param_ini = param_ini;
			editGrp.LogAdd = LogAdd;
			editGrp.errLogAdd = this.errLogAdd;

			lv = new ListView();
		}

		protected override void Set_JParam_to_EParam_interface(ref string[] param)
		{
			base.Set_JParam_to_EParam(AdsiEdit.AdwParamValue.group_TypeIndex, ref param);
		}
		//-----


		protected override bool Create_Account(string DomainPath, DirectoryEntry de_parent)
		{
			//return
			//	TRUE インポートが成功した
			//	FALSE 致命的なエラーが発生

			string paramName;
			string param;
			string msgStr;


			//変数格納準備
			string sKey_sAMAccountName="samaccountname";
			string adObj_groupscope="groupscope";
			string adObj_grpscope_l = AdwParamValue.grpScope_l;
			string adObj_grpscope_g = AdwParamValue.grpScope_g;
			string adObj_grpscope_u = AdwParamValue.grpScope_u;
			string adObj_grouptype = "grouptype";
			string adObj_grouptype_s = AdwParamValue.grpType_s;
			string adObj_grouptype_m = AdwParamValue.grpType_m;
			
			string adsiErrStr;

			#region 引数のチェック
			//グループ範囲を誤記していないか確認
			paramName = adObj_groupscope;
			// An empty value skips this check; an empty scope later becomes global and an empty
			// type is treated as security.
			if((param = (param_ini.ReadString(edit_pare.param_sec, paramName, ""))) != "")
			{
				bool isChk = false;
				if(param == adObj_grpscope_l)isChk = true;
				if(param == adObj_grpscope_g)isChk = true;
				if(param == adObj_grpscope_u)isChk = true;
				if(isChk == false)//範囲が誤っていたので、先の処理に進まない
				{
					msgStr = "「グループの範囲」の指定が正しくありません";
					errLogAdd(msg_title(), msgStr, DomainPath, "");

					return(false);
				}
			}
			//グループ種類を誤記していないか確認
			paramName = adObj_grouptype;
			if((param = (param_ini.ReadString(edit_pare.param_sec, paramName, ""))) != "")
			{
				bool isChk = false;
				if(param == adObj_grouptype_s)isChk = true;
				if(param == adObj_grouptype_m)isChk = true;
				if(isChk == false)//種類が誤っていたので、先の処理に進まない
				{
					msgStr = "「グループの種類」の指定が正しくありません";
					errLogAdd(msg_title(), msgStr, DomainPath, "");

					return(false);
				}
			}
			#endregion



			//new作成に失敗してもエラーにはならない
			string csv_CN = CommonFunc.GetLeftCN(DomainPath);
			// Children.Add only prepares the entry in memory; nothing reaches the directory until
			// the CommitChanges below.
			DirectoryEntry csv_group = de_parent.Children.Add("CN=" + csv_CN, "group");


			adsiErrStr = "";
			//項目を必須項目から順に代入
			//グループ種類を最初に行わないと、そのあとの作業でエラーがでる場合がある
			paramName = adObj_grouptype;
			param = param_ini.ReadString(edit_pare.param_sec, paramName, "");

			// Any type value other than the distribution one, including an empty one, gives a
			// security group.
			bool grpType_S = true;
			if(param == adObj_grouptype_m) grpType_S = false;


			paramName = adObj_groupscope;
			param = param_ini.ReadString(edit_pare.param_sec, paramName, "");
			//省略可能な項目だが、ほとんど必須のオプション

			if(param == "")
			{
				param = adObj_grpscope_g;
			}
			try
			{
				// Because the scope was validated or defaulted above, exactly one of the three
				// branches below sets groupType.
				if(grpType_S)//グループの種類が セキュリティ
				{
					if (param == adObj_grpscope_g)//グループの範囲が グローバル
					{
						// Security groups OR the security-enabled flag into the scope flag, so a
						// security global group becomes 0x80000000 | 0x2 = 0x80000002;
						// distribution groups carry the scope flag alone.
						csv_group.Properties[adObj_grouptype].Value = ActiveDs.ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_SECURITY_ENABLED | ActiveDs.ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_GLOBAL_GROUP;
					}
					if (param == adObj_grpscope_l)//グループの範囲が ドメイン ローカル
					{
						csv_group.Properties[adObj_grouptype].Value = ActiveDs.ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_SECURITY_ENABLED | ActiveDs.ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_DOMAIN_LOCAL_GROUP;
					}
					if (param == adObj_grpscope_u)//グループの範囲が ユニバーサル
					{
						csv_group.Properties[adObj_grouptype].Value = ActiveDs.ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_SECURITY_ENABLED | ActiveDs.ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_UNIVERSAL_GROUP;
					}
				}
				else//グループの種類が 配布
				{
					if (param == adObj_grpscope_g)//グループの範囲が グローバル
					{
						csv_group.Properties[adObj_grouptype].Value = ActiveDs.ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_GLOBAL_GROUP;
					}
					if (param == adObj_grpscope_l)//グループの範囲が ドメイン ローカル
					{
						csv_group.Properties[adObj_grouptype].Value = ActiveDs.ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_DOMAIN_LOCAL_GROUP;
					}
					if (param == adObj_grpscope_u)//グループの範囲が ユニバーサル
					{
						csv_group.Properties[adObj_grouptype].Value = ActiveDs.ADS_GROUP_TYPE_ENUM.ADS_GROUP_TYPE_UNIVERSAL_GROUP;
					}
				}
			}
			catch
			{
				msgStr = "グループの範囲もしくはグループの種類の適用に失敗しました";
				errLogAdd(param, msgStr, csv_group.Path, adsiErrStr);
				csv_group.Dispose();

				return(false);
			}


			adsiErrStr = "";
			//sAMAccountName
			paramName = sKey_sAMAccountName;
			param = param_ini.ReadString(edit_pare.param_sec, paramName, "");
			// Without an explicit account name, the same left-most CN used for the object name is
			// reused.
			if(param == "")param = CommonFunc.GetLeftCN(DomainPath);
			try
			{
                csv_group.Properties[paramName].Value = param;

                // This first commit creates the object; if it fails, the uncommitted entry is
                // disposed and the import stops for this row.
                csv_group.CommitChanges();
            
            }
			catch
			{
				msgStr = "グループ作成に失敗しました。作成したCN名とアカウント名が重複したか、グループの種類・グループの範囲の設定が失敗しました";
				errLogAdd(paramName, msgStr, csv_group.Path, adsiErrStr);
				csv_group.Dispose();

				return(false);
			}



			bool ret = true;
			//グループオブジェクトのプロパティを取得
			TStringList OAttr = new TStringList();
			// The section is read as "key=value" lines; the key is the text before the first '='
			// and the value is what follows, with quotes removed.
			OAttr.Text = param_ini.ReadSection(edit_pare.param_sec);
			for (int i = 0; i < OAttr.Count(); i++)
			{
				//keyと値を分ける
				paramName = OAttr.Strings[i].Substring(0, OAttr.Strings[i].IndexOf("="));
				param = OAttr.Strings[i].Substring(OAttr.Strings[i].IndexOf("=") + 1);
				param = CommonFunc.RemovalQuota(param);

				// Keys already applied above are compared in lower case and skipped; for the
				// others, short-circuit evaluation means paramSet runs once per key.
				if ((paramName.ToLower() != sKey_sAMAccountName) && (paramName.ToLower() != adObj_groupscope) && (paramName.ToLower() != adObj_grouptype) &&
					(editGrp.paramSet(csv_group, paramName, param, AdwParamValue.group_TypeIndex) == false))
				{
                    csv_group.Dispose();
                    // After a failed attribute, the entry is replaced by one bound to DomainPath,
                    // so the remaining keys are still written to the committed group.
                    csv_group = new DirectoryEntry(DomainPath, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
					ret = false;
				}

			}
			csv_group.Dispose();

			return(ret);
		}//Create_Account

	}
}
