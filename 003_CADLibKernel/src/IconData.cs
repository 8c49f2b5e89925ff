/*
 * Holds an icon's name, written as an XML attribute, plus small and large image bytes.
 */
using System.Xml.Serialization;
using CADLibKernel;

namespace CADLibKernel
{

	[System.Serializable]
	public class IconData
	{
		[XmlAttribute]
		public string name;
		public byte[] ImageSmall;
		public byte[] ImageLarge;
		/// <summary>
		/// XmlSerializer needs this parameterless constructor; it leaves name empty rather than
		/// null.
		/// </summary>
		public IconData()
		{
			name = "";
		}
		public IconData(string strName)
		{
			name = strName;
		}
	}
}
