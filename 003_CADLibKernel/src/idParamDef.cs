namespace CADLibKernel
{
    /// <summary>Системный тип "Идентификатор параметра объекта"</summary>
    public struct idParamDef
    {
        /// <summary>Значение типа System.Int32</summary>
        private readonly int value;
        /// <summary>Конструктор. Если значение равно нулю, то генерируется исключение.</summary>
        /// <param name="val">Значение типа System.Int32</param>
        [System.Diagnostics.DebuggerHidden]
        public idParamDef(int val)
        {
            // Negative values are accepted because system parameters use negative ids; only zero
            // is rejected. A default(idParamDef) still holds zero, since struct default
            // construction skips this check.
            if (val == 0) throw new System.ArgumentException("Zero idParamDef");
            // Equality, hashing and the implicit conversion to int all go through this single
            // field, so two ids with the same number are equal.
            this.value = val;
        }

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
        public override bool Equals(object obj) => obj != null && this.GetType() == obj.GetType() && this.value == ((idParamDef)obj).value;
        #endregion base methods
        #region properties
        /// <summary>Значение типа System.Int32</summary>
        [System.Diagnostics.DebuggerHidden]
        public int Value => this.value;
        /// <summary>Возвращает значение, хранимое в структуре</summary>
        [System.Diagnostics.DebuggerHidden]
        public static int Val(idParamDef val) => val.Value;
        #endregion properties
        #region operators
        /// <summary>Сравнивает равенство значений структур.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static bool operator ==(idParamDef a, idParamDef b) => a.value == b.value;
        /// <summary>Сравнивает неравенство значений структур.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static bool operator !=(idParamDef a, idParamDef b) => a.value != b.value;
        /// <summary>Неявное преобразование значения к типу System.Int32.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static implicit operator int(idParamDef val) => val.Value;
        /// <summary>Явное преобразование значения к типу idParamDef.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static explicit operator idParamDef(int val) => new idParamDef(val);
        #endregion operators
    }
}
