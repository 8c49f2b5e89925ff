namespace SylaLia
{
    /// <summary>Системный тип "Version of stream data for CDE applications"</summary>
    public struct CdeStreamVersion
    {
        /// <summary>Значение типа System.Int32</summary>
        private readonly int value;
        /// <summary>Конструктор. Если значение равно нулю, то генерируется исключение.</summary>
        /// <param name="val">Значение типа System.Int32</param>
        [System.Diagnostics.DebuggerHidden]
        public CdeStreamVersion(int val)
        {
            // Only zero is rejected and negative values are allowed. default(CdeStreamVersion)
            // still holds zero, because default construction skips this check.
            if (val == 0) throw new System.ArgumentException("Zero CdeStreamVersion");
            // The explicit cast from int goes through this constructor, so (CdeStreamVersion)0
            // throws while any other int, negative ones included, is accepted.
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
        public override bool Equals(object obj) => obj != null && this.GetType() == obj.GetType() && this.value == ((CdeStreamVersion)obj).value;
        #endregion base methods
        #region properties
        /// <summary>Значение типа System.Int32</summary>
        [System.Diagnostics.DebuggerHidden]
        public int Value => this.value;
        /// <summary>Возвращает значение, хранимое в структуре</summary>
        [System.Diagnostics.DebuggerHidden]
        public static int Val(CdeStreamVersion val) => val.Value;
        #endregion properties
        #region operators
        /// <summary>Сравнивает равенство значений структур.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static bool operator ==(CdeStreamVersion a, CdeStreamVersion b) => a.value == b.value;
        /// <summary>Сравнивает неравенство значений структур.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static bool operator !=(CdeStreamVersion a, CdeStreamVersion b) => a.value != b.value;
        /// <summary>Неявное преобразование значения к типу System.Int32.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static implicit operator int(CdeStreamVersion val) => val.Value;
        /// <summary>Явное преобразование значения к типу CdeStreamVersion.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static explicit operator CdeStreamVersion(int val) => new CdeStreamVersion(val);
        #endregion operators
    }
}
