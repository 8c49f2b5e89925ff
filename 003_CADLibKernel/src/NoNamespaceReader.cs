/*
 * Wraps an XmlReader and forwards every call to it, changing only the namespace a caller sees.
 * Positioning, reading and closing all act on the wrapped reader, so it must outlive this wrapper,
 * and its position moves with each Read.
 */
using System.Xml;

namespace CADLibKernel
{
	// Reads through another reader, showing every node without its namespace when ignoreNamespaces
	// is set, so XML written with a namespace deserializes into types declared without one.
	public class NoNamespaceReader : XmlReader
	{
		readonly XmlReader r;
		readonly bool ignore;

		public NoNamespaceReader(XmlReader reader, bool ignoreNamespaces) { r = reader; ignore = ignoreNamespaces; }

		/// <summary>
		/// Reporting an empty namespace and prefix while LocalName stays unchanged lets a
		/// serializer match elements by local name against types that have no namespace.
		/// </summary>
		public override string NamespaceURI => ignore ? "" : r.NamespaceURI;
		public override string Prefix => ignore ? "" : r.Prefix;
		public override string LocalName => r.LocalName;
		public override int AttributeCount => r.AttributeCount;
		public override string BaseURI => r.BaseURI;
		public override int Depth => r.Depth;
		public override bool EOF => r.EOF;
		public override bool IsEmptyElement => r.IsEmptyElement;
		public override XmlNameTable NameTable => r.NameTable;
		public override XmlNodeType NodeType => r.NodeType;
		public override ReadState ReadState => r.ReadState;
		public override string Value => r.Value;
		public override string GetAttribute(int i) => r.GetAttribute(i);
		public override string GetAttribute(string name) => r.GetAttribute(name);
		/// <summary>
		/// With ignore set, the ns argument is dropped and the lookup goes by name alone, the same
		/// way the single-argument GetAttribute and MoveToAttribute search.
		/// </summary>
		public override string GetAttribute(string name, string ns) => ignore ? r.GetAttribute(name) : r.GetAttribute(name, ns);
		public override string LookupNamespace(string prefix) => r.LookupNamespace(prefix);
		public override bool MoveToAttribute(string name) => r.MoveToAttribute(name);
		public override bool MoveToAttribute(string name, string ns) => ignore ? r.MoveToAttribute(name) : r.MoveToAttribute(name, ns);
		public override bool MoveToElement() => r.MoveToElement();
		public override bool MoveToFirstAttribute() => r.MoveToFirstAttribute();
		public override bool MoveToNextAttribute() => r.MoveToNextAttribute();
		public override bool Read() => r.Read();
		public override bool ReadAttributeValue() => r.ReadAttributeValue();
		public override void ResolveEntity() => r.ResolveEntity();
		public override void Close() => r.Close();
	}
}
