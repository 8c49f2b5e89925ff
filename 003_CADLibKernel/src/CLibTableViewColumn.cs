/*
 * Describes one column of the selected-objects table, with its parameter definition id, system
 * name, caption, type code, read-only and dependent flags, visibility and a free tag.
 */
namespace CADLibKernel
{
	/// <summary>
	/// Представляет колонку таблицы выбранных объектов
	/// </summary>
	public class CLibTableViewColumn
	{
		public int mIdParamDef;
		public string mStrSysName;
		public string mStrCaption;
		public int mnType;
		public bool mbReadOnly;
		public bool mbDependent;
		public bool mbIsVisible;
		public object mTag;

		public CLibTableViewColumn(int nId, string strName, string strCaption, int nType, bool bReadOnly, bool bDependent)
		{
			mIdParamDef = nId; mStrSysName = strName; mStrCaption = strCaption; mnType = nType; mbReadOnly = bReadOnly; mbDependent = bDependent;
			mbIsVisible = true;
			mTag = null;
		}

		/// <summary>
		/// Same as the other constructor, except that visibility is given instead of defaulting to
		/// true. mTag always starts null.
		/// </summary>
		public CLibTableViewColumn(int nId, string strName, string strCaption, int nType, bool bReadOnly, bool bDependent, bool bVisible)
		{
			mIdParamDef = nId; mStrSysName = strName; mStrCaption = strCaption; mnType = nType; mbReadOnly = bReadOnly; mbDependent = bDependent;
			mbIsVisible = bVisible;
			mTag = null;
		}
	}
}
