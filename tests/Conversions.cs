/*
 * Builds the setup for worker tests. Each instance gets its own temporary folder, holding a
 * storage area under SD/SA and an export folder, plus a job table with the columns the worker
 * reads and one instance each of the importers and the export. Tests add rows through Import and
 * ExportJob, then Run hands the whole table to Worker.ExecuteStepByStep. Progress collects every
 * file name the worker reports, and Exported collects the targets the export writes. Dispose
 * deletes the folder, so tests create an instance with using.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Talnonex.AccuMarkUtils;
using Talnonex.ConversionInterfaces;
using Talnonex.ConversionInterfaces.DataTypes;
using Talnonex.ConversionUtility.DataTypes;
using Talnonex.WorkerLibrary;
using Xunit;

// the stand-in's cancel request is process-wide
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talnonex.WorkerLibrary.Tests
{
    // a caller of the worker: a job table, the stand-in importers and export, files in a temporary folder
    public class Conversions : IDisposable
    {
        /// <summary>
        /// The Guid in the folder name keeps each instance's files apart, including from anything
        /// left by an earlier run.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "worker-" + Guid.NewGuid());
        public readonly string StorageArea;
        public readonly string ExportFolder;
        /// <summary>
        /// Plugins is a settable array rather than readonly, so a test can swap in FailingPlugin or
        /// a longer list. It must do so before calling Import, because Import matches extensions
        /// against these filters.
        /// </summary>
        public ImportPluginBase[] Plugins = { new ImportASTM() };
        public readonly ImportMarkerBase Marker = new ImportMarkerWrapper();
        public readonly ImportRuleBase Rule = new ImportRuleBase();
        public readonly Export Export = new Export();
        public readonly Worker Worker = new Worker();
        public readonly DataTable Jobs = new DataTable("Jobs");
        public readonly List<string> Exported = new List<string>();
        public readonly List<string> Progress = new List<string>();

        public Conversions()
        {
            StorageArea = Path.Combine(Folder, "SD", "SA");
            ExportFolder = Path.Combine(Folder, "out");
            // Only the storage area is created. The export folder appears when Storage.Copy
            // creates the target's directory on the first successful export.
            Directory.CreateDirectory(StorageArea);
            Jobs.Columns.Add("ProcessFlag", typeof(bool));
            foreach (string column in new string[] { "ConversionType", "filterText", "Destination", "fullPath", "importType", "importDllCombo",
                                                     "NotchTable", "Status", "exportType", "StorageArea", "Style_Rule", "filename", "ExportSubType" })
                Jobs.Columns.Add(column, typeof(string));
            // This handler is added in the constructor, so it runs before any handler a test adds
            // later. The cancel test relies on this to still see the first file name.
            Worker.ProgressIndicator += (fileName, fileIndex) => Progress.Add(fileName);
        }

        public string Write(string name, string content)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Builds minimal DXF text as alternating code and value lines. Storage.BlockNames reads
        /// the lines in pairs and takes the first code 2 after "0 BLOCK". So Dxf("FRONT", "BACK")
        /// yields FRONT and BACK. The "2 BLOCKS" pair is skipped because no BLOCK precedes it. The
        /// layer's "0" is never read as a code because it sits on a value line.
        /// </summary>
        public static string Dxf(params string[] blocks)
        {
            string dxf = "0\nSECTION\n2\nBLOCKS\n";
            foreach (string block in blocks)
                dxf += "0\nBLOCK\n8\n0\n2\n" + block + "\n0\nENDBLK\n";
            return dxf + "0\nENDSEC\n0\nEOF\n";
        }

        /// <summary>
        /// Picks filterText by matching the path's end against each filter's pattern. For example,
        /// "ASTM (*.dxf)|*.dxf" split on '|' gives "*.dxf", and trimming the '*' gives ".dxf". If
        /// nothing matches, the empty value from Job stays. If several match, the last one wins.
        /// </summary>
        public DataRow Import(string path)
        {
            DataRow job = Job("Import", string.Empty);
            foreach (DataRow filter in DataTypes.GetImportFilterTable(Plugins, Marker, Rule).Rows)
            {
                if (path.EndsWith(Convert.ToString(filter["filter"]).Split('|')[1].TrimStart('*')))
                    job["filterText"] = filter["filterText"];
            }
            job["Destination"] = StorageArea;
            job["fullPath"] = path;
            job["importType"] = "0";
            job["importDllCombo"] = job["filterText"];
            return job;
        }

        public DataRow ExportJob(ExportOperationTypes type, string model, string fileName)
        {
            // The job's filterText is the message from Worker.Initialize(type). WorkerTests
            // expects the same text as the export's root log message.
            DataRow job = Job("Export", Worker.Initialize(type).Message);
            job["exportType"] = type.ToString();
            job["StorageArea"] = StorageArea;
            job["Style_Rule"] = model;
            job["Destination"] = ExportFolder;
            job["filename"] = fileName;
            job["ExportSubType"] = "0";
            return job;
        }

        public DataTable Run()
        {
            // An empty filter table is passed here. The filter-dialog test passes the dialog's
            // table instead and expects export jobs to be left unrun.
            return Worker.ExecuteStepByStep(Jobs, new DataTable(), Plugins, Marker, Rule, Export, Exported);
        }

        public static DataRow[] Rows(DataTable result, ItemTypes type)
        {
            // Selects by the numeric ItemType and sorts by ID, so the rows come back in the order
            // they were logged.
            return result.Select("ItemType = " + (short)type, "ID");
        }

        private DataRow Job(string direction, string filterText)
        {
            // Rows.Add() puts the row into Jobs at once, so job order is creation order. Status
            // starts empty, which lets tests tell an unrun job from a finished one.
            DataRow job = Jobs.Rows.Add();
            job["ProcessFlag"] = true;
            job["ConversionType"] = direction;
            job["filterText"] = filterText;
            job["NotchTable"] = string.Empty;
            job["Status"] = string.Empty;
            return job;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }

    // a plug-in whose engine fails
    public class FailingPlugin : ImportPluginBase
    {
        public override string Filter
        {
            get { return "Broken (*.brk)|*.brk"; }
        }

        public override _NET_LogReport ImportOfType(ConvertFileList fileList, DcuCallback callback)
        {
            // Throws instead of returning a log, so tests can check how the worker handles an
            // engine that raises an exception.
            throw new InvalidOperationException("engine failed");
        }
    }
}
