using System.Diagnostics;

// ReSharper disable CheckNamespace
namespace CADLibKernel
{
    /// <summary>
    /// Specifies a typed element order value.
    /// </summary>
    public struct nElementOrder : System.IComparable<nElementOrder>
    {
        /// <summary>
        /// This value is used as the initial value for a variable which represents a <see cref="nElementOrder"/>.
        /// </summary>
        public static readonly nElementOrder Zero = new nElementOrder(0);
        /// <summary>
        /// nElementOrder value
        /// </summary>
        private readonly int value;

        /// <summary>
        /// Explicit interface implementation, so it is reachable only through
        /// IComparable&lt;nElementOrder&gt;, for example via Comparer&lt;T&gt;.Default when
        /// sorting. The sign gives the order: 3 compared with 7 gives -4.
        /// </summary>
        int System.IComparable<nElementOrder>.CompareTo(nElementOrder other)
        {
            return this.Value - other.Value;
        }

        /// <summary>
        /// Converts the raw integer value to a typed <see cref="nElementOrder"/> value.
        /// </summary>
        /// <param name="val">
        /// The raw value to be converted.
        /// See <see cref="Value"/> for a description of the valid range of values.
        /// </param>
        [DebuggerHidden]
        public nElementOrder(int val)
        {
            // No range check is done. Negative values and zero are accepted, and
            // default(nElementOrder) equals Zero.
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
        /// Determines whether this instance and a specified object, which must also be a <see cref="nElementOrder"/> object, have the same value.
        /// </summary>
        /// <returns>
        /// true if obj is a <see cref="nElementOrder"/> and its Value is equal to this instance; otherwise, false.
        /// </returns>
        /// <param name="obj">
        /// An object to compare to this instance.
        /// </param>
        [DebuggerHidden]
        public override bool Equals(object obj)
        {
            // A boxed value of another type never matches, even with the same number. For example,
            // Equals((object)5) is false for an order of 5.
            return obj != null && this.GetType() == obj.GetType() && this.value == ((nElementOrder)obj).value;
        }
        /// <summary>
        /// The value represented by this instance.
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
        public static int Val(nElementOrder val)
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
        /// An <see cref="nElementOrder"/> instance to compare.
        /// </param>
        /// <param name="b">
        /// An <see cref="nElementOrder"/> instance to compare.
        /// </param>
        [DebuggerHidden]
        public static bool operator ==(nElementOrder a, nElementOrder b)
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
        /// An <see cref="nElementOrder"/> instance to compare.
        /// </param>
        /// <param name="b">
        /// An <see cref="nElementOrder"/> instance to compare.
        /// </param>
        [DebuggerHidden]
        public static bool operator !=(nElementOrder a, nElementOrder b)
        {
            return a.value != b.value;
        }

        /// <summary>
        /// Converts a <see cref="nElementOrder"/> to a raw <see cref="System.Int32"/>. Same as <see cref="Value"/>.
        /// </summary>
        /// <returns>
        /// A raw <see cref="System.Int32"/> instance.
        /// </returns>
        /// <param name="val">
        /// A <see cref="nElementOrder"/> instance to convert.
        /// </param>
        [DebuggerHidden]
        public static implicit operator int(nElementOrder val)
        {
            // Conversion to int is lossless, so it is implicit. The reverse is explicit, so a
            // plain int is never silently taken as an order.
            return val.Value;
        }

        /// <summary>
        /// Converts a <see cref="System.Int32"/> to a <see cref="nElementOrder"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="nElementOrder"/> instance.
        /// </returns>
        /// <param name="val">
        /// A <see cref="System.Int32"/> instance to convert.
        /// </param>
        [DebuggerHidden]
        public static explicit operator nElementOrder(int val)
        {
            // Same as calling the constructor, so every int is accepted.
            return new nElementOrder(val);
        }
    }
}
