/*
 * Demonstrates the ParBuild API: a sample build declares a root step, a one-parameter group and a
 * nested two-parameter group, then executes them with up to ten actions at once. ParamTargetKey
 * pairs a type with a parameter value for use as a dictionary key.
 */
using System;
using System.Collections.Concurrent;
using NExtensions;
using System.Threading;

namespace NBuild
{
    public class ParamTargetKey
    {
        public readonly Type Target;
        public readonly object Param;

        public ParamTargetKey(Type target, object param)
        {
            Target = target;
            Param = param;
        }

        public override bool Equals(object obj)
        {
            var o = obj as ParamTargetKey;
            if (o == null) return false;
            // Param must be non-null, since Equals and GetHashCode call it directly.
            return Target.Equals(o.Target) && Param.Equals(o.Param);
        }

        public override int GetHashCode()
        {
            return Target.GetHashCode() ^ Param.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0}({1})", Target, Param);
        }
    }

    public class SampleBuild : ParBuild
    {
        public SampleBuild() : base(maxParallel:10) { }

        void white() { Message("white!"); Thread.Sleep(1000); }
        void black() { Message("black!"); Thread.Sleep(2000); }
        void red(int x, int delay) { Message("red!"); Thread.Sleep(1000*delay); }
        void blue(int x, int delay) { Thread.Sleep(1000*delay); }
        /// <summary>
        /// Sleeps delay tenths of a second: delay 5 gives 5000/10 = 500 ms.
        /// </summary>
        void green(int delay) { Thread.Sleep(1000*delay/10); }
        void yellow(int delay) { Thread.Sleep(1000*delay/10); }
        void purple(int delay) { Thread.Sleep(1000*delay/10); }

        void magenta(string s) { Message("magenta!"); }

        public void Sample()
        { 
            // white then black run one after the other on the root node, taking about 3 s.
            Par(white, black).If(()=>true).Options(parallel: false);

            BeginPar(super_params=>new object[]{"a"}, new object[]{"a"});
            Par<string>(magenta).If(()=>true);
            EndPar();


            BeginPar(super_params=>new object[]{10}, new object[]{10});
            BeginPar(super_params=>new object[]{3, 1}, new object[]{3, 1});
            // Runs red(10, 3) and red(10, 1) concurrently, one per inner node, because each node
            // passes its outer and inner values.
            Par<int, int>(red).If(()=>true);
            EndPar();
            EndPar();

            ExecuteBuild();
        }
    }
}
