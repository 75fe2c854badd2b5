/*
 * Gives a directory a protected ACL with full control, inherited by subfolders and files, for an
 * administrator account and one user account; any exception yields false.
 */
using System.Security.AccessControl;
using System.IO;

namespace ADW
{
	class ntAcl
	{
		public static bool sectacl(string DirName, string UserName, string AdministratorName)
		{
			try
			{
        return ReplaceDirectorySecurity(DirName, UserName, AdministratorName, FileSystemRights.FullControl, AccessControlType.Allow);
			}
			catch
			{
				return false;
			}
		}

    //フルコントロールの継承付与
    static bool ReplaceDirectorySecurity(string dirName, string Account, string AdministratorName, FileSystemRights Rights, AccessControlType ControlType)
    {
      try
      {
        DirectoryInfo dInfo = new DirectoryInfo(dirName);
        DirectorySecurity dSecurity = dInfo.GetAccessControl();

        // Blocks inheritance from the parent and drops the inherited rules, so only existing
        // explicit rules and the two added here remain.
        dSecurity.SetAccessRuleProtection(true, false);
        dSecurity.AddAccessRule(new FileSystemAccessRule(AdministratorName, Rights,
            InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, ControlType));
        dSecurity.AddAccessRule(new FileSystemAccessRule(Account, Rights,
            InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, ControlType));

        dInfo.SetAccessControl(dSecurity);
        return (true);
      }
      catch
      {
        return (false);
      }
    }
	}
}
