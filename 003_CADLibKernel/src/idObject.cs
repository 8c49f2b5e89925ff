namespace CADLibKernel
{
    /// <summary>Системный тип "Идентификатор объекта"</summary>
    public struct idObject
    {
        /// <summary>Значение типа System.Int32</summary>
        private readonly int value;
        /// <summary>Конструктор. Если значение менее заданного типом, то генерируется исключение.</summary>
        /// <param name="val">Значение типа System.Int32</param>
        [System.Diagnostics.DebuggerHidden]
        public idObject(int val)
        {
            // Only positive ids are valid, so 0 and negatives fail here. A default(idObject) still
            // holds zero, because the default struct value never calls this constructor.
            if (val <= 0) throw new System.ArgumentException("Non-positive idObject");
            // The explicit cast from int also passes through this check, so (idObject)0 throws
            // instead of producing an id.
            this.value = val;
        }
        /// <summary>Минимальное выделяемое значение типа</summary>
        public static readonly idObject MinValue = new idObject(1);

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
        public override bool Equals(object obj) => obj != null && this.GetType() == obj.GetType() && this.value == ((idObject)obj).value;
        #endregion base methods
        #region properties
        /// <summary>Значение типа System.Int32</summary>
        [System.Diagnostics.DebuggerHidden]
        public int Value => this.value;
        /// <summary>Возвращает значение, хранимое в структуре</summary>
        [System.Diagnostics.DebuggerHidden]
        public static int Val(idObject val) => val.Value;
        #endregion properties
        #region operators
        /// <summary>Сравнивает равенство значений структур.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static bool operator ==(idObject a, idObject b) => a.value == b.value;
        /// <summary>Сравнивает неравенство значений структур.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static bool operator !=(idObject a, idObject b) => a.value != b.value;
        /// <summary>Неявное преобразование значения к типу System.Int32.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static implicit operator int(idObject val) => val.Value;
        /// <summary>Явное преобразование значения к типу idObject.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static explicit operator idObject(int val) => new idObject(val);
        #endregion operators
    }
}
