/*
 * Splits a SQL script file into batches at lines that hold only a separator word, leaving out
 * whole-line comments.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace LightweightDataAccess
{
    public class SqlBatchParser
    {
        private readonly string mSqlBatchScriptPath;
        private readonly Encoding mSqlBatchFileEncoding;

        /// <summary>
        /// Returns null for an empty string, since StringReader.ReadLine returns null at end of
        /// text.
        /// </summary>
        public static string FirstLine(string strBatch)
        {
            return new StringReader(strBatch).ReadLine();
        }

        public SqlBatchParser(string strSqlBatchFile, Encoding sqlBatchFileEncoding)
        {
            mSqlBatchScriptPath = strSqlBatchFile;
            mSqlBatchFileEncoding = sqlBatchFileEncoding;
        }

        public List<string> GetBatches(string splitAt = "GO", bool includeSplitter = false)
        {
            // Separator lines match case-insensitively after trimming, so go and Go with
            // surrounding spaces both split.
            var sTo = splitAt.ToUpper();
            var batches = new List<string>();

            using (var fsBatches = new FileStream(mSqlBatchScriptPath, FileMode.Open, FileAccess.Read)) {
                using (var sr = new StreamReader(fsBatches, mSqlBatchFileEncoding)) {
                    var sb = new StringBuilder();
                    bool bInDocumentationBlock = false; // In a comment block.
                    bool bMore = true;
                    while (bMore) {
                        string s = sr.ReadLine();
                        if (s == null) {
                            // At end of file, a made-up separator line flushes the last batch.
                            // bMore is already false by then, so the splitter is not appended to
                            // it.
                            s = sTo; // Flush the batch.
                            bMore = false;
                        }
                        else {
                            s = s.Trim();
                        }

                        if (!bInDocumentationBlock && s.StartsWith("/*")) {
                            bInDocumentationBlock = true;
                        }
                        if (bInDocumentationBlock && s.EndsWith("*/")) {
                            bInDocumentationBlock = false;
                            continue;
                        }

                        if (bInDocumentationBlock) {
                            continue;
                        }

                        // Only whole-line -- comments are dropped; a comment after code stays in
                        // the batch.
                        if (s.StartsWith("--")) {
                            continue;
                        }

                        if (s.Trim().ToUpper() == sTo) {
                            if (includeSplitter & bMore) {
                                sb.AppendLine(splitAt);
                            }

                            // Batches that are empty after trimming, e.g. between two consecutive
                            // separators, are not added.
                            var bat = sb.ToString().Trim();
                            if (bat.Length > 0) {
                                batches.Add(bat);
                            }

                            sb.Clear();
                        }
                        else {
                            sb.AppendLine(s);
                        }
                    }
                }
            }
            return batches;
        }
    }
}
