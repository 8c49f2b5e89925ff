using System;
using System.Dynamic;
using NExtensions;

namespace LightweightDataAccess
{
  /// <summary>
  /// Turns a member access such as db.Orders into a statement dispatcher for the table of that
  /// name.
  /// </summary>
  public class TableNameDispatcher : DynamicObject
  {
    private readonly Func<string, SqlStatementDispatcher> mMakeStatementDispatcher;

    public TableNameDispatcher( Func<string, SqlStatementDispatcher> makeStatementDispatcher )
    {
      mMakeStatementDispatcher = makeStatementDispatcher;
    }

    public override bool TryGetMember( GetMemberBinder binder, out object result )
    {
      result = mMakeStatementDispatcher( binder.Name );
      return true;
    }
  }

  public class TableNameDispatcher<TRowResult> : DynamicObject
  {
    internal readonly DSelectSyntaxDispatcherMaker<TRowResult> MakeSelectSyntaxDispatcher;

    public TableNameDispatcher( DSelectSyntaxDispatcherMaker<TRowResult> makeSelectSyntaxDispatcher )
    {
      MakeSelectSyntaxDispatcher = makeSelectSyntaxDispatcher;
    }

    public override bool TryGetMember( GetMemberBinder binder, out object result )
    {
      result = MakeSelectSyntaxDispatcher( binder.Name, eJoin.None );
      return true;
    }

    public override bool TryInvokeMember( InvokeMemberBinder binder, object[] args, out object result )
    {
      // A table called as a method joins with the type given as the first argument, or Left when
      // there are no arguments; plain member access means no join.
      var joinType = args.Length != 0 ? (eJoin)args[ 0 ] : eJoin.Left;
      result = MakeSelectSyntaxDispatcher( binder.Name, joinType );
      return true;
    }
  }
}
