/*
 * Holds category metadata in two layers. The base record carries a category id, an icon id, a
 * system name, a caption, a calculated flag and a formula. It is filled either from a data reader
 * by column position or from a dynamic row by property name. The derived full record adds default
 * parameters, table representation parameter names and icon data, and it round-trips all of these
 * through one XML element. Equality and hashing use only the category id. Replacing the icon set
 * with one of a different name resets the icon id to 0.
 */
#pragma warning disable 1591
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

using CADLib.XmlExtension;

#endregion

namespace CADLibKernel
{
    public class CLibCategoryFullInfo : CLibCategoryInfo
    {
        protected IconData m_icons;

        /// <summary>
        /// Maps a parameter name to a (value, comment) pair. SaveToXml writes these as name, value
        /// and comment attributes, and LoadFromXML rebuilds them. The property exposes only a
        /// getter, so callers change the dictionary in place.
        /// </summary>
        private Dictionary<string, KeyValuePair<string, string>> m_defaultParameters =
            new Dictionary<string, KeyValuePair<string, string>>();

        public static readonly string XML_NODE_NAME = "CadLibCategoryInfo";

        public CLibCategoryFullInfo()
			: base()
		{
			
		}

        /// <summary>
        /// Because the argument is dynamic, the Read overload is chosen at runtime. A DbDataReader
        /// goes to the positional reader version, and any other object goes to the property-name
        /// version.
        /// </summary>
        public CLibCategoryFullInfo(dynamic row)
            : base()
        {
            Read(row);
        }

    	public Dictionary<string, KeyValuePair<string, string>> DefaultParameters
    	{
			get
			{
				return m_defaultParameters;
			}
    	}

    	public IconData Icons
    	{
			get
			{
				return m_icons;
			}
			set
			{
                // Assigning the same reference, including null over null, changes nothing and
                // leaves idIcon as it is.
                if (m_icons == value) return;
                // Clears idIcon to the same 0 that Read uses for a null icon column. This happens
                // when icons are first set, removed, or replaced by a set with another name. For
                // example, swapping a set named "a" for one named "b" resets it, while a new
                // object also named "a" keeps it.
                if (m_icons == null || value == null || m_icons.name != value.name)
                    idIcon = 0;
			    m_icons = value;
			}
    	}

        /// <summary>
        /// Null when no such section exists; SaveToXml writes nothing for a null or empty list.
        /// </summary>
        public List<string> TableRepresentationParams { get; set; }

        #region Save/Load XML
        /// <summary>
        /// Appends one element to parentNode. Each optional child section is written only when it
        /// has content, so an empty dictionary produces no DefaultParameters element.
        /// </summary>
        public void SaveToXml(System.Xml.Linq.XElement parentNode)
        {
            var elem = new System.Xml.Linq.XElement(CLibCategoryFullInfo.XML_NODE_NAME);
            parentNode.Add(elem);
            elem.SetAttrUniValue("name", mSysName);
            elem.SetAttrUniValue("caption", mCaption);
            elem.SetAttrUniValue("formula", mstrFormula);
            elem.SetAttrUniValue("calculation", (int)mnIsCalculated);

            if (m_defaultParameters.Count > 0)
            {
                var defParamsTxt = new System.Xml.Linq.XElement("DefaultParameters");
                elem.Add(defParamsTxt);
                
                    foreach (var defParam in m_defaultParameters)
                    {
                        var defParamNode = new System.Xml.Linq.XElement("Parameter");
                        defParamsTxt.Add(defParamNode);
                        defParamNode.SetAttrUniValue("name", defParam.Key);
                        defParamNode.SetAttrUniValue("value", defParam.Value.Key);
                        defParamNode.SetAttrUniValue("comment", defParam.Value.Value);
                    }
            }

            if (this.TableRepresentationParams != null && this.TableRepresentationParams.Count > 0)
            {
                var segmTxt = new System.Xml.Linq.XElement("TableRepresentationParams");
                elem.Add(segmTxt);
                
                    foreach (var segment in this.TableRepresentationParams)
                    {
                        System.Xml.Linq.XElement segNode = new System.Xml.Linq.XElement("Parameter");
                        segmTxt.Add(segNode);
                        segNode.SetAttrUniValue("name", segment);
                    }
            }

            if (this.Icons != null)
            {
                var iconsNode = new System.Xml.Linq.XElement("Icons");
                elem.Add(iconsNode);
                iconsNode.SetAttrUniValue("name", this.Icons.name);
                if (this.Icons.ImageLarge != null)
                {
                    var largeNode = new System.Xml.Linq.XElement("Large");
                    iconsNode.Add(largeNode);
                    // Image bytes are stored as base64 text, which LoadFromXML decodes back to
                    // bytes.
                    largeNode.Value = Convert.ToBase64String(this.Icons.ImageLarge);
                }
                if (this.Icons.ImageSmall != null)
                {
                    var smallNode = new System.Xml.Linq.XElement("Small");
                    iconsNode.Add(smallNode);
                    smallNode.Value = Convert.ToBase64String(this.Icons.ImageSmall);
                }
            }

        }
        /// <summary>
        /// Reads an element in the shape SaveToXml writes and throws on any other element name.
        /// Missing attributes give a null name and caption, an empty formula and a calculation
        /// value of 0.
        /// </summary>
        public void LoadFromXML(System.Xml.Linq.XElement xmlNode)
        {
            if (xmlNode.Name != CLibCategoryFullInfo.XML_NODE_NAME)
            {
                throw new Exception("Wrong element name: " + xmlNode.Name + " Expected: " + XML_NODE_NAME);
            }
            mSysName = xmlNode.GetAttrUniString("name", null);
            mCaption = xmlNode.GetAttrUniString("caption", null);
            mstrFormula = xmlNode.GetAttrUniString("formula", string.Empty);
            mnIsCalculated = (short) xmlNode.GetAttrUniInt("calculation", 0);

            // Every section is reset first, so loading into an existing instance keeps nothing
            // from earlier data.
            m_defaultParameters.Clear();
            var defParamsTxt = xmlNode.Element("DefaultParameters");
            if (defParamsTxt != null)
            {
                    foreach (var defParamNode in defParamsTxt.Elements("Parameter"))
                    {
                        // Indexer assignment means that with duplicate parameter names, the last
                        // one wins.
                        m_defaultParameters[defParamNode.GetAttrUniString("name", null)] = new KeyValuePair<string, string>(defParamNode.GetAttrUniString("value", string.Empty),
                            defParamNode.GetAttrUniString("comment", string.Empty));
                    }
            }
            // Reset to null rather than to an empty list when the section is absent.
            this.TableRepresentationParams = null;
            var tableRepresentationParamsNode = xmlNode.Element("TableRepresentationParams");
            if (tableRepresentationParamsNode != null)
            {
                this.TableRepresentationParams = tableRepresentationParamsNode.Elements("Parameter").Select<System.Xml.Linq.XElement, string>((System.Xml.Linq.XElement e) => e.GetAttrUniString("name", null)).ToList<string>();
            }

            // Assigning through the property applies the idIcon rule. If an Icons node follows,
            // going from null to a new set leaves idIcon at 0. With no node and no previous icons,
            // idIcon is left unchanged.
            this.Icons = null;
            var iconsNode = xmlNode.Element("Icons");
            if (iconsNode != null)
            {
                this.Icons = new IconData(iconsNode.GetAttrUniString("name", null));
                var iconNode = iconsNode.Element("Large");
                if (iconNode != null)
                {
                    this.Icons.ImageLarge = Convert.FromBase64String(iconNode.Value);
                }
                iconNode = iconsNode.Element("Small");
                if (iconNode != null)
                {
                    this.Icons.ImageSmall = Convert.FromBase64String(iconNode.Value);
                }
            }

        }
        #endregion

    }

    public class CLibCategoryInfo
    {
        #region Fields
        public int idCategory;
        public int idIcon;
        public string mSysName;
        /// <summary>
        /// Text value
        /// </summary>
        public string mCaption;
        public short mnIsCalculated;
        /// <summary>
        /// Text value
        /// </summary>
        public string mstrFormula;
        #endregion

        public CLibCategoryInfo()
        {
            this.idCategory = 0;
            this.idIcon = 0;
            this.mSysName = "";
            this.mCaption = "";
            this.mnIsCalculated = 0;
            this.mstrFormula = "";
        }

        /// <summary>
        /// Reads columns by position: 0 is the id, 1 the icon id, 2 the system name, 3 the caption,
        /// 4 the calculated flag as a short, and 5 the formula. Nulls in columns 1, 4 and 5 become
        /// 0, 0 and an empty string; columns 2 and 3 are read without a null check.
        /// </summary>
        public void Read(DbDataReader reader)
        {
            this.idCategory = reader.GetInt32(0);
            if (reader.IsDBNull(1)) this.idIcon = 0;
            else this.idIcon = reader.GetInt32(1);
            this.mSysName = reader.GetString(2);
            this.mCaption = reader.GetString(3);
            if (reader.IsDBNull(4))
                this.mnIsCalculated = 0;
            else
                this.mnIsCalculated = reader.GetInt16(4);
            if (reader.IsDBNull(5))
                this.mstrFormula = "";
            else
                this.mstrFormula = reader.GetString(5);
        }

	    public CLibCategoryInfo(DbDataReader reader)
	    {
            Read(reader);
	    }

        public CLibCategoryInfo(dynamic row)
        {
            Read(row);
        }
        /// <summary>
        /// Property names differ from field names. Nulls in idIcon, IsNameCalculated and
        /// NameFormula fall back to 0, 0 and an empty string.
        /// </summary>
        public void Read(dynamic row)
        {
            this.idCategory = row.idObjectCategory;
            this.idIcon = row.idIcon ?? 0;
            this.mSysName = row.Name;
            this.mCaption = row.Caption;
            this.mnIsCalculated = row.IsNameCalculated ?? (short)0;
            this.mstrFormula = row.NameFormula??string.Empty;
        }
        #region  Equals
        /// <summary>
        /// Only idCategory counts, so two unsaved records that both have id 0 are equal. The
        /// GetType check in Equals means a base instance never equals a derived one.
        /// </summary>
        public override int GetHashCode()
        {
            return this.idCategory;
        }

        public override bool Equals(Object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            CLibCategoryInfo info = (CLibCategoryInfo)obj;
 
            return (this.idCategory == info.idCategory);
        }
        #endregion

        /// <summary>
        /// Shows the caption, for example in lists bound to these records.
        /// </summary>
        public override string ToString()
        {
            return mCaption;
        }

    }
}
#pragma warning restore 1591
