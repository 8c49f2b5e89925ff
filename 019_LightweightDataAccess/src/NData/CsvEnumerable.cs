/*
 * Lets a CSV file be enumerated as records of fields; each GetEnumerator call opens the file anew
 * through a new CsvEnumerator, which must be disposed to close it.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NData {
  public class CsvEnumerable: IEnumerable<IList<string>> {
    private readonly FileInfo csvFile;
    private readonly Encoding encoding;

    public CsvEnumerable(FileInfo csvFile, Encoding encoding) {
      this.csvFile = csvFile;
      this.encoding = encoding;
    }

    public IEnumerator<IList<string>> GetEnumerator() =>
      new CsvEnumerator(this.csvFile, this.encoding);

    IEnumerator IEnumerable.GetEnumerator() =>
      new CsvEnumerator(this.csvFile, this.encoding);
  }
}
