/*
 * Carries one catalog object's row: ids, status, user, modification time, name and UID, filled
 * either from arguments or from a data record read by column position. Identity is the object id
 * alone: Equals, both operators and GetHashCode all use idObject, so two instances with the same
 * id but different names are equal. Status codes 1 to 3 map to localized names, and any other code
 * maps to an empty string.
 */
using Common;
using System;
using System.Resources;

namespace CADLibKernel
{
	[Serializable]
	public class CLibObjectInfo
	{
		public int idObject;
		public int idParentObject;
		public int idObjectCategory;
		public int idSysStatus; // 0 - пустое, 1 - общий, 2 - открытый, 3 - пользовательский
		public int idSysUser;
		public DateTime modifiedDate;

		public string mName;
		[Common.LocalizedDisplayName("IMYA", "Имя объекта")]
		public string Name {get { return mName; } set { mName = value; } }


		public string StatusName { get { return StatusToString(idSysStatus); } }


		public static string StatusToString(int nIDSysStatus)
		{
			switch ( nIDSysStatus )
			{
				case 1: return Lang.Get("OBSCHII", "Общий");
				case 2: return Lang.Get("OTKRYTYI", "Открытый");
				case 3: return Lang.Get("POLZOVATELSKII", "Пользовательский");
				default: return "";
			}
		}
		public CLibObjectInfo(string strName)
		{
			mName = strName;
			idObject = 0;
			idParentObject = 0;
			idObjectCategory = 0;
			idSysStatus = 0;
			idSysUser = 0;
			nIndex = 0;
			modifiedDate = DateTime.UtcNow;
		}

		/// <summary>
		/// UID and nIndex keep their default values here.
		/// </summary>
		public CLibObjectInfo(string strName, int nObject, int nParentObject, int nObjectCategory, int nSysStatus, int nSysUser, DateTime modified)
		{
			mName = strName;
			idObject = nObject;
			idParentObject = nParentObject;
			idObjectCategory = nObjectCategory;
			idSysStatus = nSysStatus;
			idSysUser = nSysUser;
			modifiedDate = modified;
		}

		/// <summary>
		/// Copies UID as well, which Clone does not do; nIndex starts at zero.
		/// </summary>
		public CLibObjectInfo(CLibObjectInfo sour)
		{
			mName = sour.mName;
			idObject = sour.idObject;
			UID = sour.UID;
			idParentObject	= sour.idParentObject;
			idObjectCategory = sour.idObjectCategory;
			idSysStatus		= sour.idSysStatus;
			idSysUser		= sour.idSysUser;
			modifiedDate	= sour.modifiedDate;
		}

		public CLibObjectInfo(System.Data.IDataRecord reader) : this(reader, 0) { }

		public CLibObjectInfo(System.Data.IDataRecord reader, int idx)
		{
			// Column 0 must hold the object id; ReloadData reads columns 1 to 6 and, when it
			// exists, column 8.
			idObject = reader.GetInt32(0);
			ReloadData(reader);
			nIndex = idx;
		}

		public int nIndex;    // Для внутреннего использевания в Datagrid ( индексы строк )


		public bool IsRoot
		{
			// A parent id of zero or below marks a root, and this includes a null parent column,
			// which is loaded as 0.
			get { return idParentObject <= 0; }
		}
		/// <summary>
		/// UID объекта
		/// </summary>
		public Guid UID;


		public override int GetHashCode()
		{
			return idObject;
		}
		public override bool Equals(object obj)
		{
			var castedObj = obj as CLibObjectInfo;
			if (castedObj != null)
				return this == castedObj;
			else
				return base.Equals(obj);
		}
		public static bool operator ==(CLibObjectInfo obj1,CLibObjectInfo obj2)
		{
			// Null equals only null; two non-null instances are compared by id.
			if (ReferenceEquals(obj1, null) || ReferenceEquals(obj2, null))
				return ReferenceEquals(obj1, obj2);

			return obj1.idObject == obj2.idObject;
		}
		public static bool operator !=(CLibObjectInfo obj1,CLibObjectInfo obj2)
		{
			if (ReferenceEquals(obj1, null) || ReferenceEquals(obj2, null))
				return !ReferenceEquals(obj1, obj2);

			return obj1.idObject != obj2.idObject;
		}

		public void ReloadData(System.Data.IDataRecord reader)
		{
			// Nullable columns load as 0 when DBNull, while category and name in columns 2 and 3
			// are read without a null check.
			if (reader.IsDBNull(1))
				idParentObject = 0;
			else
				idParentObject = (int) reader.GetInt32(1);
			idObjectCategory = (int)reader.GetInt32(2);
			mName			 = (string)reader.GetString(3);
			if ( reader.IsDBNull(4) )
				idSysStatus = 0;
			else
				idSysStatus = (int)reader.GetInt32(4);
			if ( reader.IsDBNull(5) )
				idSysUser = 0;
			else
				idSysUser = (int)reader.GetInt32(5);
			// A null date is replaced by UnassignedModifiedDate's value.
			if (reader.IsDBNull(6))
				modifiedDate = UnassignedModifiedDate.Value;
			else
				modifiedDate = (DateTime)reader.GetDateTime(6);
			// UID is read only when the record has more than 8 columns, and column 7 is never
			// read; with fewer columns UID keeps its previous value.
			if ( reader.FieldCount > 8 )
			{
				if ( reader.IsDBNull(8) )
					UID = Guid.Empty;
				else
					UID = reader.GetGuid(8);
			}
		}

		public override string ToString()
		{
			return mName;
		}
		public CLibObjectInfo Clone()
		{
			return new CLibObjectInfo(Name, idObject, idParentObject, idObjectCategory, idSysStatus, idSysUser, modifiedDate);
		}

		public DateTime LocalModifiedDate
		{
			// Converts with ToLocalTime, and the single-name constructor stores UtcNow in
			// modifiedDate.
			get { return this.modifiedDate.ToLocalTime(); }
		}
	}
}
