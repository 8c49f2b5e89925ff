// Stands in for System.DirectoryServices.AccountManagement of the .NET Framework (Active Directory
// users and groups), which Mono does not ship. Without it the kernel's class cannot be reflected
// on (its AD group sync names these types), so every dynamic call on CADLibraryBase fails. No
// domain can be reached here: a domain context fails as the real one does without a domain
// controller.
using System.Collections.Generic;
using System.Reflection;
using System.Security.Principal;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.DirectoryServices.AccountManagement
{
	public enum ContextType { Domain }

	public enum IdentityType { Sid, Guid }

	public class PrincipalServerDownException : Exception
	{
		public PrincipalServerDownException(string message) : base(message) { }
	}

	public class PrincipalContext : IDisposable
	{
		public PrincipalContext(ContextType contextType, string name = null)
		{
			throw new PrincipalServerDownException("The server could not be contacted: " + name);
		}

		public void Dispose() { }
	}

	public abstract class Principal : IDisposable
	{
		public SecurityIdentifier Sid { get; protected set; }
		public string Name { get; set; }
		public Guid? Guid { get; protected set; }
		public void Dispose() { }
	}

	public class UserPrincipal : Principal
	{
		public static UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue) => null;
	}

	public class GroupPrincipal : Principal
	{
		public static GroupPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue) => null;
		public PrincipalCollection Members { get; } = new PrincipalCollection();
	}

	public class PrincipalCollection : IEnumerable<Principal>
	{
		readonly List<Principal> mPrincipals = new List<Principal>();
		public IEnumerator<Principal> GetEnumerator() => mPrincipals.GetEnumerator();
		Collections.IEnumerator Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
