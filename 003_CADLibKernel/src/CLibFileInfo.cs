/*
 * Holds one library document's record: ids, file name, modification date, UID, icon, list index,
 * external-storage flag and URL. It is filled either by column position from a data record or from
 * dynamic row objects. CheckedFileName gives a name usable on disk, and LocalModifiedDate gives
 * the local-time date.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Resources;
using FLib;

using LightweightDataAccess;


namespace CADLibKernel
{
	/// <summary>
	/// Информация о документе в библиотеке
	/// </summary>
	[Serializable]
	public class CLibFileInfo
	{
		public int midFile;
		public int midFileType;
		public int midFileCategory;		// категория (основной, прочий и т.д.)
		public string mFileName;
		public DateTime mModifiedDate;
		public Guid mUID;
		public int midIcon;
		public int mnIndex;
		public bool isExternal; // относится ли файл к внешнему хранилищу
		public string url; // URL файла, если он хранится на общем ресурсе

		#region Конструкторы

		/// <summary>
		/// Starts with a fresh random UID and the current UTC time. isExternal stays false and url
		/// stays null by field default.
		/// </summary>
		public CLibFileInfo()
		{
			midFile = 0;
			midFileType = 0;
			midFileCategory = 0;
			mFileName = "";
			mModifiedDate = DateTime.UtcNow;
			mUID = Guid.NewGuid();
			midIcon = 0;
			mnIndex = 0;
		}

		/// <summary>
		/// Columns are read by ordinal 0 to 8, so the query must keep this order. Only date, icon
		/// and URL allow nulls, falling back to MinValue, 0 and null; other columns throw on
		/// DBNull.
		/// </summary>
		public CLibFileInfo(IDataRecord reader, int nIdx)
		{
			midFile = (int)reader[0];
			midFileType = (int)reader[1];
			midFileCategory = (int) reader[2];
			mFileName = (string)reader[3];
			mModifiedDate = reader.IsDBNull(4) ? DateTime.MinValue : reader.GetDateTime(4);
			mUID = reader.GetGuid(5);
			mnIndex = nIdx;
			midIcon = reader.IsDBNull(6) ? 0 : reader.GetInt32(6);
			isExternal = reader.GetBoolean(7);
			url = reader.IsDBNull(8) ? null : reader.GetString(8);
		}

		/// <summary>
		/// f supplies the file fields and fc the icon, with a null icon becoming 0. ft is not read.
		/// The stored external flag passes through dbc.DbBool before the cast.
		/// </summary>
		public CLibFileInfo(DbContext dbc, dynamic ft, dynamic f, dynamic fc, int nIdx)
		{
			midFile = f.idFile;
			midFileType = f.idFileType;
			midFileCategory = f.idFileCategory;		// категория (основной, прочий и т.д.)
			mFileName = f.FileName;
			mModifiedDate = (DateTime)(f.ModifiedDate ?? DateTime.MinValue);
			mUID = f.UID;
			mnIndex = nIdx;
			midIcon = (int) (fc.idIcon ?? 0);
			isExternal = (bool)dbc.DbBool(f.isExternal);
			url = f.URL;
		}

		#endregion

		public override string ToString()
		{
			return mFileName;
		}

		public string CheckedFileName
		{
			get
			{
				string name = mFileName;

				// Each invalid character becomes '_', so "a/b" gives "a_b". A null mFileName
				// throws here.
				if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
					Array.ForEach(Path.GetInvalidFileNameChars(), c => name = name.Replace(c, '_'));

				return name;
			}
		}
		
		/// <summary>
		/// Unspecified or UTC kinds are treated as UTC by ToLocalTime.
		/// </summary>
		public DateTime LocalModifiedDate { get { return mModifiedDate.ToLocalTime(); } }
	}
}
