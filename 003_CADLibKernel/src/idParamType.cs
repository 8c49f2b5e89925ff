// ReSharper disable CheckNamespace
using System.Diagnostics;

namespace CADLibKernel
{
    /// <summary>
    /// Specifies a typed parameter type identifier. Value is never zero.
    /// </summary>
    public struct idParamType : System.IComparable<idParamType>
    {
        /// <summary>
        /// idParamType value
        /// </summary>
        private readonly int value;

        /// <summary>
        /// Explicit interface implementation, used through IComparable&lt;idParamType&gt;, for
        /// example by Comparer&lt;T&gt;.Default. A negative result means this value sorts first: 2
        /// compared with 5 gives -3.
        /// </summary>
        int System.IComparable<idParamType>.CompareTo(idParamType other)
        {
            return this.Value - other.Value;
        }

        /// <summary>
        /// Converts the raw integer value to a typed <see cref="idParamType"/> value.
        /// </summary>
        /// <param name="val">
        /// The raw value to be converted.
        /// See <see cref="Value"/> for a description of the valid range of values.
        /// </param>
        [DebuggerHidden]
        public idParamType(int val)
        {
            // Zero is rejected here. default(idParamType) skips the constructor, though, and still
            // has Value 0.
            if (val == 0)
            {
                throw new System.ArgumentException("Zero idParamType");
            }
            this.value = val;
        }

        /// <summary>
        /// Returns a decimal string of <see cref="Value"/>.
        /// </summary>
        /// <returns>
        /// A decimal string of <see cref="Value"/>.
        /// </returns>
        [DebuggerHidden]
        public override System.String ToString()
        {
            return this.value.ToString();
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer hash code.
        /// </returns>
        [DebuggerHidden]
        public override int GetHashCode()
        {
            return this.value.GetHashCode();
        }

        /// <summary>
        /// Determines whether this instance and a specified object, which must also be a <see cref="idParamType"/> object, have the same value.
        /// </summary>
        /// <returns>
        /// true if obj is a <see cref="idParamType"/> and its Value is equal to this instance; otherwise, false.
        /// </returns>
        /// <param name="obj">
        /// An object to compare to this instance.
        /// </param>
        [DebuggerHidden]
        public override bool Equals(object obj)
        {
            // Only another boxed idParamType can be equal. A boxed int with the same number
            // returns false.
            return obj != null && this.GetType() == obj.GetType() && this.value == ((idParamType)obj).value;
        }

        /// <summary>
        /// The value represented by this instance. Cannot be zero when constructed from a raw value.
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
        /// Same as <see cref="Value"/>.
        /// </summary>
        /// <param name="val">
        /// Typed value to be processed.
        /// </param>
        /// <returns>
        /// Raw <see cref="int"/> value of the <paramref name="val"/> parameter.
        /// </returns>
        [DebuggerHidden]
        public static int Val(idParamType val)
        {
            return val.Value;
        }

        /// <summary>
        /// Indicates whether <paramref name="a"/> has the same value as <paramref name="b"/>.
        /// </summary>
        /// <returns>
        /// true if <paramref name="a"/> has the same value as <paramref name="b"/>.
        /// </returns>
        /// <param name="a">
        /// An <see cref="idParamType"/> instance to compare.
        /// </param>
        /// <param name="b">
        /// An <see cref="idParamType"/> instance to compare.
        /// </param>
        [DebuggerHidden]
        public static bool operator ==(idParamType a, idParamType b)
        {
            // Compares the raw field, which agrees with Equals and GetHashCode.
            return a.value == b.value;
        }

        /// <summary>
        /// Indicates whether <paramref name="a"/> does not have the same value as <paramref name="b"/>.
        /// </summary>
        /// <returns>
        /// true if <paramref name="a"/> does not have the same value as <paramref name="b"/>.
        /// </returns>
        /// <param name="a">
        /// An <see cref="idParamType"/> instance to compare.
        /// </param>
        /// <param name="b">
        /// An <see cref="idParamType"/> instance to compare.
        /// </param>
        [DebuggerHidden]
        public static bool operator !=(idParamType a, idParamType b)
        {
            return a.value != b.value;
        }

        /// <summary>
        /// Converts a <see cref="idParamType"/> to a raw <see cref="System.Int32"/>. Same as <see cref="Value"/>.
        /// </summary>
        /// <returns>
        /// A raw <see cref="System.Int32"/> instance.
        /// </returns>
        /// <param name="val">
        /// A <see cref="idParamType"/> instance to convert.
        /// </param>
        [DebuggerHidden]
        public static implicit operator int(idParamType val)
        {
            // Implicit because every idParamType fits in an int.
            return val.Value;
        }

        /// <summary>
        /// Converts a <see cref="System.Int32"/> to a <see cref="idParamType"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="idParamType"/> instance.
        /// </returns>
        /// <param name="val">
        /// A <see cref="System.Int32"/> instance to convert.
        /// </param>
        [DebuggerHidden]
        public static explicit operator idParamType(int val)
        {
            // Explicit because the conversion can fail: an input of 0 throws ArgumentException.
            return new idParamType(val);
        }
    }

}
