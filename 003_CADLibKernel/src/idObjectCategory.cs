namespace CADLibKernel
{
    /// <summary>Системный тип "Идентификатор категории объекта"</summary>
    public struct idObjectCategory
    {
        /// <summary>Значение типа System.Int32</summary>
        private readonly int value;
        /// <summary>Конструктор. Если значение менее заданного типом, то генерируется исключение.</summary>
        /// <param name="val">Значение типа System.Int32</param>
        [System.Diagnostics.DebuggerHidden]
        public idObjectCategory(int val)
        {
            // Only positive ids are valid; zero or a negative value throws.
            // default(idObjectCategory) bypasses this check and still holds zero.
            if (val <= 0) throw new System.ArgumentException("Non-positive idObjectCategory");
            // The explicit cast from int goes through this constructor, so a bad int fails at the
            // cast and not later when the id is used.
            this.value = val;
        }
        /// <summary>Минимальное выделяемое значение типа</summary>
        public static readonly idObjectCategory MinValue = new idObjectCategory(1);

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
        public override bool Equals(object obj) => obj != null && this.GetType() == obj.GetType() && this.value == ((idObjectCategory)obj).value;
        #endregion base methods
        #region properties
        /// <summary>Значение типа System.Int32</summary>
        [System.Diagnostics.DebuggerHidden]
        public int Value => this.value;
        /// <summary>Возвращает значение, хранимое в структуре</summary>
        [System.Diagnostics.DebuggerHidden]
        public static int Val(idObjectCategory val) => val.Value;
        #endregion properties
        #region operators
        /// <summary>Сравнивает равенство значений структур.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static bool operator ==(idObjectCategory a, idObjectCategory b) => a.value == b.value;
        /// <summary>Сравнивает неравенство значений структур.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static bool operator !=(idObjectCategory a, idObjectCategory b) => a.value != b.value;
        /// <summary>Неявное преобразование значения к типу System.Int32.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static implicit operator int(idObjectCategory val) => val.Value;
        /// <summary>Явное преобразование значения к типу idObjectCategory.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static explicit operator idObjectCategory(int val) => new idObjectCategory(val);
        #endregion operators
    }
}
