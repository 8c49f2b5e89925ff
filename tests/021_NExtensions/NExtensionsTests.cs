/*
 * Checks string, sequence, lookup, XML-attribute and date helpers from NExtensions against literal
 * expected values with xUnit. Each test builds its own input inline and shares no state with the
 * others, so the tests can run in any order. The assertions pin down edge behaviour: empty inputs,
 * missing keys or attributes, odd-length sequences and reversed date ranges.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Xml.Linq;
using FLib;
using NExtensions;
using Xunit;

namespace Tests
{
	public class NExtensionsTests
	{
		[Fact]
		public void WithFmtFormattedFormatLikeStringFormat()
		{
			// With, Fmt and Formatted all fill positional placeholders as string.Format does, and
			// the static call form gives the same result as the extension form.
			Assert.Equal( " JOIN T ON ", " JOIN {0} ON ".With( "T" ) );
			Assert.Equal( "in ( 1, 2 )", "in ( {0} )".Fmt( "1, 2" ) );
			Assert.Equal( "2147483647", "{0}".Formatted( int.MaxValue ) );
			Assert.Equal( "a=1", StringExtensions.With( "{0}={1}", "a", 1 ) );
		}

		[Fact]
		public void JoinWithPutsSeparatorIOnlyBetweenItems()
		{
			// An endless separator sequence is used only between items, so three items take two
			// separators and one or zero items take none.
			Assert.Equal( "a -> b -> c", new[] { "a", "b", "c" }.JoinWith( " -> ".Inf() ) );
			// With a finite separator list, three items use only "1" and "2", and the trailing "3"
			// is ignored.
			Assert.Equal( "a1b2c", new[] { "a", "b", "c" }.JoinWith( new[] { "1", "2", "3" } ) );
			Assert.Equal( "x", new[] { "x" }.JoinWith( "|".Inf() ) );
			Assert.Equal( "", new string[0].JoinWith( "|".Inf() ) );
			Assert.Equal( "ab", CollectionExtensions.JoinWith( new[] { 'a', 'b' }, CollectionExtensions.Inf( string.Empty ) ) );
			Assert.Equal( "a UNION b", new[] { "a", "b" }.JoinWith( " UNION " ) );
		}

		[Fact]
		public void JoinWithCommaAndFriends()
		{
			// With no argument the items are joined by a bare comma, and true adds a space after
			// each comma.
			Assert.Equal( "1,2,3", new[] { 1, 2, 3 }.JoinWithComma() );
			Assert.Equal( "1, 2, 3", new[] { 1, 2, 3 }.JoinWithComma( true ) );
			// Even with doEmbrace set, the asserted output "a, b" has no surrounding characters.
			Assert.Equal( "a, b", new object[] { "a", "b" }.JoinWithComma( doEmbrace: true ) );
			Assert.Equal( "A = ? AND B = ?", new[] { "A = ?", "B = ?" }.JoinWithAnd() );
			Assert.Equal( "a OR b", new[] { "a", "b" }.JoinWithOr() );
			Assert.Equal( "*.dwg;*.dxf", new[] { "*.dwg", "*.dxf" }.JoinWithSemicolon( false ) );
			Assert.Equal( "a\\b", new[] { "a", "b" }.JoinWithBackslash() );
			Assert.Equal( "", new string[0].JoinWithAnd() );
		}

		[Fact]
		public void InfRepeatsForTake()
		{
			// Inf yields its value again and again, so Take is needed to bound it.
			Assert.Equal( new[] { "?", "?", "?" }, "?".Inf().Take( 3 ) );
			Assert.Equal( "?, ?", CollectionExtensions.Inf( "?" ).Take( 2 ).JoinWithComma( true ) );
		}

		[Fact]
		public void PairwiseTakesItemsTwoByTwoAndDropsAnOddLast()
		{
			// Five items give two pairs, because the unpaired fifth item "E" is dropped.
			Assert.Equal( new[] { "A=B", "C=D" }, new List<string> { "A", "B", "C", "D", "E" }.Pairwise( ( a, b ) => a + "=" + b ) );
			Assert.Equal( new[] { "p:1" }, new object[] { "p", 1 }.Pairwise<string, object, string>( ( n, v ) => n + ":" + v ) );
		}

		[Fact]
		public void ZipAndUnzipPairwiseInterleaveNamesAndValues()
		{
			// Names and values are interleaved one by one: name, value, name, value.
			Assert.Equal( new object[] { "@P1", 5, "@P2", "x" }, new object[] { "@P1", "@P2" }.ZipPairwise( new object[] { 5, "x" } ) );
			Assert.Equal( new object[] { "@a", 1, "@b", 2 }, new[] { "a", "b" }.ZipPairwise( new object[] { 1, 2 }, f => "@" + f, v => v ) );
			Assert.Equal( new object[] { "@a", 1 }, new[] { Tuple.Create( "@a", (object)1 ) }.UnzipPairwise() );
			Assert.Equal( new[] { "x", "X", "y", "Y" }, new[] { Tuple.Create( "x", "X" ), Tuple.Create( "y", "Y" ) }.UnzipPairwise<string, string, string>() );
		}

		[Fact]
		public void TryGetAndSafeValueOnMissingKeys()
		{
			var d = new Dictionary<string, string> { { "MODEL3D", "1" } };
			// The one-argument TryGet returns an optional, while the two-argument form returns the
			// stored value or else the given default.
			Assert.Equal( "1", d.TryGet( "MODEL3D" ).ValueOrError() );
			Assert.False( d.TryGet( "INTERNET" ).HasValue );
			Assert.Equal( "0", d.TryGet( "INTERNET", "0" ) );
			Assert.Equal( "1", d.TryGet( "MODEL3D", "0" ) );
			Assert.False( d.SafeValue( "x" ).SelectOrFalse( v => v != null ) );
			Assert.Equal( "1", d.SafeValue( "MODEL3D" ).Select( v => v, "" ) );
			var b = new DbConnectionStringBuilder { ConnectionString = "uid=sa;port=5433" };
			// "user" is missing from the builder, so the fallback, which is the value under "uid",
			// is returned instead.
			Assert.Equal( "sa", b.SafeValue( "user", b.SafeValue( "uid", "" ) ).ToString() );
			Assert.Equal( "5432", b.SafeValue( "server", "5432" ) );
		}

		[Fact]
		public void XElementAttributeReadersDefaults()
		{
			var x = XElement.Parse( "<table name='T' identity='1' references=''/>" );
			Assert.Equal( "T", x.Str( "name" ) );
			Assert.Equal( "", x.Str( "previousNames" ) );
			Assert.Equal( "D", x.Str( "references2", "D" ) );
			// An attribute that is present but empty returns "" rather than the default, which is
			// used only when the attribute is absent.
			Assert.Equal( "", x.Str( "references", "D" ) );
			Assert.Equal( 1, x.Int( "identity", 0 ) );
			Assert.Equal( 0, x.Int( "temporary" ) );
			Assert.Equal( 7, x.Int( "trimEndNull", defaultValue: 7 ) );
			Assert.Equal( 1, x.SafeInt( "identity" ).ValueOr( 0 ) );
			Assert.False( x.SafeInt( "disabled" ).HasValue );
			Assert.Equal( "T", x.SafeStr( "name" ).ValueOr( null ) );
			Assert.False( x.SafeStr( "primaveraOrderBy" ).HasValue );
		}

		[Fact]
		public void DaysIsInclusiveAndDaysForwardBackwardStartAtTheDate()
		{
			var mon = new DateTime( 2024, 1, 1, 10, 0, 0 );
			// The dates from 1 to 3 January count as three days even though less than 48 hours
			// pass between them, so the count goes by calendar day rather than by elapsed time.
			Assert.Equal( 3, mon.Days( new DateTime( 2024, 1, 3, 9, 0, 0 ) ).Count() );
			Assert.Empty( DateTimeExtensions.Days( mon, mon.AddDays( -1 ) ) );
			Assert.Equal( new[] { mon, mon.AddDays( 1 ) }, mon.DaysForward().Take( 2 ) );
			// 1 January 2024 is a Monday, so the first Saturday counting back is two days earlier.
			Assert.Equal( mon.AddDays( -2 ), mon.DaysBackward().First( d => d.DayOfWeek == DayOfWeek.Saturday ) );
		}

		[Fact]
		public void DropMillisecondsKeepsSecondsAndKind()
		{
			// 7899999 ticks add 0.7899999 s, which is cut off rather than rounded up to 10 s.
			var d = new DateTime( 2024, 5, 6, 7, 8, 9, DateTimeKind.Utc ).AddTicks( 7899999 );
			var r = d.DropMilliseconds();
			Assert.Equal( new DateTime( 2024, 5, 6, 7, 8, 9, DateTimeKind.Utc ), r );
			Assert.Equal( DateTimeKind.Utc, r.Kind );
		}

		[Fact]
		public void QuoteWrapsWithoutDoubling()
		{
			Assert.Equal( "\"Col\"", "Col".Quote() );
			// Quote characters already inside the text are kept as they are and not doubled again.
			Assert.Equal( "'O''K'", "O''K".Quote( '\'' ) );
		}

		[Theory]
		[InlineData( null, "b", "b" )]
		[InlineData( "", "b", "b" )]
		[InlineData( "  ", "b", "b" )]
		[InlineData( "a", "b", "a" )]
		public void OrFallsBackOnBlank( string s, string alt, string expected )
		{
			// Null, empty and whitespace-only strings all fall back to the alternative.
			Assert.Equal( expected, s.Or( alt ) );
		}
	}
}
