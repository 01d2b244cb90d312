using TELVILIO.Common.Exceptions;
using System;
using System.Collections.Generic;
using System.Data;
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
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        public void ExportDataSetToExcel(DataSet ds, string destination)
        {
            using (var workbook = SpreadsheetDocument.Create(destination, SpreadsheetDocumentType.Workbook))
            {
                workbook.AddWorkbookPart();

                WorksheetPart worksheetPart = workbook.WorkbookPart.AddNewPart<WorksheetPart>();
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
                        writer.WriteElement(new CellValue(row[col.ColumnName].ToString()));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.Close();

                writer = OpenXmlWriter.Create(workbook.WorkbookPart);
                writer.WriteStartElement(new Workbook());
                writer.WriteStartElement(new Sheets());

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
    }
}
