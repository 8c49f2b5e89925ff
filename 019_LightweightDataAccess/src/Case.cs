/*
 * Insensitive wraps the given string unchanged in the internal Value field.
 */
namespace LightweightDataAccess {
  public class Case {
      public static Case Insensitive(string strValue) => new Case { Value = strValue };
      internal string Value;
  }
}
