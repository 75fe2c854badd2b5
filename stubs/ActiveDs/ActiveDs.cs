// Stand-in for the ActiveDs COM interop (Windows only): the types ADW calls, nothing more.
// The System.DirectoryServices stand-in hands out objects that implement these interfaces.
using System.Collections;

namespace ActiveDs
{
    public interface IADsLargeInteger
    {
        int HighPart { get; set; }
        int LowPart { get; set; }
    }

    public interface IADsSecurityDescriptor
    {
        // IADsAccessControlList; written back by setting the same object
        object DiscretionaryAcl { get; set; }
    }

    public interface IADsAccessControlList : IEnumerable
    {
        void AddAce(object pAccessControlEntry);
    }

    public interface IADsAccessControlEntry
    {
        int AccessMask { get; set; }
        int AceType { get; set; }
        int AceFlags { get; set; }
        string ObjectType { get; set; }
        string Trustee { get; set; }
    }

    public interface AccessControlEntry : IADsAccessControlEntry
    {
    }

    public class AccessControlEntryClass : AccessControlEntry
    {
        public int AccessMask { get; set; }
        public int AceType { get; set; }
        public int AceFlags { get; set; }
        public string ObjectType { get; set; }
        public string Trustee { get; set; }
    }

    public enum ADS_GROUP_TYPE_ENUM
    {
        ADS_GROUP_TYPE_GLOBAL_GROUP = 0x2,
        ADS_GROUP_TYPE_DOMAIN_LOCAL_GROUP = 0x4,
        ADS_GROUP_TYPE_UNIVERSAL_GROUP = 0x8,
        ADS_GROUP_TYPE_SECURITY_ENABLED = unchecked((int)0x80000000)
    }

    public enum ADS_ACETYPE_ENUM
    {
        ADS_ACETYPE_ACCESS_ALLOWED = 0,
        ADS_ACETYPE_ACCESS_DENIED_OBJECT = 6
    }

    public enum ADS_ACEFLAG_ENUM
    {
        ADS_ACEFLAG_INHERIT_ACE = 0x2
    }
}
