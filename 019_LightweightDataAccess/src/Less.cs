/*
 * Than sets Strict to true and Equal sets it false; the private constructor forces use of these
 * factories.
 */
namespace LightweightDataAccess {
  public class Less {
    public static Less Than(object value) => new Less { Value = value, Strict = true };
    public static Less Equal(object value) => new Less { Value = value, Strict = false };

    private Less() {
    }

    internal object Value;
    internal bool Strict;
  }
}
