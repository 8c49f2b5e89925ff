using CADLibWorkMgmt.Facts;
using NExtensions;

namespace CADLibWorkMgmt {
	/// <summary>
	/// Lag for a task link. NoMoveLag keeps the successor where it is, and MoveLag is that value
	/// minus the offset.
	/// </summary>
	class AutoLag {
		public readonly TaskLink	Link;
		public readonly int			NoMoveLag;
		public readonly int			MoveLag;

		public AutoLag(TaskLink link, int nNoMoveLag, int nOffset) {
			Link = link;
			NoMoveLag = nNoMoveLag;
			MoveLag = nNoMoveLag - nOffset;
		}
		/// <summary>
		/// How far the link's requested lag is from the lag that needs no move. For example, a
		/// NoMoveLag of 5 and a requested lag of 2 give 3.
		/// </summary>
		public int Offset { get { return NoMoveLag - Link.RequestedLag; } }
		public override string ToString() {
			return "{0} autolag={1}".With(Link, NoMoveLag);
		}

	}
}
