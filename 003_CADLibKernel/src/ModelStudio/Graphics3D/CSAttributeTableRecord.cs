/*
 * Holds one attribute-table entry: an attribute value plus the first face index and the number of
 * faces it covers. The reader constructor and Save move the three values through a binary stream
 * as three 32-bit unsigned ints in the same order.
 */
using System.IO;


namespace ModelStudio.Graphics3D
{
    class CSAttributeTableRecord
    {
        public uint m_nAttribute;
        public uint m_nFaceStart;
        public uint m_nFaceCount;

        /// <summary>
        /// Byte size of one record as Save writes it and the reader constructor consumes it: three
        /// 4-byte fields.
        /// </summary>
        public const int SIZE = 12;
        public CSAttributeTableRecord(BinaryReader reader)
        {
            m_nAttribute = reader.ReadUInt32();
            m_nFaceStart = reader.ReadUInt32();
            m_nFaceCount = reader.ReadUInt32();
        }
        public CSAttributeTableRecord(uint nAttribute, uint nFaceStart, uint nFaceCount)
        {
            this.m_nAttribute = nAttribute;
            this.m_nFaceStart = nFaceStart;
            this.m_nFaceCount = nFaceCount;
        }
        public void Set(uint nAttribute, uint nFaceStart, uint nFaceCount)
        {
            this.m_nAttribute = nAttribute;
            this.m_nFaceStart = nFaceStart;
            this.m_nFaceCount = nFaceCount;
        }
        public void Save(BinaryWriter writer)
        {
            writer.Write(this.m_nAttribute);
            writer.Write(this.m_nFaceStart);
            writer.Write(this.m_nFaceCount);
        }
        public override int GetHashCode()
        {
            return (((72 * 17) + m_nAttribute.GetHashCode()) * 4 + this.m_nFaceStart.GetHashCode()) * 14 + m_nFaceCount.GetHashCode();
        }
    }
}
