// Stand-in for ADSI (System.DirectoryServices): security descriptors. nTSecurityDescriptor values are
// handed out as ActiveDs.IADsSecurityDescriptor, and ObjectSecurity as ActiveDirectorySecurity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;

namespace System.DirectoryServices
{
    /// <summary>
    /// Only ExtendedRight is defined in this stub. The System.DirectoryServices enum also names the
    /// other directory rights, such as ReadProperty and WriteProperty.
    /// </summary>
    [Flags]
    public enum ActiveDirectoryRights
    {
        ExtendedRight = 0x100
    }

    public class ActiveDirectoryAccessRule : ObjectAccessRule
    {
        public ActiveDirectoryAccessRule(IdentityReference identity, ActiveDirectoryRights adRights, AccessControlType type, Guid objectType)
            : base(identity, (int)adRights, false, InheritanceFlags.None, PropagationFlags.None, objectType, Guid.Empty, type)
        {
        }
    }

    public class ActiveDirectorySecurity : DirectoryObjectSecurity
    {
        internal bool Modified;

        /// <summary>
        /// This stub can only be built from a binary descriptor. The library's
        /// ActiveDirectorySecurity has a public constructor that starts empty.
        /// </summary>
        internal ActiveDirectorySecurity(byte[] binary)
        {
            SetSecurityDescriptorBinaryForm(binary, AccessControlSections.All);
        }

        public void AddAccessRule(ActiveDirectoryAccessRule rule)
        {
            base.AddAccessRule(rule);
            Modified = true;
        }

        public void RemoveAccessRuleSpecific(ActiveDirectoryAccessRule rule)
        {
            base.RemoveAccessRuleSpecific(rule);
            Modified = true;
        }

        public override Type AccessRightType { get { return typeof(ActiveDirectoryRights); } }
        public override Type AccessRuleType { get { return typeof(ActiveDirectoryAccessRule); } }
        public override Type AuditRuleType { get { return typeof(ObjectAuditRule); } }

        public override AccessRule AccessRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited,
            InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AccessControlType type)
        {
            return AccessRuleFactory(identityReference, accessMask, isInherited, inheritanceFlags, propagationFlags, type, Guid.Empty, Guid.Empty);
        }

        public override AccessRule AccessRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited,
            InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AccessControlType type, Guid objectType, Guid inheritedObjectType)
        {
            // This stub returns a private ObjectAccessRule subclass. The library's
            // ActiveDirectorySecurity returns an ActiveDirectoryAccessRule here.
            return new ObjectAccessRuleImpl(identityReference, accessMask, isInherited, inheritanceFlags, propagationFlags, objectType, inheritedObjectType, type);
        }

        public override AuditRule AuditRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited,
            InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AuditFlags flags)
        {
            // This stub throws for every audit rule. The library builds an
            // ActiveDirectoryAuditRule, and its AuditRuleType above is ActiveDirectoryAuditRule,
            // not ObjectAuditRule.
            throw new NotSupportedException();
        }

        class ObjectAccessRuleImpl : ObjectAccessRule
        {
            public ObjectAccessRuleImpl(IdentityReference i, int m, bool inh, InheritanceFlags f, PropagationFlags p, Guid o, Guid io, AccessControlType t)
                : base(i, m, inh, f, p, o, io, t)
            {
            }
        }
    }

    // IADsSecurityDescriptor: DACL を IADsAccessControlEntry の並びとして扱い、書き戻しで2進形式に戻す
    internal class SecurityDescriptor : ActiveDs.IADsSecurityDescriptor
    {
        readonly LdapServer server;
        readonly RawSecurityDescriptor raw;
        object dacl;

        public SecurityDescriptor(LdapServer server, byte[] binary)
        {
            this.server = server;
            raw = new RawSecurityDescriptor(binary, 0);
        }

        public object DiscretionaryAcl
        {
            get
            {
                if (dacl == null) dacl = new AccessControlList(server, raw.DiscretionaryAcl);
                return dacl;
            }
            set { dacl = value; }
        }

        public byte[] GetBinary()
        {
            AccessControlList l = dacl as AccessControlList;
            if (l != null) raw.DiscretionaryAcl = l.ToRawAcl(server);
            byte[] b = new byte[raw.BinaryLength];
            raw.GetBinaryForm(b, 0);
            return b;
        }
    }

    internal class AccessControlList : ActiveDs.IADsAccessControlList
    {
        readonly List<ActiveDs.IADsAccessControlEntry> aces = new List<ActiveDs.IADsAccessControlEntry>();

        public AccessControlList(LdapServer server, RawAcl acl)
        {
            if (acl == null) return;
            foreach (GenericAce a in acl)
            {
                KnownAce k = a as KnownAce;
                if (k == null) continue;
                Ace e = new Ace();
                e.Sid = k.SecurityIdentifier;
                e.AccessMask = k.AccessMask;
                e.AceType = (int)k.AceType;
                e.AceFlags = (int)k.AceFlags;
                e.Trustee = e.OriginalTrustee = server.SidToName(k.SecurityIdentifier);
                ObjectAce o = k as ObjectAce;
                if (o != null)
                {
                    e.Flags = o.ObjectAceFlags;
                    e.InheritedObjectType = o.InheritedObjectAceType;
                    if ((o.ObjectAceFlags & ObjectAceFlags.ObjectAceTypePresent) != 0)
                        e.ObjectType = o.ObjectAceType.ToString("B").ToUpperInvariant();
                }
                aces.Add(e);
            }
        }

        public void AddAce(object ace)
        {
            aces.Add((ActiveDs.IADsAccessControlEntry)ace);
        }

        public IEnumerator GetEnumerator()
        {
            return aces.GetEnumerator();
        }

        public RawAcl ToRawAcl(LdapServer server)
        {
            RawAcl acl = new RawAcl(GenericAcl.AclRevisionDS, aces.Count);
            foreach (ActiveDs.IADsAccessControlEntry e in aces)
            {
                Ace known = e as Ace;
                SecurityIdentifier sid = known != null && known.Trustee == known.OriginalTrustee ? known.Sid : server.NameToSid(e.Trustee);
                AceQualifier q = e.AceType == 1 || e.AceType == 6 ? AceQualifier.AccessDenied : AceQualifier.AccessAllowed;
                GenericAce g;
                if (e.AceType == 5 || e.AceType == 6)
                {
                    ObjectAceFlags f = known != null ? known.Flags : ObjectAceFlags.None;
                    Guid ot = e.ObjectType == null ? Guid.Empty : new Guid(e.ObjectType);
                    if (e.ObjectType != null) f |= ObjectAceFlags.ObjectAceTypePresent;
                    g = new ObjectAce((AceFlags)e.AceFlags, q, e.AccessMask, sid, f, ot,
                        known != null ? known.InheritedObjectType : Guid.Empty, false, null);
                }
                else
                {
                    g = new CommonAce((AceFlags)e.AceFlags, q, e.AccessMask, sid, false, null);
                }
                acl.InsertAce(acl.Count, g);
            }
            return acl;
        }
    }

    internal class Ace : ActiveDs.AccessControlEntry
    {
        public SecurityIdentifier Sid;
        public string OriginalTrustee;
        public ObjectAceFlags Flags;
        public Guid InheritedObjectType;

        public int AccessMask { get; set; }
        public int AceType { get; set; }
        public int AceFlags { get; set; }
        public string ObjectType { get; set; }
        public string Trustee { get; set; }
    }
}
