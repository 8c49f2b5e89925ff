using System;
using System.Collections.Generic;
using System.Linq;
using NExtensions;
namespace NAlgorithms
{
	public static class DirectedGraph
	{
		//	Returns the original vertex, and the descendants of that vertex.
		//	We return the edge path in the form of Tuple<Vertex,Vertex>
		public static IEnumerable<T> DescendantsAndSelf<T>(this T vertex, Func<T,IEnumerable<T>> incomingEdges) { yield return vertex; foreach(var t in vertex.Descendants(incomingEdges)) yield return t.Item1; }
		public static IEnumerable<Tuple<T,T>> Descendants<T>(this T vertex, Func<T,IEnumerable<T>> incomingEdges) { return descendants(vertex,incomingEdges,new HashSet<T>()); }
		private static IEnumerable<Tuple<T,T>> descendants<T>(T vertex, Func<T,IEnumerable<T>> incomingEdges, HashSet<T> visited)
		{
			foreach(var v in incomingEdges(vertex))
			{
				if(!visited.Contains(v))
				{
					visited.Add(v);
					// Each vertex is reported once, paired with the vertex it was first reached from.
					yield return Tuple.Create(v,vertex);
					foreach(var w in descendants(v,incomingEdges,visited))
						yield return w;
				}
			}
		}
		/// <summary>
		/// Each vertex reachable from vertexFrom is yielded once, along the first route found, so
		/// cycles end.
		/// </summary>
		public static IEnumerable<T> Ancestors<T>(this T vertexFrom, Func<T,IEnumerable<T>> outgoingEdges)
		{
			return reachableFrom(vertexFrom,outgoingEdges,new HashSet<T>());
		}
		public static IEnumerable<T> TopologicalSort<T>(this IEnumerable<T> vertices, Func<T,IEnumerable<T>> outgoingEdges)
		{
			return orderedVertices(vertices,outgoingEdges,new HashSet<T>());
		}
		private static IEnumerable<T> orderedVertices<T>(IEnumerable<T> vertices, Func<T,IEnumerable<T>> outgoingEdges, HashSet<T> visited)
		{
			foreach(var v in vertices)
			{
				// Successors are emitted before the vertex itself, so every vertex follows
				// everything reachable from it; a visited vertex is not entered again.
				if(!visited.Add(v))
					continue;
				foreach(var w in orderedVertices(outgoingEdges(v),outgoingEdges,visited))
					yield return w;
				yield return v;
			}
		}

		public static IEnumerable<IList<T>> FullIncomingPaths<T>(this T vertexTo, Func<T,IEnumerable<T>> incomingEdges)
		{
			return fullIncomingPaths(vertexTo,incomingEdges).Where(path=>path.Count!=0);
		}
		private static IEnumerable<IList<T>> fullIncomingPaths<T>(T vertexTo, Func<T,IEnumerable<T>> incomingEdges)
		{
			var currentPath = new Stack<IEnumerator<T>>();
			currentPath.Push(vertexTo.ToEnumerable().GetEnumerator());
			while(currentPath.Count>0)
			{
				// fullPath pops the stack at its end, so the loop ends once the start vertex's
				// enumerator is exhausted; empty lists are filtered out by the caller.
				yield return currentPath.fullPath(incomingEdges).ToList();
			}
		}
		
		static IEnumerable<T> fullPath<T>(this Stack<IEnumerator<T>> currentPath, Func<T,IEnumerable<T>> incomingEdges)
		{
			if(currentPath.Peek().MoveNext())
			{
				// Always MoveNext before the yield, because the caller is iterating
					foreach(var vertex in currentPath.Skip(1).Reverse().Select(curr=>curr.Current))
						yield return vertex;
					// Descends along the first edge at every level until a vertex with no edges is
					// reached, emitting each vertex on the way.
					do {
						yield return currentPath.Peek().Current;
						currentPath.Push(incomingEdges(currentPath.Peek().Current).GetEnumerator());
					}
					while(currentPath.Peek().MoveNext());
			}
			// An element has arrived with no incoming edges.
			currentPath.Pop();
		}

		public static IEnumerable<IList<T>> IncomingPaths<T>(this T vertexTo, Func<T,IEnumerable<T>> incomingEdges)
		{
			return vertexTo.Paths(incomingEdges);
		}
		public static IEnumerable<IList<T>> OutgoingPaths<T>(this T vertexFrom, Func<T,IEnumerable<T>> outgoingEdges)
		{
			return vertexFrom.Paths(outgoingEdges);
		}
		public static IEnumerable<IList<T>> Paths<T>(this T vertex, Func<T,IEnumerable<T>> edges)
		{
			var currentPath = new Stack<IEnumerator<T>>();
			currentPath.Push(vertex.ToEnumerable().GetEnumerator());
			while(currentPath.Count>0)
			{
				// Always MoveNext before the yield, because the caller is iterating
				if(currentPath.Peek().MoveNext())
				{
					// Process the current vertex, and put the next edges on to continue the iteration
					currentPath.Push(edges(currentPath.Peek().Current).GetEnumerator());
				}
				else
				{
					// An element has arrived with no incoming edges : it's complete, return the path so far
					// Last action:
					currentPath.Pop();
					// The stack enumerates from top down, so a path is listed from the end vertex
					// back to the start; the empty stack after the last pop yields nothing.
					if(currentPath.Count!=0)
						yield return currentPath.Select(en=>en.Current).ToList();
				}
			}
		}

		public static IEnumerable<T> BidirectionallyReachableFrom<T>(this T vertex, Func<T,IEnumerable<T>> incomingEdges, Func<T,IEnumerable<T>> outgoingEdges)
		{
			return vertex.bidirectionallyReachableFrom(incomingEdges,outgoingEdges,new HashSet<T>());
		}
		private static IEnumerable<T> bidirectionallyReachableFrom<T>(this T vertex, Func<T,IEnumerable<T>> incomingEdges, Func<T,IEnumerable<T>> outgoingEdges, HashSet<T> visited)
		{
			// Outgoing and incoming edges are followed alike, so the result is the weakly
			// connected component, excluding the start unless it lies on a cycle.
			foreach(var v in outgoingEdges(vertex).Concat(incomingEdges(vertex)))
			{
				if(!visited.Contains(v))
				{
					visited.Add(v);
					yield return v;
					foreach(var w in v.bidirectionallyReachableFrom(incomingEdges,outgoingEdges,visited))
						yield return w;
				}
			}
		}
		/// returns only the vertices that are reachable from a given vertex... excluding the original value.
		public static IEnumerable<T> ReachableFrom<T>(T vertex, Func<T,IEnumerable<T>> edges)
		{
			return reachableFrom(vertex,edges,new HashSet<T>());
		}
		private static IEnumerable<T> reachableFrom<T>(T vertex, Func<T,IEnumerable<T>> outgoingEdges, HashSet<T> visited)
		{
			foreach(var v in outgoingEdges(vertex))
			{
				if(!visited.Contains(v))
				{
					visited.Add(v);
					yield return v;
					foreach(var w in reachableFrom(v,outgoingEdges,visited))
						yield return w;
				}
			}
		}

		//	Just checking to see if segments overlap at vertex in a list might be insufficient; so long as just one is
		//	derived and shortened at other vertices along the path, it could mask multiple occurrences of the path segment.
		static bool containsAdjacentElements<T>(IList<T> list, T v, T w)
		{
			for(var i=0;i<list.Count-1;++i)
			{
				if(list[i].Equals(v) && list[i+1].Equals(w)
					|| list[i].Equals(w) && list[i+1].Equals(v))
				{
					return true;
				}
			}
			return false;
		}
		public class Path<TVertex>
		{
			public readonly IList<Seg> Segments;
			public class Seg
			{
				public readonly IList<TVertex> Subpath;
				public readonly bool Forward;
				internal Seg(IEnumerable<TVertex> subpath, bool forward)
				{
					Subpath = subpath.ToList();
					Forward = forward;
				}
				public Tuple<IList<TVertex>,bool> ToTuple() { return this.Subpath.Tuple(this.Forward); }
				public override string ToString() { return Subpath.Select(v=>v).JoinWith(CollectionExtensions.Inf(Forward?" -> ":" <- ")); }

			}

			private readonly Func<TVertex, string> vertexToString;
			internal Path(Stack<IEnumerator<IList<TVertex>>> path, int n, Func<TVertex, string> vertexToString)
			{
				this.vertexToString = vertexToString;
				Segments = new List<Seg>();
				var col = 0;
				foreach(var en in path)
				{
					// Segments alternate direction; n selects whether the innermost segment is
					// forward, with the first pass starting forward and the second backward.
					Segments.Add(new Seg(en.Current,(path.Count-col)%2==n));
					++col;
				}
			}
			public override string ToString() { return Segments.Select(s=>s.Subpath.Select(v=>vertexToString(v)).JoinWith(CollectionExtensions.Inf(s.Forward?" -> ":" <- "))).JoinWith(CollectionExtensions.Inf(" | ")); }
			public IEnumerable<TVertex> JoinSegments() { return Segments.SelectMany((seg,pos)=>seg.Subpath.Skip(pos==0?0:1)); }
		}
		public static IEnumerable<Path<TVertex>> Paths<TVertex>(this TVertex vertex, Func<TVertex, IEnumerable<TVertex>> incomingEdges, Func<TVertex, IEnumerable<TVertex>> outgoingEdges, Predicate<TVertex> includeVertex, Func<TVertex, string> vertexToString)
		{
			var currentPath = new Stack<IEnumerator<IList<TVertex>>>();
			// An edge is excluded when its two ends already sit next to each other in a segment on
			// the stack, in either order, so no edge is walked twice.
			Func<TVertex,bool,IEnumerable<TVertex>> edges = (v,fwd) =>
				(fwd?incomingEdges:outgoingEdges)(v).Where(w =>
					includeVertex(w) && !currentPath.Any(enSeg=>containsAdjacentElements(enSeg.Current,v,w)));

			var bForward = true;
			for(var n=0;n<2;++n)
			{
				bForward = n==0;
				// The start is a single segment holding only the vertex, so the first MoveNext
				// sees one one-element path.
				var start = vertex.ToEnumerable().ToList().ToEnumerable().ToList();
				currentPath.Push(start.GetEnumerator());
				while(currentPath.Count>0)
				{
					if(currentPath.Peek().MoveNext())
					{
						var next = currentPath.Peek().Current.First().Paths(v=>edges(v,(currentPath.Count-1)%2==n))
							.Where(seg=>seg.Count>1 && !currentPath.Skip(1).Where(s=>s.Current.Count>1).Any(s=>s.Current.Any(v=>seg.Contains(v))))
							.ToList();
						currentPath.Push(next.GetEnumerator());
						bForward = !bForward;
					}
					else
					{
						// Last action:
						currentPath.Pop();
						if(currentPath.Count>0)
							yield return new Path<TVertex>(currentPath,n,vertexToString);
					}
				}
			}
		}

		private static IEnumerable<Tuple<IList<T>,bool>> pathSegments<T>(HashSet<Tuple<T,T>> removedEdges, T vertex, Func<T,IEnumerable<T>> edges, Func<T,IEnumerable<T>> reverseEdges, bool bForward)
		{
			Func<T,IEnumerable<T>> remainingEdges = v => edges(v).Where(w =>
				!removedEdges.Contains(Tuple.Create(v,w)) && !removedEdges.Contains(Tuple.Create(w,v)));
			var segments = vertex.Paths(remainingEdges).ToList();
			foreach(var seg in segments.Where(s=>s.Count>1))
			{
				for(var i=0;i<seg.Count-1;++i)
					removedEdges.Add(Tuple.Create(seg[i],seg[i+1]));
				yield return Tuple.Create(seg,bForward);
				// Each segment's first vertex starts the next search in the opposite direction,
				// with the edge sets swapped.
				foreach(var s in pathSegments(removedEdges,seg.First(),reverseEdges,edges,!bForward))
					yield return s;
			}
		}

		// Creating a reverse graph is relatively efficient in O(vn), where v is number of vertices, and n is number of lists.
		public static Dictionary<T,IList<T>> Reverse<T>(Dictionary<T,IList<T>> source)
		{
			var retval = new Dictionary<T,IList<T>>();
			//	Avoid concurrent modification issues, for vertices lacking edges:
			foreach(var kvp in source.Where(ss=>!ss.Value.Any()))
				retval.Add(kvp.Key,new List<T>());
			foreach(var kvp in source)
			{
				foreach(var v in kvp.Value)
				{
					IList<T> list;
					if(!retval.TryGetValue(v,out list))
						retval.Add(v,(list=new List<T>()));
					list.Add(kvp.Key);
				}
			}
			return retval;
		}
		// returns a list of edges that were removed to break the loop.
		// The typical complexity is O(vn), where v is the number of vertices, and n is the number of edges.
		//	In the worst case of a fully connected loopy topology, the complexity becomes O(v^2n), or O(n^3).
		static public IList<T> RemoveCycles<T>(Dictionary<T,IList<T>> graph)
		{
			var retval = new List<T>();
			foreach(var kvp in graph)
				removeCycles(kvp.Key,kvp.Value,graph,new HashSet<T>(),new HashSet<T>(),retval);
			return retval;
		}
		// Visited is necessary to catch backward loops, which would not be deleted from Node to Node's adjacency list ("adjacencies").
		// path holds the vertices on the current walk: an edge back into it closes a cycle.
		static private void removeCycles<T>(T anchor, IList<T> edges, Dictionary<T,IList<T>> graph, HashSet<T> visited, HashSet<T> path, List<T> removedEdges)
		{
			var i=0;
			while(i!=edges.Count)
			{
				var to = edges[i];
				var firstTime = visited.Add(to);
				if(to.Equals(anchor) || path.Contains(to))
				{
					// The removed edge is recorded only by its target vertex, not its source.
					removedEdges.Add(edges[i]);
					edges.RemoveAt(i);
				}
				else
				{
					if(firstTime && graph.ContainsKey(to))
					{
						path.Add(to);
						removeCycles(anchor,graph[to],graph,visited,path,removedEdges);
						path.Remove(to);
					}
					++i;
				}
			}
		}
	}
}
