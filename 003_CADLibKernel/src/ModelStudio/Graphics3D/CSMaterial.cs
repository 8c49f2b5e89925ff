/*
 * Holds a material's name, ambient, diffuse and specular colors, shininess, alpha and a specular
 * flag. A material can be built from another material, a packed ARGB int, separate bytes or a
 * stream. Save clamps values into range and writes an 85-byte record in the order the reader
 * constructor reads it: 40 bytes of UTF-16 name, nine color floats, shininess, alpha and the flag.
 * Ordering and hashing ignore the name.
 */
using NLib;
namespace ModelStudio.Graphics3D
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    public class CSMaterial : IComparable, IComparable<CSMaterial>
    {
        #region Data

        public string strName;
        public CSVector3 vAmbient; // normalized: [0 ... 1]
        public CSVector3 vDiffuse; // normalized: [0 ... 1]
        public CSVector3 vSpecular; // normalized: [0 ... 1]
        public uint nShininess; // must be defined. [0 ... 255]
        public float fAlpha; // normalized: [0 ... 1]
        public bool bSpecular;

        /// <summary>
        /// 40 name bytes + nine floats (36) + shininess (4) + alpha (4) + one bool byte = 85.
        /// </summary>
        public const int SIZE = 85; // bytes

        #endregion

        public CSMaterial(CSMaterial sour)
        {
            strName = sour.strName;
            vAmbient = sour.vAmbient;
            vDiffuse = sour.vDiffuse;
            vSpecular = sour.vSpecular;
            nShininess = sour.nShininess;
            fAlpha = sour.fAlpha;
            bSpecular = sour.bSpecular;
        }

        /// <summary>
        /// Alpha is the top byte, followed by red, green and blue. Bytes 80 FF 00 00, from high to
        /// low, give r = 255, g = 0, b = 0, a = 128.
        /// </summary>
        public CSMaterial(int nArgbColor) // format {Alpha, R,G,B}
            :
        this((byte)(nArgbColor >> 16), (byte)(nArgbColor >> 8), (byte)(nArgbColor), (byte)(nArgbColor >> 24))
        {
        }

        /// <summary>
        /// Ambient and diffuse get the same color, scaled from 0..255 to 0..1 (51 becomes 0.2);
        /// specular and shininess are zero.
        /// </summary>
        public CSMaterial(byte r, byte g, byte b, byte a = 255)
        {
            strName = "";
            this.vAmbient.x = r / 255.0f;
            this.vAmbient.y = g / 255.0f;
            this.vAmbient.z = b / 255.0f;
            this.vDiffuse.x = this.vAmbient.x;
            this.vDiffuse.y = this.vAmbient.y;
            this.vDiffuse.z = this.vAmbient.z;
            this.vSpecular = new CSVector3();
            this.fAlpha = a / 255.0f;
            this.bSpecular = false;
            this.nShininess = 0;
        }

        #region Data

        /// <summary>
        /// Constuctor
        /// </summary>
        /// <remarks>
        /// <para>
        /// Reads all data from input stream, constructs and sets all properties.
        /// </para>
        /// </remarks>
        /// <param name="reader">A read-only binary input stream.</param>
        public CSMaterial(BinaryReader reader)
        {
            // The 40 bytes decode as 20 UTF-16 characters, and padding spaces written by Save are
            // kept.
            strName = Encoding.Unicode.GetString(reader.ReadBytes(4 * 10)); // 20 chars of 2 bytes
            vAmbient.x = reader.ReadSingle();
            vAmbient.y = reader.ReadSingle();
            vAmbient.z = reader.ReadSingle();
            vDiffuse.x = reader.ReadSingle();
            vDiffuse.y = reader.ReadSingle();
            vDiffuse.z = reader.ReadSingle();
            vSpecular.x = reader.ReadSingle();
            vSpecular.y = reader.ReadSingle();
            vSpecular.z = reader.ReadSingle();
            nShininess = reader.ReadUInt32();
            fAlpha = reader.ReadSingle();
            bSpecular = reader.ReadBoolean();
        }
        #endregion

        #region Save To Stream
        /// <summary>
        /// Saves a material to a specified file
        /// </summary>
        /// <param name="writer">A writer to a file</param>
        public void Save(BinaryWriter writer)
        {
            // Saving modifies this object, since clamping and the name padding below both rewrite
            // fields.
            NormalizeMaterial();
            // write material attributes
            if (strName == null)
            {
                // A null name still fills 40 bytes, all zero.
                writer.Write(new byte[40]);
            }
            else
            {
                // The name is forced to exactly 20 UTF-16 units so GetBytes yields 40 bytes. A
                // shorter name is padded with spaces, and a 25-character name drops positions 19
                // to 23, keeping its first 19 characters and its last.
                if (strName.Length < 20)
                    strName += new String(' ', 20 - strName.Length);
                else if (strName.Length > 20)
                    strName = strName.Remove(19, strName.Length - 20);

                byte[] arrByte = Encoding.Unicode.GetBytes(this.strName);
                writer.Write(arrByte);
            }
            writer.Write(vAmbient.x);
            writer.Write(vAmbient.y);
            writer.Write(vAmbient.z);
            writer.Write(vDiffuse.x);
            writer.Write(vDiffuse.y);
            writer.Write(vDiffuse.z);
            writer.Write(vSpecular.x);
            writer.Write(vSpecular.y);
            writer.Write(vSpecular.z);
            writer.Write(nShininess);
            writer.Write(fAlpha);
            writer.Write(bSpecular);
        }
        #endregion

        public void NormalizeMaterial()
        {
            // Colors clamp to 0..1: for example 1.4 becomes 1 and -0.1 becomes 0.
            vAmbient.x = Math.Min(Math.Max(vAmbient.x, 0.0f), 1.0f);
            vAmbient.y = Math.Min(Math.Max(vAmbient.y, 0.0f), 1.0f);
            vAmbient.z = Math.Min(Math.Max(vAmbient.z, 0.0f), 1.0f);
            vDiffuse.x = Math.Min(Math.Max(vDiffuse.x, 0.0f), 1.0f);
            vDiffuse.y = Math.Min(Math.Max(vDiffuse.y, 0.0f), 1.0f);
            vDiffuse.z = Math.Min(Math.Max(vDiffuse.z, 0.0f), 1.0f);
            vSpecular.x = Math.Min(Math.Max(vSpecular.x, 0.0f), 1.0f);
            vSpecular.y = Math.Min(Math.Max(vSpecular.y, 0.0f), 1.0f);
            vSpecular.z = Math.Min(Math.Max(vSpecular.z, 0.0f), 1.0f);
            nShininess = Math.Min(Math.Max(nShininess, 0u), 255u);
            // Alpha has a floor of 0.2, so a fully transparent material is saved with alpha 0.2.
            fAlpha = Math.Min(Math.Max(fAlpha, 0.2f), 1.0f);
        }

        #region Compare Methods
        public int CompareTo(CSMaterial other)
        {
            int result;

            // Ambient, diffuse and specular match within 0.001 and alpha within 0.01. A true
            // specular flag orders after false, and shininess decides last, so materials with
            // different names can compare equal.
            result = vAmbient.CompareTo(other.vAmbient, 0.001f);
            if (result != 0)
                return result;

            result = vDiffuse.CompareTo(other.vDiffuse, 0.001f);
            if (result != 0)
                return result;

            result = vSpecular.CompareTo(other.vSpecular, 0.001f);
            if (result != 0)
                return result;

            if (fAlpha.RealNotEquals(other.fAlpha, 0.01f))
                return fAlpha > other.fAlpha ? 1 : -1;

            if (bSpecular != other.bSpecular)
                return bSpecular ? 1 : -1;

            if (nShininess != other.nShininess)
                return nShininess > other.nShininess ? 1 : -1;

            return 0;
        }

        public int CompareTo(Object obj)
        {
            if (obj == null)
                return 1;
            CSMaterial other = obj as CSMaterial;
            if (other == null)
                throw new Exception("Object is not a CSMaterial!");
            return CompareTo(other);
        }
        public override int GetHashCode()
        {
            // Ambient RGB and alpha are each truncated to a byte, so 0.999 becomes 254. Reversing
            // on little-endian machines puts ambient red in the high byte on either byte order:
            // ambient (1, 0, 0) with alpha 1 gives 0xFF0000FF.
            byte[] arrBytes = new byte[4];
            arrBytes[0] = (byte)(vAmbient.x * 255);
            arrBytes[1] = (byte)(vAmbient.y * 255);
            arrBytes[2] = (byte)(vAmbient.z * 255);
            arrBytes[3] = (byte)(fAlpha * 255);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(arrBytes);
            
            return BitConverter.ToInt32(arrBytes, 0);
        }
        #endregion

        public override string ToString()
        {
            return string.Format("Material Color={0} Alpha={1:0.000}", vAmbient, fAlpha);
        }
    }
}
