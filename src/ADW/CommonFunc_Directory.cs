/*
 * Reads the domain's default naming context from RootDSE and fills a caller's list with LDAP paths
 * of the organizational units directly under the domain root. Entries are bound with secure
 * authentication and null credentials, so the current security context is used. autoSelectListBox
 * relies on GetRootDSE, where an empty string means no domain could be reached; in that case it
 * returns false and leaves the list untouched.
 */
using System;

using System.DirectoryServices;
namespace ADW
{
    static class CommonFunc_Directory
    {
        static DirectoryEntry GetDirectoryEntry(string path)
        {
            // Callers pass a bare DN or "RootDSE"; the LDAP scheme is added here.
            path = "LDAP://" + path;
            return new DirectoryEntry(path,null,null,AuthenticationTypes.Secure);
        }
        //RootDSEを返す
        public static string GetRootDSE()
        {
            try
            {
                using (DirectoryEntry RootDSE = GetDirectoryEntry("RootDSE"))
                {
                    return RootDSE.Properties["defaultNamingContext"].Value.ToString();
                }
            }
            catch
            {
                // Any failure, such as no reachable domain or a missing attribute, becomes an
                // empty string, which autoSelectListBox tests for.
                return "";
            }
        }

        public static bool autoSelectListBox(ref TStringList select_list)
        {
            string RootDSE = GetRootDSE();
            if(RootDSE == "")
            {
                return false;
            }
            DirectoryEntry de;
            try
            {
                de = GetDirectoryEntry(RootDSE);
                // The constructor does not contact the server; reading NativeObject binds.
                object nativeObj = de.NativeObject;
            }
            catch
            {
                return false;
            }

            string schema_class_name;
            // Only immediate children of the domain root are enumerated, so nested OUs are never
            // listed.
            foreach (DirectoryEntry child_de in de.Children)
            {
                schema_class_name = child_de.SchemaClassName;

                if (CommonFunc.ADTypejudge(schema_class_name) == TADTypes.organizationalunit)
                {
                    // Any OU named "domain controllers", in any letter case, is left out.
                    if (child_de.Properties["name"].Value.ToString().ToLower() != "domain controllers")
                    {
                        // The list is not cleared first, so results add to whatever it already
                        // holds.
                        select_list.Add("LDAP://" + child_de.Properties["distinguishedName"].Value.ToString());
                    }
                }
                child_de.Dispose();
            }
            de.Dispose();

            return true;
        }
    }

}
