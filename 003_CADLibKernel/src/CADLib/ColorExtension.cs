/*
 * Converts System.Drawing colors to and from text. ColorToHtmlString gives "#RRGGBB" for opaque
 * colors and "#AARRGGBB" for all others. ColorToNameString prefers a known name or a static Color
 * whose channels all match, and otherwise falls back to that hex form. The two TryParseColor
 * overloads read hex, decimal (second overload only) or color names; on false the out color is
 * left White. The names and values of the static Color properties are read by reflection once and
 * cached in two parallel arrays, and CSColorList holds a fixed palette of labeled colors.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Reflection;
using System.Globalization;


namespace CADLib
{
  public  static class ColorExtension
    {
        /// <summary>
        /// Перевод цвета в строку
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
      public static string ColorToHtmlString(this Color value)
      {
          // ToArgb packs A, R, G and B into one int, and "X" prints it as uppercase hex without
          // leading zeros; alpha of 128 or more makes the int negative, which prints as 8
          // two's-complement digits, e.g. opaque (0,128,255) gives "FF0080FF".
          string str = String.Format("{0:X}", value.ToArgb());
          System.Text.StringBuilder sb = new StringBuilder();
          // Left-pads to 8 digits so the first two are always alpha, e.g. alpha 0 with blue 1
          // prints "1" and becomes "00000001".
          for (int i = 0; i < 8 - str.Length; i++)
          {
              sb.Append("0");
          }

          // Opaque colors drop the alpha pair, so "FF0080FF" becomes "#0080FF"; any other alpha
          // keeps all eight digits.
          if (value.A == 255)
              return "#" + (sb.ToString() + str).Substring(2);
          else
              return "#" + sb.ToString() + str;
      }
       #region Список стандартных цветов
      /// <summary>
      /// Parallel caches filled together: the name at index i belongs to the color at index i.
      /// </summary>
      static string[] arrVariantsColorsNames;
      static Color[] arrVariantsColors;
      static void InitArrVariantsColors()
      {
          // The names array doubles as the initialized flag, so reflection runs only on the first
          // call.
          if (arrVariantsColorsNames!=null)
              return;
         // Static public properties declared on Color are the predefined colors such as Red or
         // Transparent; instance properties like R or A are excluded.
         PropertyInfo[] arrColorProps= typeof(Color).GetProperties(
          BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Public);
         if (arrColorProps.Length == 0)
         {
             // With no properties found only the names array is set, so later calls return at the
             // guard and arrVariantsColors stays null.
             arrVariantsColorsNames = new string[] { "Error" };
             return;
         }
           arrVariantsColorsNames=arrColorProps.Select(c=>c.Name).ToArray();
           arrVariantsColors = arrColorProps.Select(c=>(Color)c.GetValue(null,null)).ToArray();
      }
      /// <summary>
      /// Перевод цвета в имя
      /// </summary>
      /// <param name="value"></param>
      /// <returns></returns>
      public static string ColorToNameString(this Color value)
      {
          // Partly transparent colors go straight to the eight-digit hex form; alpha 0 and alpha
          // 255 continue to the name lookups.
          if(value.A >0 && value.A<255)
              return value.ColorToHtmlString();
          // Colors built from a known name or KnownColor return that name; FromArgb colors fall
          // through to the channel search.
          if(value.IsKnownColor)
              return value.Name;
          InitArrVariantsColors();
          // Alpha is compared too, so white is not named Transparent; the first match in
          // reflection order wins.
          foreach (var c in arrVariantsColors)
          {
              if (c.A == value.A && c.R == value.R && c.B == value.B && c.G == value.G)
                  return arrVariantsColorsNames[Array.IndexOf<Color>(arrVariantsColors, c)];
          }
          // No static color matches all four channels, e.g. opaque (1,2,3) gives "#010203".
          return value.ColorToHtmlString();
      }
       /// <summary>
       /// Возвращает цвет по имени цвета, по  HTML RGB коду или по BGR ACAD коду
       /// </summary>
       /// <param name="strColor"></param>
       /// <param name="color"></param>
       /// <returns></returns>
       public static bool TryParseColor(this string strColor,out Color color)
       {
           color = Color.White;
           strColor = strColor.Trim();
           // Both prefixes are stripped in turn, so "#$FF0000" is read like "FF0000".
           if (strColor.StartsWith("#"))
               strColor = strColor.Substring(1);
           if (strColor.StartsWith("$"))
               strColor = strColor.Substring(1);
           int red; //цвет может задаваться в виде rgb
           // Any hex-digit string is tried first; up to 8 digits fit Int32, and "FFFFFFFF" parses
           // as -1, i.e. opaque white.
           if (Int32.TryParse(strColor, NumberStyles.HexNumber, null, out red))
           {
               color=Color.FromArgb(red);
               // Six or fewer digits carry no alpha byte, so the parsed alpha of 0 is replaced by
               // 255: "FF0000" gives opaque red, while "80FF0000" keeps alpha 128.
               if (strColor.Length <= 6)
                   color = Color.FromArgb(255, color.R, color.G, color.B);
               return true;
           }
           else
           {
                 //цвет может задаваться в именованном цвете
               Color resCol = Color.FromName(strColor);
               // FromName yields zero alpha for unrecognized names, and Transparent also has zero
               // alpha, so both return false.
               if (resCol.A == 0)
                   return false;
               color = resCol;
               return true;
           }
       }
       /// <summary>
       /// Возвращает цвет по имени цвета, по  HTML RGB коду или по BGR ACAD коду
       /// </summary>
       /// <param name="strColor"></param>
       /// <param name="color"></param>
       /// <returns></returns>
       public static bool TryParseColor(string strColor, out Color color,out bool isAlphaDefined)
       {
           isAlphaDefined = false;
           color = Color.White;
           // Unlike the extension overload, hex is tried only after a "#" or "$" prefix;
           // unprefixed digits are read as decimal.
           bool isHexFormat = false;
           strColor = strColor.Trim();
           if (strColor.StartsWith("#"))
           {
               strColor = strColor.Substring(1);
               isHexFormat = true;
           }
           if (strColor.StartsWith("$"))
           {
               strColor = strColor.Substring(1);
               isHexFormat = true;
           }
           if (isHexFormat)
           {
               int red; //цвет может задаваться в виде rgb
               // A prefixed string that is not valid hex skips the decimal branches and is looked
               // up as a color name.
               if (Int32.TryParse(strColor, NumberStyles.HexNumber, null, out red))
               {
                   color = Color.FromArgb(red);
                   // Seven or eight digits set isAlphaDefined even when the alpha digits are zero.
                   if (strColor.Length <= 6)
                       color = Color.FromArgb(255, color.R, color.G, color.B);
                   else
                       isAlphaDefined = true;
                   return true;
               }
           }
           else
           {
               ulong rgba; //цвет может задаваться в виде rgb
               if (UInt64.TryParse(strColor, out rgba))
               {
                   // Splits the decimal value from the top byte down: bits above 24 are alpha,
                   // then red, green, and the remainder is blue. Example 16711680 (0xFF0000): a=0
                   // becomes 255, r=255, g=0, b=0, opaque red; 2164195328 (0x80FF0000) gives alpha
                   // 128 and sets isAlphaDefined.
                   ulong a = rgba >> 24;
                   if (a > 0)
                   {
                       rgba -= a << 24;
                       isAlphaDefined = true;
                   }
                   else
                   {
                       if (a == 0)
                           a = 255;
                   }
                   ulong r = rgba >> 16;
                   if (r > 0)
                       rgba -= r << 16;
                   ulong g = rgba >> 8;
                   if (g > 0)
                       rgba -= g << 8;
                   // Values above 0xFFFFFFFF leave a above 255, and FromArgb throws
                   // ArgumentException for any component outside 0 to 255.
                   color = Color.FromArgb((int)a, (int)r, (int)g, (int)rgba);
                   return true;
               }
               else
               {
                   int bgr;
                   // Reached by negative numbers, which UInt64 rejects; the int is taken as packed
                   // ARGB, so "-1" gives opaque white.
                   if (Int32.TryParse(strColor, out bgr))
                   {
                       color = Color.FromArgb(bgr);
                       return true;
                   }
               }
           }
           //цвет может задаваться в именованном цвете
           Color resCol = Color.FromName(strColor);
           if (resCol.A == 0)
               return false;
           color = resCol;
           return true;
       }
        #endregion
    }
    public static class CSColorList
    {
        /// <summary>
        /// Palette entry pairing a color with its display label; both fields are public and
        /// writable.
        /// </summary>
        public struct CSColor
        {
            public CSColor(Color col, string str) { m_name = str; m_color = col; }
            public Color m_color;
            public string m_name;
        };
        /// <summary>
        /// Entry 0 is Color.Empty, labeled as leaving the color unchanged; every later entry is an
        /// opaque RGB color.
        /// </summary>
        public static CSColor[] m_colors = new CSColor[] 
        {
            new CSColor(Color.Empty, "Без изменения цвета"),
            new CSColor(Color.FromArgb(218, 37, 28), "Красный"),
            new CSColor(Color.FromArgb(225, 111, 38), "Оранжевый"),
            new CSColor(Color.FromArgb(238, 177, 37), "Желтый"),
            new CSColor(Color.FromArgb(0, 147, 63), "Зеленый"),
            new CSColor(Color.FromArgb(57, 54, 131), "Синий"),
            new CSColor(Color.FromArgb(151, 68, 120), "Фиолетовый"),
            new CSColor(Color.FromArgb(223, 120, 124), "Розовый"),
            new CSColor(Color.FromArgb(233, 161, 76), "Персик"),
            new CSColor(Color.FromArgb(236, 228, 93), "Светло-желтый"),
            new CSColor(Color.FromArgb(84, 179, 111), "Салатовый"),
            new CSColor(Color.FromArgb(0, 125, 192), "Голубой"),
            new CSColor(Color.FromArgb(162, 91, 149), "Сиреневый"),
            new CSColor(Color.FromArgb(133, 42, 41), "Красный бархат"),
            new CSColor(Color.FromArgb(111, 79, 41), "Коричнево-рыжий"),
            new CSColor(Color.FromArgb(116, 94, 47), "Хаки"),
            new CSColor(Color.FromArgb(0, 79, 48), "Зеленый бархат"),
            new CSColor(Color.FromArgb(41, 42, 99), "Синий бархат"),
            new CSColor(Color.FromArgb(73, 33, 96), "Черника"),
            new CSColor(Color.FromArgb(175, 41, 42), "Бордо"),
            new CSColor(Color.FromArgb(143, 72, 42), "Рыжий"),
            new CSColor(Color.FromArgb(131, 118, 48), "Оливка"),
            new CSColor(Color.FromArgb(0, 115, 58), "Трава"),
            new CSColor(Color.FromArgb(44, 37, 117), "Темно-синий"),
            new CSColor(Color.FromArgb(88, 38, 97), "Баклажан"),
            new CSColor(Color.FromArgb(127, 127, 127), "Серый"),
        };
    }
}
