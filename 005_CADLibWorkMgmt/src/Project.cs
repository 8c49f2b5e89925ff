using System;
using Dependency;
using FLib;

namespace CADLibWorkMgmt {
	/// <summary>
	/// A project: the top of a tree of works.
	/// </summary>
	public class Project {
		public readonly idProject idProject;
		public readonly Independent<Str> Caption;

		public Project(idProject idProject, Str caption) {
			this.idProject = idProject;
			Caption = new Independent<Str>(caption);
		}
	}

	/// <summary>
	/// A custom column of a project.
	/// </summary>
	public class CustomAttribute {
		public idCustomAttribute idAttr;
		public string SysName;
		public Guid UID;
		public eCustomAttributeDataType DataType;
		public string Caption;
		public int ColumnOrder;
	}

	/// <summary>
	/// A library object attached to a work.
	/// </summary>
	public class LinkedObjectInfo {
		public int Id;
		public string Name;
		public string SysCategoryGroup;
	}
}
