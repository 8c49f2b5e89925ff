/*
 * Marks a negated condition: Not.Null has no value, and Not.Equals carries one.
 */
namespace LightweightDataAccess
{
	public class Not
	{
		public static readonly Not	Null	= new Not() ;
		public static Not			Equals (object value)
										{
											return new Not { Value = value } ;
										}
		internal object				Value ;
	}
}
