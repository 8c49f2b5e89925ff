/*
 * Builds a tree of parameterised action groups through nested BeginPar, Par and EndPar calls, then
 * runs that tree on tasks with ExecuteBuild. Each ParNodeGroup asks its DGetParams for values and
 * creates one ParNode per value. A node runs its own actions, then each child group in turn,
 * waiting for all of that group's nodes before running the actions queued after it. Actions
 * receive the values of every node on the path below the root, so an action at depth two gets two
 * arguments. A shared semaphore caps how many actions execute at once, and a task-id table lets
 * log lines be prefixed with the running action and its parameters.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using NExtensions;

namespace NBuild
{
    /// <summary>
    /// Receives the values of the enclosing nodes, outermost first, and returns one value per node
    /// to create.
    /// </summary>
    public delegate object[] DGetParams(object[] parms);
    /// <summary>
    /// Receives the node-path values, outermost first; the number of elements equals the nesting
    /// depth of the group the action was added to.
    /// </summary>
    public delegate void     DParamAction(object[] parms);

    internal class NodeContext
    {
        public readonly LoggingBuild Log;
        readonly Semaphore executionSlots;

        public NodeContext(LoggingBuild build, int maxParallel)
        {
            Log = build;
            // All slots start free, and maxParallel is the most actions executing at once across
            // the whole build; the Semaphore constructor rejects values below 1.
            executionSlots = new Semaphore(maxParallel, maxParallel);
        }

        public void AcquireExecutionSlot()
        {
            executionSlots.WaitOne();
        }

        public void ReleaseExecutionSlot()
        {
            executionSlots.Release();
        }
    }

    internal class ParallelActionGroup
    {
        public readonly ActionInfo[] Actions;
        /// <summary>
        /// Evaluated at run time, once for each node that reaches this group, not when the build is
        /// declared.
        /// </summary>
        public Func<bool> Condition = ()=>true;
        /// <summary>
        /// When false, or when the group holds one action, the actions run one after another on the
        /// node's own task.
        /// </summary>
        public bool Parallel = true;

        public ParallelActionGroup(IEnumerable<ActionInfo> actions)
        {
            Actions = actions.ToArray();
        }
    }

    internal class ActionInfo
    {
        public readonly String Name;
        public readonly DParamAction Action;

        public ActionInfo(string name, DParamAction action)
        {
            Name = name;
            Action = action;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class ParOptions
    {
        internal ParallelActionGroup ParallelActionGroup;

        public ParOptions Options(bool parallel = true)
        {
            // Options and If change the group already stored in the tree by reference, so chaining
            // them after Par still affects execution.
            ParallelActionGroup.Parallel = parallel;
            return this;
        }

        public ParOptions If(Func<bool> condition)
        {
            ParallelActionGroup.Condition = condition;
            return this;
        }
    }

    internal class ParNodeGroup
    {
        public readonly ParBuild Build;
        public readonly ParNodeGroup ParentGroup;
        public object[] DebugParams;
        public readonly DGetParams GetParams;

        public readonly List<ParNodeGroup> NodeGroups = new List<ParNodeGroup>();
        public readonly List<ParallelActionGroup> Actions = new List<ParallelActionGroup>();
        public readonly List<ParallelActionGroup> ParentActions = new List<ParallelActionGroup>();

        public ParNodeGroup(ParBuild build, DGetParams getParams, ParNodeGroup parentGroup)
        {
            Build = build;
            GetParams = getParams;
            ParentGroup = parentGroup;
        }

        /// <summary>
        /// Collects ancestor node values, excluding the root, outermost first; for a group under
        /// node 10 the call is GetParams([10]). Each returned value becomes a ParNode whose task
        /// starts at once, so sibling nodes run concurrently. With wait set, WaitAll rethrows any
        /// node failure as an AggregateException to the caller.
        /// </summary>
        internal void CreateAndStartNodes(bool wait, ParNode parentNode, NodeContext nodeContext)
        {
            var parentValues = new List<object>();
            for (ParNode var = parentNode; var != null && !var.IsRoot; var = var.ParentNode)
                parentValues.Insert(0, var.Value);
            var parms = GetParams(parentValues.ToArray());

            var nodes = new List<ParNode>();
            var start = DateTime.Now;
            foreach (var parm in parms)
            {
                var node = new ParNode(parm, this, parentNode, nodeContext);
                nodes.Add(node);
                node.CreateAndStartRunner(false);
            }
            if (wait)
            {
                Task.WaitAll(nodes.Select(n=>n.Runner).ToArray());
                var duration = DateTime.Now.Subtract(start);
            }
        }

        public static ParNodeGroup CreateRootNodeGroup(ParBuild build, NodeContext nodeContext)
        {
            // The root group yields a single null value, giving exactly one root node with no
            // parent.
            return new ParNodeGroup(build, parms=>new object[]{null}, null);
        }
    }

    internal class ParNode
    {
        public object Value;
        public readonly ParNodeGroup NodeGroup;
        public readonly ParNode ParentNode;
        internal Task Runner;
        readonly NodeContext NodeContext;

        public ParNode(object value, ParNodeGroup nodeGroup, ParNode parentNode, NodeContext nodeContext)
        {
            Value = value;
            NodeGroup = nodeGroup;
            ParentNode = parentNode;
            NodeContext = nodeContext;
        }

        public override string ToString()
        {
            return Value == null ? "<root>" : Value.ToString();
        }

        /// <summary>
        /// Only the root node lacks a parent, and its null value is left out of every parameter
        /// list.
        /// </summary>
        public bool IsRoot { get { return ParentNode == null; } }

        public void CreateAndStartRunner(bool wait)
        {
            // Runner is created only once, so repeated calls neither rebuild nor restart the task.
            if (Runner == null)
            {
                Runner = NodeGroup.Build.CreateTask(run);

                // The continuation is attached before Start and fires only when the task faults,
                // logging each inner exception.
                Runner.ContinueWith(
                    log_task_exceptions,
                    TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled 
                    | TaskContinuationOptions.ExecuteSynchronously);

                Runner.Start();
                if (wait) Runner.Wait();
            }
        }

        void run()
        {
            var values = new List<object>();
            // Builds the path values outermost first, e.g. [10, 3] for node 3 under node 10. These
            // values are registered under the current task id for log prefixes.
            for (ParNode var = this; !var.IsRoot; var = var.ParentNode)
                values.Insert(0, var.Value);

            NodeGroup.Build.RegisterTask(Task.CurrentId, null, values.ToArray());

            run_actions(NodeGroup.Actions, values.ToArray());


            // Own actions run first. Then each child group runs to completion, in declaration
            // order, before the actions queued after it (ParentActions) run with this node's
            // values.
            foreach (var group in NodeGroup.NodeGroups)
            {
                try
                {
                    group.CreateAndStartNodes(true, this, NodeContext);
                }
                catch (AggregateException exceptions)
                {
                    // A failing child group is logged here and does not stop the later groups or
                    // the ParentActions of this node. The same failure can also be logged by the
                    // task continuation.
                    foreach (var e in exceptions.InnerExceptions)
                        NodeContext.Log.Error(e.ToString());
                }
                run_actions(group.ParentActions, values.ToArray());
            }
        }

        void run_actions(IEnumerable<ParallelActionGroup> actionGroups, object[] parms)
        {
            foreach (var actionGroup in actionGroups)
            {
                // A false condition skips every action in the group, naming each one on the
                // current task before logging it as skipped, so the log prefix shows it.
                if (!actionGroup.Condition())
                {
                    foreach (var actionInfo in actionGroup.Actions)
                    {
                        NodeGroup.Build.SetTaskName(Task.CurrentId, actionInfo.Name);
                        NodeGroup.Build.LogBuild(actionInfo.Name + " skipped (false condition)");
                    }
                    continue;
                }
                else if (!actionGroup.Parallel || actionGroup.Actions.Length == 1)
                {
                    // Sequential path: each action runs on the calling node's task, which is
                    // renamed to the action first so log prefixes match.
                    foreach (var actionInfo in actionGroup.Actions)
                    {
                        NodeGroup.Build.SetTaskName(Task.CurrentId, actionInfo.Name);
                        run_action(actionInfo, parms);
                    }
                }
                else
                { 
                    // Parallel path: one unstarted task per action, each given a fault-logging
                    // continuation before it starts. WaitAll blocks the node until all finish and
                    // throws an AggregateException if any failed, which ends this node's run.
                    var tasks = actionGroup.Actions.Select(
                        act => NodeGroup.Build.CreateTask(() => run_action(act, parms), 
                                                                          act.Name, parms)).ToArray();

                    foreach (var task in tasks)
                    {
                        task.ContinueWith(
                            log_task_exceptions,
                            TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled
                            | TaskContinuationOptions.ExecuteSynchronously);
                        task.Start();
                    }
                    Task.WaitAll(tasks);
                }
            }
        }

        void run_action(ActionInfo actionInfo, object[] parms)
        {
            // Joins the parameter values for the log lines, e.g. "10, 3".
            var parm_str = String.Join(", ", parms);

            NodeGroup.Build.RegisterTask(Task.CurrentId, actionInfo.Name, parms);
            // The slot is awaited after registering, so "started" is logged and timing begins only
            // once the action can run. The finally returns the slot even when the action throws.
            NodeContext.AcquireExecutionSlot();
            NodeContext.Log.LogBuild("{0}({1}) started", actionInfo.Name, parm_str);
            var start = DateTime.Now;
            try
            {
                actionInfo.Action(parms);
            }
            finally
            {
                NodeContext.ReleaseExecutionSlot();
            }
            var end = DateTime.Now;
            var duration = end.Subtract(start);
            // Duration is cut to whole hours, minutes and seconds, so 2.7 s logs as 00:00:02.
            // Nothing is logged here when the action throws.
            NodeContext.Log.LogBuild("    {0}({1}) done in {2}", actionInfo.Name, parm_str, 
                new TimeSpan(duration.Hours, duration.Minutes, duration.Seconds));
        }

        void log_task_exceptions(Task task)
        {
            // Each inner exception is logged with its stack trace; because the predicate returns
            // false, Handle rethrows them as a new AggregateException inside this continuation.
            if (task.Exception != null)
                task.Exception.Handle(e => 
                    {
                        NodeContext.Log.Error(e.Message + Environment.NewLine + e.StackTrace);
                        return false;
                    });
        }
    }

    public abstract class ParBuild : LoggingBuild
    {
        /// <summary>
        /// Root of the declared tree. level is the current nesting depth of BeginPar calls,
        /// starting at 0.
        /// </summary>
        ParNodeGroup root;
        int level = 0;
        NodeContext nodeContext;

        internal class TaskInfo
        {
            internal string Name;
            internal object[] Params;
        };

        /// <summary>
        /// Maps task ids to the action name and parameters used to prefix log messages; entries are
        /// created on first registration and updated afterwards.
        /// </summary>
        readonly ConcurrentDictionary<int, TaskInfo> TaskTable = new ConcurrentDictionary<int, TaskInfo>();

        public ParBuild(int maxParallel) : base()
        {
            nodeContext = new NodeContext(this, maxParallel);
            root = ParNodeGroup.CreateRootNodeGroup(this, nodeContext);
        }

        protected void BeginPar(DGetParams getParams, object[] debugParams=null)
        {
            // Adds a new child group to the most recently declared group at the current depth,
            // then deepens the level. Later Par calls target the new group until EndPar.
            applyToLevel(level++, true, node=>
                node.NodeGroups.Add(new ParNodeGroup(this, getParams, node){DebugParams = debugParams}));
        }

        protected void BeginPar(params Object[] parms)
        {
            // Returns the same fixed values whatever the enclosing node values are.
            BeginPar(super_params => parms, debugParams: parms);
        }

        ParOptions PAR(int lev, string[] names, DParamAction[] actions)
        {
            // Rejects mismatched arities: Par with no type arguments works only at level 0,
            // Par<T1> only at 1, and Par<T1,T2> only at 2.
            assertLevel(lev, string.Join(", ", names));
            var opt = new ParOptions();
            applyToLevel(level, true, node=>
            {
                opt.ParallelActionGroup = new ParallelActionGroup(actions.Select((act, num) => new ActionInfo(names[num], act)));
                // If the target group already has child groups, the actions are queued after the
                // last of them and run once its nodes finish. Otherwise they become the group's
                // own actions, run before any child groups.
                if (node.NodeGroups.Count > 0)
                    node.NodeGroups[node.NodeGroups.Count-1].ParentActions.Add(opt.ParallelActionGroup);
                else
                    node.Actions.Add(opt.ParallelActionGroup);
            });
            return opt;
        }

        protected ParOptions Par(params Action[] actions)
        {
            // Action names come from the delegate's method name, e.g. white for the method group
            // white.
            return PAR(0, actions.Select(a=>a.Method.Name).ToArray(),
                actions.Select(act=> new DParamAction(parms=>act())).ToArray());
        }

        protected ParOptions Par<T1>(params Action<T1>[] actions)
        {
            return PAR(1, actions.Select(act => act.Method.Name).ToArray(),
                actions.Select(act => new DParamAction(parms => 
                    checkedInvoke(act.Method.Name, act, parms))).ToArray());
        }

        protected ParOptions Par<T1,T2>(params Action<T1,T2>[] actions)
        {
            return PAR(2, actions.Select(act => act.Method.Name).ToArray(),
                actions.Select(act => new DParamAction(parms => 
                    checkedInvoke(act.Method.Name, act, parms))).ToArray());
        }

        protected void EndPar()
        {
            level--;
        }

        void checkedInvoke<T1>(string name, Action<T1> action, object[] parms)
        {
            check<T1>(name, 0, parms);
            action((T1)parms[0]);
        }

        void checkedInvoke<T1,T2>(string name, Action<T1,T2> action, object[] parms)
        {
            check<T1>(name, 0, parms);
            check<T2>(name, 1, parms);
            action((T1)parms[0], (T2)parms[1]);
        }

        /// <summary>
        /// Checks the exact runtime type, not assignability, so a boxed int passed where T is long
        /// throws; the reported position is 1-based. A null value throws a NullReferenceException
        /// from GetType.
        /// </summary>
        void check<T>(string name, int pos, object[] parms)
        {
            if (parms[pos].GetType() != typeof(T)) throw new Exception(string.Format(
                "{0}: cannot cast argument {1} from type {2} to {3}", name, pos+1, parms[pos].GetType(), typeof(T)));
        }

        /// <summary>
        /// Returns an unstarted task so callers can attach continuations before starting it.
        /// </summary>
        internal Task CreateTask(Action action, string name=null, object[] parms=null)
        {
            return new Task(action);
        }


        /// <summary>
        /// A null id (no current task) is ignored. Otherwise the entry is created if missing, and
        /// its name and parameters are overwritten.
        /// </summary>
        public void RegisterTask(int? task_id, string name, object[] parms)
        {
            if (task_id.HasValue)
            {
                TaskInfo t;
                if (!TaskTable.TryGetValue(task_id.Value, out t))
                {
                    t = new TaskInfo();
                    TaskTable.TryAdd(task_id.Value, t);
                }
                t.Name = name;
                t.Params = parms;
            }
        }

        /// <summary>
        /// Copies name and parameters only when both ids exist, differ, and the source is
        /// registered.
        /// </summary>
        public void RegisterTaskCopy(int? source_task_id, int? dest_task_id)
        {
            TaskInfo parent_task_info;
            if (source_task_id.HasValue 
                && dest_task_id.HasValue
                && source_task_id.Value != dest_task_id.Value
                && TaskTable.TryGetValue(source_task_id.Value, out parent_task_info))
            {
                RegisterTask(dest_task_id, parent_task_info.Name, parent_task_info.Params);
            }
        }

        /// <summary>
        /// Renames only tasks already registered; unknown ids are ignored.
        /// </summary>
        internal void SetTaskName(int? task_id, string name)
        {
            TaskInfo task_info;
            if (task_id.HasValue && TaskTable.TryGetValue(task_id.Value, out task_info))
            {
                task_info.Name = name;
            }
        }

        public void ExecuteBuild()
        {
            try
            {
                // Runs the whole tree and blocks until every node has finished; node failures are
                // logged rather than thrown.
                root.CreateAndStartNodes(wait: true, parentNode: null, nodeContext: nodeContext);
            }
            catch (AggregateException exceptions)
            {
                foreach (var e in exceptions.InnerExceptions)
                    nodeContext.Log.Error(e.ToString());
            }
        }

        /// <summary>
        /// Each override prefixes the message with the current task's action context before the
        /// base class filters and formats it.
        /// </summary>
        public override void Error(string message, params Object[] args)     { base.Error(extendMessage(message), args); }
        public override void Warning(string message, params Object[] args)   { base.Warning(extendMessage(message), args); }
        public override void Message(string message, params Object[] args)   { base.Message(extendMessage(message), args); }
        public override void Debug(string message, params Object[] args)     { base.Debug(extendMessage(message), args); }
        public override void Trace(string message, params Object[] args)     { base.Trace(extendMessage(message), args); }
        public override void LogBuild(string message, params Object[] args)  { base.LogBuild(extendMessage(message), args); }

        string extendMessage(string original_msg)
        {
            var msg = original_msg;
            if (Task.CurrentId != null)
            {
                TaskInfo taskInfo;
                if (TaskTable.TryGetValue(Task.CurrentId.Value, out taskInfo))
                    msg = NormalizeFormatString(taskInfo.Name + "(" + taskInfo.Params.JoinWithComma(true) + ") ") + original_msg;
            }
            return msg;
        }

        void assertLevel(int lev, string actionName)
        {
            if (lev != level)
                throw new Exception(string.Format("{0} cannot be used at level {1}", actionName, lev));
        }

        void applyToLevel(int lev, bool last, Action<ParNodeGroup> action)
        {
            applyToLevel(root, lev, last, 0, action);
        }

        /// <summary>
        /// Walks down to depth lev. With last set it follows only the last child at each depth, so
        /// at most one group is acted on: the most recently declared one at that depth. At depth 0
        /// the root is always chosen.
        /// </summary>
        static void applyToLevel(ParNodeGroup group, int lev, bool last, int cur, Action<ParNodeGroup> action)
        {
            if (cur == lev)
            {
                var parent = group.ParentGroup;
                if (!last || parent == null || group == parent.NodeGroups[parent.NodeGroups.Count-1])
                    action(group);
            }
            else
                foreach (var child in group.NodeGroups)
                    if (!last || child == group.NodeGroups[group.NodeGroups.Count-1])
                        applyToLevel(child, lev, last, cur+1, action);
        }
    }

    public enum Parallel { False, True }
}
