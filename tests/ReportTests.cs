/*
 * Checks the report tables that Report builds from the worker's result table. Real results come
 * from running imports and exports through the Conversions setup. The assertions cover table
 * names, column headers taken from resource strings, and the cells in chosen columns, in row
 * order.
 */
using System.Data;
using System.IO;
using System.Linq;
using Talnonex.AccuMarkUtils;
using Talnonex.Properties;
using Xunit;

namespace Talnonex.WorkerLibrary.Tests
{
    public class ReportTests
    {
        private static string[] Column(DataTable table, string column)
        {
            // Convert.ToString turns a DBNull cell into "". That is why the expected arrays begin
            // with "" for rows that carry no piece name.
            return table.Rows.Cast<DataRow>().Select(row => System.Convert.ToString(row[column])).ToArray();
        }

        private static string[] Headers(DataTable table)
        {
            // Column names come back in table order, so assertions on them also check column
            // order.
            return table.Columns.Cast<DataColumn>().Select(column => column.ColumnName).ToArray();
        }

        [Fact]
        public void ImportReportHasATableForModelsRuleTablesAndMarkers()
        {
            using Conversions c = new Conversions();
            // One file of each import format is added. The assertions below expect exactly three
            // tables, in the order models, rule tables, markers.
            c.Import(c.Write("shirt.dxf", Conversions.Dxf("FRONT", "BACK")));
            c.Import(c.Write("base.rul", "rules"));
            c.Import(c.Write("layout.mrk", "marker"));

            DataTable[] tables = Report.GetReportTables(c.Run());

            Assert.Equal(new[] { "CVSReportModels", "CVSReportRuleTables", "CVSReportMarkers" }, tables.Select(table => table.TableName));
            Assert.Equal(new[] { Resource.Model, Resource.Piece, Resource.SavedStatus, Resource.ErrorCount, Resource.ErrorMessages,
                                 Resource.WarningCount, Resource.WarningMessages, Resource.AllSizes, Resource.OkSizes }, Headers(tables[0]));
            // Two rows without a piece come first, then one row for each BLOCK in file order, then
            // a summary row: two blocks give "2 " + PiecesCount.
            Assert.Equal(new[] { "", "", "FRONT", "BACK", "2 " + Resource.PiecesCount }, Column(tables[0], Resource.Piece));
            // Row 2 is FRONT. Storage.Copy marks each stored piece as saved, which is what SavedOk
            // reflects.
            Assert.Equal(Resource.SavedOk, tables[0].Rows[2][Resource.SavedStatus]);
            Assert.Equal(Resource.ImportRuleTable, tables[1].Columns[0].ColumnName);
            Assert.Equal(new[] { "base" }, Column(tables[1], Resource.RuleTable));
            Assert.Equal(Resource.ImportMarker, tables[2].Columns[0].ColumnName);
            Assert.Equal(new[] { "layout" }, Column(tables[2], Resource.Marker));
        }

        [Fact]
        public void ModelsTableCountsTheOkSizesOfEachPiece()
        {
            using Conversions c = new Conversions();
            c.Import(c.Write("shirt.dxf", Conversions.Dxf("FRONT")));
            DataTable result = c.Run();
            // Looks up FRONT's ID so the added size rows can hang under it.
            object pieceID = Conversions.Rows(result, ItemTypes.ItemTypes_PieceInfo)[0]["ID"];
            // the stand-in logs no sizes: the piece's sizes as an engine logs them, two converted and one failed
            foreach (Status status in new[] { Status.Status_OK, Status.Status_Error, Status.Status_OK })
            {
                // The three sizes, OK, Error, OK, are expected to give AllSizes 3 and OkSizes 2.
                // The counts appear on the piece row and again on the row after it. The first two
                // rows stay empty.
                DataRow size = result.Rows.Add();
                size["ItemType"] = (short)ReportNodesTypeDef.ntPieceSize;
                size["ParentID"] = pieceID;
                size["Status"] = (short)status;
            }

            DataTable models = Report.GetReportTables(result)[0];

            Assert.Equal(new[] { "", "", "3", "3" }, Column(models, Resource.AllSizes));
            Assert.Equal(new[] { "", "", "2", "2" }, Column(models, Resource.OkSizes));
        }

        [Fact]
        public void ExportReportHasATableForEachExportType()
        {
            using Conversions c = new Conversions();
            // The model is written straight into the storage area as an extensionless file named
            // "shirt", the way items are stored there.
            File.WriteAllText(Path.Combine(c.StorageArea, "shirt"), Conversions.Dxf("FRONT"));
            ExportOperationTypes[] types = { ExportOperationTypes.operations_aamaExport, ExportOperationTypes.operations_astmExport,
                                             ExportOperationTypes.operations_rulesExport, ExportOperationTypes.operations_dxfStyle,
                                             ExportOperationTypes.operations_igesExport };
            foreach (ExportOperationTypes type in types)
                c.ExportJob(type, "shirt", "shirt_" + type);

            DataTable[] tables = Report.GetExportReportTables(c.Run());

            // Each table's first column is named Export, a space, then the Initialize message,
            // with tables in job order.
            Assert.Equal(types.Select(type => Resource.Export + " " + Worker.Initialize(type).Message),
                         tables.Select(table => table.Columns[0].ColumnName));
            // For AAMA, ExportPCW copies to a .dxf and logs its blocks, so FRONT follows the empty
            // first row. Rules are exported with no stored type, so no pieces are logged for them.
            Assert.Equal(new[] { "", "FRONT" }, Column(tables[0], Resource.Piece));
            Assert.Equal(new[] { Resource.SavedOk, Resource.SavedOk }, Column(tables[1], Resource.SavedStatus));
            Assert.Equal(new[] { "shirt_operations_rulesExport" }, Column(tables[2], Resource.RuleTable));
            Assert.Equal(new[] { "shirt_operations_dxfStyle" }, Column(tables[3], Resource.PieceMarker));
            // The IGES table holds one text cell. It starts with the exported file name, the
            // Destination label and the export folder, separated by newlines.
            Assert.StartsWith(Resource.Export + " shirt_operations_igesExport.igs,\n" + Resource.Destination + ":\n" + c.ExportFolder,
                              (string)tables[4].Rows[0][0]);
        }

        [Fact]
        public void UpdatedReportTableDropsEmptyMessagesAndNamesItemTypes()
        {
            using Conversions c = new Conversions();
            // With FailingPlugin, the only import ends in an exception, so the result holds just
            // the error log.
            c.Plugins[0] = new FailingPlugin();
            c.Import(c.Write("a.brk", "a"));
            DataTable result = c.Run();

            // The first call gets a copy, so each call works on its own table.
            DataTable full = Report.GetUpdatedReportTable(result.Copy(), false);
            DataTable pds = Report.GetUpdatedReportTable(result, true);

            Assert.Equal(new[] { "fullPath", "Destination", "filterText", "ItemType", "message", "errors", "warnings", "Status", "result" },
                         Headers(full));
            Assert.Equal(new[] { "ItemType", "message", "errors", "warnings", "Status", "result" }, Headers(pds));
            // ItemType appears as names here, not numbers. Each of the three rows is expected to
            // count one error.
            Assert.Equal(new[] { "Conversion", "ImportResult", "ConversionError" }, Column(pds, "ItemType"));
            Assert.Equal(new[] { "1", "1", "1" }, Column(full, "errors"));
            Assert.Equal(c.StorageArea, full.Rows[0]["Destination"]);
        }
    }
}
