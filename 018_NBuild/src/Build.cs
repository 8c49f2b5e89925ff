using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using FLib;
using NExtensions;
using System.Linq.Expressions;

namespace NBuild {
	public class Build :LoggingBuild {

		static readonly Build DefaultBuild = new Build();
		readonly List<Action> initialTargets = new List<Action>();
		readonly List<Action> successTargets = new List<Action>();
		readonly List<Action> finalTargets = new List<Action>();
		readonly List<Action> fatalTargets = new List<Action>();
		readonly HashSet<Action> executedTargets = new HashSet<Action>();
		Stack<IEnumerable<ParamInfo>> CURRENT_PARAMETERS = new Stack<IEnumerable<ParamInfo>>();
		bool initialTargetsExecuted;
		bool lastCondition = false;
		int SKIP_BUILD_PARAM_TARGET = 0;


		protected class ParamInfo {
		}

		protected class ParamInfo<TParam> :ParamInfo {
			public TParam Value;
		}

		public Build() {
		}

		public Build(ELoggingLevel loggingLevel, bool logTargetName)
			: base(loggingLevel, logTargetName) {
		}

		[DebuggerHidden]
		public void Execute(params Action[] targets) {
			try {
				execute(targets);
				execute(successTargets);
			} catch(Exception e) {
				// On failure, final targets run before fatal ones; if either throws, the new
				// exception wraps the original build error as its inner exception.
				try {
					execute(finalTargets);
					execute(fatalTargets);
				} catch(Exception f) {
					throw new Exception(f.ToString(),e);
				}
				// Rethrow keeps the original stack trace of the build error.
				throw;
			}
			// Final targets run once more only on the success path; the catch path has already run
			// them.
			execute(finalTargets);
		}

		/// <summary>
		/// Mark targets that are run like 'Main()' method. They run:
		/// - when build is invoked
		/// - BEFORE any specified target
		/// Useful for initializations. 
		/// Can be called multiple times. They run in order.
		/// Must be before any other target declaration is executed.
		/// </summary>
		[DebuggerHidden]
		public void INITIAL(params Action[] targets) {
			// Once any target has started, initial targets have run and new ones would never run.
			if(initialTargetsExecuted) {
				throw new InvalidOperationException("Initial targets cannot be specified after build is started");
			}
			initialTargets.AddRange(targets);
		}

		/// <summary>
		/// Mark targets that are run after the if there is no exception 
		/// after all targets are executed.
		/// Can be called multiple times. They run in order.
		/// Must be done before build has a chance to run a single target.
		/// If SUCCESS job fail, the rest of SUCCESS job is not ran and a fatal exception is thrown.
		/// </summary>
		[DebuggerHidden]
		protected void SUCCESS(params Action[] targets) {
			if(initialTargetsExecuted) {
				throw new InvalidOperationException("Success targets cannot be specified after build is started");
			}
			this.successTargets.AddRange(targets);
		}

		/// <summary>
		/// Mark targets that are run after build with no exceptions or 
		/// with exception.
		/// Can be called multiple times. They run in order.
		/// Must be done before build has a chance to run a single target.
		/// If FINAL job fail, the rest of FINAL job is aborted and a fatal exception is thrown
		/// </summary>
		[DebuggerHidden]
		protected void FINAL(params Action[] targets) {
			if(initialTargetsExecuted) {
				throw new InvalidOperationException("Final targets cannot be specified after build is started");
			}
			this.finalTargets.AddRange(targets);
		}

		/// <summary>
		/// Mark targets that are run if a fatal exception is thrown,
		/// but not warnings.
		/// Can be called multiple times. They run in order.
		/// Must be done before build has a chance to run a single target.
		/// If FATAL job fail, a secondary fatal exception is thrown
		/// </summary>
		[DebuggerHidden]
		public void FATAL(params Action[] targets) {
			if(initialTargetsExecuted) {
				throw new InvalidOperationException("Fatal targets cannot be specified after build is started");
			}
			this.fatalTargets.AddRange(targets);
		}

		[DebuggerHidden]
		public bool CONDITION(Func<bool> condition) {
			// Stored so execute can tell after the target returns whether it was skipped.
			lastCondition = condition();
			return lastCondition;
		}


		/// <summary>
		/// Ensures that all specified targets are executed at least once
		/// </summary>
		[DebuggerHidden]
		public void DEPENDS(params Action[] targets) {
			execute(targets);
		}

		protected void PARAMETERS<TParam>(IEnumerable<ParamInfo<TParam>> parms, Action<TParam> paramTarget) {
			CURRENT_PARAMETERS.Push(parms);
			// When nonzero, a MAP or PRODUCT is only collecting this set, so the per-parameter
			// target must not run; the set is still pushed for it to pop.
			if(this.SKIP_BUILD_PARAM_TARGET == 0) {
				foreach(var p in parms) {
					paramTarget(p.Value);
				}
			}
		}

		protected IEnumerable<ParamInfo<TParam>> INDEPENDENT<TParam>(IEnumerable<TParam> parms) {
			return parms.Select(p => new ParamInfo<TParam> { Value = p });
		}

		protected IEnumerable<ParamInfo<TParam>> IDENTITY<TParam>(Action dependency) {
			return MAP<TParam, TParam>(dependency, x => x);
		}

		protected IEnumerable<ParamInfo<TParamOut>> MAP<TParamIn, TParamOut>(Action dependency, Func<TParamIn, TParamOut> map) {
			this.SKIP_BUILD_PARAM_TARGET++;
			dependency();
			this.SKIP_BUILD_PARAM_TARGET--;
			// Dependency is run with parameter targets suppressed; its PARAMETERS call leaves its
			// set on the stack, which is popped here. Selection is deferred, so map runs only when
			// the result is enumerated.
			return CURRENT_PARAMETERS.Pop().Cast<ParamInfo<TParamIn>>().Select(input => new ParamInfo<TParamOut> { Value = map(input.Value) });
		}

		protected IEnumerable<ParamInfo<TParamOut>> PRODUCT<TParamIn1, TParamIn2, TParamOut>(Action dependency1, Action dependency2, Func<TParamIn1, TParamIn2, TParamOut> map) {
			this.SKIP_BUILD_PARAM_TARGET++;
			dependency1();
			this.SKIP_BUILD_PARAM_TARGET--;
			var input_params1 = CURRENT_PARAMETERS.Pop().Cast<ParamInfo<TParamIn1>>();
			this.SKIP_BUILD_PARAM_TARGET++;
			dependency2();
			this.SKIP_BUILD_PARAM_TARGET--;
			var input_params2 = CURRENT_PARAMETERS.Pop().Cast<ParamInfo<TParamIn2>>();
			// Cartesian product: 2 values from the first dependency and 3 from the second give 6
			// outputs, with the first dependency's value varying slowest.
			return input_params1.SelectMany(p1 => input_params2, (p1, p2) => new ParamInfo<TParamOut> { Value = map(p1.Value, p2.Value) });
		}



		[DebuggerHidden]
		string targetName(Action targetAction) {
			var targetFullName = targetAction.Method.ToString();
			var prefixLength = "Void ".Length;
			// MethodInfo.ToString gives e.g. "Void Compile()"; stripping "Void " and "()" leaves
			// "Compile".
			var targetName = targetFullName.ToString().Substring(prefixLength, targetFullName.Length - prefixLength - "()".Length);
			// Targets on this build type are shown bare; others are prefixed with their owner so
			// same-named targets stay distinguishable.
			if(targetAction.Target == null || targetAction.Target.ToString() == this.GetType().FullName)
				return targetName;
			else
				return string.Format("{0}.{1}", targetAction.Target, targetName);
		}


		[DebuggerHidden]
		void executeInitialTargets() {
			//executing initial targets
			if(!initialTargetsExecuted) {
				initialTargetsExecuted = true;
				execute(initialTargets);
			}
		}

		[DebuggerHidden]
		void execute(IEnumerable<Action> targets) {
			foreach(var targetAction in targets) {
				execute(targetAction);
			}
		}

		[DebuggerHidden]
		void execute(Action targetAction) {
			var targetName = this.targetName(targetAction);
			// Static targets have no Build instance and share DefaultBuild; the owning build's
			// depth is borrowed so its log lines nest under this build's.
			var build = (targetAction.Target as Build) ?? DefaultBuild;
			var build_depth = build.depth;
			build.depth = this.depth;


			DateTime sw = DateTime.Now;
			try {
				// Initial targets of the target's owning build run once, before its first target,
				// at this build's depth.
				build.executeInitialTargets();
			} finally {
				build.depth = build_depth;
			}

			// Executing current target
			try {
				build_depth = build.depth;
				build.depth = this.depth + 1;
				build.LogBuild("'{0}' starting...", targetName);

				if(this.executedTargets.Contains(targetAction)) {
					build.LogBuild("'{0}' skipped because it has been already executed", targetName);
					return;
				}
				var skipped = false;
				// Reset before the target runs so a target that never calls CONDITION counts as
				// not skipped; a CONDITION returning false inside it marks it skipped afterwards.
				lastCondition = true;
				// Recorded before the call, so a target reached again through its own DEPENDS is
				// skipped rather than recursing, and a target that throws is still treated as
				// executed.
				this.executedTargets.Add(targetAction);
				targetAction();
				if(!lastCondition) {
					skipped = true;
					build.LogBuild("'{0}' skipped because its condition was evaluated to false", targetName);
				}
				if(!skipped) {
					var time = DateTime.Now.Subtract(sw);
					build.LogBuild("'{0}' done in {1} seconds", targetName, time.TotalSeconds);
				}
			} finally {
				build.depth = build_depth;
			}




		}



	}

	class TargetAbortedException :Exception {
		public TargetAbortedException() {
		}
	}

	class BuildException :Exception {
		public BuildException(string msg)
			: base(msg) {
		}
	}
}
