/*
 * Runs the worker end to end through the Conversions setup. It checks the files written to the
 * storage area and export folder, and each job's Status cell. It also checks the result log: roots
 * where ParentID is null, Level, and rows of each ItemType. Further tests cover progress events,
 * cancelling, missing sources and importers that throw.
 */
using System.Data;
using System.IO;
using System.Linq;
using Talnonex.AccuMarkUtils;
using Talnonex.ConversionInterfaces;
using Talnonex.ConversionUtility.DataTypes;
using Talnonex.Properties;
using Xunit;

namespace Talnonex.WorkerLibrary.Tests
{
    public class WorkerTests
    {
        private static string[] Messages(DataRow[] rows)
        {
            // The cast needs every selected row to have a message. A DBNull cell would throw.
            return rows.Select(row => (string)row["message"]).ToArray();
        }

        [Fact]
        public void ImportMarkersStoresEachMarkerWithALogOfItsOwn()
        {
            using Conversions c = new Conversions();
            DataRow front = c.Import(c.Write("front.mrk", "marker 1"));
            DataRow back = c.Import(c.Write("back.mrk", "marker 2"));

            DataTable result = c.Run();

            // Markers are stored under their file names without extension.
            Assert.Equal("marker 1", File.ReadAllText(Path.Combine(c.StorageArea, "front")));
            Assert.Equal("marker 2", File.ReadAllText(Path.Combine(c.StorageArea, "back")));
            Assert.Equal(Resource.SuccessStatus, front["Status"]);
            Assert.Equal(Resource.SuccessStatus, back["Status"]);
            // Each marker file is expected to get a root of its own. The marker row sits at level
            // 2, below the root and below its file item, matching the file item Storage.Copy opens
            // before the marker item.
            DataRow[] roots = result.Select("ParentID is null");
            Assert.Equal(2, roots.Length);
            Assert.All(roots, root => Assert.Equal(0, root["Level"]));
            DataRow[] markers = Conversions.Rows(result, ItemTypes.ItemTypes_MarkerInfo);
            Assert.Equal(new[] { "front", "back" }, Messages(markers));
            Assert.All(markers, marker => Assert.Equal(2, marker["Level"]));
        }

        [Fact]
        public void MarkerThatThrowsKeepsTheLogsOfTheFilesBeforeIt()
        {
            using Conversions c = new Conversions();
            c.Import(c.Write("shirt.dxf", Conversions.Dxf("FRONT")));
            DataRow front = c.Import(c.Write("front.mrk", "marker 1"));
            DataRow back = c.Import(c.Write("back.mrk", "marker 2"));
            // the storage area holds a folder where the item would go
            Directory.CreateDirectory(Path.Combine(c.StorageArea, "back"));

            DataTable result = c.Run();

            Assert.Equal(Resource.SuccessStatus, front["Status"]);
            Assert.Equal(Resource.ErrorStatus, back["Status"]);
            // The logs from before the exception are kept: the ASTM piece and the front marker.
            // The back marker gets no marker row.
            Assert.Equal(new[] { "FRONT" }, Messages(Conversions.Rows(result, ItemTypes.ItemTypes_PieceInfo)));
            Assert.Equal(new[] { "front" }, Messages(Conversions.Rows(result, ItemTypes.ItemTypes_MarkerInfo)));
            Assert.Equal(new[] { front["fullPath"], back["fullPath"] },
                         Messages(Conversions.Rows(result, ItemTypes.ItemTypes_ImportResult)).Skip(1));
        }

        [Fact]
        public void ImportRuleTablesLogsAllFilesUnderOneRoot()
        {
            using Conversions c = new Conversions();
            c.Import(c.Write("base.rul", "rules 1"));
            c.Import(c.Write("alt.rul", "rules 2"));

            DataTable result = c.Run();

            // Unlike markers, all rule tables share one root, whose message is ImportRules.
            DataRow root = Assert.Single(result.Select("ParentID is null"));
            Assert.Equal(Resource.ImportRules, root["message"]);
            DataRow[] files = Conversions.Rows(result, ItemTypes.ItemTypes_ImportResult);
            DataRow[] ruleTables = Conversions.Rows(result, ItemTypes.ItemTypes_ConversionInfo);
            Assert.Equal(new[] { "base", "alt" }, Messages(ruleTables));
            for (int i = 0; i < 2; i++)
            {
                // The expected nesting is root, then the file row, then the rule table, with the
                // file and table rows in the same order.
                Assert.Equal(root["ID"], files[i]["ParentID"]);
                Assert.Equal(files[i]["ID"], ruleTables[i]["ParentID"]);
                Assert.Equal(Resource.SavedOk, ruleTables[i]["Saved"]);
            }
            Assert.Equal("rules 2", File.ReadAllText(Path.Combine(c.StorageArea, "alt")));
        }

        [Fact]
        public void ImportAstmThroughThePluginGroupsTheFilesAndLogsTheirPieces()
        {
            using Conversions c = new Conversions();
            DataRow shirt = c.Import(c.Write("shirt.dxf", Conversions.Dxf("FRONT", "BACK")));
            DataRow skirt = c.Import(c.Write("skirt.dxf", Conversions.Dxf("PANEL")));

            DataTable result = c.Run();

            // Both .dxf files go through one ImportOfType call and are expected under a single
            // root. Pieces follow file order, then block order.
            Assert.Single(result.Select("ParentID is null"));
            Assert.Equal(new[] { "FRONT", "BACK", "PANEL" }, Messages(Conversions.Rows(result, ItemTypes.ItemTypes_PieceInfo)));
            Assert.True(File.Exists(Path.Combine(c.StorageArea, "shirt")));
            Assert.True(File.Exists(Path.Combine(c.StorageArea, "skirt")));
            Assert.Equal(Resource.SuccessStatus, shirt["Status"]);
            Assert.Equal(Resource.SuccessStatus, skirt["Status"]);
        }

        [Fact]
        public void ExportAamaAstmAndRulesWritesTheFilesAndListsThem()
        {
            using Conversions c = new Conversions();
            File.WriteAllText(Path.Combine(c.StorageArea, "shirt"), Conversions.Dxf("FRONT"));
            File.WriteAllText(Path.Combine(c.StorageArea, "base"), "rules");
            c.ExportJob(ExportOperationTypes.operations_aamaExport, "shirt", "shirt_aama");
            c.ExportJob(ExportOperationTypes.operations_astmExport, "shirt", "shirt_astm");
            c.ExportJob(ExportOperationTypes.operations_rulesExport, "base", "base");

            DataTable result = c.Run();

            string[] expected = { "shirt_aama.dxf", "shirt_astm.dxf", "base.rul" };
            // ExportPCW gives .dxf for AAMA and ASTM and .rul for rules. Exported keeps job order.
            Assert.Equal(expected.Select(name => Path.Combine(c.ExportFolder, name)), c.Exported);
            Assert.Equal("rules", File.ReadAllText(c.Exported[2]));
            Assert.Equal(new[] { Resource.ExportAAMA, Resource.ExportASTM, Resource.ExportRules }, Messages(result.Select("ParentID is null", "ID")));
            // The rules export logs no pieces, so FRONT appears only twice, once for AAMA and once
            // for ASTM.
            Assert.Equal(new[] { "FRONT", "FRONT" }, Messages(Conversions.Rows(result, ItemTypes.ItemTypes_PieceInfo)));
            Assert.All(c.Jobs.Rows.Cast<DataRow>(), job => Assert.Equal(Resource.SuccessStatus, job["Status"]));
        }

        [Theory]
        [InlineData(ExportOperationTypes.operations_igesExport, ".igs")]
        [InlineData(ExportOperationTypes.operations_dxfStyle, ".dxf")]
        public void ExportIgesAndDxfWriteTheItemWithTheFormatsExtension(ExportOperationTypes type, string extension)
        {
            using Conversions c = new Conversions();
            File.WriteAllText(Path.Combine(c.StorageArea, "shirt"), "model");
            DataRow job = c.ExportJob(type, "shirt", "shirt");

            DataTable result = c.Run();

            // The expected extension follows the export: ExportIGES writes .igs and ExportDXFOut
            // writes .dxf. The copied content is unchanged.
            string file = Path.Combine(c.ExportFolder, "shirt" + extension);
            Assert.Equal(new[] { file }, c.Exported);
            Assert.Equal("model", File.ReadAllText(file));
            Assert.Equal(Resource.SuccessStatus, job["Status"]);
            // The first result row is the export's root, whose message is the type's Initialize
            // message.
            Assert.Equal(Worker.Initialize(type).Message, result.Rows[0]["message"]);
        }

        [Fact]
        public void CancelFromTheFirstProgressEventStopsTheRest()
        {
            using Conversions c = new Conversions();
            // This handler runs after the one added in the constructor, so "a.dxf" is recorded
            // before Cancel is called.
            c.Worker.ProgressIndicator += (fileName, fileIndex) => c.Worker.Cancel();
            DataRow first = c.Import(c.Write("a.dxf", Conversions.Dxf("A")));
            DataRow second = c.Import(c.Write("b.dxf", Conversions.Dxf("B")));
            c.Import(c.Write("c.mrk", "marker"));

            DataTable result = c.Run();

            Assert.Equal(new[] { "a.dxf" }, c.Progress);
            // ImportASTM checks the cancel request only before each file. So a.dxf is still copied
            // after its callback, while b.dxf and the later marker job never start.
            Assert.True(File.Exists(Path.Combine(c.StorageArea, "a")));
            Assert.False(File.Exists(Path.Combine(c.StorageArea, "b")));
            Assert.False(File.Exists(Path.Combine(c.StorageArea, "c")));
            Assert.Single(Conversions.Rows(result, ItemTypes.ItemTypes_ImportResult));
            Assert.Equal(Resource.SuccessStatus, first["Status"]);
            // A job that never ran keeps the empty Status from Job.
            Assert.Equal(string.Empty, second["Status"]);
        }

        [Fact]
        public void ProgressNamesEachFileInTheOrderOfConversion()
        {
            using Conversions c = new Conversions();
            c.Import(c.Write("m.mrk", "marker"));
            c.Import(c.Write("r.rul", "rules"));
            c.Import(c.Write("a.dxf", Conversions.Dxf("A")));
            c.Import(c.Write("b.dxf", Conversions.Dxf("B")));
            c.ExportJob(ExportOperationTypes.operations_igesExport, "a", "a");

            c.Run();

            // The expected order differs from job order. The plugin's .dxf files come first, then
            // the marker, the rule table and the export, whose progress names the model "a".
            Assert.Equal(new[] { "a.dxf", "b.dxf", "m.mrk", "r.rul", "a" }, c.Progress);
        }

        [Fact]
        public void OpenFileFilterJoinsTheImportersFiltersAndItsTableRunsImportsOnly()
        {
            using Conversions c = new Conversions();

            ObjectFilter objectFilter = Worker.GetFileOpenDialogFilterData(c.Plugins, c.Marker, c.Rule);

            // The filters are joined with '|' in the order plugins, marker, rule.
            Assert.Equal(string.Join("|", c.Plugins[0].Filter, c.Marker.Filter, c.Rule.Filter), objectFilter.filter);
            // importDllID holds the importer objects themselves.
            Assert.Equal(new object[] { c.Plugins[0], c.Marker, c.Rule },
                         objectFilter.filterTable.Rows.Cast<DataRow>().Select(row => row["importDllID"]));
            File.WriteAllText(Path.Combine(c.StorageArea, "shirt"), "model");
            DataRow import = c.Import(c.Write("m.mrk", "marker"));
            DataRow export = c.ExportJob(ExportOperationTypes.operations_igesExport, "shirt", "shirt");
            // With the dialog's filter table, the import is expected to run. The export is left
            // unrun, with an empty Status and nothing exported.
            c.Worker.ExecuteStepByStep(c.Jobs, objectFilter.filterTable, c.Plugins, c.Marker, c.Rule, c.Export, c.Exported);
            Assert.Equal(Resource.SuccessStatus, import["Status"]);
            Assert.Equal(string.Empty, export["Status"]);
            Assert.Empty(c.Exported);
        }

        [Fact]
        public void MissingSourceFileOrItemGivesItsJobErrorAndAReportMessage()
        {
            using Conversions c = new Conversions();
            // The marker path is never written. Storage.Copy then logs the file as NotSaved with a
            // "Not found: " error and returns false.
            DataRow marker = c.Import(Path.Combine(c.Folder, "missing.mrk"));
            DataRow stored = c.Import(c.Write("there.mrk", "marker"));
            // The export source is the storage-area path plus "absent", and no such item exists.
            DataRow export = c.ExportJob(ExportOperationTypes.operations_dxfStyle, "absent", "absent");

            DataTable result = c.Run();

            Assert.Equal(Resource.ErrorStatus, marker["Status"]);
            Assert.Equal(Resource.SuccessStatus, stored["Status"]);
            Assert.Equal(Resource.ErrorStatus, export["Status"]);
            Assert.Empty(c.Exported);
            DataRow[] notSaved = result.Select("Saved = '" + Resource.NotSaved + "'", "ID");
            // Exactly two not-saved rows are expected, one per missing source, each carrying one
            // error.
            Assert.Equal(new[] { 1, 1 }, notSaved.Select(row => (int)row["errors"]));
            DataRow[] errors = Conversions.Rows(result, ItemTypes.ItemTypes_ConversionError);
            Assert.Contains("missing.mrk", (string)errors[0]["message"]);
            Assert.Contains("absent", (string)errors[1]["message"]);
            string reported = string.Join("\n", Report.GetReportTables(result).SelectMany(table => table.Rows.Cast<DataRow>())
                                                                            .Select(row => row[Resource.ErrorMessages]));
            // The report numbers error messages, so the first one appears as "1) " plus its text.
            Assert.Contains("1) " + errors[0]["message"], reported);
        }

        [Fact]
        public void PluginThatThrowsGivesTheGroupedErrorLogAndErrorOnAllItsJobs()
        {
            using Conversions c = new Conversions();
            c.Plugins[0] = new FailingPlugin();
            DataRow first = c.Import(c.Write("a.brk", "a"));
            DataRow second = c.Import(c.Write("b.brk", "b"));

            DataTable result = c.Run();

            Assert.Equal(Resource.ErrorStatus, first["Status"]);
            Assert.Equal(Resource.ErrorStatus, second["Status"]);
            // A thrown exception is logged as a grouped error, followed by the exception's
            // message.
            Assert.Equal(new[] { Resource.ConversionGrouped, "engine failed" },
                         Messages(Conversions.Rows(result, ItemTypes.ItemTypes_ConversionError)));
            // Only one ImportResult row is expected, naming the first file.
            Assert.Equal(first["fullPath"], Assert.Single(Conversions.Rows(result, ItemTypes.ItemTypes_ImportResult))["message"]);
        }

        [Fact]
        public void PluginThatThrowsKeepsTheLogsOfThePluginsBeforeIt()
        {
            using Conversions c = new Conversions();
            // Plugins is replaced before any Import, so the .brk filter can be matched.
            c.Plugins = new ImportPluginBase[] { new ImportASTM(), new FailingPlugin() };
            DataRow shirt = c.Import(c.Write("shirt.dxf", Conversions.Dxf("FRONT")));
            DataRow broken = c.Import(c.Write("a.brk", "a"));

            DataTable result = c.Run();

            Assert.Equal(Resource.SuccessStatus, shirt["Status"]);
            Assert.Equal(Resource.ErrorStatus, broken["Status"]);
            // The ASTM import's root is kept alongside the failing plugin's root.
            Assert.Equal(2, result.Select("ParentID is null").Length);
            Assert.Equal(new[] { "FRONT" }, Messages(Conversions.Rows(result, ItemTypes.ItemTypes_PieceInfo)));
        }
    }
}
