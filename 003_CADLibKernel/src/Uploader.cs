/*
 * Uploads library objects one at a time to a SOAP object update service, with the sequence driven
 * by asynchronous completion events instead of a loop. Upload starts the chain, and every
 * completion handler funnels into onUploadCompleted, which reports the outcome and then runs a
 * continuation from the top of a stack kept in a per-run State. When the server answers
 * opNeedsData, an entry is pushed and the parameter definitions, icons, file categories and object
 * categories named in that answer are sent in that order. The entry is then popped and the item
 * that asked for them is sent again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using CADLibKernel.ObjectUpdate;
using CADLibKernel.Models.ObjectUpdate;
using System.Web.Services.Protocols;
using System.Net;
using FLib;

namespace CADLibKernel
{
	public class Uploader
	{
		/// <summary>
		/// Per-run context passed as the async UserState, so completion handlers can find which run
		/// and step they belong to.
		/// </summary>
		private class State
		{
			public Uploader Uploader;
			public IEnumerator<CLibObjectInfo> Objects;
			/// <summary>
			/// The bottom entry moves between objects; each further entry is one pending dependency
			/// round, so nested opNeedsData answers stack up.
			/// </summary>
			public Stack<Result> Results = new Stack<Result>();
			public CLibObjectInfo CurrentObject;
			public ObjectUpdate.ObjectData CurrentObjectData;
			public int CurrentObjectIndex;

			/// <summary>
			/// Continuations for one stack level: UploadCurrent resends that level's item, and
			/// UploadNext moves past it.
			/// </summary>
			public class Result
			{
				public ObjectUpdate.LibOperationResult LastResult;
				public Action UploadCurrent;
				public Action UploadNext;
			}

			public Result LastResult { get { return Results.Peek(); } }
			public void UploadDependencies() { Uploader.uploadDependencies(this, LastResult.LastResult); }
		}

		private readonly CADLibraryBase mLibrary;

		private readonly ObjectUpdateService mUpdateService;
		private readonly Action<int, CLibObjectInfo> mOnObjectStarted;
		/// <summary>
		/// Gets the 1-based object index and None on success, a first value holding the "already
		/// exists" text, or a second value holding error text.
		/// </summary>
		private readonly Action<int, Option<Either<string, string>>> mOnObjectCompleted;

		public Uploader(CADLibraryBase library, string strUrl, Authentication auth,
			Action<int, CLibObjectInfo> onObjectStarted,
			Action<int, Option<Either<string, string>>> onObjectCompleted)
		{
			mLibrary = library;
			mOnObjectStarted = onObjectStarted;
			mOnObjectCompleted = onObjectCompleted;
			mUpdateService = new ObjectUpdateService
			{
				Url = strUrl,
				Proxy = WebRequest.DefaultWebProxy,
				AuthenticationValue = auth,
			};
			mUpdateService.Proxy.Credentials = CredentialCache.DefaultCredentials;
			// All five operations share one completion path, so one service instance must serve
			// only one run at a time.
			mUpdateService.UploadObjectExCompleted += objectExCompleted;
			mUpdateService.UploadParamDefsCompleted += paramDefsCompleted;
			mUpdateService.UploadIconsCompleted += iconsCompleted;
			mUpdateService.UploadFileCategoriesCompleted += fileCategoriesCompleted;
			mUpdateService.UploadObjectCategoriesCompleted += objectCategoriesCompleted;
		}

		public void Upload(IEnumerable<CLibObjectInfo> objects)
		{
			var state = new State { Uploader = this, Objects = objects.GetEnumerator() };

			// Bottom entry: resend the current object, or go on to the next object from the
			// enumerator.
			state.Results.Push(new State.Result
			{
				UploadCurrent = () => uploadCurrentObject(state),
				UploadNext = () => uploadNextObjectIfExists(state),
			});

			uploadNextObjectIfExists(state);
		}

		private void uploadNextObjectIfExists(State state)
		{
			if (state.Objects.MoveNext())
			{
				state.CurrentObject = state.Objects.Current;
				state.CurrentObjectData = mLibrary.GetObject(state.Objects.Current).Convert();
				// The index starts at 0 and is pre-incremented, so the first object is reported as
				// 1.
				mOnObjectStarted(++state.CurrentObjectIndex, state.Objects.Current);
				uploadCurrentObject(state);
			}
		}

		private void uploadCurrentObject(State state)
		{
			mUpdateService.UploadObjectExAsync(state.CurrentObjectData, state);
		}

		/// <summary>
		/// Converts the library records for the given ids and sends them, storing the resend and
		/// next-step actions on the top entry. An empty or null list skips straight to the next
		/// step.
		/// </summary>
		private void upload<S, T, U>(
			S[] list,
			Func<S[], List<T>> get,
			Func<T, U> convert,
			Action<U[], object> doUpload,
			State state,
			Action doUploadNext)
		{
			if (list != null && list.Length > 0)
			{
				var convList = Models.ObjectUpdate.Conversions.Convert(get(list), convert);
				state.LastResult.UploadCurrent = () => doUpload(convList, state);
				state.LastResult.UploadNext = doUploadNext;
				doUpload(convList, state);
			}
			else
			{
				doUploadNext();
			}
		}

		/// <summary>
		/// Chains the four kinds through nested continuations. Each step runs only after the
		/// previous step's completion event.
		/// </summary>
		private void uploadDependencies(State state, ObjectUpdate.LibOperationResult result)
		{
			var l = mLibrary;
			var s = mUpdateService;
			upload(result.ParamDefs, l.GetParamDefs, Models.ObjectUpdate.Conversions.Convert,
				s.UploadParamDefsAsync, state, () =>
					upload(result.Icons, l.GetIcons, Models.ObjectUpdate.Conversions.Convert,
						s.UploadIconsAsync, state, () =>
							upload(result.FileCategories, l.GetFileCategories, Models.ObjectUpdate.Conversions.Convert,
								s.UploadFileCategoriesAsync, state, () =>
									upload(result.ObjectCategories, l.GetObjectCategories, Models.ObjectUpdate.Conversions.Convert,
										s.UploadObjectCategoriesAsync, state, () =>
										{
											// Drops the finished dependency level, then resends
											// the item below, such as the object, now that its
											// dependencies are on the server.
											state.Results.Pop();
											state.LastResult.UploadCurrent();
										}))));
		}

		private void onUploadCompleted(Func<ObjectUpdate.LibOperationResult> getResult, AsyncCompletedEventArgs e)
		{
			var state = (State)e.UserState;
			ObjectUpdate.LibOperationResult result = null;
			// The result is read through a delegate only when there is no error, because the
			// generated Result property throws once Error is set.
			if (e.Error == null)
				result = getResult();
			if (e.Error != null)
			{
				mOnObjectCompleted(state.CurrentObjectIndex, Either.ToSecond<string>(e.Error.Message).ToOption());
				// After an error the run still continues: in a dependency round this means the
				// next dependency kind, at the bottom it means the next object.
				state.LastResult.UploadNext();
			}
			else if (result.result == EObjectOperationResult.opNeedsData)
			{
				state.Results.Push(new State.Result { LastResult = result });
				state.UploadDependencies();
			}
			else
			{
				switch (result.result)
				{
					case EObjectOperationResult.opSuccess:
						// Dependency uploads that succeed also report here, under the current
						// object's index.
						mOnObjectCompleted(state.CurrentObjectIndex, None<Either<string, string>>.Value);
						break;
					case EObjectOperationResult.opExists:
						mOnObjectCompleted(state.CurrentObjectIndex, Either.ToFirst<string>(Common.Lang.Get("OBJEKT", "Объект уже существует")).ToOption());
						break;
					case EObjectOperationResult.opFail:
						mOnObjectCompleted(state.CurrentObjectIndex, Either.ToSecond<string>(result.message).ToOption());
						break;
					default:
						mOnObjectCompleted(state.CurrentObjectIndex, None<Either<string, string>>.Value);
						break;
				}
				state.LastResult.UploadNext();
			}
		}

		private void objectExCompleted(object sender, UploadObjectExCompletedEventArgs e)
		{
			onUploadCompleted(()=>e.Result, e);
		}

		private void paramDefsCompleted(object sender, UploadParamDefsCompletedEventArgs e)
		{
			// This call returns only a bool, so it is mapped to opSuccess or opFail with no
			// message.
			var result = new ObjectUpdate.LibOperationResult { result = e.Result ? EObjectOperationResult.opSuccess : EObjectOperationResult.opFail };
			onUploadCompleted(() => result, e);
		}

		private void iconsCompleted(object sender, UploadIconsCompletedEventArgs e)
		{
			onUploadCompleted(()=>e.Result, e);
		}

		private void fileCategoriesCompleted(object sender, UploadFileCategoriesCompletedEventArgs e)
		{
			onUploadCompleted(()=>e.Result, e);
		}

		private void objectCategoriesCompleted(object sender, UploadObjectCategoriesCompletedEventArgs e)
		{
			onUploadCompleted(()=>e.Result, e);
		}
	}
}
