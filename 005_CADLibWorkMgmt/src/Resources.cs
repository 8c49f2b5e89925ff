using System.Drawing;

namespace CADLibWorkMgmt {
	/// <summary>
	/// The icons of works; the original images are lost, so both are blank placeholders.
	/// </summary>
	internal static class Resources {
		internal static Bitmap folder_wrench { get { return new Bitmap(16, 16); } }
		internal static Bitmap Tools { get { return new Bitmap(16, 16); } }
	}
}
