/*
 * Checks the FLib option types (opt, optref, Option and None), the two-branch Either and Str
 * through small asserts on presence, fallbacks, equality, formatting, and how null and white space
 * are treated.
 */
using System;
using System.Linq;
using FLib;
using Xunit;

namespace Tests
{
	public class FLibTests
	{
		[Fact]
		public void OptNoneConvertsToAnyOptAndDiffersFromAPresentDefault()
		{
			// The conditional forces opt.none to convert to opt<int>, so a starts empty.
			opt<int> a = true ? opt.none : 5.to_opt();
			Assert.False( a.HasValue );
			Assert.Equal( 7, a.ValueOr( 7 ) );
			// An empty opt must not equal a present 0, so none is not the same as a default value.
			Assert.True( a != 0.to_opt() );
			Assert.True( a == opt<int>.none );
			// The right side of | is taken only because a is empty.
			Assert.True( ( a | 3 ).ValueOr( 0 ) == 3 );
		}

		[Fact]
		public void OptionSelectsOnlyPresentValuesAndNoneIsEmpty()
		{
			Assert.Equal( 4, 2.ToOption().Select( x => x * 2, -1 ) );
			Assert.Equal( -1, None<int>.Value.Select( x => x * 2, -1 ) );
			// ToNonNullOption turns null into an empty option, while ToOption, used in the next
			// test, keeps null as a present value.
			Assert.False( ( (string)null ).ToNonNullOption().HasValue );
			Assert.Equal( new[] { "a" }, "a".ToOption().ToArray() );
			Assert.Throws<InvalidOperationException>( () => None<int>.Value.ValueOrError() );
			Assert.Equal( 1, ( None<int>.Value | 1.ToOption() ).ValueOrError() );
		}

		[Fact]
		public void OptionHoldingNullFormatsHashesAndCompares()
		{
			var n = ( (string)null ).ToOption();
			// A present null prints as {null} and hashes to 0.
			Assert.Equal( "{null}", n.ToString() );
			Assert.Equal( 0, n.GetHashCode() );
			Assert.True( n.Equals( ( (string)null ).ToOption() ) );
			Assert.False( n.Equals( "a".ToOption() ) );
		}

		[Fact]
		public void EmptyOptAndOptrefEqualEachOther()
		{
			Assert.True( opt<int>.none.Equals( opt<int>.none ) );
			Assert.True( optref<string>.none.Equals( optref<string>.none ) );
			Assert.False( optref<string>.none.Equals( "a".to_optref() ) );
		}

		[Fact]
		public void EitherRunsTheBranchItHolds()
		{
			var first = 1.ToFirst<int, string>();
			var second = "x".ToSecond<int, string>();
			Assert.Equal( "1", first.Select( i => i.ToString(), s => s ) );
			Assert.Equal( "x", second.Select( i => i.ToString(), s => s ) );
			Assert.Throws<InvalidOperationException>( () => first.SecondOrError );
		}

		[Fact]
		public void StrTreatsNullAsEmptyAndWhiteSpaceAsNone()
		{
			Str s = (string)null;
			Assert.Equal( "", (string)s );
			Assert.True( s == "" );
			Assert.False( ( (Option<Str>)(Str)"  " ).HasValue );
			Assert.Equal( "alt", (string)( (Str)"" ).Or( "alt" ) );
			Assert.Equal( "v", (string)( (Str)"v" ).Or( "alt" ) );
		}
	}
}
