/*
 * Tests for the dependency tracking library. Independent values and collections are sources. A
 * Dependent recomputes lazily, only when it is read after a source it read last time has changed.
 * A Visible reruns through SynchronizationContext.Post; the Loop context queues those posts so the
 * test decides when they run. The list tests trace how DependentList, DependentHierList and
 * StableUpdate keep derived lists in step with their sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dependency;
using DependencyCollections;
using Xunit;

namespace Tests
{
    public class DependencyTests
    {
        // Visible posts its runs to the creating thread's context, as on the program's UI thread; here the test runs them.
        sealed class Loop : SynchronizationContext
        {
            /// <summary>
            /// Posts are queued under a lock because Post may be called from another thread.
            /// </summary>
            readonly Queue<Action> posted = new Queue<Action>();
            public override void Post(SendOrPostCallback d, object state) { lock (posted) posted.Enqueue(() => d(state)); }
            /// <summary>
            /// Takes one action under the lock and runs it outside the lock. Actions that post
            /// further work are therefore run in the same Run call, which returns only once the
            /// queue is empty.
            /// </summary>
            public void Run() { for (;;) { Action a; lock (posted) { if (posted.Count == 0) return; a = posted.Dequeue(); } a(); } }
        }

        static void OnLoop(Action<Loop> body)
        {
            var old = SynchronizationContext.Current;
            var loop = new Loop();
            SynchronizationContext.SetSynchronizationContext(loop);
            // The previous context is restored even if the body throws, so later tests on this
            // thread are not affected.
            try { body(loop); } finally { SynchronizationContext.SetSynchronizationContext(old); }
        }

        [Fact]
        public void DependentValueRecomputesOnlyAfterItsSourceChanges()
        {
            var a = new Independent<int>(1);
            var other = new Independent<int>(5);
            int runs = 0;
            var d = new Dependent<int>(() => { runs++; return a.Value * 10; });
            Assert.Equal(10, d.Value);
            Assert.Equal(10, (int)d);
            other.Value = 6;
            // Neither writing an unrelated source nor writing the same value 1 to a makes d
            // recompute: runs stays 1.
            a.Value = 1;
            Assert.Equal(10, d.Value);
            Assert.Equal(1, runs);
            a.Value = 2;
            // Writing 2 does not recompute at once; the next read does, and runs becomes 2.
            Assert.Equal(1, runs);
            Assert.Equal(20, d.Value);
            Assert.Equal(2, runs);
        }

        [Fact]
        public void VisibleRerunsAfterWriteAndStopsAfterDispose() => OnLoop(loop =>
        {
            var a = 1.ToI<int>();
            int seen = 0, runs = 0;
            // The first run is posted when the Visible is created, so it happens inside
            // loop.Run().
            var v = new Visible(() => { seen = a; runs++; });
            loop.Run();
            Assert.Equal(1, runs);
            a.Value = 2;
            loop.Run();
            Assert.Equal(2, seen);
            v.Dispose();
            a.Value = 3;
            // After Dispose, writing a posts nothing more: seen stays 2 and runs stays 2.
            loop.Run();
            Assert.Equal(2, seen);
            Assert.Equal(2, runs);
        });

        [Fact]
        public void ChainIndependentDependentVisibleUpdates() => OnLoop(loop =>
        {
            var a = IndependentHelpers.ToIndependent("x");
            var d = new D<string>(() => a.Value + "!", null);
            string seen = null;
            using (new Visible(() => seen = d.Value, "chain"))
            {
                loop.Run();
                Assert.Equal("x!", seen);
                a.Value = "y";
                loop.Run();
                Assert.Equal("y!", seen);
            }
        });

        [Fact]
        public void WriteDuringUpdateIsPickedUp() => OnLoop(loop =>
        {
            var list = new IndependentList<string>();
            int runs = 0;
            // The first run finds the list empty and adds "searching". That write invalidates the
            // Visible during its own update, so it runs once more, finds the item and stops: 2
            // runs in all.
            var v = new Visible(() => { runs++; if (!list.Any()) list.Add("searching"); });
            loop.Run();
            Assert.Equal(2, runs);
            Assert.Equal(new[] { "searching" }, list.ToArray());
            v.Dispose();
        });

        [Fact]
        public void SentryCollectionChangesReachDependent()
        {
            var list = new IndependentList<int>();
            var dict = new IndependentDictionary<string, int>();
            var set = new IndependentHashSet<int>();
            var sentry = new Independent();
            int runs = 0;
            // One read of each collection plus the sentry registers them all as dependencies of d.
            var d = new Dependent(() => { runs++; sentry.OnGet(); list.Count(); dict.ContainsKey("k"); set.Count(); });
            d.OnGet();
            // For each source, a read with no write must not recompute, and one write must cause
            // exactly one recompute at the next OnGet.
            foreach (var write in new Action[] { () => list.Add(1), () => dict.Add("k", 1), () => set.Add(1), sentry.OnSet })
            {
                int before = runs;
                d.OnGet();
                Assert.Equal(before, runs);
                write();
                d.OnGet();
                Assert.Equal(before + 1, runs);
            }
        }

        [Fact]
        public void GetOrAddOfANewKeyReachesDependent()
        {
            var dict = new IndependentDictionary<string, int>();
            var count = new Dependent<int>(() => dict.Count);
            Assert.Equal(0, count.Value);
            // GetOrAdd of a missing key stores the factory value and returns it, and the added key
            // raises the count that the Dependent reads.
            Assert.Equal(1, dict.GetOrAdd("k", () => 1));
            Assert.Equal(1, count.Value);
        }

        [Fact]
        public void NonGenericListAccessIsRecorded()
        {
            var list = new IndependentList<int> { 1 };
            System.Collections.IList ilist = list;
            // Reads through the non-generic IList are recorded, and both the indexer write and Add
            // invalidate the Dependent.
            var read = new Dependent<string>(() => ilist[0] + "/" + ilist.Count);
            Assert.Equal("1/1", read.Value);
            ilist[0] = 2;
            Assert.Equal("2/1", read.Value);
            list.Add(3);
            Assert.Equal("2/2", read.Value);
        }

        [Fact]
        public void DependentListFollowsSourceAndReusesItems()
        {
            var src = new IndependentList<int>(new[] { 1, 2 });
            var removed = new List<string>();
            // src goes from [1, 2] to [0, 1, 2] to [0, 1], so the items become "0" and "1". The
            // existing "1" is reused as the same instance at index 1, and "2" is passed to the
            // removal callback.
            var dl = new DependentList<int, string>(() => src, s => int.Parse(s), i => i.ToString(), removed.Add);
            var first = dl.Value[0];
            src.Insert(0, 0);
            src.Remove(2);
            Assert.Equal(new[] { "0", "1" }, dl.ToArray());
            Assert.Same(first, dl.Value[1]);
            Assert.Equal(new[] { "2" }, removed);
        }

        [Fact]
        public void DependentHierListListsTreeDepthFirst()
        {
            var roots = new IndependentList<string> { "a", "b" };
            // Strings shorter than 2 get two children and the longer ones none, so each root lists
            // its two children after it at depth 1; for example hier.Value[1] is a1 with depth 1.
            var hier = new DependentHierList<string, Tuple<string, int>>(() => roots, s => s.Length < 2 ? new[] { s + "1", s + "2" } : new string[0],
                t => t.Item1, t => t.Item2, Tuple.Create);
            Assert.Equal("a a1 a2 b b1 b2", string.Join(" ", hier.Value.Select(t => t.Item1)));
            Assert.Equal(1, hier.Value[1].Item2);
            roots.Remove("a");
            Assert.Equal("b b1 b2", string.Join(" ", hier.Value.Select(t => t.Item1)));
        }

        [Fact]
        public void StableUpdateKeepsMovesInsertsAndDeletes()
        {
            // Position 0 is a fixed header outside the synced range.
            var dst = new List<string> { "head", "A", "B", "C" };
            var created = new List<string>();
            var deleted = new List<string>();
            Action<IEnumerable<string>> delete = items => { foreach (var i in items) { deleted.Add(i); dst.Remove(i); } };
            Func<char, string> create = c => { var s = c.ToString(); created.Add(s); return s; };
            // Trace from A, B, C after the header to source "BDA": C is deleted, D is created, and
            // the move callback puts A after D, giving head, B, D, A.
            DependentList.StableUpdate(1, "BDA", c => c.ToString(), dst.Skip(1), s => s, create, pos => dst[pos], dst.Insert, delete,
                (item, pos) => { dst.Remove(item); dst.Insert(pos, item); });
            Assert.Equal(new[] { "head", "B", "D", "A" }, dst);
            Assert.Equal(new[] { "C" }, deleted);
            Assert.Equal(new[] { "D" }, created);
            // Without updateItem kept items stay where they are; new ones still go to their source position.
            DependentList.StableUpdate(1, "ABE", c => c.ToString(), dst.Skip(1), s => s, create, pos => dst[pos], dst.Insert, delete);
            Assert.Equal(new[] { "head", "B", "A", "E" }, dst);
        }
    }
}
