/*
 * Builds join columns through dynamic syntax. Each member access adds a link that records a column
 * name and its predecessor, and the first link points at the SelectSyntaxDispatcher. Calling a
 * method on a link hands that link and a join type to the select dispatcher, which makes the next
 * step.
 */
using System.Dynamic ;

using FLib ;

namespace LightweightDataAccess
{
	public class JoiningColumnNameDispatcher<TRowResult> : DynamicObject
	{
		internal JoiningColumnNameDispatcher (SelectSyntaxDispatcher<TRowResult> predecessor, string strColumnName)	{ mPredecessor = Either.ToFirst<SelectSyntaxDispatcher<TRowResult>,JoiningColumnNameDispatcher<TRowResult>>(predecessor) ;	mColumnName = strColumnName ; }
		internal JoiningColumnNameDispatcher (JoiningColumnNameDispatcher<TRowResult> predecessor, string strColumnName)				{ mPredecessor = Either.ToSecond<SelectSyntaxDispatcher<TRowResult>,JoiningColumnNameDispatcher<TRowResult>>(predecessor) ;	mColumnName = strColumnName ; }

		public override bool TryGetMember (GetMemberBinder binder, out object result)
		{
			result = new JoiningColumnNameDispatcher<TRowResult>(this, binder.Name) ;
			return true ;
		}
		public override bool TryInvokeMember (InvokeMemberBinder binder, object[] args, out object result)
		{
			// With no argument the join is Inner; otherwise the first argument is cast to eJoin.
			var joinType	= (eJoin)(args.Length <= 0  ?  eJoin.Inner  :  (eJoin)args[0]) ;
			result = selectSyntaxDispatcher.MakeNextDispatcher(binder.Name, this, joinType) ;
			return true ;
		}

		public override string ToString ()
		{
			return mColumnName ;
		}

		/// <summary>
		/// Walks back through the predecessors; for x.A.B, link B goes to A, and A goes to the
		/// select dispatcher.
		/// </summary>
		private SelectSyntaxDispatcher<TRowResult>	selectSyntaxDispatcher	{ get { return mPredecessor.Select<SelectSyntaxDispatcher<TRowResult>>(t => t, c => c.selectSyntaxDispatcher) ; } }
		internal readonly Either<SelectSyntaxDispatcher<TRowResult>, JoiningColumnNameDispatcher<TRowResult>>	mPredecessor ;
		internal readonly string	mColumnName ;
	}
}
