/*
 * Reads a Word document of numbered multiple-choice questions into a DataTable named Soal. Import
 * walks each paragraph in document order and uses the list label that ListItemRetriever gives it.
 * A numeric label equal to the next expected number starts a new row with the question text, and a
 * letter label A to F fills the matching Pilihan column of the current question. Once a question
 * exists, any paragraph whose text reads "Jawaban: X" or "Pembahasan: ..." sets the answer number
 * or discussion on it. tempNo and counter carry that state across paragraphs, and SetColumn
 * supplies the schema.
 */
using TELVILIO.Common.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using System.Xml.Linq;
using OpenXmlPowerTools;
using System.Data;

namespace TELVILIO.Common.Handlers
{
    public class WordHandler
    {
        public DataTable Import(string path)
        {
            try
            {
                using (var wordDocument = WordprocessingDocument.Open(path, false))
                {
                    // Descendants also returns paragraphs nested inside tables, all in document
                    // order.
                    IEnumerable<XElement> paragraphLists = wordDocument.MainDocumentPart.GetXDocument().Descendants(W.p);

                    // A letter's position in this list gives its 1-based choice number. C is index
                    // 2, so its text goes to Pilihan3 and an answer of C is stored as 3.
                    List<string> opsi = new List<string> { "A", "B", "C", "D", "E", "F" };
                    DataTable dt = SetColumn();
                    // A tempNo of 0 means no question has started yet. counter is the number the
                    // next question label must carry, starting at 1.
                    int tempNo = 0;
                    int counter = tempNo + 1;

                    foreach (var paragraph in paragraphLists)
                    {
                        // Paragraphs that are not list items get a null label and go straight to
                        // the answer check below.
                        string label = ListItemRetriever.RetrieveListItem(wordDocument, paragraph);

                        string pertanyaan = string.Empty;
                        string pembahasan = string.Empty;
                        string jawaban = string.Empty;

                        if (label != null)
                        {
                            // Dots are stripped, so labels like "3." or "b." become "3" and "b".
                            string stringClear = label.Replace(".", "");
                            int number;
                            // Question numbers must arrive in sequence. With counter at 2, a label
                            // 3 is not taken as a question, and a repeated 1 is skipped.
                            if (int.TryParse(stringClear, out number) && number == counter)
                            {
                                Console.WriteLine(number);
                                DataRow dr = dt.NewRow();
                                dr["No"] = number;
                                dr["Bab"] = string.Format("Bab {0}", number);
                                // The question text joins all text runs in the paragraph with no
                                // separator between them.
                                List<string> isLabelPertanyaan = paragraph.Descendants(W.t).Select(x => x.Value).ToList();
                                if (isLabelPertanyaan.Any())
                                {
                                    pertanyaan = string.Join("", isLabelPertanyaan);
                                    Console.WriteLine(pertanyaan);
                                    dr["Pertanyaan"] = pertanyaan;
                                }

                                dt.Rows.Add(dr);

                                tempNo = number;
                                counter++;
                            }

                            // Letter labels are matched after upper-casing, so "b." selects B at
                            // index 1 and fills Pilihan2 of the question found by tempNo. Numeric
                            // labels match no letter.
                            string firstOrDefault = opsi.Where(x => x.Contains(stringClear.ToUpper())).FirstOrDefault();
                            if (firstOrDefault != null)
                            {
                                Console.WriteLine(firstOrDefault);
                                int index = opsi.IndexOf(firstOrDefault);
                                List<string> isLabelPilihan = paragraph.Descendants(W.t).Select(x => x.Value).ToList();
                                if (isLabelPilihan.Any())
                                {
                                    string datasource = string.Join("", isLabelPilihan);
                                    // A choice that appears before the first question finds no row
                                    // with No=0 and is dropped.
                                    var selectedDataRow = dt.Select(string.Format("No={0}", tempNo)).FirstOrDefault();
                                    if (selectedDataRow != null)
                                    {
                                        selectedDataRow[string.Format("Pilihan{0}", index + 1)] = datasource;
                                    }
                                }
                            }
                        }

                        // Every paragraph after the first question is checked here, including
                        // question and choice paragraphs. Any of them whose text has the form
                        // "key: value" with a known key updates the current row.
                        if (tempNo > 0)
                        {
                            List<string> isLabeljawaban = paragraph.Descendants(W.t).Select(x => x.Value).ToList();
                            if (isLabeljawaban.Any())
                            {
                                string datasourcejawaban = string.Join("", isLabeljawaban);
                                // Only the first colon splits the text, so the value may contain
                                // more colons.
                                string[] splitted = datasourcejawaban.Split(new[] { ':' }, 2);

                                if (splitted.Length > 1)
                                {
                                    // Keys are trimmed and lower-cased, so "Jawaban :" and
                                    // "JAWABAN:" both match.
                                    string keyToFind = splitted[0].Trim().ToLower();
                                    if (keyToFind.Equals("jawaban"))
                                    {
                                        Console.WriteLine(datasourcejawaban);
                                        jawaban = splitted[1].ToUpper();
                                        var selectedDataRow = dt.Select(string.Format("No={0}", tempNo)).FirstOrDefault();
                                        if (selectedDataRow != null)
                                        {
                                            // The letter is upper-cased and trimmed before the
                                            // lookup, so "Jawaban: c" stores 3. A letter outside A
                                            // to F gives IndexOf -1 and stores 0.
                                            selectedDataRow["Jawaban"] = opsi.IndexOf(jawaban.Trim()) + 1;
                                        }
                                    }
                                    else if (keyToFind.Equals("pembahasan"))
                                    {
                                        Console.WriteLine(datasourcejawaban);
                                        // The discussion text is stored untrimmed, keeping any
                                        // space after the colon.
                                        pembahasan = splitted[1];
                                        var selectedDataRow = dt.Select(string.Format("No={0}", tempNo)).FirstOrDefault();
                                        if (selectedDataRow != null)
                                        {
                                            selectedDataRow["Pembahasan"] = pembahasan;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    return dt;
                }
            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception with the same message and inner exception.
                throw new Exception(ex.Message, ex.InnerException);
            }

        }

        /// <summary>
        /// Builds the Soal schema: No and Jawaban are int and the rest are strings, with No and Bab
        /// unique per row. Import fills only No, Bab, Pertanyaan, Pembahasan, Pilihan1 to Pilihan6
        /// and Jawaban, so the other columns stay DBNull.
        /// </summary>
        private DataTable SetColumn()
        {
            DataTable dt = new DataTable("Soal");
            DataColumn[] cols =
            {
              new DataColumn() {DataType= typeof(int),ColumnName = "No",ReadOnly=false, Unique = true},
              new DataColumn() {DataType= typeof(string),ColumnName = "Bab",ReadOnly=false, Unique = true},
              new DataColumn() {DataType= typeof(string),ColumnName = "Pertanyaan",ReadOnly=false},
              new DataColumn() {DataType= typeof(string),ColumnName = "Pembahasan",ReadOnly=false},
              new DataColumn() {DataType= typeof(string),ColumnName = "Pilihan1",ReadOnly=false},
              new DataColumn() {DataType= typeof(string),ColumnName = "Pilihan2",ReadOnly=false},
              new DataColumn() {DataType= typeof(string),ColumnName = "Pilihan3",ReadOnly=false},
              new DataColumn() {DataType= typeof(string),ColumnName = "Pilihan4",ReadOnly=false},
              new DataColumn() {DataType= typeof(string),ColumnName = "Pilihan5",ReadOnly=false},
              new DataColumn() {DataType= typeof(string),ColumnName = "Pilihan6",ReadOnly=false},
              new DataColumn() {DataType= typeof(int),ColumnName = "Jawaban",ReadOnly=false},
              new DataColumn() {DataType= typeof(string),ColumnName = "UrlVideo",ReadOnly=false},
              new DataColumn() {DataType= typeof(string),ColumnName = "UrlPDF",ReadOnly=false},
              new DataColumn() {DataType= typeof(string),ColumnName = "SkorPilihan1",ReadOnly=false},
              new DataColumn() {DataType= typeof(string),ColumnName = "SkorPilihan2",ReadOnly=false},
              new DataColumn() {DataType= typeof(string),ColumnName = "SkorPilihan3",ReadOnly=false},
              new DataColumn() {DataType= typeof(string),ColumnName = "SkorPilihan4",ReadOnly=false},
              new DataColumn() {DataType= typeof(string),ColumnName = "SkorPilihan5",ReadOnly=false},
              new DataColumn() {DataType= typeof(string),ColumnName = "SkorPilihan6",ReadOnly=false},
              new DataColumn() {DataType= typeof(string),ColumnName = "SkorBenar",ReadOnly=false},
              new DataColumn() {DataType= typeof(string),ColumnName = "SkorSalah",ReadOnly=false}
            };

            dt.Columns.AddRange(cols);
            dt.PrimaryKey = new DataColumn[] {
                    dt.Columns["Id"]
                };
            return dt;
        }
    }
}
