/*
 * Reads a semicolon-separated file record by record, each record a list of field strings. MoveNext
 * asks readCsvLine for the next record and treats null as the end; the reader opens in the
 * constructor and closes in Dispose.
 */
using FLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NData {
  public class CsvEnumerator: IEnumerator<IList<string>> {
    #region IEnumerator
    IList<string> IEnumerator<IList<string>>.Current => this.current;
    void IDisposable.Dispose() => this.streamReader.Dispose();
    object IEnumerator.Current => this.current;

    bool IEnumerator.MoveNext() {
      // After the end has been reached, further MoveNext calls throw instead of returning false
      // again.
      if(this.eof) {
        throw new InvalidOperationException("Enumeration is exhausted");
      } else {
        this.current = readCsvLine();
        this.eof = this.current == null;
        return !this.eof;
      }
    }

    void IEnumerator.Reset() => throw new NotSupportedException();
    #endregion

    public CsvEnumerator(FileInfo csvFile, Encoding encoding) {
      this.streamReader = new StreamReader(
        csvFile.FullName,
        encoding);
    }

    private List<string> readCsvLine() {
      List<string> retval = null;
      char[] currentchar = new char[1];
      string fieldContent = "";
      int quote = 0;
      while(0 < this.streamReader.Read(currentchar, 0, 1)) {
        switch(currentchar[0]) {
          case '\r': // Zeilenende Windows
            // Consumes the next character, taken to be the LF of a CRLF, without checking it; the
            // record ends here even inside quotes, and an empty line gives one empty field.
            this.streamReader.Read(currentchar, 0, 1);
            if(retval == null) {
              retval = new List<string>();
            }
            retval.Add(fieldContent);
            return retval;
          // Quote marks are never stored: the first opens quoting, a doubled one inside stores
          // one, another closes; a;"b;""c""" yields a and b;"c".
          case '"': // Anzeichen für einen in Gänsefüßchen eingefaßten Wert
            if(quote==0) {
              quote++;
            } else if(this.streamReader.Peek()=='"') { // Anführungszeichen in Anführungszeichen
              this.streamReader.Read(currentchar, 0, 1);
              fieldContent += currentchar[0].ToString();
            } else {
              quote--;
            }
            break;
          case ';': // - Separator
            // Semicolons inside quotes belong to the value.
            if(quote==0) {
              if(retval == null) {
                retval = new List<string>();
              }
              retval.Add(fieldContent);
              fieldContent = "";
            } else {
              fieldContent += currentchar[0].ToString();
            }
            break;
          case '\n': // Newline nur Unix!
            // A lone LF never ends a record; it is stored as CRLF in the field.
            fieldContent += "\r";
            fieldContent += currentchar[0].ToString();
            break;
          default: // - Kein Anführungszeichen? Dann Zeichen im Wert speichern!
            fieldContent += currentchar[0].ToString();
            break;
        }
      }
      // A trailing empty field is dropped here, and null is returned when the stream held nothing
      // more.
      if(0 < fieldContent.Length) {
        if(retval==null) {
          retval = new List<string>();
        }
        retval.Add(fieldContent);
      }
      return retval;
    }

    private readonly StreamReader streamReader;
    private IList<string> current;
    private bool eof;
  }
}
