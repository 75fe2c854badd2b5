// Stand-in for ADSI (System.DirectoryServices): DirectoryEntry and its property cache over LDAP
// (Novell.Directory.Ldap), and the WinNT provider served from the same DC's users and groups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Principal;
using System.Text;
using Novell.Directory.Ldap;

namespace System.DirectoryServices
{
    /// <summary>
    /// Imitates System.DirectoryServices over an LDAP connection. A DirectoryEntry decodes
    /// attributes into a cache when they are first read, and property collections record added,
    /// removed or replaced values. CommitChanges sends the pending changes as one LDAP add (for an
    /// entry made by Children.Add) or one modify, then drops the cache. WinNT paths are answered by
    /// searching the same server's directory for users and groups. AuthenticationTypes has only
    /// Secure here, unlike the real enum, which has more members.
    /// </summary>
    [Flags]
    public enum AuthenticationTypes
    {
        Secure = 1
    }

    public class DirectoryEntry : IDisposable
    {
        const string UserChangePassword = "{ab721a53-1e2f-11d0-9819-00aa0040529b}";

        string path, server, user, pass, dn, name;
        bool winNT;
        string winNTClass;       // WinNT の "User" / "Group" (コンピュータ自体は null)
        string newClass;         // Children.Add で作られ、まだ作成されていないオブジェクトのクラス
        Dictionary<string, object[]> loaded;
        readonly Dictionary<string, PropertyValueCollection> props = new Dictionary<string, PropertyValueCollection>(StringComparer.OrdinalIgnoreCase);
        readonly List<PropertyValueCollection> pending = new List<PropertyValueCollection>();
        ActiveDirectorySecurity security;
        bool disposed;

        public DirectoryEntry()
        {
        }

        public DirectoryEntry(string path, string username, string password, AuthenticationTypes authenticationType)
        {
            this.path = path;
            user = username;
            pass = password;
            int p = path.IndexOf("://");
            string rest = p < 0 ? path : path.Substring(p + 3);
            if (p >= 0 && string.Compare(path.Substring(0, p), "WinNT", true) == 0)
            {
                winNT = true;
                server = rest.Split(',')[0];
                return;
            }
            int s = rest.IndexOf('/');
            if (s > 0 && !rest.StartsWith("<") && rest.Substring(0, s).IndexOf('=') < 0)
            {
                server = rest.Substring(0, s);
                rest = rest.Substring(s + 1);
            }
            dn = string.Compare(rest, "RootDSE", true) == 0 ? "" : rest.Replace("\\/", "/");
        }

        /// <summary>
        /// Accepts only another DirectoryEntry, which is what NativeObject returns here, and any
        /// other object fails the cast. It copies that entry's connection and shares its cached
        /// values, unlike the real constructor, which wraps a native ADSI COM object.
        /// </summary>
        public DirectoryEntry(object adsObject)
        {
            DirectoryEntry e = (DirectoryEntry)adsObject;
            path = e.path; server = e.server; user = e.user; pass = e.pass; dn = e.dn; name = e.name;
            winNT = e.winNT; winNTClass = e.winNTClass; loaded = e.loaded;
        }

        // 親と同じ接続・資格情報で DN の子を作る
        DirectoryEntry(DirectoryEntry parent, string dn, Dictionary<string, object[]> values)
        {
            server = parent.server; user = parent.user; pass = parent.pass; winNT = parent.winNT;
            this.dn = dn;
            path = "LDAP://" + (server != null ? server + "/" : "") + dn;
            loaded = values;
        }

        internal LdapServer Server
        {
            get
            {
                if (disposed) throw new ObjectDisposedException(GetType().Name);
                return LdapServer.Get(server, user, pass);
            }
        }

        // 接続は LdapServer が共有するので、手放すのは値のキャッシュだけ。以後の読み書きは ObjectDisposedException
        public void Dispose()
        {
            Reset();
            disposed = true;
        }

        public string Path
        {
            get { return path; }
        }

        public string Name
        {
            get { return name ?? dn.Substring(0, RdnEnd(dn)); }
        }

        public string SchemaClassName
        {
            get
            {
                if (winNT) return winNTClass ?? "Computer";
                if (newClass != null) return newClass;
                object[] oc = ServerValues("objectClass");
                return (string)oc[oc.Length - 1];
            }
        }

        /// <summary>
        /// Returns this DirectoryEntry, unlike the real property, which returns the native ADSI COM
        /// object. The LDAP read, or for a WinNT computer the search, only makes a missing object
        /// or a failed connection show up at this point.
        /// </summary>
        public object NativeObject
        {
            get
            {
                if (winNT) { foreach (object o in Children) break; }
                else Server.Read(dn, new[] { "objectClass" }, 0);
                return this;
            }
        }

        public PropertyCollection Properties
        {
            get { return new PropertyCollection(this); }
        }

        public DirectoryEntries Children
        {
            get { return new DirectoryEntries(this); }
        }

        public ActiveDirectorySecurity ObjectSecurity
        {
            get
            {
                if (security == null)
                {
                    LdapEntry e = Server.Read(dn, new[] { "nTSecurityDescriptor" }, 7);
                    security = new ActiveDirectorySecurity(LdapServer.B(e.getAttribute("nTSecurityDescriptor").ByteValue));
                }
                return security;
            }
        }

        #region 値のキャッシュ
        static int RdnEnd(string dn)
        {
            for (int i = 0; i < dn.Length; i++)
            {
                if (dn[i] == '\\') i++;
                else if (dn[i] == ',') return i;
            }
            return dn.Length;
        }

        internal Dictionary<string, object[]> Decode(LdapEntry e)
        {
            Dictionary<string, object[]> d = new Dictionary<string, object[]>(StringComparer.OrdinalIgnoreCase);
            IEnumerator it = e.getAttributeSet().GetEnumerator();
            while (it.MoveNext())
            {
                LdapAttribute a = (LdapAttribute)it.Current;
                string n = a.Name.Split(';')[0];
                sbyte[][] raw = a.ByteValueArray;
                object[] v = new object[raw.Length];
                for (int i = 0; i < raw.Length; i++) v[i] = Server.Decode(n, raw[i]);
                d[n] = v;
            }
            return d;
        }

        internal object[] ServerValues(string attr)
        {
            if (loaded == null)
            {
                loaded = newClass != null ? new Dictionary<string, object[]>(StringComparer.OrdinalIgnoreCase)
                    : Decode(Server.Read(dn, new[] { "*" }, 0));
                if (winNTClass == "User") loaded["UserFlags"] = new object[] { UserFlags() };
            }
            object[] v;
            if (loaded.TryGetValue(attr, out v)) return v;
            v = new object[0];
            if (newClass == null)
            {
                // "*" に含まれない属性 (構築属性・セキュリティ記述子) は個別に読む
                bool sd = string.Compare(attr, "nTSecurityDescriptor", true) == 0;
                Dictionary<string, object[]> one = Decode(Server.Read(dn, new[] { attr }, sd ? 7 : 0));
                if (one.ContainsKey(attr)) v = one[attr];
            }
            loaded[attr] = v;
            return v;
        }

        internal PropertyValueCollection Get(string attr)
        {
            PropertyValueCollection c;
            if (!props.TryGetValue(attr, out c))
            {
                c = new PropertyValueCollection(this, attr, ServerValues(attr));
                props[attr] = c;
            }
            return c;
        }

        internal void Stage(PropertyValueCollection c)
        {
            if (!pending.Contains(c)) pending.Add(c);
        }

        void Reset()
        {
            loaded = null;
            props.Clear();
            pending.Clear();
            security = null;
        }
        #endregion

        public void CommitChanges()
        {
            if (newClass != null)
            {
                LdapAttributeSet set = new LdapAttributeSet();
                set.Add(new LdapAttribute("objectClass", newClass));
                foreach (PropertyValueCollection c in pending)
                {
                    if (c.Values.Count == 0) continue;
                    LdapAttribute a = new LdapAttribute(c.Name);
                    foreach (object o in c.Values) a.addValue(Server.Encode(c.Name, o));
                    set.Add(a);
                }
                Server.Add(new LdapEntry(dn, set));
                newClass = null;
                Reset();
                return;
            }
            List<LdapModification> mods = new List<LdapModification>();
            bool adds = false, sd = false;
            foreach (PropertyValueCollection c in pending)
            {
                sd |= string.Compare(c.Name, "nTSecurityDescriptor", true) == 0;
                if (c.Replaced)
                {
                    mods.Add(new LdapModification(c.Values.Count == 0 ? LdapModification.DELETE : LdapModification.REPLACE, Attribute(c.Name, c.Values)));
                    continue;
                }
                if (c.Added.Count > 0) mods.Add(new LdapModification(LdapModification.ADD, Attribute(c.Name, c.Added)));
                if (c.Removed.Count > 0) mods.Add(new LdapModification(LdapModification.DELETE, Attribute(c.Name, c.Removed)));
                adds |= c.Added.Count > 0;
            }
            if (security != null && security.Modified)
            {
                sd = true;
                mods.Add(new LdapModification(LdapModification.REPLACE,
                    new LdapAttribute("nTSecurityDescriptor", LdapServer.S(security.GetSecurityDescriptorBinaryForm()))));
            }
            if (mods.Count == 0) return;
            // 値の追加が無ければ permissive modify (無い属性の削除を成功にする)
            Server.Modify(dn, mods.ToArray(), !adds, sd);
            Reset();
        }

        LdapAttribute Attribute(string attr, List<object> values)
        {
            LdapAttribute a = new LdapAttribute(attr);
            foreach (object o in values) a.addValue(Server.Encode(attr, o));
            return a;
        }

        public void RefreshCache()
        {
            Reset();
            ServerValues("objectClass");
        }

        public void Rename(string newName)
        {
            Server.Rename(dn, newName);
            dn = newName + dn.Substring(RdnEnd(dn));
            path = "LDAP://" + (server != null ? server + "/" : "") + dn;
            Reset();
        }

        /// <summary>
        /// Handles only the method names listed and throws NotSupportedException for any other,
        /// whereas the real Invoke calls any method of the native ADSI object.
        /// </summary>
        public object Invoke(string methodName, params object[] args)
        {
            switch (methodName.ToLowerInvariant())
            {
                case "setpassword":
                    byte[] pwd = Encoding.Unicode.GetBytes("\"" + args[0] + "\"");
                    Server.Modify(dn, new[] { new LdapModification(LdapModification.REPLACE,
                        new LdapAttribute("unicodePwd", LdapServer.S(pwd))) }, false, false);
                    return null;
                case "groups":
                    return Related("memberOf");
                case "members":
                    return winNT ? WinNTMembers() : Related("member");
                case "put":
                    Properties[(string)args[0]].Value = args[1];
                    return null;
                // Ignores the control code in args[0] and the values in args[2] and always clears
                // the property, whereas ADSI PutEx can also update, append or delete values
                // depending on the control code.
                case "putex":
                    Properties[(string)args[1]].Clear();
                    return null;
            }
            throw new NotSupportedException(methodName);
        }

        /// <summary>
        /// Serves only these property names, each computed from LDAP attributes, and throws for any
        /// other, whereas the real InvokeGet reads any property of the native object.
        /// </summary>
        public object InvokeGet(string propertyName)
        {
            switch (propertyName.ToLowerInvariant())
            {
                case "isaccountlocked":
                    object c = Properties["msDS-User-Account-Control-Computed"].Value;
                    return c != null && ((int)c & 0x10) != 0;
                case "accountexpirationdate":
                    long v = FileTime("accountExpires");
                    return v == 0 || v == long.MaxValue ? new DateTime(1970, 1, 1) : DateTime.FromFileTime(v);
                case "passwordlastchanged":
                    return DateTime.FromFileTime(FileTime("pwdLastSet"));
                case "fullname":
                    return Properties["displayName"].Value ?? (winNT ? "" : null);
                case "description":
                    return Properties["description"].Value ?? (winNT ? "" : null);
            }
            throw new NotSupportedException(propertyName);
        }

        /// <summary>
        /// Only AccountExpirationDate can be set here, whereas the real InvokeSet writes any
        /// property of the native object.
        /// </summary>
        public void InvokeSet(string propertyName, params object[] args)
        {
            if (string.Compare(propertyName, "AccountExpirationDate", true) != 0) throw new NotSupportedException(propertyName);
            DateTime d = Convert.ToDateTime(args[0]);
            Properties["accountExpires"].Value = d.Date == new DateTime(1970, 1, 1) ? 0L : d.ToFileTime();
        }

        long FileTime(string attr)
        {
            ActiveDs.IADsLargeInteger li = (ActiveDs.IADsLargeInteger)Properties[attr].Value;
            if (li == null) throw new InvalidOperationException(attr);
            return ((long)li.HighPart << 32) | (uint)li.LowPart;
        }

        // memberOf / member を読み直し、各 DN を同じ接続のオブジェクトとして返す
        ArrayList Related(string attr)
        {
            ArrayList r = new ArrayList();
            LdapAttribute a = Server.Read(dn, new[] { attr }, 0).getAttribute(attr);
            if (a != null)
                foreach (string d in a.StringValueArray) r.Add(new DirectoryEntry(this, d, null));
            return r;
        }

        internal IEnumerable ChildEntries()
        {
            List<DirectoryEntry> r = new List<DirectoryEntry>();
            if (!winNT)
            {
                foreach (LdapEntry e in Server.Search(dn, LdapConnection.SCOPE_ONE, "(objectClass=*)", null, 0))
                    r.Add(new DirectoryEntry(this, e.DN, Decode(e)));
                return r;
            }
            if (winNTClass != null) return r;
            // WinNT://server,computer : そのサーバのユーザ、続いてグループ
            string[] filters = { "(sAMAccountType=805306368)", "(|(sAMAccountType=268435456)(sAMAccountType=536870912))" };
            for (int i = 0; i < 2; i++)
            {
                foreach (LdapEntry e in Server.Search(Server.DefaultNamingContext, LdapConnection.SCOPE_SUB, filters[i], null, 0))
                {
                    DirectoryEntry c = new DirectoryEntry(this, e.DN, Decode(e));
                    c.winNTClass = i == 0 ? "User" : "Group";
                    c.name = LdapServer.Attr(e, "sAMAccountName");
                    c.path = "WinNT://" + Server.NetBiosName + "/" + server + "/" + c.name;
                    if (i == 0) c.loaded["UserFlags"] = new object[] { c.UserFlags() };
                    r.Add(c);
                }
            }
            return r;
        }

        internal DirectoryEntry NewChild(string rdn, string schemaClassName)
        {
            DirectoryEntry c = new DirectoryEntry(this, rdn + "," + dn, null);
            c.newClass = schemaClassName;
            return c;
        }

        internal IEnumerable Search(string filter, SearchScope scope)
        {
            List<SearchResult> r = new List<SearchResult>();
            foreach (LdapEntry e in Server.Search(dn, (int)scope, filter, null, 0))
                r.Add(new SearchResult("LDAP://" + (server != null ? server + "/" : "") + e.DN, Decode(e)));
            return r;
        }

        #region WinNT
        // userAccountControl に、構築属性のロックアウト・パスワード期限切れと「パスワードを変更できない」を加える
        int UserFlags()
        {
            int flags = (int)ServerValues("userAccountControl")[0];
            object[] computed = ServerValues("msDS-User-Account-Control-Computed");
            if (computed.Length > 0) flags |= (int)computed[0] & 0x800010;
            object[] sd = ServerValues("nTSecurityDescriptor");
            if (sd.Length > 0)
                foreach (ActiveDs.IADsAccessControlEntry ace in (IEnumerable)((ActiveDs.IADsSecurityDescriptor)sd[0]).DiscretionaryAcl)
                {
                    string t = ace.Trustee.ToLowerInvariant();
                    if (ace.AceType == 6 && ace.ObjectType != null && ace.ObjectType.ToLowerInvariant() == UserChangePassword
                        && (t == "everyone" || t == "nt authority\\self"))
                        flags |= 0x40;
                }
            return flags;
        }

        ArrayList WinNTMembers()
        {
            ArrayList r = new ArrayList();
            object[] members = ServerValues("member");
            SecurityIdentifier gsid = new SecurityIdentifier((byte[])ServerValues("objectSid")[0], 0);
            string rid = gsid.Value.Substring(gsid.Value.LastIndexOf('-') + 1);
            List<string> dns = new List<string>();
            foreach (object m in members) dns.Add((string)m);
            foreach (LdapEntry e in Server.Search(Server.DefaultNamingContext, LdapConnection.SCOPE_SUB, "(primaryGroupID=" + rid + ")", new[] { "1.1" }, 0))
                dns.Add(e.DN);
            foreach (string d in dns)
            {
                LdapEntry e = Server.Read(d, new[] { "objectClass", "sAMAccountName", "objectSid" }, 0);
                string[] oc = e.getAttribute("objectClass").StringValueArray;
                DirectoryEntry m = new DirectoryEntry(this, d, null);
                string sam = LdapServer.Attr(e, "sAMAccountName");
                // SID の無いメンバ (連絡先) は WinNT のグループには現れない
                if (sam == null && e.getAttribute("objectSid") == null) continue;
                m.winNTClass = oc[oc.Length - 1] == "group" || sam == null ? "Group" : "User";
                if (sam != null) m.path = "WinNT://" + Server.NetBiosName + "/" + sam;
                else
                {
                    SecurityIdentifier sid = new SecurityIdentifier(LdapServer.B(e.getAttribute("objectSid").ByteValue), 0);
                    m.path = "WinNT://" + Server.SidToName(sid).Replace('\\', '/');
                }
                r.Add(m);
            }
            return r;
        }
        #endregion
    }

    public class DirectoryEntries : IEnumerable
    {
        readonly DirectoryEntry parent;

        internal DirectoryEntries(DirectoryEntry parent)
        {
            this.parent = parent;
        }

        public DirectoryEntry Add(string name, string schemaClassName)
        {
            return parent.NewChild(name, schemaClassName);
        }

        public IEnumerator GetEnumerator()
        {
            return parent.ChildEntries().GetEnumerator();
        }
    }

    public class PropertyCollection
    {
        readonly DirectoryEntry entry;

        internal PropertyCollection(DirectoryEntry entry)
        {
            this.entry = entry;
        }

        public PropertyValueCollection this[string propertyName]
        {
            get { return entry.Get(propertyName); }
        }

        public bool Contains(string propertyName)
        {
            return entry.Get(propertyName).Count > 0;
        }
    }

    public class PropertyValueCollection : IEnumerable
    {
        readonly DirectoryEntry entry;
        internal readonly string Name;
        internal readonly List<object> Values;
        internal readonly List<object> Added = new List<object>();
        internal readonly List<object> Removed = new List<object>();
        internal bool Replaced;

        internal PropertyValueCollection(DirectoryEntry entry, string name, object[] values)
        {
            this.entry = entry;
            Name = name;
            Values = new List<object>(values);
        }

        public object Value
        {
            get { return Values.Count == 0 ? null : Values.Count == 1 ? Values[0] : Values.ToArray(); }
            set
            {
                Clear();
                if (value is Array && !(value is byte[]))
                    foreach (object o in (Array)value) Values.Add(o);
                else if (value != null)
                    Values.Add(value);
            }
        }

        public int Count
        {
            get { return Values.Count; }
        }

        public object this[int index]
        {
            get { return Values[index]; }
        }

        public int Add(object value)
        {
            Values.Add(value);
            if (!Replaced) Added.Add(value);
            entry.Stage(this);
            return Values.Count - 1;
        }

        public void AddRange(object[] value)
        {
            foreach (object o in value) Add(o);
        }

        public void Remove(object value)
        {
            int i = Values.IndexOf(value);
            if (i < 0) throw new ArgumentException("値がありません: " + value);
            Values.RemoveAt(i);
            if (!Replaced) Removed.Add(value);
            entry.Stage(this);
        }

        public void Clear()
        {
            Values.Clear();
            Replaced = true;
            entry.Stage(this);
        }

        public IEnumerator GetEnumerator()
        {
            return Values.GetEnumerator();
        }
    }
}
