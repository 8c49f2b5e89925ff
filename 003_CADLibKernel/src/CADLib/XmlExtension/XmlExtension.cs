using System;
using System.Globalization;
using System.Xml.Linq;
using System.Drawing;
using System.ComponentModel;
using ModelStudio.Graphics3D;

namespace CADLib.XmlExtension
{
    /// <summary>
    /// XML Extension
    /// </summary>
    public static class XmlExtension
    {
        #region Parsing helpers

        #region Set values

        /// <summary>
        /// Sets float attribute value in current element culture invariant 
        /// </summary>
        /// <param name="element">elemnet</param>
        /// <param name="strAttrName">attribute name</param>
        /// <param name="fValue">value</param>
        public static void SetAttrUniValue(this XElement element, string strAttrName, float fValue)
        {
            // Writes with the invariant culture so a value saved under a comma-decimal culture
            // still reads back through GetAttrUniFloat, e.g. 1.5 is stored as "1.5" and never as
            // "1,5".
            element.SetAttributeValue(strAttrName, fValue.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Sets double attribute value in current element culture invariant 
        /// </summary>
        /// <param name="element">elemnet</param>
        /// <param name="strAttrName">attribute name</param>
        /// <param name="fValue">value</param>
        public static void SetAttrUniValue(this XElement element, string strAttrName, double fValue)
        {
            // Invariant formatting keeps the decimal separator as a dot whatever the thread
            // culture, matching GetAttrUniDbl.
            element.SetAttributeValue(strAttrName, fValue.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Sets bool attribute value in current element culture invariant 
        /// </summary>
        /// <param name="element">elemnet</param>
        /// <param name="strAttrName">attribute name</param>
        /// <param name="bValue">value</param>
        public static void SetAttrUniValue(this XElement element, string strAttrName, bool bValue)
        {
            // Stores "True" or "False"; bool.Parse in GetAttrUniBool accepts either case, so the
            // round trip holds.
            element.SetAttributeValue(strAttrName, bValue.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Sets int attribute value in current element culture invariant 
        /// </summary>
        /// <param name="element">elemnet</param>
        /// <param name="strAttrName">attribute name</param>
        /// <param name="nValue">value</param>
        public static void SetAttrUniValue(this XElement element, string strAttrName, int nValue)
        {
            element.SetAttributeValue(strAttrName, nValue.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Sets string attribute value in current element culture invariant 
        /// </summary>
        /// <param name="element">elemnet</param>
        /// <param name="strAttrName">attribute name</param>
        /// <param name="strValue">value</param>
        public static void SetAttrUniValue(this XElement element, string strAttrName, string strValue)
        {
            // A null value removes the attribute instead of writing an empty one, as
            // SetAttributeValue does for null.
            element.SetAttributeValue(strAttrName, strValue);
        }

        /// <summary>
        /// Sets font attribute value in current element culture invariant 
        /// </summary>
        /// <param name="element">elemnet</param>
        /// <param name="strAttrName">attribute name</param>
        /// <param name="font">value</param>
        public static void SetAttrUniValue(this XElement element, string strAttrName, Font font)
        {
            // The Font converter is used with the invariant culture so the size part of the string
            // parses the same on every machine.
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(Font));
            element.SetAttributeValue(strAttrName, converter.ConvertToString(null, CultureInfo.InvariantCulture, font));
        }

        /// <summary>
        /// Sets enum attribute value in current element culture invariant 
        /// </summary>
        /// <param name="element">elemnet</param>
        /// <param name="strAttrName">attribute name</param>
        /// <param name="eValue">value</param>
        public static void SetAttrUniValue(this XElement element, string strAttrName, Enum eValue)
        {
            // Enum names are written rather than numbers; GetAttrUniEnum parses them ignoring
            // case, so renaming a member breaks files already saved.
            element.SetAttributeValue(strAttrName, eValue.ToString());
        }

        /// <summary>
        /// Sets color attribute value in current element culture invariant 
        /// </summary>
        /// <param name="element">elemnet</param>
        /// <param name="strAttrName">attribute name</param>
        /// <param name="value">value</param>
        public static void SetAttrUniValue(this XElement element, string strAttrName, Color value)
        {
            element.SetAttributeValue(strAttrName, value.ColorToHtmlString());
        }

        /// <summary>
        /// Sets vector attribute value in current element culture invariant 
        /// </summary>
        /// <param name="element">elemnet</param>
        /// <param name="strAttrName">attribute name</param>
        /// <param name="value">value</param>
        public static void SetAttrUniValue(this XElement element, string strAttrName, CSVectorD3 value)
        {
            element.SetAttributeValue(strAttrName, value.ToFullString());
        }
        #endregion //Set values

        #region Get values

        /// <summary>
        /// Gets float attribute value in current culture invariant
        /// </summary>
        /// <param name="element">element</param>
        /// <param name="strAttrName">attribute name</param>
        /// <param name="fDefault">default value, if null then will cause exception if attribute does not exist</param>
        /// <returns>attribute value</returns>
        public static float GetAttrUniFloat(this XElement element, string strAttrName, float? fDefault = null)
        {
            // All getters share one rule: a missing attribute returns the default if one is given,
            // otherwise throws.
            XAttribute attribute = element.Attribute(strAttrName);
            if (attribute == null)
            {
                if (fDefault.HasValue)
                    return fDefault.Value;
                throw new Exception(string.Format("There is no required attribute \"{0}\" in XML node \"{1}\"", strAttrName, element.Name));
            }
            // With a default, a malformed value falls back to it silently; without a default, the
            // parse below throws instead.
            if (fDefault.HasValue)
            {
                float value;
                return float.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fDefault.Value;
            }
            return float.Parse(attribute.Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets double attribute value in current culture invariant
        /// </summary>
        /// <param name="element">element</param>
        /// <param name="strAttrName">attribute name</param>
        /// <param name="fDefault">default value, if null then will cause exception if attribute does not exist</param>
        /// <returns>attribute value</returns>
        public static double GetAttrUniDbl(this XElement element, string strAttrName, double? fDefault = null)
        {
            XAttribute attribute = element.Attribute(strAttrName);
            if (attribute == null)
            {
                if (fDefault.HasValue)
                    return fDefault.Value;
                throw new Exception(string.Format("There is no required attribute \"{0}\" in XML node \"{1}\"", strAttrName, element.Name));
            }
            if (fDefault.HasValue)
            {
                double value;
                return double.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : fDefault.Value;
            }
            return double.Parse(attribute.Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets bool attribute value in current culture invariant
        /// </summary>
        /// <param name="element">element</param>
        /// <param name="strAttrName">attribute name</param>
        /// <param name="bDefault">default value, if null then will cause exception if attribute does not exist</param>
        /// <returns>attribute value</returns>
        public static bool GetAttrUniBool(this XElement element, string strAttrName, bool? bDefault = null)
        {
            XAttribute attribute = element.Attribute(strAttrName);
            if (attribute == null)
            {
                if (bDefault.HasValue)
                    return bDefault.Value;
                throw new Exception(string.Format("There is no required attribute \"{0}\" in XML node \"{1}\"", strAttrName, element.Name));
            }
            if (bDefault.HasValue)
            {
                bool value;
                // bool.TryParse accepts only "true" or "false" in any case, so "1" or "yes" falls
                // back to the default.
                return bool.TryParse(attribute.Value, out value) ? value : bDefault.Value;
            }
            return bool.Parse(attribute.Value);
        }

        /// <summary>
        /// Gets int attribute value in current culture invariant
        /// </summary>
        /// <param name="element">element</param>
        /// <param name="strAttrName">attribute name</param>
        /// <param name="nDefault">default value, if null then will cause exception if attribute does not exist</param>
        /// <returns>attribute value</returns>
        public static int GetAttrUniInt(this XElement element, string strAttrName, int? nDefault = null)
        {
            XAttribute attribute = element.Attribute(strAttrName);
            if (attribute == null)
            {
                if (nDefault.HasValue)
                    return nDefault.Value;
                throw new Exception(string.Format("There is no required attribute \"{0}\" in XML node \"{1}\"", strAttrName, element.Name));
            }
            if (nDefault.HasValue)
            {
                int value;
                // NumberStyles.Integer rejects decimals and thousands separators, so "1.0" or
                // "1,000" falls back to the default.
                return int.TryParse(attribute.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : nDefault.Value;
            }
            return int.Parse(attribute.Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets string attribute value in current culture invariant, there is no check for parsing in current culture
        /// </summary>
        /// <param name="element">element</param>
        /// <param name="strAttrName">attribute name</param>
        /// <param name="strDefault">default value, if null then will cause exception if attribute does not exist</param>
        /// <returns>attribute value</returns>
        public static string GetAttrUniString(this XElement element, string strAttrName, string strDefault = null)
        {
            XAttribute attribute = element.Attribute(strAttrName);
            if (attribute == null)
            {
                // A null default means the attribute is required; an empty string is a valid
                // default and is returned as is.
                if (strDefault != null)
                    return strDefault;
                throw new Exception(string.Format("There is no required attribute \"{0}\" in XML node \"{1}\"", strAttrName, element.Name));
            }
            return attribute.Value;
        }

        /// <summary>
        /// Gets T attribute value in current culture invariant
        /// </summary>
        /// <param name="element">element</param>
        /// <param name="strAttrName">attribute name</param>
        /// <param name="eDefault">default value, if null then will cause exception if attribute does not exist</param>
        /// <returns>attribute value</returns>
        public static TEnum GetAttrUniEnum<TEnum>(this XElement element, string strAttrName, TEnum? eDefault = null) where TEnum : struct
        {
            XAttribute attribute = element.Attribute(strAttrName);
            if (attribute == null)
            {
                if (eDefault.HasValue)
                    return eDefault.Value;
                throw new Exception(string.Format("There is no required attribute \"{0}\" in XML node \"{1}\"", strAttrName, element.Name));
            }
            TEnum retVal;
            // Parsing ignores case, and a numeric string is accepted even if it matches no defined
            // member.
            if (Enum.TryParse(attribute.Value, true, out retVal))
                return retVal;
            // Unlike the numeric getters, an unparsable value throws only when no default is
            // given.
            if (eDefault.HasValue)
                return eDefault.Value;
            throw new Exception("Cant convert value " + attribute.Value + " to enum " + typeof(TEnum).ToString());
        }

        /// <summary>
        /// Gets color attribute value in current culture invariant
        /// </summary>
        /// <param name="element">element</param>
        /// <param name="strAttrName">attribute name</param>
        /// <param name="cDefault">default value, if null then will cause exception if attribute does not exist</param>
        /// <returns>attribute value</returns>
        public static Color GetAttrUniColor(this XElement element, string strAttrName, Color? cDefault = null)
        {
            XAttribute attribute = element.Attribute(strAttrName);
            if (attribute == null)
            {
                if (cDefault.HasValue)
                    return cDefault.Value;
                throw new Exception(string.Format("There is no required attribute \"{0}\" in XML node \"{1}\"", strAttrName, element.Name));
            }
            Color retVal;
            if (attribute.Value.TryParseColor(out retVal))
                return retVal;
            if (cDefault.HasValue)
                return cDefault.Value;
            throw new Exception("Cant convert value " + attribute.Value + " to color");
        }

        /// <summary>
        /// Gets Font attribute value in current culture invariant
        /// </summary>
        /// <param name="element">element</param>
        /// <param name="strAttrName">attribute name</param>
        /// <param name="defaultFont">default value, if null then will cause exception if attribute does not exist</param>
        /// <returns>attribute value</returns>
        public static Font GetAttrUniFont(this XElement element, string strAttrName, Font defaultFont = null)
        {
            XAttribute attribute = element.Attribute(strAttrName);
            // The converter is fetched before the null check so both parse paths below share it.
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(Font));
            if (attribute == null)
            {
                if (defaultFont != null)
                    return defaultFont;
                throw new Exception(string.Format("There is no required attribute \"{0}\" in XML node \"{1}\"", strAttrName, element.Name));
            }
            if (defaultFont != null)
            {
                // Any conversion failure is swallowed here because a default exists; the
                // no-default path below lets it propagate.
                try
                {
                    return (Font)converter.ConvertFromString(null, CultureInfo.InvariantCulture, attribute.Value);
                }
                catch (Exception) { }
                return defaultFont;
            }
            return (Font)converter.ConvertFromString(null, CultureInfo.InvariantCulture, attribute.Value);
        }


        /// <summary>
        /// Gets vector attribute value in current culture invariant
        /// </summary>
        /// <param name="element">element</param>
        /// <param name="strAttrName">attribute name</param>
        /// <param name="vtDefault">default value, if null then will cause exception if attribute does not exist</param>
        /// <returns>attribute value</returns>
        public static CSVectorD3 GetAttrUniVectorD(this XElement element, string strAttrName, CSVectorD3? vtDefault = null)
        {
            XAttribute attribute = element.Attribute(strAttrName);
            if (attribute == null)
            {
                if (vtDefault.HasValue)
                    return vtDefault.Value;
                throw new Exception(string.Format("There is no required attribute \"{0}\" in XML node \"{1}\"", strAttrName, element.Name));
            }
            if (vtDefault.HasValue)
            {
                CSVectorD3 value;
                // Mirrors the numeric getters: with a default, a bad vector string yields the
                // default instead of throwing.
                return CSVectorD3.TryParse(attribute.Value, out value) ? value : vtDefault.Value;
            }
            return CSVectorD3.Parse(attribute.Value);

        }
        #endregion //Get values
        #endregion //Parsing helpers
    }
}
