using System.Diagnostics;
using FLib;

namespace SyleVik
{
	/// <summary>
	/// Хост сервера
	/// </summary>
	public struct DbServerHost
	{
		/// <summary>
		/// The host is held as a Str, so equality, hashing and text output all pass straight
		/// through to that value.
		/// </summary>
		private readonly Str value;

		/// <summary>
		/// Обязательный кастомный конструктор
		/// </summary>
		/// <param name="val">Значение для создания экземпляра</param>
		[DebuggerHidden]
		public DbServerHost(Str val)
		{
			this.value = val;
		}
		/// <summary>
		/// Обязательный кастомный метод
		/// </summary>
		/// <returns>Строковое представление значения</returns>
		[DebuggerHidden]
		public override string ToString()
		{
			return value.ToString();
		}
		/// <summary>
		/// Обязательный кастомный метод
		/// </summary>
		/// <returns>Хэш-код значения</returns>
		[DebuggerHidden]
		public override int GetHashCode()
		{
			return value.GetHashCode();
		}
		/// <summary>
		/// Обязательный кастомный метод
		/// </summary>
		/// <param name="obj">Объект для сравнения</param>
		/// <returns>Истина, если представлены одни и те же значения</returns>
		[DebuggerHidden]
		public override bool Equals(object obj)
		{
			// The exact type check stops a DbName or other wrapper that holds the same Str from
			// being counted as equal to this host.
			return obj != null && this.GetType() == obj.GetType() && this.value == ((DbServerHost)obj).value;
		}
		/// <summary>
		/// Строковое значение
		/// </summary>
		[DebuggerHidden]
		public Str Value
		{
			get
			{
				return this.value;
			}
		}
		/// <summary>
		/// Обязательный статический метод
		/// </summary>
		/// <param name="val">Обертка для значения</param>
		/// <returns>Значение</returns>
		[DebuggerHidden]
		public static Str Val(DbServerHost val)
		{
			return val.Value;
		}
		/// <summary>
		/// Обязательный кастомный статический метод
		/// </summary>
		/// <param name="a">Левый операнд</param>
		/// <param name="b">Правый операнд</param>
		/// <returns>Истина, если представлены одни и те же значения</returns>
		[DebuggerHidden]
		public static bool operator ==(DbServerHost a, DbServerHost b)
		{
			return a.value == b.value;
		}
		/// <summary>
		/// Обязательный кастомный статический метод
		/// </summary>
		/// <param name="a">Левый операнд</param>
		/// <param name="b">Правый операнд</param>
		/// <returns>Истина, если представлены разные значения</returns>
		[DebuggerHidden]
		public static bool operator !=(DbServerHost a, DbServerHost b)
		{
			return a.value != b.value;
		}
		/// <summary>
		/// Обязательный неявный статический конвертор значения в строку
		/// </summary>
		/// <param name="val">Значение</param>
		/// <returns>Строка</returns>
		[DebuggerHidden]
		public static implicit operator Str(DbServerHost val)
		{
			return val.Value;
		}
		/// <summary>
		/// Обязательный явный статический конвертор строки в DbServerHost
		/// </summary>
		/// <param name="val">Строка</param>
		/// <returns>DbServerHost</returns>
		[DebuggerHidden]
		public static explicit operator DbServerHost(Str val)
		{
			return new DbServerHost(val);
		}
	}

	/// <summary>
	/// Наименование сервера
	/// </summary>
	public struct DbName
	{
		/// <summary>
		/// The database name is held as a Str. Its comparison, hashing and text all come from that
		/// value.
		/// </summary>
		private readonly Str value;

		/// <summary>
		/// Обязательный кастомный конструктор
		/// </summary>
		/// <param name="val">Значение для создания экземпляра</param>
		[DebuggerHidden]
		public DbName(Str val)
		{
			this.value = val;
		}
		/// <summary>
		/// Обязательный кастомный метод
		/// </summary>
		/// <returns>Строковое представление значения</returns>
		[DebuggerHidden]
		public override string ToString()
		{
			return value.ToString();
		}
		/// <summary>
		/// Обязательный кастомный метод
		/// </summary>
		/// <returns>Хэш-код значения</returns>
		[DebuggerHidden]
		public override int GetHashCode()
		{
			return value.GetHashCode();
		}
		/// <summary>
		/// Обязательный кастомный метод
		/// </summary>
		/// <param name="obj">Объект для сравнения</param>
		/// <returns>Истина, если представлены одни и те же значения</returns>
		[DebuggerHidden]
		public override bool Equals(object obj)
		{
			// The exact type check keeps a DbName from being equal to a host, user or password
			// that holds the same text.
			return obj != null && this.GetType() == obj.GetType() && this.value == ((DbName)obj).value;
		}
		/// <summary>
		/// Строковое значение
		/// </summary>
		[DebuggerHidden]
		public Str Value
		{
			get
			{
				return this.value;
			}
		}
		/// <summary>
		/// Обязательный статический метод
		/// </summary>
		/// <param name="val">Обертка для значения</param>
		/// <returns>Значение</returns>
		[DebuggerHidden]
		public static Str Val(DbName val)
		{
			return val.Value;
		}
		/// <summary>
		/// Обязательный кастомный статический метод
		/// </summary>
		/// <param name="a">Левый операнд</param>
		/// <param name="b">Правый операнд</param>
		/// <returns>Истина, если представлены одни и те же значения</returns>
		[DebuggerHidden]
		public static bool operator ==(DbName a, DbName b)
		{
			return a.value == b.value;
		}
		/// <summary>
		/// Обязательный кастомный статический метод
		/// </summary>
		/// <param name="a">Левый операнд</param>
		/// <param name="b">Правый операнд</param>
		/// <returns>Истина, если представлены разные значения</returns>
		[DebuggerHidden]
		public static bool operator !=(DbName a, DbName b)
		{
			return a.value != b.value;
		}
		/// <summary>
		/// Обязательный неявный статический конвертор значения в строку
		/// </summary>
		/// <param name="val">Значение</param>
		/// <returns>Строка</returns>
		[DebuggerHidden]
		public static implicit operator Str(DbName val)
		{
			return val.Value;
		}
		/// <summary>
		/// Обязательный явный статический конвертор строки в DbName
		/// </summary>
		/// <param name="val">Строка</param>
		/// <returns>DbName</returns>
		[DebuggerHidden]
		public static explicit operator DbName(Str val)
		{
			return new DbName(val);
		}
	}

	/// <summary>
	/// Имя пользователя
	/// </summary>
	public struct DbUser
	{
		/// <summary>
		/// The user name is held as a Str. Equality and hashing pass straight through to it.
		/// </summary>
		private readonly Str value;

		/// <summary>
		/// Обязательный кастомный конструктор
		/// </summary>
		/// <param name="val">Значение для создания экземпляра</param>
		[DebuggerHidden]
		public DbUser(Str val)
		{
			this.value = val;
		}
		/// <summary>
		/// Обязательный кастомный метод
		/// </summary>
		/// <returns>Строковое представление значения</returns>
		[DebuggerHidden]
		public override string ToString()
		{
			return value.ToString();
		}
		/// <summary>
		/// Обязательный кастомный метод
		/// </summary>
		/// <returns>Хэш-код значения</returns>
		[DebuggerHidden]
		public override int GetHashCode()
		{
			return value.GetHashCode();
		}
		/// <summary>
		/// Обязательный кастомный метод
		/// </summary>
		/// <param name="obj">Объект для сравнения</param>
		/// <returns>Истина, если представлены одни и те же значения</returns>
		[DebuggerHidden]
		public override bool Equals(object obj)
		{
			// The exact type check stops a DbUser from being equal to another wrapper that holds
			// the same text.
			return obj != null && this.GetType() == obj.GetType() && this.value == ((DbUser)obj).value;
		}
		/// <summary>
		/// Строковое значение
		/// </summary>
		[DebuggerHidden]
		public Str Value
		{
			get
			{
				return this.value;
			}
		}
		/// <summary>
		/// Обязательный статический метод
		/// </summary>
		/// <param name="val">Обертка для значения</param>
		/// <returns>Значение</returns>
		[DebuggerHidden]
		public static Str Val(DbUser val)
		{
			return val.Value;
		}
		/// <summary>
		/// Обязательный кастомный статический метод
		/// </summary>
		/// <param name="a">Левый операнд</param>
		/// <param name="b">Правый операнд</param>
		/// <returns>Истина, если представлены одни и те же значения</returns>
		[DebuggerHidden]
		public static bool operator ==(DbUser a, DbUser b)
		{
			return a.value == b.value;
		}
		/// <summary>
		/// Обязательный кастомный статический метод
		/// </summary>
		/// <param name="a">Левый операнд</param>
		/// <param name="b">Правый операнд</param>
		/// <returns>Истина, если представлены разные значения</returns>
		[DebuggerHidden]
		public static bool operator !=(DbUser a, DbUser b)
		{
			return a.value != b.value;
		}
		/// <summary>
		/// Обязательный неявный статический конвертор значения в строку
		/// </summary>
		/// <param name="val">Значение</param>
		/// <returns>Строка</returns>
		[DebuggerHidden]
		public static implicit operator Str(DbUser val)
		{
			return val.Value;
		}
		/// <summary>
		/// Обязательный явный статический конвертор строки в DbUser
		/// </summary>
		/// <param name="val">Строка</param>
		/// <returns>DbUser</returns>
		[DebuggerHidden]
		public static explicit operator DbUser(Str val)
		{
			return new DbUser(val);
		}
	}

	/// <summary>
	/// Пароль пользователя
	/// </summary>
	public struct DbPassword
	{
		/// <summary>
		/// The password is held as a Str. ToString returns it as is, so anything that prints or
		/// formats this value shows the password text.
		/// </summary>
		private readonly Str value;

		/// <summary>
		/// Обязательный кастомный конструктор
		/// </summary>
		/// <param name="val">Значение для создания экземпляра</param>
		[DebuggerHidden]
		public DbPassword(Str val)
		{
			this.value = val;
		}
		/// <summary>
		/// Обязательный кастомный метод
		/// </summary>
		/// <returns>Строковое представление значения</returns>
		[DebuggerHidden]
		public override string ToString()
		{
			return value.ToString();
		}
		/// <summary>
		/// Обязательный кастомный метод
		/// </summary>
		/// <returns>Хэш-код значения</returns>
		[DebuggerHidden]
		public override int GetHashCode()
		{
			return value.GetHashCode();
		}
		/// <summary>
		/// Обязательный кастомный метод
		/// </summary>
		/// <param name="obj">Объект для сравнения</param>
		/// <returns>Истина, если представлены одни и те же значения</returns>
		[DebuggerHidden]
		public override bool Equals(object obj)
		{
			// The exact type check stops a DbPassword from being equal to a DbUser or other
			// wrapper that holds the same text.
			return obj != null && this.GetType() == obj.GetType() && this.value == ((DbPassword)obj).value;
		}
		/// <summary>
		/// Строковое значение
		/// </summary>
		[DebuggerHidden]
		public Str Value
		{
			get
			{
				return this.value;
			}
		}
		/// <summary>
		/// Обязательный статический метод
		/// </summary>
		/// <param name="val">Обертка для значения</param>
		/// <returns>Значение</returns>
		[DebuggerHidden]
		public static Str Val(DbPassword val)
		{
			return val.Value;
		}
		/// <summary>
		/// Обязательный кастомный статический метод
		/// </summary>
		/// <param name="a">Левый операнд</param>
		/// <param name="b">Правый операнд</param>
		/// <returns>Истина, если представлены одни и те же значения</returns>
		[DebuggerHidden]
		public static bool operator ==(DbPassword a, DbPassword b)
		{
			return a.value == b.value;
		}
		/// <summary>
		/// Обязательный кастомный статический метод
		/// </summary>
		/// <param name="a">Левый операнд</param>
		/// <param name="b">Правый операнд</param>
		/// <returns>Истина, если представлены разные значения</returns>
		[DebuggerHidden]
		public static bool operator !=(DbPassword a, DbPassword b)
		{
			return a.value != b.value;
		}
		/// <summary>
		/// Обязательный неявный статический конвертор значения в строку
		/// </summary>
		/// <param name="val">Значение</param>
		/// <returns>Строка</returns>
		[DebuggerHidden]
		public static implicit operator Str(DbPassword val)
		{
			return val.Value;
		}
		/// <summary>
		/// Обязательный явный статический конвертор строки в DbPassword
		/// </summary>
		/// <param name="val">Строка</param>
		/// <returns>DbPassword</returns>
		[DebuggerHidden]
		public static explicit operator DbPassword(Str val)
		{
			return new DbPassword(val);
		}
	}

	/// <summary>
	/// Порт сервера
	/// </summary>
	public struct DbServerPort
	{
		/// <summary>
		/// Нулевой порт
		/// </summary>
		public static readonly DbServerPort Zero = new DbServerPort(0);

		/// <summary>
		/// No range check is made, so any int is accepted as a port, including 0 and negative
		/// numbers. A default DbServerPort holds 0 and is equal to Zero.
		/// </summary>
		private readonly int value;

		/// <summary>
		/// Обязательный кастомный конструктор
		/// </summary>
		/// <param name="val">Значение для создания экземпляра</param>
		[DebuggerHidden]
		public DbServerPort(int val)
		{
			this.value = val;
		}
		/// <summary>
		/// Обязательный кастомный метод
		/// </summary>
		/// <returns>Строковое представление значения</returns>
		[DebuggerHidden]
		public override string ToString()
		{
			return value.ToString();
		}
		/// <summary>
		/// Обязательный кастомный метод
		/// </summary>
		/// <returns>Хэш-код значения</returns>
		[DebuggerHidden]
		public override int GetHashCode()
		{
			return value.GetHashCode();
		}
		/// <summary>
		/// Обязательный кастомный метод
		/// </summary>
		/// <param name="obj">Объект для сравнения</param>
		/// <returns>Истина, если представлены одни и те же значения</returns>
		[DebuggerHidden]
		public override bool Equals(object obj)
		{
			// The exact type check means a boxed int with the same number is not equal to this
			// port.
			return obj != null && this.GetType() == obj.GetType() && this.value == ((DbServerPort)obj).value;
		}
		/// <summary>
		/// Числовое значение
		/// </summary>
		[DebuggerHidden]
		public int Value
		{
			get
			{
				return this.value;
			}
		}
		/// <summary>
		/// Обязательный статический метод
		/// </summary>
		/// <param name="val">Обертка для значения</param>
		/// <returns>Значение</returns>
		[DebuggerHidden]
		public static int Val(DbServerPort val)
		{
			return val.Value;
		}
		/// <summary>
		/// Обязательный кастомный статический метод
		/// </summary>
		/// <param name="a">Левый операнд</param>
		/// <param name="b">Правый операнд</param>
		/// <returns>Истина, если представлены одни и те же значения</returns>
		[DebuggerHidden]
		public static bool operator ==(DbServerPort a, DbServerPort b)
		{
			return a.value == b.value;
		}
		/// <summary>
		/// Обязательный кастомный статический метод
		/// </summary>
		/// <param name="a">Левый операнд</param>
		/// <param name="b">Правый операнд</param>
		/// <returns>Истина, если представлены разные значения</returns>
		[DebuggerHidden]
		public static bool operator !=(DbServerPort a, DbServerPort b)
		{
			return a.value != b.value;
		}
		/// <summary>
		/// Обязательный неявный статический конвертор значения в число
		/// </summary>
		/// <param name="val">Значение</param>
		/// <returns>Число</returns>
		[DebuggerHidden]
		public static implicit operator int(DbServerPort val)
		{
			return val.Value;
		}
		/// <summary>
		/// Обязательный явный статический конвертор числа в DbServerPort
		/// </summary>
		/// <param name="val">Число</param>
		/// <returns>DbServerPort</returns>
		[DebuggerHidden]
		public static explicit operator DbServerPort(int val)
		{
			return new DbServerPort(val);
		}
	}
}
