/*
 * Builds the DataTables that describe conversions: an empty results table with typed columns, a
 * table of importers keyed by their open-file filters, and a table of export operations that all
 * share one exporter. The import table lists the plugins first, then the marker importer, then the
 * rule importer, so n plugins give n + 2 rows. Each row keeps the importer or exporter object
 * itself in an object column next to its texts.
 */
using System;
using System.Data;
using Talnonex.AccuMarkUtils;
using Talnonex.ConversionInterfaces;
using Talnonex.Properties;

namespace Talnonex.ConversionUtility.DataTypes
{
    public enum ConvertDirection
    {
        Import,
        Export
    }

    /// <summary>
    /// The handler receives the name and index of the file being processed.
    /// </summary>
    public delegate void ProgressIndicatorDelegate(string fileName, int fileIndex);

    public struct ObjectFilter
    {
        public string filter;
        public DataTable filterTable;
    }

    public class DataTypes
    {
        public static DataTable CreateResultTable()
        {
            // The columns by type are four int IDs, seven texts, five flags, two shorts for
            // ItemType and Status, and then the counts, the image index and the tree Level as
            // ints.
            DataTable result = new DataTable("Results");
            foreach (string column in new string[] { "ID", "ParentID", "OrigID", "OrigParentID" })
                result.Columns.Add(column, typeof(int));
            foreach (string column in new string[] { "Root", "message", "Destination", "fullPath", "ConvertDirection", "filterText", "Saved" })
                result.Columns.Add(column, typeof(string));
            foreach (string column in new string[] { "Visible", "SupposedToSave", "result", "checked", "LastItem" })
                result.Columns.Add(column, typeof(bool));
            foreach (string column in new string[] { "ItemType", "Status" })
                result.Columns.Add(column, typeof(short));
            foreach (string column in new string[] { "errors", "warnings", "imageIndex", "Level" })
                result.Columns.Add(column, typeof(int));
            return result;
        }

        // a row for each importer: its filter's description, the open-file filter and the importer itself
        public static DataTable GetImportFilterTable(ImportPluginBase[] pluginInstances,
                                                     ImportMarkerBase markerInstance,
                                                     ImportRuleBase ruleInstance)
        {
            DataTable filterTable = new DataTable("importFilterTable");
            filterTable.Columns.Add("filterText", typeof(string));
            filterTable.Columns.Add("filter", typeof(string));
            filterTable.Columns.Add("importDllID", typeof(object));
            // Order matters here, because a lookup that takes the first matching row prefers a
            // plugin over the marker and rule importers for the same extension.
            foreach (ImportPluginBase plugin in pluginInstances)
                AddImporter(filterTable, plugin.Filter, plugin);
            AddImporter(filterTable, markerInstance.Filter, markerInstance);
            AddImporter(filterTable, ruleInstance.Filter, ruleInstance);
            return filterTable;
        }

        // a row for each export operation, named as its log
        public static DataTable GetExportTypes(Export exportInstance)
        {
            // operations and names are paired by index, so both arrays must keep the same length
            // and order; rulesImport is left out, which gives five rows.
            ExportOperationTypes[] operations = { ExportOperationTypes.operations_aamaExport,
                                                  ExportOperationTypes.operations_astmExport,
                                                  ExportOperationTypes.operations_rulesExport,
                                                  ExportOperationTypes.operations_igesExport,
                                                  ExportOperationTypes.operations_dxfStyle };
            string[] names = { Resource.ExportAAMA, Resource.ExportASTM, Resource.ExportRules, Resource.ExportIGES, Resource.ExportDXFOut };
            DataTable exportTable = new DataTable("exportFilterTable");
            exportTable.Columns.Add("filterText", typeof(string));
            exportTable.Columns.Add("exportType", typeof(string));
            exportTable.Columns.Add("exportDllID", typeof(object));
            for (int i = 0; i < operations.Length; i++)
                exportTable.Rows.Add(names[i], operations[i].ToString(), exportInstance);
            return exportTable;
        }

        private static void AddImporter(DataTable filterTable, string filter, object importer)
        {
            // filterText is the text before the first '|', so "Pieces|*.dxf" gives "Pieces"; a
            // filter with no '|' is used whole.
            filterTable.Rows.Add(filter.Split('|')[0], filter, importer);
        }
    }
}
