/*
 * Keeps a vertex as a float position plus a normal packed into three bytes, one per component.
 * Each component maps from -1..1 to 0..255 through (v * 0.5 + 0.5) * 255 with truncation. The
 * reader constructor takes three position floats and, optionally, three float normal components.
 * ReadCompressed and SaveCompressed use three floats and the three normal bytes, 15 bytes per
 * vertex. Comparisons order by position first, then by normal bytes. Transforms decode the normal,
 * apply the matrix and encode it again.
 */
using System;
using NLib;
using System.IO;

namespace ModelStudio.Graphics3D
{
    /// <summary>
    /// convenient in-memory vertex representation with methods to work with vertex data
    /// Compressed normal stored in 3 bytes
    /// </summary>
    public class CSVertexCompressed : IComparable, IComparable<CSVertexCompressed>
    {
        public CSVector3 ptPosition;
        /// <summary>
        /// Compressed normal vector in 3 bytes: one byte per x, y, z direction component
        /// </summary>        
        public byte[] vtCompressedNormal = new byte[3];
        
        public CSVertexCompressed()
        {
            
        }
        
        public CSVertexCompressed(CSVector3 position, CSVector3 normal)
        {
            ptPosition = position;
            this.SetNormal(normal);
        }

        internal CSVertexCompressed(BinaryReader reader, bool bHasNormals)
        {
            ptPosition = new CSVector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());            
            if (bHasNormals)
            {
                var _vtNormal = new CSVector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                // A zero-length normal skips this normalization and goes to SetNormal as is.
                if (!_vtNormal.IsZeroLength()) _vtNormal.Normalize();
                this.SetNormal(_vtNormal);
            }
            else
            {
                this.SetNormal(CSVector3.NullVector);
            }
        }

        internal static CSVertexCompressed ReadCompressed(BinaryReader reader)
        {
            var _vertex = new CSVertexCompressed();
            _vertex.ptPosition = new CSVector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            _vertex.vtCompressedNormal[0] = reader.ReadByte();
            _vertex.vtCompressedNormal[1] = reader.ReadByte();
            _vertex.vtCompressedNormal[2] = reader.ReadByte();
            return _vertex;
        }

        public CSVector3 Position { get { return ptPosition; } }




        /// <summary>
        /// Writes the same 15-byte layout ReadCompressed reads back.
        /// </summary>
        internal void SaveCompressed(BinaryWriter writer)
        {
            writer.Write(ptPosition.x);
            writer.Write(ptPosition.y);
            writer.Write(ptPosition.z);
            writer.Write(vtCompressedNormal[0]);
            writer.Write(vtCompressedNormal[1]);
            writer.Write(vtCompressedNormal[2]);
        }

        public override string ToString()
        {
            return string.Format("{{Pos={0} Norm={1}}}", ptPosition.ToString(), GetUncompressedNormal().ToString());
        }

        public int CompareTo(CSVertexCompressed other)
        {
            return CompareTo(other, NLib.CCSRealFloatExtensions.fPointEps);            
        }
        
        
        public int CompareTo(CSVertexCompressed other, float fEps = 1e-6f)
        {
            int n = ptPosition.CompareTo(other.ptPosition, fEps);
            if (n != 0) return n;
            // Above one quantization step (1/255), normal bytes may differ by 1 and still count
            // equal, e.g. 127 and 128 but not 127 and 129; at or below it every byte must match.
            if (fEps > (1.0f/255))
            {
                if (Math.Abs(vtCompressedNormal[0] - other.vtCompressedNormal[0]) > 1)
                    return vtCompressedNormal[0] <= other.vtCompressedNormal[0] ? -1 : 1;
                if (Math.Abs(vtCompressedNormal[1] - other.vtCompressedNormal[1]) > 1)
                    return vtCompressedNormal[1] <= other.vtCompressedNormal[1] ? -1 : 1;
                if (Math.Abs(vtCompressedNormal[2] - other.vtCompressedNormal[2]) > 1)
                    return vtCompressedNormal[2] <= other.vtCompressedNormal[2] ? -1 : 1;
            }
            else
            {
                if (vtCompressedNormal[0] != other.vtCompressedNormal[0])
                    return vtCompressedNormal[0] <= other.vtCompressedNormal[0] ? -1 : 1;
                if (vtCompressedNormal[1] != other.vtCompressedNormal[1])
                    return vtCompressedNormal[1] <= other.vtCompressedNormal[1] ? -1 : 1;
                if (vtCompressedNormal[2] != other.vtCompressedNormal[2])
                    return vtCompressedNormal[2] <= other.vtCompressedNormal[2] ? -1 : 1;
            }
            return 0;
        }


        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            CSVertexCompressed other = obj as CSVertexCompressed;
            if (other == null) throw new Exception("Object is not a CSVertex!");
            return CompareTo(other);
        }

        public CSVector3 GetUncompressedNormal()
        {
            // Byte 0 decodes to -1 and 255 to 1; byte 127 gives about -0.0039, so a zero component
            // does not decode exactly to 0.
            return new CSVector3(2f*vtCompressedNormal[0]/255 - 1, 2f*vtCompressedNormal[1]/255-1, 2f*vtCompressedNormal[2]/255-1);
        }
        
        
        public void SetNormal(CSVector3 vtNormal)
        {
            vtNormal.Normalize();
            // Encoding truncates: 1 gives 255, -1 gives 0 and 0 gives 127 (from 127.5).
            this.vtCompressedNormal[0] = (byte)((vtNormal.x*0.5f + 0.5f)*255);
            this.vtCompressedNormal[1] = (byte)((vtNormal.y*0.5f + 0.5f)*255);
            this.vtCompressedNormal[2] = (byte) ((vtNormal.z*0.5f + 0.5f)*255);
        }

        /// <summary>
        /// transforms position by matrix and transform normal by orto-normalized matrix without translation
        /// </summary>
        public CSVertexCompressed TransformBy(CSMatrixD mtTransform)
        {
            ptPosition = mtTransform.TransformPoint(ptPosition).To32BitVector();
            var _vtNormal = GetUncompressedNormal();
            // SetNormal renormalizes, so scaling in the matrix does not change the stored length,
            // and each call quantizes the normal again.
            this.SetNormal(mtTransform.TransformVector(_vtNormal).To32BitVector());
            return this;
        }

        public CSVertexCompressed TranslateBy(CSVector3 vtTranslation)
        {
            // Only the position moves; the normal bytes are unchanged.
            this.ptPosition += vtTranslation;
            return this;
        }
    }
}
