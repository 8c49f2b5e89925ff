/*
 * Gives the work-management custom column dialog one Control per dialog element, each a set of
 * delegate slots plus its own data-type list table. The Control fields are readonly, so the holder
 * objects never change. Their invoke delegates start out null and are assigned later by whatever
 * binds the dialog, and are called through the same holders. Rows of the list table expose only
 * their name as a column, so id stays inside the row.
 */
using System;
using CoSql.Runtime;

namespace CADLibWorkMgmt
{
	/// <summary>
	/// Bindings of the work-management custom column dialog (CoSql generated in the program; its
	/// source is lost): per control, the functions the program supplies.
	/// </summary>
	public class CADLibWorks
	{
		/// <summary>
		/// One assignable delegate slot. Invoking it before invoke is assigned throws a
		/// NullReferenceException.
		/// </summary>
		public class Function<TDelegate>
		{
			public TDelegate invoke;
		}

		public class Control
		{
			/// <summary>
			/// IntBool comes from CoSql.Runtime and is returned here as it stands.
			/// </summary>
			public readonly Function<Func<IntBool>> enabled = new Function<Func<IntBool>>();
			public readonly Function<Func<string>> text = new Function<Func<string>>();
			public readonly Function<Action<string>> set_text = new Function<Action<string>>();
			public readonly Function<Func<object, string>> item_text = new Function<Func<object, string>>();
			public readonly Function<Action<object>> locate = new Function<Action<object>>();
			public readonly Function<Action> action = new Function<Action>();
			/// <summary>
			/// Each Control instance makes its own table, so eleven separate tables exist, all
			/// named workmgmtcustomattributedatatype/list.
			/// </summary>
			public readonly ui.SCHEMA__workmgmtcustomattributedatatype.ROW__list.TABLE list = new ui.SCHEMA__workmgmtcustomattributedatatype.ROW__list.TABLE();
		}

		/// <summary>
		/// Eleven Control fields, created with the outer object. Only their references are fixed;
		/// the delegates inside them can still be set.
		/// </summary>
		public readonly Control __ui__workmgmtcustomattributedatatype = new Control(), __ui__workmgmtaddattribute = new Control(),
			__ui__workmgmtcustomattribute = new Control(), __ui__workmgmtcustomattributecaption = new Control(),
			__ui__workmgmtcustomattributesysname = new Control(), __ui__workmgmtcustomattributeaccept = new Control(),
			__ui__workmgmteditcolumn = new Control(), __ui__workmgmtdeletecolumnmenu = new Control(), __ui__workmgmtdeletecolumn = new Control(),
			__ui__workmgmtmovecolumnleft = new Control(), __ui__workmgmtmovecolumnright = new Control();

		public class ui
		{
			public class SCHEMA__workmgmtcustomattributedatatype
			{
				/// <summary>
				/// A data type a custom column can have.
				/// </summary>
				public class ROW__list
				{
					public int id;
					public string name;

					public class TABLE : MemoryTable<ROW__list>
					{
						public readonly TableColumn<ROW__list>[] columns = { new TableColumn<ROW__list>("@name") { GetValue = row => row.name } };

						/// <summary>
						/// The base class gets the schema name and the table name as separate
						/// strings.
						/// </summary>
						public TABLE() : base("workmgmtcustomattributedatatype", "list")
						{
						}

						/// <summary>
						/// The separator is ignored because there is only one column to join.
						/// </summary>
						public override string ColumnNames(string separator)
						{
							return "name";
						}
					}
				}
			}
		}
	}
}
