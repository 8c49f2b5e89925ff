using System;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;

namespace SylaLia.IO
{
	/// <summary>
	/// Поток для записи в файл таблица с заголовком, в котором содержится описание данных таблицы
	/// Предназначен для передачи табличных данных в процессе импорта\экспорта
	/// </summary>
	public class TableStream : IDisposable
	{
		protected FileStream mfStream;
		protected GZipStream mStream;

		public TableStream(string path, FileMode mode, FileAccess access, CompressionMode compressionMode)
		{
			mfStream = new FileStream(path, mode, access);
			// leaveOpen is true, so disposing the GZip stream leaves the file open. Close disposes
			// the GZip stream first so its remaining compressed data is written before the file
			// closes.
			mStream = new GZipStream(mfStream, compressionMode, true);
		}

		public bool Eof
		{
			get
			{
				return mfStream.Position == mfStream.Length;
			}
		}

		public virtual void Close()
		{
			if (mStream != null)
			{
				mStream.Close();
				mStream.Dispose();
				mStream = null;
			}
			if (mfStream != null)
			{
				mfStream.Close();
				mfStream.Dispose();
				mfStream = null;
			}
		}

		public void Dispose()
		{
			Close();
		}

	}
}
