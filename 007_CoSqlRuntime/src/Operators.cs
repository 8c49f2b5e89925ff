/*
 * Supplies the query runtime's ordering, equality, truth-test, hashing, null-test, unwrapping and
 * assignment operators as overloaded static methods, so each call site gets the overload that
 * matches its operands' static types. Ordering goes through null_ordering_rule and equality
 * through null_equality_rule, which apply a fixed null policy before the real comparison runs.
 * Strings are compared with one culture-aware, case-insensitive rule throughout. The LOAD__
 * comparison and test methods return the same results as sequences of Unit. Lazy, InputVar and
 * OutputVar operands are unwrapped through Value and then handled by the plain overloads.
 */
using System;
using System.Collections.Generic;
using System.Data; using System.Linq;

namespace CoSql.Runtime
{
    public class oper
    {
        /// <summary>
        /// Each constant spells out the class and method name of one operator below as a single
        /// string.
        /// </summary>
        public const string LT_NAME = "oper.lessthan";
        public const string GT_NAME = "oper.greaterthan";
        public const string EQUALS_NAME = "oper.equals";

        /// <summary>
        /// Shared by every string ordering and equality overload, so "abc" and "ABC" compare equal
        /// and neither sorts before the other.
        /// </summary>
        static public readonly StringComparison StringComparisonRule = StringComparison.CurrentCultureIgnoreCase;

        /// <summary>
        /// Puts null before everything: a null a returns -1 before b is looked at, and a null b
        /// after a non-null a returns 1. Only when both are present does compare decide.
        /// </summary>
        public static int null_ordering_rule<T>(T a, T b, Func<T, T, int> compare)
        {
            if (a == null) return -1;
            if (b == null) return 1;
            return compare(a, b);
        }

        /// <summary>
        /// For example, "apple" against "Banana" gives a negative result under the case-insensitive
        /// rule, so this returns true even though ordinal order would put "B" first.
        /// </summary>
        public static IntBool lessthan(string a, string b) 
        { return (IntBool)(null_ordering_rule(a,b,(c,d)=>string.Compare(c, d, StringComparisonRule)) < 0); }
        public static IntBool lessthan<T>(T a, T b) where T : IComparable<T> 
        { return (IntBool)(null_ordering_rule(a,b,(c,d)=>c.CompareTo(d)) < 0); }
        /// <summary>
        /// A Nullable without a value counts as null in null_ordering_rule, so .Value is read only
        /// when both sides hold values.
        /// </summary>
        public static IntBool lessthan<T>(Nullable<T> a, Nullable<T> b) where T : struct, IComparable<T> 
        { return (IntBool)(null_ordering_rule(a,b,(c,d)=>c.Value.CompareTo(d.Value)) < 0); }
        /// <summary>
        /// The string check comes first so that two boxed strings get the case-insensitive rule
        /// rather than string's own CompareTo.
        /// </summary>
        public static IntBool lessthan(object a, object b) 
        { 
          if (a is string && b is string)
            return lessthan((string)a, (string)b);
          var ac = a as IComparable;
          if (ac != null)
            return ((IntBool)(null_ordering_rule<object>(ac,b,(dum1,dum2)=>ac.CompareTo(b)) < 0));
          var bc = b as IComparable;
          if (bc != null)
            return ((IntBool)(null_ordering_rule<object>(a,b,(dum1,dum2)=>-bc.CompareTo(a)) < 0));
          // Reached when neither side implements IComparable, which includes the case where both
          // are null.
          throw new ArgumentException("lessthan(a, b): neither argument is comparable");
        }

        public static IntBool greaterthan(string a, string b) 
        { return (IntBool)(null_ordering_rule(a,b,(c,d)=>string.Compare(c, d, StringComparisonRule)) > 0); }
        public static IntBool greaterthan<T>(T a, T b) where T : IComparable<T> 
        { return (IntBool)(null_ordering_rule(a,b,(c,d)=>c.CompareTo(d)) > 0); }
        public static IntBool greaterthan(object a, object b) 
        { 
          if (a is string && b is string)
            return greaterthan((string)a, (string)b);
          var ac = a as IComparable;
          if (ac != null)
            return ((IntBool)(null_ordering_rule<object>(ac,b,(dum1,dum2)=>ac.CompareTo(b)) > 0));
          var bc = b as IComparable;
          if (bc != null)
            return ((IntBool)(null_ordering_rule<object>(a,b,(dum1,dum2)=>-bc.CompareTo(a)) > 0));
          throw new ArgumentException("greaterthan(a, b): neither argument is comparable");
        }

#region type_OBJECT_1_CS_CALLS
        /// <summary>
        /// Each LOAD__ wrapper calls the matching operator and hands back its IntBool result as
        /// IEnumerable&lt;Unit&gt;, relying on IntBool's own conversion.
        /// </summary>
        public static IEnumerable<Unit> LOAD__lessthan(string a, string b) { return lessthan(a,b); }
        public static IEnumerable<Unit> LOAD__lessthan<T>(T a, T b) where T : IComparable<T> { return lessthan<T>(a,b); }
        public static IEnumerable<Unit> LOAD__lessthan<T>(Nullable<T> a, Nullable<T> b) where T : struct, IComparable<T> { return lessthan<T>(a,b); }
        public static IEnumerable<Unit> LOAD__lessthan(object a, object b) { return lessthan(a,b); }
        public static IEnumerable<Unit> LOAD__greaterthan(string a, string b) { return greaterthan(a,b); }
        public static IEnumerable<Unit> LOAD__greaterthan<T>(T a, T b) where T : IComparable<T> { return greaterthan<T>(a,b); }
        public static IEnumerable<Unit> LOAD__greaterthan(object a, object b) { return greaterthan(a,b); }
#endregion

        /// <summary>
        /// ToLower follows the current culture. A null s would throw, so hashcode checks for null
        /// before calling this.
        /// </summary>
        public static string string_normalization_rule(string s) { return s.ToLower(); }

        /// <summary>
        /// Any null side makes the result false, so two nulls are not equal here. This follows
        /// SQL-style comparison rather than C# ==.
        /// </summary>
        public static bool null_equality_rule<T>(T a, T b, Func<T, T, bool> compare)
        {
            if (a == null || b == null) return false;
            return compare(a, b);
        }
        /// <summary>
        /// Counterpart of null_equality_rule for Nullable&lt;T&gt;: an empty Nullable counts as
        /// null, and compare receives the unwrapped values.
        /// </summary>
        public static bool null_equality_rule2<T>(Nullable<T> a, Nullable<T> b, Func<T, T, bool> compare) where T : struct
        {
            if (!a.HasValue || !b.HasValue) return false;
            return compare(a.Value, b.Value);
        }
        public static IntBool equals(string a, string b) 
          { return (IntBool)(null_equality_rule(a, b, (c,d)=>string.Compare(c,d, StringComparisonRule) == 0)); }
        /// <summary>
        /// The overload that takes no arguments only throws ETypeResolved.
        /// </summary>
        public static IEnumerable<Unit> LOAD__not_equals() { throw new ETypeResolved(); }
        public static IEnumerable<Unit> LOAD__not_equals(string a, string b) { return not_equals(a,b); }
        /// <summary>
        /// This negates equals, so a null on either side gives true, because equals returns false
        /// whenever a null is involved.
        /// </summary>
        public static IntBool not_equals(string a, string b) 
          { return (IntBool)(! (bool)equals(a,b)); }

        public static IntBool equals<T>(T a, T b) where T : IEquatable<T> 
          { return (IntBool)(null_equality_rule(a, b, (c,d)=>c.Equals(d))); }
        public static IntBool equals<T>(Nullable<T> a, Nullable<T> b) where T : struct, IEquatable<T> 
          { return (IntBool)(null_equality_rule2(a, b, (c,d)=>c.Equals(d))); }
        /// <summary>
        /// Two strings take the case-insensitive path. Everything else uses object.Equals, but only
        /// after the null rule has already rejected null operands.
        /// </summary>
        public static IntBool equals(object a, object b) 
          { 
              if (a is string && b is string)
                return equals((string)a, (string)b);
              else
                return (IntBool)(null_equality_rule<object>(a, b, object.Equals)); 
          }

        /// <summary>
        /// Same as the object equals, except that two nulls count as equal. A single null still
        /// gives false through null_equality_rule.
        /// </summary>
        public static bool equals_treat_nulls_equal(object a, object b)
        {
            if (a is string && b is string)
                return (bool)equals((string)a, (string)b);
            else if (a == null && b == null) return true;
            else return null_equality_rule<object>(a, b, object.Equals);
        }

        /// <summary>
        /// Rows match only if they are the same instance, so two rows holding identical values are
        /// not equal.
        /// </summary>
        public static IntBool equals(IMemoryTableRow a, IMemoryTableRow b)
        {
            return (IntBool)null_equality_rule(a, b, (c, d) => object.ReferenceEquals(c, d));
        }

        /// <summary>
        /// These overloads force evaluation of the Lazy value before comparing, and then use the
        /// IEquatable&lt;T&gt; overload.
        /// </summary>
        public static IntBool equals<T>(Lazy<T> a, T b) where T : IEquatable<T> 
        { return equals(a.Value,b); }
        public static IntBool equals<T>(T a, Lazy<T> b) where T : IEquatable<T> 
        { return equals(a,b.Value); }
        public static IntBool equals<T>(Lazy<T> a, Lazy<T> b) where T : IEquatable<T> 
        { return equals(a.Value,b.Value); }
        /// <summary>
        /// Treats the int as a truth value: true matches any nonzero int and false matches only 0,
        /// so equals(true, 5) and equals(false, 0) both give true.
        /// </summary>
        public static IntBool equals(bool left, int right) 
        {  return (IntBool)((left && right != 0) || ((! left) && right == 0)); }
        public static IntBool equals(IntBool left, int right) 
        { return (IntBool)(((bool)left && right != 0) || ((! (bool)left) && right == 0)); }
        public static IntBool equals(int left, bool right) { return equals(right, left); }
        /// <summary>
        /// Unlike the bool overloads, these compare the integer from AsInt for exact equality
        /// instead of zero against nonzero.
        /// </summary>
        public static IntBool equals(InputVar<IntBool> left, int right) 
        { return (IntBool)(left.Value.AsInt == right); }
        public static IntBool equals(int left, InputVar<IntBool> right) 
        { return (IntBool)(left == right.Value.AsInt); }
        public static IntBool equals(OutputVar<IntBool> left, int right) 
        { return (IntBool)(left.Value.AsInt == right); }
        public static IntBool equals(int left, OutputVar<IntBool> right)
        { return (IntBool)(left == right.Value.AsInt); }
#region type_OBJECT_2_CS_CALLS
        public static IEnumerable<Unit> LOAD__equals<T>(T a, T b) where T : IEquatable<T> { return equals(a,b); }
        public static IEnumerable<Unit> LOAD__equals(string a, string b) { return equals(a,b); }
        public static IEnumerable<Unit> LOAD__equals<T>(Nullable<T> a, Nullable<T> b) where T : struct, IEquatable<T> { return equals(a,b); }
        public static IEnumerable<Unit> LOAD__equals(object a, object b) { return equals(a,b); }
        public static IEnumerable<Unit> LOAD__equals<T>(Lazy<T> a, T b) where T : IEquatable<T> { return equals(a,b); }
        public static IEnumerable<Unit> LOAD__equals<T>(T a, Lazy<T> b) where T : IEquatable<T> { return equals(a,b); }
        public static IEnumerable<Unit> LOAD__equals<T>(Lazy<T> a, Lazy<T> b) where T : IEquatable<T> { return equals(a,b); }
        public static IEnumerable<Unit> LOAD__equals(bool a, int b) { return equals(a,b); }
        public static IEnumerable<Unit> LOAD__equals(int a, bool b) { return equals(a,b); }
        public static IEnumerable<Unit> LOAD__equals(InputVar<IntBool> a, int b) { return equals(a,b); }
        public static IEnumerable<Unit> LOAD__equals(int a, InputVar<IntBool> b) { return equals(a,b); }
        public static IEnumerable<Unit> LOAD__equals(OutputVar<IntBool> a, int b) { return equals(a,b); }
        public static IEnumerable<Unit> LOAD__equals(int a, OutputVar<IntBool> b) { return equals(a,b); }
#endregion

#region type_BOOL_CS_CALLS
        /// <summary>
        /// is_false inverts the flag before building the table, so a false flag produces what
        /// is_true produces for true.
        /// </summary>
        public static IEnumerable<Unit> LOAD__is_true(IntBool flag) { return make_bool_table((bool)flag); }
        public static IEnumerable<Unit> LOAD__is_false(IntBool flag) { return make_bool_table(!(bool)flag); }
#endregion

        /// <summary>
        /// Returns the params array itself as the sequence, so no copy is made.
        /// </summary>
        public static IEnumerable<TRow> LOAD__make_table<TRow>(params TRow[] rows) { return rows; }
        /// <summary>
        /// Builds a DataTable with a single column named column_name and adds one row per value, in
        /// argument order. With no values, the table has zero rows.
        /// </summary>
        public static CoDataTable LOAD__make_1_column_table(string column_name, params object[] column_values) 
        {
            var t = new DataTable();
            t.Columns.Add(column_name);
            foreach (var column_value in column_values)
            {
                t.Rows.Add(new object[] { column_value });
            }
            return new CoDataTable(t);
        }
        /// <summary>
        /// The sequence is always Unit.Single.
        /// </summary>
        public static IEnumerable<Unit> LOAD__unit() { return Unit.Single; }

        /// <summary>
        /// Keeps null as null instead of turning it into an empty string.
        /// </summary>
        public static string to_string(object obj) { return obj == null ? null : obj.ToString(); }
        /// <summary>
        /// When useValue is false, these overloads return null whatever value holds.
        /// </summary>
        public static object ValueOrNull(object value, bool useValue) { return useValue ? value : null; }
        public static Nullable<T> ValueOrNull<T>(Nullable<T> value, bool useValue) where T : struct { return useValue ? value : null; }
        public static object ValueOrNull<T>(InputVar<T> var, bool useValue) where T : class { return useValue ? var.Value : null; }

        /// <summary>
        /// These overloads unwrap Lazy, InputVar, OutputVar and IntBool to their Value; the plain
        /// overloads return their argument unchanged.
        /// </summary>
        public static T access<T>(T value) { return value; }
        public static string access(string value) { return value; }
        public static T access<T>(Lazy<T> value) { return value.Value; }
        public static T access<T>(InputVar<T> value) { return value.Value; }
        public static T access<T>(OutputVar<T> value) { return value.Value; }
        public static bool access(IntBool value) { return value.Value; }

        /// <summary>
        /// Lower-cases before hashing so that strings differing only in letter case get the same
        /// hash, matching the case-insensitive equals. A null hashes to 0.
        /// </summary>
        public static int hashcode(string value) { return value == null ? 0 : string_normalization_rule(value).GetHashCode(); }
        public static int hashcode<T>(T value) { return value == null ? 0 : value.GetHashCode(); }
        public static int hashcode<T>(Lazy<T> value) { return oper.hashcode<T>(value.Value); }
        public static int hashcode<T>(InputVar<T> value) { return oper.hashcode<T>(value.Value); }
        public static int hashcode<T>(OutputVar<T> value) { return oper.hashcode<T>(value.Value); }
#region type_OBJECT_1_CS_CALLS
        /// <summary>
        /// DBNull becomes default(T). Any other value is unboxed or cast directly, so a boxed long
        /// assigned to an int T throws InvalidCastException.
        /// </summary>
        public static void Assign<T>(ref T var, object value) 
        { 
            if (value == System.DBNull.Value) var = default(T); 
            else var = (T) value; 
        }
        public static void Assign<T>(ref T var, InputVar<T> value) 
        { 
            var = value.Value; 
        }
        public static void Assign<T>(ref T var, OutputVar<T> value) 
        { 
            var = value.Value; 
        }
        public static void Assign(ref string var, string value) 
        { 
            var = value; 
        }
        /// <summary>
        /// Null and DBNull both give null. A value that is not a string is stored as its ToString()
        /// text.
        /// </summary>
        public static void Assign(ref string var, object value) 
        { 
            if (value == null || value == System.DBNull.Value) 
                var = null; 
            else if (value is string) 
                var = (string) value; 
            else 
                var = value.ToString(); 
        }
        public static void Assign(ref DateTime var, InputVar<DateTime> value) 
        { 
            var = value.Value; 
        }
        public static void Assign(ref DateTime var, object value) 
        { 
            if (value == System.DBNull.Value) var = default(DateTime); 
            else var = (DateTime) value; 
        }
        public static void Assign<T>(ref Nullable<T> var, T value) where T : struct
        { 
            var = value;
        }
        /// <summary>
        /// Null and DBNull both give an empty Nullable. Any other value must unbox exactly to T.
        /// </summary>
        public static void Assign<T>(ref Nullable<T> var, object value) where T : struct
        { 
            if (value == System.DBNull.Value || value == null) var = default(Nullable<T>); 
            else var = (T) value; 
        }
        public static void Assign(ref InputVar<DateTime> var, DateTime value) {var.Value = value; }
        public static void Assign(ref DateTime var, DateTime value) {var = value; }
        /// <summary>
        /// These write through the Value of the existing var and leave the var reference as it is.
        /// </summary>
        public static void Assign<T>(ref Dependency.Independent<T> var, object value) {var.Value = (T) value; }
        public static void Assign<T>(ref InputVar<T> var, object value) {var.Value = (T) value; }
        /// <summary>
        /// Convert.ToInt32 accepts bools as well as numbers, so true stores 1 and false stores 0.
        /// </summary>
        public static void Assign(ref InputVar<IntBool> var, object value) {var.Value = (IntBool) Convert.ToInt32(value); }
        public static void Assign<T>(ref InputVar<T> var, T value) {var.Value = value; }
        /// <summary>
        /// Unlike the overloads above, this replaces var itself with value.
        /// </summary>
        public static void Assign<T>(ref InputVar<T> var, InputVar<T> value) {var = value; }
        /// <summary>
        /// Convert.ToInt32 widens or parses where it can, and throws OverflowException for a long
        /// outside int range.
        /// </summary>
        public static void Assign(ref int var, object value) { var = Convert.ToInt32(value); }
        public static void Assign(ref int var, long value) { var = Convert.ToInt32(value); }
        public static void Assign(ref InputVar<int> var, object value) { var.Value = Convert.ToInt32(value); }
        public static void Assign(ref InputVar<int> var, long value) { var.Value = Convert.ToInt32(value); }
        public static void Assign(ref IntBool var, int value) { var = (IntBool) value; }
        public static void Assign(ref IntBool var, bool value) { var = (IntBool) value; }
        public static void Assign(ref IntBool var, IntBool value) { var = value; }
        /// <summary>
        /// Only a boxed int or a boxed bool is accepted. A boxed long, a string or null matches
        /// neither as-test and throws ArgumentException.
        /// </summary>
        public static void Assign(ref IntBool var, object value) 
        { 
            int? value_int = value as int?;
            if (value_int != null)
                var = new IntBool(value_int.Value);
            else
            {
                bool? value_bool = value as bool?;
                if (value_bool != null)
                    var = new IntBool(value_bool.Value);
                else
                    throw new ArgumentException("cannot convert value " + value + " of type " + (value==null ? "null" : value.GetType().FullName) + " to IntBool");
            }
        }
#endregion
#region type_BOOL_CS_CALLS
        /// <summary>
        /// Maps true to Unit.Single and false to Unit.Empty.
        /// </summary>
        public static IEnumerable<Unit> make_bool_table(bool value) 
        { 
          return value ? Unit.Single : Unit.Empty;
        }
#endregion

        /// <summary>
        /// The Lazy, InputVar and OutputVar overloads read Value first, so a Lazy is evaluated
        /// before it is tested for null.
        /// </summary>
        public static bool IsNull<T>(T value) where T : class { return (object)value == null; }
        public static bool IsNull<T>(Nullable<T> value) where T : struct { return value == null; }
        public static bool IsNull(string value) { return (string) value == null; }
        public static bool IsNull<T>(Lazy<T> value) where T : class { return ((object)(value.Value)) == null; }
        public static bool IsNull<T>(InputVar<T> value) where T : class { return ((object)(value.Value)) == null; }
        public static bool IsNull<T>(OutputVar<T> value) where T : class { return ((object)(value.Value)) == null; }

        /// <summary>
        /// For an empty list, Enumerable.Max throws InvalidOperationException when T is a
        /// non-nullable value type and returns null when T is a reference or nullable type.
        /// </summary>
        public static T max<T>(IEnumerable<T> list) { return list.Max(); }
    }
}
