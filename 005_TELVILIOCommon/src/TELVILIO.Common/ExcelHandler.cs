/*
 * Moves tabular data between Excel files and .NET objects. Import reads the first worksheet of an
 * existing workbook into a DataTable through ExcelDataReader. The two export methods write a new
 * single-sheet .xlsx with the streaming OpenXmlWriter: ExportDataSetToExcel writes to a file path,
 * and GenerateReportHitungCepat writes to a byte array built in memory. Both exporters work in the
 * same order: they write the worksheet part's XML and close its writer first, then write the
 * workbook part, whose Sheet entry points at that worksheet by its relationship id.
 * GenerateReportHitungCepat emits every row through WriteRow, which picks a numeric or text cell
 * for each value.
 */
using TELVILIO.Common.Exceptions;
using TELVILIO.Common.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using ExcelDataReader;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace TELVILIO.Common.Handlers
{
    public class ExcelHandler
    {
        /// <summary>
        /// Opens the file read-only and lets ExcelReaderFactory pick a reader for the file's
        /// format. The first row supplies the column names, and with UseColumnDataType off the
        /// columns are not typed from the sheet's data. Only the first table of the resulting
        /// DataSet is returned; a workbook that yields no tables makes First throw, which lands in
        /// the catch.
        /// </summary>
        public DataTable Import(string filePathExcel)
        {
            try
            {
                using (var stream = File.Open(filePathExcel, FileMode.Open, FileAccess.Read))
                {
                    using (var reader = ExcelReaderFactory.CreateReader(stream))
                    {
                        return reader.AsDataSet(new ExcelDataSetConfiguration()
                        {
                            UseColumnDataType = false,
                            ConfigureDataTable = tableReader => new ExcelDataTableConfiguration
                            {
                                UseHeaderRow = true
                            }
                        }).Tables.Cast<DataTable>().First();
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception that carries the caught message and its inner
                // exception, so callers see the same type whatever the source exception was.
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// Writes every row of ds.Tables[0] as text cells in column order, with no header row for
        /// the column names. The file at destination is created by SpreadsheetDocument.Create.
        /// </summary>
        public void ExportDataSetToExcel(DataSet ds, string destination)
        {
            using (var workbook = SpreadsheetDocument.Create(destination, SpreadsheetDocumentType.Workbook))
            {
                workbook.AddWorkbookPart();

                WorksheetPart worksheetPart = workbook.WorkbookPart.AddNewPart<WorksheetPart>();
                // OpenXmlWriter streams elements, so each WriteStartElement must be matched by a
                // WriteEndElement in reverse order. Worksheet and SheetData, opened here, are
                // closed after the loop.
                var writer = OpenXmlWriter.Create(worksheetPart);
                writer.WriteStartElement(new Worksheet());
                writer.WriteStartElement(new SheetData());

                List<OpenXmlAttribute> oxa = new List<OpenXmlAttribute>();
                int i = 1;

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    oxa = new List<OpenXmlAttribute>();
                    oxa.Add(new OpenXmlAttribute("r", null, i.ToString()));
                    i++;

                    writer.WriteStartElement(new Row());
                    foreach (DataColumn col in ds.Tables[0].Columns)
                    {
                        oxa = new List<OpenXmlAttribute>();
                        oxa.Add(new OpenXmlAttribute("t", null, "str"));
                        writer.WriteStartElement(new Cell() { DataType = CellValues.String }, oxa);
                        // Cells are looked up by column name. A DBNull value becomes an empty
                        // string through ToString.
                        writer.WriteElement(new CellValue(row[col.ColumnName].ToString()));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndElement();
                // The worksheet writer is closed before the workbook part is written, so the
                // worksheet part holds complete XML by the time the Sheet entry below refers to
                // it.
                writer.Close();

                writer = OpenXmlWriter.Create(workbook.WorkbookPart);
                writer.WriteStartElement(new Workbook());
                writer.WriteStartElement(new Sheets());

                // GetIdOfPart returns the relationship id that links this Sheet entry to the
                // worksheet part written above. SheetId 1 is the workbook's single sheet.
                writer.WriteElement(new Sheet()
                {
                    Name = "Data Export",
                    SheetId = 1,
                    Id = workbook.WorkbookPart.GetIdOfPart(worksheetPart)
                });
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.Close();
                workbook.Close();
            }
        }

        /// <summary>
        /// Builds the report in a MemoryStream and returns its bytes. Filters and rows are written
        /// in enumeration order, with each filter as a key/value row above the table.
        /// </summary>
        public byte[] GenerateReportHitungCepat(List<ExcelHitungCepatRow> rows, Dictionary<string, string> filters)
        {
            using (var stream = new MemoryStream())
            {
                using (var workbook = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
                {
                    workbook.AddWorkbookPart();

                    WorksheetPart worksheetPart = workbook.WorkbookPart.AddNewPart<WorksheetPart>();
                    var writer = OpenXmlWriter.Create(worksheetPart);
                    writer.WriteStartElement(new Worksheet());
                    writer.WriteStartElement(new SheetData());

                    int i = 1;
                    foreach (var filter in filters)
                    {
                        WriteRow(writer, i++, new object[] { filter.Key, filter.Value });
                    }
                    // The extra increment leaves one empty row between the filter block and the
                    // header. With two filters, they fill rows 1 and 2, row 3 stays empty, the
                    // header is row 4 and data starts at row 5. With no filters, the header is row
                    // 1.
                    if (filters.Count > 0)
                    {
                        i++;
                    }

                    WriteRow(writer, i++, new object[] { "No", "Nama", "Penjumlahan", "Pengurangan", "Perkalian", "Pembagian" });
                    // The No column counts data rows from 1 and is separate from the sheet row
                    // index i.
                    int no = 1;
                    foreach (var row in rows)
                    {
                        WriteRow(writer, i++, new object[] { no++, row.Name, row.Penjumlahan, row.Pengurangan, row.Perkalian, row.Pembagian });
                    }

                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.Close();

                    writer = OpenXmlWriter.Create(workbook.WorkbookPart);
                    writer.WriteStartElement(new Workbook());
                    writer.WriteStartElement(new Sheets());

                    writer.WriteElement(new Sheet()
                    {
                        Name = "Hitung Cepat",
                        SheetId = 1,
                        Id = workbook.WorkbookPart.GetIdOfPart(worksheetPart)
                    });
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.Close();
                    workbook.Close();
                }
                // The bytes are read after the inner using has disposed the document, so all parts
                // have been saved into the stream. MemoryStream.ToArray works even after the
                // stream is closed.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Writes one row with an explicit r attribute holding its 1-based index, so skipped
        /// indexes show up as empty rows instead of shifting later data up.
        /// </summary>
        private void WriteRow(OpenXmlWriter writer, int rowIndex, object[] values)
        {
            writer.WriteStartElement(new Row(), new List<OpenXmlAttribute> { new OpenXmlAttribute("r", null, rowIndex.ToString()) });
            foreach (var value in values)
            {
                // Only int and decimal become numeric cells. Every other type, including long,
                // double and null, is written as text.
                bool isNumber = value is int || value is decimal;
                var oxa = new List<OpenXmlAttribute>();
                oxa.Add(new OpenXmlAttribute("t", null, isNumber ? "n" : "str"));
                writer.WriteStartElement(new Cell() { DataType = isNumber ? CellValues.Number : CellValues.String }, oxa);
                // Invariant culture keeps the decimal point, so 1.5m is stored as "1.5" whatever
                // the server culture is. Convert.ToString turns null into an empty string.
                writer.WriteElement(new CellValue(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
