/*
 * Looks up directory objects by sAMAccountName under one domain controller path, with two layers
 * of memoization. The first is a name-to-DN history list that only grows; the second is a ten-slot
 * round-robin cache of bound DirectoryEntry objects. ObjSearch checks the object cache, then the
 * history, then an LDAP search, binding and caching what it finds; PathSearch uses only the
 * history and the search. SearcCategory changes the filter used by later searches.
 */
using System.Text;
using System.DirectoryServices;
using System.IO;

namespace ADW
{
  public class TGrpCache
  {
    //とりあえずの DC(import_grpMembershipってCSV全通してドメイン固定だよね
    string SearchDC;

    const int max_cacheCount = 10;
    /// <summary>
    /// Slot that receives the next cached object; it wraps from 9 back to 0, overwriting the oldest
    /// entry.
    /// </summary>
    int next_cacheIndex;
    DirectoryEntry[] oGrp_cache;
    string[] oGrp_cache_index;

    public readonly string SearchCategory_mode_group = "group";
    public readonly string SearchCategory_mode_user = "user";
    string mode_SearcCategory = "group";

    //検索モードの切り替え
    string priv_SearcCategory = "(objectCategory=group)";

    /// <summary>
    /// Entries of the form name=DN, read back through Value; names that were not found are never
    /// stored.
    /// </summary>
    TStringList SearchDN_history_st;


    /// <summary>
    /// Slots are filled with unbound entries, and index slots stay null, so no name matches a slot
    /// until Grpobj_Cache_add fills it.
    /// </summary>
    public TGrpCache(string DC)
    {
      oGrp_cache_index = new string[max_cacheCount];
      oGrp_cache = new DirectoryEntry[max_cacheCount];
      SearchDN_history_st = new TStringList();

      for (int i = 0; i < max_cacheCount; i++)
      {
        oGrp_cache[i] = new DirectoryEntry();
      }

      SearchDC = DC;
    }
    
    public string SearcCategory
    {
      set
      {
        // A value matching neither mode still changes the mode string but keeps the previous
        // filter.
        if (value == SearchCategory_mode_group)
        {
          priv_SearcCategory = "(objectCategory=group)";
        }
        if (value == SearchCategory_mode_user)
        {
          priv_SearcCategory = "(|(objectCategory=group)(objectCategory=user)(objectCategory=computer))";
        }
        mode_SearcCategory = value;
      }
      get
      {
        return mode_SearcCategory;
      }
    }


    

    public bool ObjSearch(string GrpName, ref DirectoryEntry oGrp)
    {
      int CacheIndex;
      CacheIndex = GrpObj_cache_search(GrpName);
      // On a miss with no search result, oGrp is replaced by a new unbound entry before returning
      // false.
      if (CacheIndex == -1)
      {
        if (Grp_search(GrpName, ref oGrp))
        {
          return true;
        }
        else
        {
          oGrp = new DirectoryEntry();
          return false;
        }
      }
      // A cache hit returns the shared cached instance itself.
      oGrp = oGrp_cache[CacheIndex];
      return true;
    }
    
    //samAccontName -> dn
    public string PathSearch(string samAccount)
    {
      string DN;
      DN = SearchDN_history_st.Value(samAccount);

      // An empty value means not yet seen; a name that is not found is not remembered, so each
      // later call searches again.
      if (DN == "")
      {
        DN = ADSearch(samAccount);
        if (DN == "")
        {
          return "";//見つからなかった
        }
        SearchDN_history_st.Add(samAccount + "=" + DN);
      }
      return DN;
    }


    int GrpObj_cache_search(string GrpName)
    {
      for (int i = 0; i < max_cacheCount; i++)
      {
        if (oGrp_cache_index[i] == GrpName)
        {
          return i;
        }
      }
      return -1;
    }

    //読み込まれていなかったらADを検索それでもなければfalseを返す
    bool Grp_search(string GrpName, ref DirectoryEntry oGrp) 
    {
      string DN;
      //すでに見たか否か
      //既に見ていた場合はADを検索しない
      DN = SearchDN_history_st.Value(GrpName);
      
      //まだ見ていなければADを検索
      if (DN == "")
      {
        DN = ADSearch(GrpName);
        if (DN == "")
        {
          return false;
        }
        SearchDN_history_st.Add(GrpName + "=" + DN);
      }
      
      //見つかった場合オブジェクトを返す
      if (GetObject(DN, ref oGrp))
      {
        Grpobj_Cache_add(GrpName, oGrp);
      }
      else
      {
        return false;
      }
      return true;
    }

    string ADSearch(string GrpName)
    {
      string path = "LDAP://" + SearchDC;
      CommonFunc.debug_DomainPath(ref path);

      DirectoryEntry root = new DirectoryEntry(path, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
      DirectorySearcher searcher = new DirectorySearcher(root);

      // For the name a(b in group mode, the filter is
      // (&(samaccountname=a\28b)(objectCategory=group)).
      searcher.Filter ="(&(samaccountname=" + LdapFilterEscape(GrpName) + ")" + priv_SearcCategory + ")";
      
      searcher.PageSize = 1000;

      SearchResultCollection src;
      src = searcher.FindAll();

      string DN = "";
      if (src != null && src.Count > 0)
      {
        foreach (SearchResult r in src)
        {
          // With several results, the Path of the last one is kept; what is stored and returned is
          // the entry's LDAP path.
          DN = r.Path;
        }
      }
      src.Dispose();
      searcher.Dispose();
      root.Dispose();
      return DN;
    }

    //LDAPフィルタの特殊文字をエスケープ
    static string LdapFilterEscape(string value)
    {
      if (value == null)
      {
        return "";
      }
      StringBuilder sb = new StringBuilder();
      foreach (char ch in value)
      {
        switch (ch)
        {
          case '\\':
            sb.Append("\\5c");
            break;
          case '*':
            sb.Append("\\2a");
            break;
          case '(':
            sb.Append("\\28");
            break;
          case ')':
            sb.Append("\\29");
            break;
          case '\0':
            sb.Append("\\00");
            break;
          default:
            sb.Append(ch);
            break;
        }
      }
      return sb.ToString();
    }

    bool GetObject(string dn, ref DirectoryEntry oGrp)
    {
      oGrp = new DirectoryEntry(dn, CommonFunc.debug_user, CommonFunc.debug_pass, AuthenticationTypes.Secure);
      try
      {
        // Reading NativeObject forces the bind; any exception is treated as the object not being
        // reachable.
        object obj = oGrp.NativeObject;
      }
      catch
      {
        return false;
      }
      return true;
    }

    public void Grpobj_Cache_add(string GrpName, DirectoryEntry oGrp)
    {
      // Writes to the slot whether or not the name is already cached, so one name can take up two
      // slots.
      oGrp_cache_index[next_cacheIndex] = GrpName;
      oGrp_cache[next_cacheIndex] = oGrp;
      next_cacheIndex ++;
      if (next_cacheIndex >= max_cacheCount)
      {
          next_cacheIndex = 0;
      }

    }
  }



}
