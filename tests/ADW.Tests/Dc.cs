/*
 * Test helper that works directly on the domain controller through the Novell LDAP library, apart
 * from the code under test. It creates entries, reads attribute values, DACLs and SIDs, and
 * deletes subtrees. Every call goes through one connection that Connect opens and binds (LDAP v3)
 * on first use from environment variables and then keeps for the rest of the test run.
 */
using System;
using System.Collections.Generic;
using Novell.Directory.Ldap;

namespace ADW.Tests
{
    // テスト用のオブジェクトを DC に直接作り、消す
    static class Dc
    {
        public const string Domain = "DC=example,DC=local";

        /// <summary>
        /// This connection is shared across tests. TestEnv turns off test parallelization, so it is
        /// only used by one test at a time.
        /// </summary>
        static LdapConnection conn;

        // 1本の接続を使い回す
        public static LdapConnection Connect()
        {
            if (conn == null)
            {
                conn = new LdapConnection();
                // The host comes from ADW_LDAP_SERVER, or "localhost" when that variable is unset,
                // on the plain LDAP port 389.
                conn.Connect(Environment.GetEnvironmentVariable("ADW_LDAP_SERVER") ?? "localhost", 389);
                conn.Bind(3, Environment.GetEnvironmentVariable("ADW_LDAP_USER"), Environment.GetEnvironmentVariable("ADW_LDAP_PASSWORD"));
            }
            return conn;
        }

        // 一意な名前の最上位 OU を作り直す
        public static string NewOu(string name)
        {
            string dn = "OU=" + name + "," + Domain;
            // Deleting first removes anything left over from an earlier interrupted run, so that
            // Add does not fail on an existing entry.
            DeleteTree(dn);
            Add(dn, "organizationalUnit");
            return dn;
        }

        public static void Add(string dn, string objectClass, params string[] attrs)
        {
            LdapAttributeSet set = new LdapAttributeSet();
            set.Add(new LdapAttribute("objectClass", objectClass));
            // attrs holds name/value pairs, so ("sAMAccountName","x","description","y") gives two
            // attributes. Its length must be even.
            for (int i = 0; i < attrs.Length; i += 2) set.Add(new LdapAttribute(attrs[i], attrs[i + 1]));
            LdapConnection c = Connect();
            c.Add(new LdapEntry(dn, set));
        }

        // 属性の値 (無ければ空の配列、オブジェクトが無ければ null)
        public static string[] Values(string dn, string attr)
        {
            LdapConnection c = Connect();
            try
            {
                LdapAttribute a = c.Read(dn, new[] { attr }).getAttribute(attr);
                // An existing object without the attribute gives an empty array. The tests use the
                // null below to check that an object was never created.
                return a == null ? new string[0] : a.StringValueArray;
            }
            catch (LdapException e)
            {
                if (e.ResultCode == LdapException.NO_SUCH_OBJECT) return null;
                throw;
            }
        }

        // nTSecurityDescriptor の DACL (SD フラグ制御 0x4)
        public static System.Security.AccessControl.RawAcl Dacl(string dn)
        {
            LdapSearchConstraints cons = new LdapSearchConstraints();
            // The control is marked critical, so a server that does not support it rejects the
            // read.
            cons.setControls(new LdapControl("1.2.840.113556.1.4.801", true, new sbyte[] { 0x30, 3, 2, 1, 4 }));
            return new System.Security.AccessControl.RawSecurityDescriptor(Bytes(dn, "nTSecurityDescriptor", cons), 0).DiscretionaryAcl;
        }

        public static string Sid(string dn)
        {
            return new System.Security.Principal.SecurityIdentifier(Bytes(dn, "objectSid", null), 0).Value;
        }

        static byte[] Bytes(string dn, string attr, LdapSearchConstraints cons)
        {
            sbyte[] v = Connect().Read(dn, new[] { attr }, cons).getAttribute(attr).ByteValue;
            byte[] b = new byte[v.Length];
            // ByteValue is sbyte[] in this library. BlockCopy copies the raw bits, so -1 becomes
            // 255 and the descriptor and SID parse correctly.
            Buffer.BlockCopy(v, 0, b, 0, v.Length);
            return b;
        }

        public static void DeleteTree(string dn)
        {
            LdapConnection c = Connect();
            List<string> dns = new List<string>();
            try
            {
                LdapSearchConstraints cons = new LdapSearchConstraints();
                // A limit of 0 removes the client-side cap on result count, so large trees are
                // fully listed.
                cons.MaxResults = 0;
                // Requesting attribute "1.1" returns no attributes, only the DNs.
                LdapSearchResults r = c.Search(dn, LdapConnection.SCOPE_SUB, "(objectClass=*)", new[] { "1.1" }, false, cons);
                while (r.hasMore()) dns.Add(r.next().DN);
            }
            catch (LdapException e)
            {
                // A base that does not exist leaves the list empty, so deleting it does nothing.
                if (e.ResultCode != LdapException.NO_SUCH_OBJECT) throw;
            }
            // A child DN ends with its parent's DN and so is longer. Sorting longest first deletes
            // every child before its parent, so each Delete acts on a leaf.
            dns.Sort((a, b) => b.Length.CompareTo(a.Length));
            foreach (string d in dns) c.Delete(d);
        }
    }
}
