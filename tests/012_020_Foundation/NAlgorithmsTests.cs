/*
 * Checks the graph extension methods (topological sort, descendants, paths, cycle removal,
 * reversal and tree walks) on small graphs written as "from>to" strings. graph groups these pairs
 * by source into adjacency lists. edges turns the lists into the successor function the algorithms
 * take, and returns an empty list for a vertex with no outgoing edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FLib;
using NAlgorithms;
using Xunit;

namespace Tests
{
	public class NAlgorithmsTests
	{
		static Func<string, IEnumerable<string>> edges( Dictionary<string, IList<string>> g ) => v => g.TryGetValue( v, out var e ) ? e : new List<string>();

		static Dictionary<string, IList<string>> graph( params string[] pairs ) =>
			pairs.Select( p => p.Split( '>' ) ).GroupBy( p => p[0], p => p[1] ).ToDictionary( g => g.Key, g => (IList<string>)g.ToList() );

		[Fact]
		public void TopologicalSortPutsSuccessorsFirstAndStopsOnCycles()
		{
			var dag = graph( "a>b", "a>c", "b>d", "c>d" );
			// Successors come first, so d precedes b and c, which both precede a.
			var order = new[] { "a", "b", "c", "d" }.TopologicalSort( edges( dag ) ).ToList();
			Assert.Equal( 4, order.Count );
			Assert.True( order.IndexOf( "d" ) < order.IndexOf( "b" ) && order.IndexOf( "b" ) < order.IndexOf( "a" ) && order.IndexOf( "c" ) < order.IndexOf( "a" ) );
			// On the x>y>x cycle the sort still ends, yielding both vertices.
			Assert.Equal( 2, new[] { "x" }.TopologicalSort( edges( graph( "x>y", "y>x" ) ) ).Count() );
			// d can be reached through both b and c, but it is listed once among the three
			// descendants.
			Assert.Equal( new[] { "b", "c", "d" }, "a".Descendants( edges( dag ) ).Select( t => t.Item1 ).OrderBy( v => v ) );
			Assert.Equal( 2, "x".Descendants( edges( graph( "x>y", "y>x" ) ) ).Count() );
			// The order is depth-first: b, then d under it, then c; d is not repeated.
			Assert.Equal( new[] { "b", "d", "c" }, "a".Ancestors( edges( dag ) ) );
			Assert.Equal( new[] { "y", "x" }, "x".Ancestors( edges( graph( "x>y", "y>x" ) ) ) );
		}

		[Fact]
		public void PathsListEveryPathEndFirst()
		{
			var paths = "a".Paths( edges( graph( "a>b", "b>c", "a>d" ) ) ).Select( p => string.Concat( p ) ).ToList();
			// Each path is listed from its end back to a, deeper paths before shorter ones, and
			// the start alone comes last.
			Assert.Equal( new[] { "cba", "ba", "da", "a" }, paths );
		}

		[Fact]
		public void RemoveCyclesCutsOnlyCycleEdges()
		{
			var g = graph( "a>b", "a>c", "b>d", "c>d", "d>a", "e>e" );
			// RemoveCycles changes g in place; the returned vertices here are the targets of the
			// back edge d>a and of the e>e self-loop.
			var removed = DirectedGraph.RemoveCycles( g );
			Assert.Equal( new[] { "a", "e" }, removed.Distinct().OrderBy( v => v ) );
			Assert.Equal( new[] { "d" }, g["c"] );
			// With d>a cut, a sort from a reaches all four vertices a, b, c and d.
			Assert.Equal( 4, new[] { "a" }.TopologicalSort( edges( g ) ).Count() );
			var rev = DirectedGraph.Reverse( g );
			// Reverse maps each target to its sources, so d gets b and c.
			Assert.Equal( new[] { "b", "c" }, rev["d"].OrderBy( v => v ) );
		}

		[Fact]
		public void TreeGraphWalksDepthFirstWithLevelsAndParents()
		{
			var tree = graph( "r>a", "r>b", "a>c" );
			// The walk finishes a's whole subtree before visiting b, and each label carries its
			// depth, starting at 0 for the root.
			Assert.Equal( new[] { "r0", "a1", "c2", "b1" }, "r".DepthFirst( edges( tree ), ( v, l ) => v + l ) );
			// Each value is built from the parent's value plus the vertex, so c, under a under r,
			// gives "rac".
			Assert.Equal( new[] { "r", "ra", "rac", "rb" }, TreeGraph.DepthFirst( "r", edges( tree ), ( p, v, l ) => p + v, ( v, l ) => v ) );
			var parent = new Dictionary<string, string> { { "a", "r" }, { "c", "a" } };
			// The parent chain is followed until the lookup returns None; GetReversedPath2 stops
			// on null instead.
			Assert.Equal( new[] { "c", "a", "r" }, "c".GetReversedPath( v => parent.TryGetValue( v, out var p ) ? p.ToOption() : None<string>.Value ) );
			Assert.Equal( new[] { "c", "a", "r" }, "c".GetReversedPath2( v => parent.TryGetValue( v, out var p ) ? p : null ) );
		}
	}
}
