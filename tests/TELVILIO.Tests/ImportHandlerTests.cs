/*
 * Round-trip tests for the import handlers, using files in the temp folder. The Excel test exports
 * a two-row DataSet with ExcelHandler and imports it back. The Word test builds a .docx with the
 * OpenXML SDK, with questions as level-0 list items and options as level-1 items, and checks the
 * table WordHandler.Import returns.
 */
using System.Data;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using TELVILIO.Common.Handlers;
using Xunit;

namespace TELVILIO.Tests
{
    public class ImportHandlerTests
    {
        [Fact]
        public void ExcelExportThenImportGivesTheRowsBackUnderTheHeaderRow()
        {
            // A random file name keeps concurrent runs from writing to the same file.
            var path = Path.Combine(Path.GetTempPath(), "telvilio-excel-" + Path.GetRandomFileName() + ".xlsx");
            var table = new DataTable();
            table.Columns.Add("A");
            table.Columns.Add("B");
            // The first row holds the header texts. The test expects the import to take them as
            // column names, leaving one data row.
            table.Rows.Add("No", "Pertanyaan");
            table.Rows.Add("1", "Ibu kota Jawa Barat?");
            var ds = new DataSet();
            ds.Tables.Add(table);

            var handler = new ExcelHandler();
            handler.ExportDataSetToExcel(ds, path);
            var imported = handler.Import(path);

            Assert.Equal(new[] { "No", "Pertanyaan" }, new[] { imported.Columns[0].ColumnName, imported.Columns[1].ColumnName });
            Assert.Single(imported.Rows);
            Assert.Equal("Ibu kota Jawa Barat?", imported.Rows[0]["Pertanyaan"]);
        }

        [Fact]
        public void WordImportReadsNumberedQuestionsOptionsAnswerAndExplanation()
        {
            var path = Path.Combine(Path.GetTempPath(), "telvilio-word-" + Path.GetRandomFileName() + ".docx");
            using (var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                var main = doc.AddMainDocumentPart();
                // Numbering instance 1 refers to abstract list 0: level 0 is decimal "1.", level 1
                // is upper-case letters "A.". Item paragraphs use instance 1.
                var numbering = main.AddNewPart<NumberingDefinitionsPart>();
                numbering.Numbering = new Numbering(
                    new AbstractNum(
                        new Level(new StartNumberingValue { Val = 1 }, new NumberingFormat { Val = NumberFormatValues.Decimal }, new LevelText { Val = "%1." }) { LevelIndex = 0 },
                        new Level(new StartNumberingValue { Val = 1 }, new NumberingFormat { Val = NumberFormatValues.UpperLetter }, new LevelText { Val = "%2." }) { LevelIndex = 1 })
                    { AbstractNumberId = 0 },
                    new NumberingInstance(new AbstractNumId { Val = 0 }) { NumberID = 1 });
                // Two questions with two options each. The answer and explanation paragraphs come
                // only after the last question, so they are expected on row 2.
                main.Document = new Document(new Body(
                    Item("Berapa 1 + 1?", 0), Item("1", 1), Item("2", 1), Item("Berapa 2 + 2?", 0), Item("3", 1), Item("4", 1),
                    new Paragraph(new Run(new Text("Jawaban: B"))),
                    new Paragraph(new Run(new Text("Pembahasan: dua tambah dua")))));
            }

            var table = new WordHandler().Import(path);

            // One row per level-0 paragraph.
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("Berapa 1 + 1?", table.Rows[0]["Pertanyaan"]);
            // Pilihan2 is the second option of question 2, counting from 1.
            Assert.Equal("4", table.Rows[1]["Pilihan2"]);
            // The answer letter B is expected as the number 2 (A counts as 1), stored as an int in
            // the cell.
            Assert.Equal(2, table.Rows[1]["Jawaban"]);
            // The text after "Pembahasan:" is kept with its leading space.
            Assert.Equal(" dua tambah dua", table.Rows[1]["Pembahasan"]);
        }

        /// <summary>
        /// Puts the text in list instance 1 at the given level: 0 marks a question, 1 an option.
        /// </summary>
        private static Paragraph Item(string text, int level)
        {
            return new Paragraph(
                new ParagraphProperties(new NumberingProperties(new NumberingLevelReference { Val = level }, new NumberingId { Val = 1 })),
                new Run(new Text(text)));
        }
    }
}
