/*
 * Runs two batches through a Worker from the command line: the files named are imported into a
 * storage area, then each model imported by the first plugin and found there is exported once per
 * export type. Both batches are DataTables of job rows built by CreateJobTable and AddJob and
 * handed to Run. Run executes them with the importers, marker, rule and exporter held in the
 * static fields, then prints the jobs, the result tree, the files exported and the reports. The
 * filter table from GetFileOpenDialogFilterData picks each file's importer by its extension.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Talnonex.ConversionInterfaces;
using Talnonex.ConversionUtility.DataTypes;
using Talnonex.WorkerLibrary;

namespace Talnonex.Example
{
    // The caller's part: imports the files given into a storage area, then exports every ASTM model it stored
    public class Program
    {
        /// <summary>
        /// The same instances go to the filter lookup and to both runs, and plugins[0] is also the
        /// importer whose files become the models to export.
        /// </summary>
        private static ImportPluginBase[] plugins = { new ImportASTM() };
        private static ImportMarkerBase marker = new ImportMarkerWrapper();
        private static ImportRuleBase rule = new ImportRuleBase();
        private static Export export = new Export();

        public static int Main(string[] args)
        {
            // A storage area, an export folder and at least one file are needed; with fewer
            // arguments it prints the usage and exits with 1.
            if (args.Length < 3)
            {
                Console.WriteLine("usage: dotnet run --project example -- <storage area folder> <export folder> <file>...");
                return 1;
            }
            // Relative paths are made absolute against the current directory, so every job holds a
            // full path.
            string storageArea = Path.GetFullPath(args[0]);
            string exportFolder = Path.GetFullPath(args[1]);

            ObjectFilter objectFilter = Worker.GetFileOpenDialogFilterData(plugins, marker, rule);
            Console.WriteLine("Open-file filter: " + objectFilter.filter);

            DataTable imports = CreateJobTable();
            List<string> models = new List<string>();
            for (int i = 2; i < args.Length; i++)
            {
                // A file whose extension matches no filter gets an empty filterText.
                DataRow job = AddJob(imports, ConvertDirection.Import, FilterTextOf(objectFilter.filterTable, args[i]));
                job["Destination"] = storageArea;
                job["fullPath"] = Path.GetFullPath(args[i]);
                job["importType"] = 0;
                job["importDllCombo"] = job["filterText"];
                // Only files matched to the first plugin's filter, meaning the text before its
                // '|', are remembered, by file name without extension: "a/shirt.dxf" gives the
                // model "shirt".
                if (Convert.ToString(job["filterText"]) == plugins[0].Filter.Split('|')[0])
                    models.Add(Path.GetFileNameWithoutExtension(args[i]));
            }
            Run("Import", imports, objectFilter.filterTable, "fullPath");

            DataTable exportTypes = DataTypes.GetExportTypes(export);
            DataTable exports = CreateJobTable();
            foreach (string model in models)
            {
                // A model is exported only if a file of that name exists in the storage area after
                // the import.
                if (!File.Exists(Path.Combine(storageArea, model)))
                    continue;
                // There is one job per model and export type, so two models and the five export
                // types give ten jobs.
                foreach (DataRow exportType in exportTypes.Rows)
                {
                    DataRow job = AddJob(exports, ConvertDirection.Export, Convert.ToString(exportType["filterText"]));
                    job["exportType"] = exportType["exportType"];
                    job["StorageArea"] = storageArea;
                    job["Style_Rule"] = model;
                    job["Destination"] = exportFolder;
                    // The output name is the model, an underscore and the export type's
                    // filterText.
                    job["filename"] = model + "_" + exportType["filterText"];
                    job["ExportSubType"] = (short)DXFExportType.Piece;
                }
            }
            // Here the export types table takes the place of the import filter table.
            Run("Export", exports, exportTypes, "filename");
            return 0;
        }

        private static DataTable CreateJobTable()
        {
            DataTable jobs = new DataTable("Jobs");
            jobs.Columns.Add("ProcessFlag", typeof(bool));
            foreach (string column in new string[] { "ConversionType", "filterText", "Destination", "fullPath", "importType", "importDllCombo",
                                                     "NotchTable", "Status", "exportType", "StorageArea", "Style_Rule", "filename", "ExportSubType" })
                jobs.Columns.Add(column, typeof(string));
            return jobs;
        }

        private static DataRow AddJob(DataTable jobs, ConvertDirection direction, string filterText)
        {
            DataRow job = jobs.Rows.Add();
            job["ProcessFlag"] = true;
            job["ConversionType"] = direction.ToString();
            job["filterText"] = filterText;
            job["NotchTable"] = string.Empty;
            job["Status"] = string.Empty;
            return job;
        }

        // the filter whose pattern ("*.dxf") matches the file's extension
        private static string FilterTextOf(DataTable filterTable, string file)
        {
            // Rows are tried in table order and the first match wins. Each filter needs a '|' with
            // the pattern after it: "*.dxf" becomes ".dxf", which matches "PIECE.DXF" whatever its
            // case.
            foreach (DataRow filter in filterTable.Rows)
            {
                string pattern = Convert.ToString(filter["filter"]).Split('|')[1];
                if (file.EndsWith(pattern.TrimStart('*'), StringComparison.OrdinalIgnoreCase))
                    return Convert.ToString(filter["filterText"]);
            }
            // With no match it returns an empty string, which Main stores as the job's filterText.
            return string.Empty;
        }

        private static void Run(string title, DataTable jobs, DataTable filterTable, string jobName)
        {
            Console.WriteLine();
            Console.WriteLine("== " + title);
            Worker worker = new Worker();
            // The handler only prints each file name and index that the worker reports.
            worker.ProgressIndicator += (fileName, fileIndex) => Console.WriteLine("progress: " + fileName + " (" + fileIndex + ")");
            List<string> exportedFiles = new List<string>();
            // exportedFiles is handed to the worker empty and is printed afterwards.
            DataTable result = worker.ExecuteStepByStep(jobs, filterTable, plugins, marker, rule, export, exportedFiles);

            Console.WriteLine("-- jobs");
            // jobName picks the column that names each job: fullPath for imports and filename for
            // exports.
            foreach (DataRow job in jobs.Rows)
                Console.WriteLine(job["filterText"] + ": " + job[jobName] + ": " + job["Status"]);
            Console.WriteLine("-- result");
            // Each result row is indented two spaces per Level, so a row at Level 2 starts with
            // four spaces.
            foreach (DataRow row in result.Rows)
                Console.WriteLine(new string(' ', 2 * Convert.ToInt32(row["Level"])) + row["message"] +
                                  " (errors " + row["errors"] + ", warnings " + row["warnings"] + ") " + row["Saved"]);
            Console.WriteLine("-- files exported");
            foreach (string file in exportedFiles)
                Console.WriteLine(file);
            // An empty result prints no reports.
            if (result.Rows.Count == 0)
                return;
            // Each report call gets its own copy of result, so nothing it changes in its table
            // reaches result or the other call.
            foreach (DataTable table in Report.GetReportTables(result.Copy()))
                Print(table);
            Print(Report.GetUpdatedReportTable(result.Copy(), false));
        }

        private static void Print(DataTable table)
        {
            Console.WriteLine("-- report " + table.TableName);
            List<string> headers = new List<string>();
            foreach (DataColumn column in table.Columns)
                headers.Add(column.ColumnName);
            Console.WriteLine(string.Join(" | ", headers));
            foreach (DataRow row in table.Rows)
                Console.WriteLine(string.Join(" | ", row.ItemArray).Replace("\n", " "));
        }
    }
}
