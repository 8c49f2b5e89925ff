/*
 * XML-serializable data contracts exchanged with a SOAP web service: an authentication header,
 * objects with their files, parameter definitions, icons, file and object categories, and the
 * result of an upload. Every type is placed in one shared XML namespace, and fields marked
 * XmlAttribute are written as attributes while the rest become child elements, so renaming a field
 * or moving it between the two changes the wire format.
 */
using System;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace CADLibKernel.ObjectUpdate
{
	/// <summary>
	/// Derives from SoapHeader, so a web method that declares it carries User and Password in the
	/// SOAP header rather than the message body; IsNullable false means no nil root is written.
	/// </summary>
	[XmlType(Namespace = "http://zenvalia.com/")]
	[XmlRoot(Namespace = "http://zenvalia.com/", IsNullable = false)]
	public class Authentication : SoapHeader
	{
		public string User;
		public string Password;
	}

	[XmlType(Namespace = "http://zenvalia.com/")]
	public class ObjectData
	{
		[XmlAttribute] public string uid;
		/// <summary>
		/// Byte arrays are written by XmlSerializer as base64 text inside the element.
		/// </summary>
		public byte[] Data;
		public DataFile[] Files;
	}

	[XmlType(Namespace = "http://zenvalia.com/")]
	public class DataFile
	{
		[XmlAttribute] public string name;
		[XmlAttribute] public string category;
		[XmlAttribute] public Guid UID;
		public byte[] Data;
	}

	[XmlType(Namespace = "http://zenvalia.com/")]
	public class ParamDef
	{
		[XmlAttribute] public string name;
		[XmlAttribute] public string caption;
		[XmlAttribute] public int type;
		[XmlAttribute] public int size;
		[XmlAttribute] public bool isReadonly;
		[XmlAttribute] public string defaultValue;
		[XmlAttribute] public string defaultComment;
		public ParamDefCategory[] Categories;
		public ParamDefVariant[] Variants;
	}

	[XmlType(Namespace = "http://zenvalia.com/")]
	public class ParamDefCategory
	{
		[XmlAttribute] public string name;
		[XmlAttribute] public int categoryOrder;
		[XmlAttribute] public int paramOrder;
	}

	[XmlType(Namespace = "http://zenvalia.com/")]
	public class ParamDefVariant
	{
		[XmlAttribute] public string value;
		[XmlAttribute] public string comment;
	}

	[XmlType(Namespace = "http://zenvalia.com/")]
	public class IconData
	{
		[XmlAttribute] public string name;
		public byte[] ImageSmall;
		public byte[] ImageLarge;
	}

	[XmlType(Namespace = "http://zenvalia.com/")]
	public class FileCategory
	{
		[XmlAttribute] public string name;
		[XmlAttribute] public string caption;
		[XmlAttribute] public bool isUnique;
		[XmlAttribute] public string icon;
	}

	[XmlType(Namespace = "http://zenvalia.com/")]
	public class ObjectCategory
	{
		[XmlAttribute] public string name;
		[XmlAttribute] public string caption;
		[XmlAttribute] public string icon;
		[XmlAttribute] public short nameCalculation;
		[XmlAttribute] public string nameFormula;
		public ParameterDefault[] DefaultParameters;
		public string[] TableRepresentation;
	}

	[XmlType(Namespace = "http://zenvalia.com/")]
	public class ParameterDefault
	{
		[XmlAttribute] public string name;
		[XmlAttribute] public string value;
		[XmlAttribute] public string comment;
	}

	[XmlType(Namespace = "http://zenvalia.com/")]
	public class Parameter
	{
		[XmlAttribute] public string name;
		[XmlAttribute] public string caption;
		[XmlAttribute] public string value;
		[XmlAttribute] public string category;
		[XmlAttribute] public string comment;
	}

	[XmlType(Namespace = "http://zenvalia.com/")]
	public class LibOperationResult
	{
		/// <summary>
		/// The enum goes on the wire by member name, so renaming an EObjectOperationResult member
		/// breaks existing readers.
		/// </summary>
		[XmlAttribute] public EObjectOperationResult result;
		public string[] ParamDefs;
		public string[] ObjectCategories;
		public string[] FileCategories;
		public string[] Icons;
		[XmlAttribute] public string message;
	}
}
