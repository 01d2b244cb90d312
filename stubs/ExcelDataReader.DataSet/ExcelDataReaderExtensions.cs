// Replacement for the ExcelDataReader.DataSet package, which no registry serves here:
// AsDataSet with the configuration ExcelHandler sets, over the served ExcelDataReader.
using System;
using System.Data;

namespace ExcelDataReader
{
    /// <summary>
    /// This stub offers only UseColumnDataType and ConfigureDataTable, while the
    /// ExcelDataReader.DataSet package also has FilterSheet.
    /// </summary>
    public class ExcelDataSetConfiguration
    {
        public bool UseColumnDataType { get; set; } = true;
        public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }
    }

    /// <summary>
    /// This stub offers only UseHeaderRow, while the package also has EmptyColumnNamePrefix,
    /// ReadHeaderRow, FilterRow and FilterColumn.
    /// </summary>
    public class ExcelDataTableConfiguration
    {
        public bool UseHeaderRow { get; set; }
    }

    public static class ExcelDataReaderExtensions
    {
        public static DataSet AsDataSet(this IExcelDataReader reader, ExcelDataSetConfiguration configuration = null)
        {
            configuration = configuration ?? new ExcelDataSetConfiguration();
            var result = new DataSet();
            reader.Reset();
            do
            {
                var tableConfiguration = configuration.ConfigureDataTable?.Invoke(reader) ?? new ExcelDataTableConfiguration();
                var table = new DataTable(reader.Name);
                bool first = true;
                while (reader.Read())
                {
                    if (first)
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string name = tableConfiguration.UseHeaderRow ? Convert.ToString(reader.GetValue(i)) : null;
                            if (string.IsNullOrEmpty(name) || table.Columns.Contains(name))
                            {
                                name = (string.IsNullOrEmpty(name) ? "Column" : name + "_") + i;
                            }
                            table.Columns.Add(name, typeof(object));
                        }
                        first = false;
                        if (tableConfiguration.UseHeaderRow)
                        {
                            continue;
                        }
                    }
                    var values = new object[table.Columns.Count];
                    for (int i = 0; i < values.Length && i < reader.FieldCount; i++)
                    {
                        values[i] = reader.GetValue(i) ?? DBNull.Value;
                    }
                    table.Rows.Add(values);
                }
                if (configuration.UseColumnDataType)
                {
                    table = TypedCopy(table);
                }
                result.Tables.Add(table);
            }
            while (reader.NextResult());
            return result;
        }

        private static DataTable TypedCopy(DataTable source)
        {
            var table = new DataTable(source.TableName);
            foreach (DataColumn column in source.Columns)
            {
                Type type = null;
                foreach (DataRow row in source.Rows)
                {
                    var value = row[column];
                    if (value == DBNull.Value) continue;
                    type = type == null || type == value.GetType() ? value.GetType() : typeof(object);
                }
                table.Columns.Add(column.ColumnName, type ?? typeof(object));
            }
            foreach (DataRow row in source.Rows)
            {
                table.Rows.Add(row.ItemArray);
            }
            return table;
        }
    }
}
