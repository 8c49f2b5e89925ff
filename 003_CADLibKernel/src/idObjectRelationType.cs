namespace CADLibKernel
{

    /// <summary>Системный тип "Тип отношения между объектами"</summary>
    public struct idObjectRelationType
    {
        /// <summary>Значение типа System.Int32</summary>
        private readonly int value;
        /// <summary>Конструктор. Если значение менее заданного типом, то генерируется исключение.</summary>
        /// <param name="val">Значение типа System.Int32</param>
        [System.Diagnostics.DebuggerHidden]
        public idObjectRelationType(int val)
        {
            // Only positive relation type ids are valid; zero or a negative value throws.
            // default(idObjectRelationType) bypasses this check and still holds zero.
            if (val <= 0) throw new System.ArgumentException("Non-positive idObjectRelationType");
            // The explicit cast from int goes through this constructor, so an invalid relation
            // type fails at the point of conversion.
            this.value = val;
        }
        /// <summary>Минимальное выделяемое значение типа</summary>
        public static readonly idObjectRelationType MinValue = new idObjectRelationType(1);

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
        public override bool Equals(object obj) => obj != null && this.GetType() == obj.GetType() && this.value == ((idObjectRelationType)obj).value;
        #endregion base methods

        #region properties
        /// <summary>Значение типа System.Int32</summary>
        [System.Diagnostics.DebuggerHidden]
        public int Value => this.value;
        /// <summary>Возвращает значение, хранимое в структуре</summary>
        [System.Diagnostics.DebuggerHidden]
        public static int Val(idObjectRelationType val) => val.Value;
        #endregion properties

        #region operators
        /// <summary>Сравнивает равенство значений структур.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static bool operator ==(idObjectRelationType a, idObjectRelationType b) => a.value == b.value;
        /// <summary>Сравнивает неравенство значений структур.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static bool operator !=(idObjectRelationType a, idObjectRelationType b) => a.value != b.value;
        /// <summary>Неявное преобразование значения к типу System.Int32.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static implicit operator int(idObjectRelationType val) => val.Value;
        /// <summary>Явное преобразование значения к типу idObjectRelationType.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static explicit operator idObjectRelationType(int val) => new idObjectRelationType(val);
        #endregion operators
    }
}
