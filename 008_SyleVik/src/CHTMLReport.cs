// SyleVik.CHTMLReport.cs

using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using NExtensions;
using System.Data.Odbc;
using System.Data.Common;

namespace SyleVik
{
    public class CHTMLReport : IDisposable
    {
        //Конструктор класса
        //strPath - путь к файлу отчёта, strTitle - заголовок
        public CHTMLReport(string strPath, string strTitle)
            : this(strPath, strTitle, string.Empty, Encoding.Default)
        {
        }

        public CHTMLReport(string strPath, string strTitle, string strDateTime, Encoding encoding)
        {
            m_writer = new StreamWriter(strPath, false, encoding);
            m_tags = new Stack<string>();
            m_strDateTime = strDateTime;

            BeginTag("html", "xmlns=\"http://www.w3.org/1999/xhtml\"");
            BeginTag("head");
            {
                BeginTag("style");

                //тэг со стилем CSS
                WriteText(@"
table { border-collapse: collapse } 
td { border: solid lightgrey 1px }
.tableheader { font-weight: bold; text-align: center }
.even { background-color: #CFEFCF }
");
                EndTag();

                BeginTag("title");
                //заголовок документа
                WriteText(strTitle);
                if (!string.IsNullOrWhiteSpace(m_strDateTime))
                    WriteText(" (" + m_strDateTime + ")");
                EndTag();

                //выбор кодовой страницы
                BeginTag("meta", "http-equiv=\"Content-Type\" content=\"text/html; charset=" + encoding.WebName + "\"");
                // The meta tag gets an explicit closing tag rather than a self-closing one,
                // because BeginTag has pushed it onto the stack and every push must be matched by
                // a pop.
                EndTag();
            }
            EndTag();
            BeginTag("body");
        }

        #region *** Публичные методы ***

        //Пишет начальный тэг 
        protected void WriteStartTag(string strTag, string strAttrString)
        {
            // strAttrString is written verbatim and unescaped, so any separating space must
            // already be in it; the attribute overload of BeginTag supplies that space.
            m_writer.Write("<" + strTag + strAttrString + ">");
        }

        //Пишет конечный тэг 
        protected void WriteEndTag(string strTag)
        {
            m_writer.Write("</" + strTag + ">");
        }

        //Начинает тэг - пишет его и помещает в стэк
        public void BeginTag(string strTag)
        {
            WriteStartTag(strTag, string.Empty);
            // The tag name is pushed so that EndTag and Close know which closing tag to write.
            m_tags.Push(strTag);
        }

        //Начинает тэг - пишет его с атрибутами и помещает в стэк
        public void BeginTag(string strTag, string strAttrString)
        {
            WriteStartTag(strTag, " " + strAttrString);
            m_tags.Push(strTag);
        }

        /// <summary>
        /// Закрывает последний открытый тэг.
        /// </summary>
        public void EndTag()
        {
            // This closes whichever tag was opened last, whatever method opened it, so Begin and
            // End calls must nest strictly. Stack.Pop throws InvalidOperationException when no tag
            // is open.
            WriteEndTag(m_tags.Pop());
        }

        //Начинает новую строчку - пишет там тэг "br" 
        public void EndLine()
        {
            m_writer.Write("<br/>");
        }

        //Подготавливает строку для вывода в отчёт (заменяет запрещённые символы)
        protected string PrepareText(string strValue)
        {
            // Only '<', '>' and '&' are replaced, and quotes pass through unchanged. For example,
            // "a<b&c" becomes "a&lt;b&amp;c".
            string strResult = "";
            for (int nIndex = 0, nLen = strValue.Length; nIndex < nLen; nIndex++)
            {
                switch (strValue[nIndex])
                {
                    case '<':
                        {
                            strResult += "&lt;";
                            break;
                        }
                    case '>':
                        {
                            strResult += "&gt;";
                            break;
                        }
                    case '&':
                        {
                            strResult += "&amp;";
                            break;
                        }
                    default:
                        {
                            strResult += strValue[nIndex];
                            break;
                        }
                }
            }
            return strResult;
        }

        #region *** МЕТОДЫ РАБОТЫ С ТАБЛИЦАМИ ***

        //Начать рисовать таблицу
        public void BeginTable(int nBorder)
        {
            // Cell borders come from the td rule in the constructor's style block. The table tag
            // stays open until EndTable.
            BeginTag("table");
        }

        //Начать ряд
        public void BeginRow()
        {
            BeginTag("tr");
        }

        //Начать ряд с параметрами
        public void BeginRow(string strAttrString)
        {
            // strAttrString can select a CSS class from the header style, for example class="even"
            // to give the row a shaded background.
            BeginTag("tr", strAttrString);
        }

        //Закончить рисовать таблицу
        public void EndTable()
        {
            // This simply pops the latest tag, so it closes the table only if every row and cell
            // inside it has already been closed.
            EndTag();
        }

        //Закончить ряд
        public void EndRow()
        {
            EndTag();
        }

        public void WriteCell(string strVal)
        {
            // Opening, writing and closing inside one call leaves the tag stack as it was before
            // the call.
            BeginTag("td");
            WriteText(strVal);
            EndTag();
        }

        //Вывести ячейку в таблице 
        public void WriteCell(string strVal, string strAttrString)
        {
            BeginTag("td", strAttrString);
            WriteText(strVal);
            EndTag();
        }

        //вывод в ячейку жирного текста
        public void WriteBoldCell(string strVal)
        {
            BeginTag("td");
            BeginTag("strong");
            WriteText(strVal);
            EndTag();
            // The two pops close strong first and then td, in reverse order of opening.
            EndTag();
        }

        #endregion

        //Вывести текст
        public void WriteText(string strValue)
        {
            m_writer.Write(PrepareText(strValue));
        }

        //Вывод заголовка с меткой времени если она была задана
        public void WriteHeader(string strText, int nLevel)
        {
            // The heading tag is built from the number, so a level of 2 gives h2. The timestamp
            // suffix follows the same rule as in the title.
            BeginTag("h" + nLevel.ToString());
            WriteText(strText);
            if(!string.IsNullOrWhiteSpace(m_strDateTime))
                WriteText(" (" + m_strDateTime + ")");
            EndTag();
            EndLine();
        }

        //Окончить работу с классом и закрыть файл
        public void Close()
        {
            // Setting m_writer to null makes a second Close or Dispose do nothing. It also means
            // no tags are written twice.
            if (m_writer != null)
            {
                // Every tag still open, including body and html, is closed in reverse order, so
                // the file stays well-formed even if the caller left tags open.
                while (m_tags.Count > 0)
                    WriteEndTag(m_tags.Pop());

                m_writer.Dispose();
                m_writer = null;
            }
        }

        public void Dispose()
        {
            // Calling Close here means a using block finishes the document and releases the file.
            Close();
        }

        #endregion

        #region *** Члены класса ***

        private StreamWriter m_writer;       // поток для вывода
        private Stack<string> m_tags;         // стек тэгов
        private readonly string m_strDateTime; //метка времени

        #endregion
    }
}
