using CADLibWorkMgmt;
using Dependency;
using FLib;

namespace ViewModels {
	/// <summary>
	/// The project (or work) the work-management screens show; the program sets it.
	/// </summary>
	public class vmWorkProject : CymeVia.ViewModel {
		readonly Independent<Either<Project, IWorkItem>> mCurrentProject = new Independent<Either<Project, IWorkItem>>(Either.ToFirst<Project, IWorkItem>(null));

		public Either<Project, IWorkItem> CurrentProject {
			get { return mCurrentProject.Value; }
			set { mCurrentProject.Value = value; }
		}
	}
}
