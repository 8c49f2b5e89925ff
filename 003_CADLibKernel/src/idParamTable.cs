namespace CADLibKernel
{
    /// <summary>Системный тип "Идентификатор таблицы с значениями параметра объекта"</summary>
    public struct idParamTable
    {
        /// <summary>Значение типа System.Int32</summary>
        private readonly int value;
        /// <summary>Конструктор. Если значение менее заданного типом, то генерируется исключение.</summary>
        /// <param name="val">Значение типа System.Int32</param>
        [System.Diagnostics.DebuggerHidden]
        public idParamTable(int val)
        {
            // Only positive ids are valid; zero or a negative value throws. default(idParamTable)
            // bypasses this check and still holds zero.
            if (val <= 0) throw new System.ArgumentException("Non-positive idParamTable");
            // The explicit cast from int goes through this constructor, so an invalid table number
            // fails at the point of conversion.
            this.value = val;
        }
        /// <summary>Минимальное выделяемое значение типа</summary>
        public static readonly idParamTable MinValue = new idParamTable(1);

        #region base methods
        /// <summary>Возвращает строку, отображающую значение.</summary>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString() => this.value.ToString();
        /// <summary>Возвращает хэш-код.</summary>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode() => this.value.GetHashCode();

        /// <summary>Сверяет с заданным объектом.</summary>
        /// <param name="obj">Объект для сверки.</param>
        /// <returns>Результат сверки.</returns>
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object obj) => obj != null && this.GetType() == obj.GetType() && this.value == ((idParamTable)obj).value;
        #endregion base methods
        #region properties
        /// <summary>Значение типа System.Int32</summary>
        [System.Diagnostics.DebuggerHidden]
        public int Value => this.value;
        /// <summary>Возвращает значение, хранимое в структуре</summary>
        [System.Diagnostics.DebuggerHidden]
        public static int Val(idParamTable val) => val.Value;
        #endregion properties
        #region operators
        /// <summary>Сравнивает равенство значений структур.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static bool operator ==(idParamTable a, idParamTable b) => a.value == b.value;
        /// <summary>Сравнивает неравенство значений структур.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static bool operator !=(idParamTable a, idParamTable b) => a.value != b.value;
        /// <summary>Неявное преобразование значения к типу System.Int32.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static implicit operator int(idParamTable val) => val.Value;
        /// <summary>Явное преобразование значения к типу idParamTable.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static explicit operator idParamTable(int val) => new idParamTable(val);
        #endregion operators
    }
}
