using System;
using System.Collections.Generic;

namespace CADLibWorkMgmt {
	/// <summary>
	/// What the storage reads for one project.
	/// </summary>
	public class LoadedData {
		public List<Work> Roots = new List<Work>();
		public WorkCalendar WorkCalendar = new WorkCalendar();
		public IList<CustomAttribute> CustomAttributes;
	}

	/// <summary>
	/// Receives the storage's errors instead of their being thrown.
	/// </summary>
	public interface IListener {
		void OnError(Exception e);
	}
}
