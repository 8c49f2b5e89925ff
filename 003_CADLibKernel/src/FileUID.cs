namespace CADLibKernel
{
    /// <summary>Системный тип "Глобальный идентификатор файла"</summary>
    public struct FileUID
    {
        /// <summary>Значение типа System.Guid</summary>
        private readonly System.Guid value;
        /// <summary>Конструктор. Если значение Empty, то генерируется исключение.</summary>
        /// <param name="val">Значение типа System.Guid</param>
        [System.Diagnostics.DebuggerHidden]
        public FileUID(System.Guid val)
        {
            // Guid.Empty is rejected, but default(FileUID) still holds Guid.Empty because the
            // default struct value never runs this check.
            if (val == System.Guid.Empty) throw new System.ArgumentException("Empty FileUID");
            // Equality, hashing and ToString all go through the wrapped Guid, so two FileUIDs
            // holding the same Guid are equal.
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
        public override bool Equals(object obj) => obj != null && this.GetType() == obj.GetType() && this.value == ((FileUID)obj).value;
        #endregion base methods
        #region properties
        /// <summary>Значение типа System.Guid</summary>
        [System.Diagnostics.DebuggerHidden]
        public System.Guid Value => this.value;
        /// <summary>Возвращает значение, хранимое в структуре</summary>
        [System.Diagnostics.DebuggerHidden]
        public static System.Guid Val(FileUID val) => val.Value;
        #endregion properties
        #region operators
        /// <summary>Сравнивает равенство значений структур.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static bool operator ==(FileUID a, FileUID b) => a.value == b.value;
        /// <summary>Сравнивает неравенство значений структур.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static bool operator !=(FileUID a, FileUID b) => a.value != b.value;
        /// <summary>Неявное преобразование значения к типу System.Guid.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static implicit operator System.Guid(FileUID val) => val.Value;
        /// <summary>Явное преобразование к типу FileUID.</summary>
        [System.Diagnostics.DebuggerHidden]
        public static explicit operator FileUID(System.Guid val) => new FileUID(val);
        #endregion operators
    }
}
