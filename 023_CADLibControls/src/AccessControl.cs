using System;
using System.Collections.Generic;
using System.Linq;
using FLib;

namespace CADLib.AccessControl
{
	/// <summary>
	/// A user or group that can be given access and assigned to works.
	/// </summary>
	public interface IAccessSubject
	{
		int Id { get; }
		string Caption { get; }
	}

	/// <summary>
	/// A user of the library (a row of SysUsers).
	/// </summary>
	public class User : IAccessSubject
	{
		public int Id { get; set; }
		public string Caption { get; set; }
		public Str Alias { get; set; }
	}
}

namespace CADLibControls
{
	using CADLib.AccessControl;

	/// <summary>
	/// The users known to the program; the host fills them and every reload raises Reloaded.
	/// </summary>
	public class AccessControlModel
	{
		public IList<User> Users { get; private set; } = new List<User>();
		public event Action Reloaded;

		public void Reload(IEnumerable<User> users)
		{
			Users = users.ToList();
			Reloaded?.Invoke();
		}
	}

	public static class Global
	{
		public static readonly AccessControlModel AccessControlModel = new AccessControlModel();
	}
}
