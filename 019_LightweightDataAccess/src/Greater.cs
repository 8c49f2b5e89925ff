/*
 * Than builds a strict bound and Equal a non-strict one; the private constructor allows no other
 * way.
 */
namespace LightweightDataAccess {
  public class Greater {
    public static Greater Than(object value) => new Greater { Value = value, Strict = true };
    public static Greater Equal(object value) => new Greater { Value = value, Strict = false };

    private Greater() {
    }

    internal object Value;
    internal bool Strict;
  }
}
