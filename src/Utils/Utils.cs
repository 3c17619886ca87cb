using System.Data;

namespace Talnonex.Utils
{
    public class TableUtils
    {
        public static DataTable CreateDataTable(string tableName, string[] columnNames)
        {
            DataTable table = new DataTable(tableName);
            foreach (string columnName in columnNames)
            {
                table.Columns.Add(columnName, typeof(string));
            }
            return table;
        }
    }

    public struct StorageArea
    {
        public string SD;
        public string SA;
    }

    public class StorageAreas
    {
        // the device part is all before the last separator, the storage area's name the last part
        public static StorageArea SplitStorageArea(string path)
        {
            StorageArea storageArea;
            int separator = path.LastIndexOfAny(new char[] { '\\', '/' });
            storageArea.SD = separator < 0 ? string.Empty : path.Substring(0, separator);
            storageArea.SA = path.Substring(separator + 1);
            return storageArea;
        }
    }

    public class Conversion
    {
        // a path kept as an SQL string value has its single quotes doubled
        public static string ConvertSQLPath(string path)
        {
            return path.Replace("''", "'");
        }
    }
}
