/*
 * Runs a batch conversion over the rows of an objects table. For each import filter it picks the
 * flagged rows of that type and passes them to a marker importer, a rule importer or a generic
 * import plugin, then does the same for each export filter with an export plugin. Every file or
 * group yields a log report, which GetLogImportData (native log arrays) or GetLogData (managed
 * reports) turns into rows of one result table, writing a Status back onto object rows. IDs are
 * offset by 1000 times the shared filesCounter so entries from different conversions stay
 * distinct, and AddNodesLevel finally gives each row its tree depth. Cancel sets a flag that the
 * loops check before each filter group and before each file in the per-file loops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Runtime.InteropServices;
using Talnonex;
using Talnonex.AccuMarkUtils;
using Talnonex.ConversionInterfaces;
using Talnonex.ConversionInterfaces.DataTypes;
using Talnonex.ConversionUtility.DataTypes;
using Talnonex.ConversionUtility.ErrorHandling;
using Talnonex.Properties;
using Talnonex.Utils;


namespace Talnonex.WorkerLibrary
{
    public class Worker
    {
        /// <summary>
        /// Set by Cancel and read by ExecuteStepByStep before every filter group and every per-file
        /// step; nothing in this class sets it back to false, so once Cancel has run, a later run
        /// on the same Worker stops at its first check.
        /// </summary>
        private bool CancelationPending = false;

        // field to track total count of files processed by the Worker class
        int filesCounter = 0;

        /// <summary>
        /// ExecuteStepByStep compares these with the runtime type name of the object stored in a
        /// filter row's importDllID column: a match picks the marker or rule branch, and any other
        /// type is cast to ImportPluginBase and run as a batch plugin.
        /// </summary>
        private const string MarkerWrapperName = "ImportMarkerWrapper";
        private const string RuleWrapperName = "ImportRuleBase";

        /// <summary>
        /// Raised once per reported file with the file name and the value filesCounter had before
        /// this report incremented it.
        /// </summary>
        public event ProgressIndicatorDelegate ProgressIndicator;

        /// <summary>
        /// Called directly by the per-file loops and, wrapped in a DcuCallback, by batch import
        /// plugins. Each call with a subscriber also advances filesCounter, which ExecuteStepByStep
        /// passes as fileNumber when offsetting log IDs.
        /// </summary>
        public void IndicateConversionProgress(string fileName, int fileIndex)
        {
            if (ProgressIndicator != null)
            {
                // report the file name and the running count of processed files
                ProgressIndicator(fileName, filesCounter++);
            }
        }

        /// <summary>
        /// DataInterface.DoCancel is called before the local flag is set; the loops in
        /// ExecuteStepByStep only see the flag at their next check, so the flag alone does not
        /// interrupt a plugin call already running.
        /// </summary>
        public void Cancel()
        {
            DataInterface.DoCancel();
            CancelationPending = true;
        }

        /// <summary>
        /// Returns a table of log rows for everything processed and writes Status values back into
        /// the ObjectsTable rows whose log items report an import result. A row takes part only
        /// when ProcessFlag is true and its filterText and ConversionType match a filter row. All
        /// imports run before any export.
        /// </summary>
        public DataTable ExecuteStepByStep(DataTable ObjectsTable, DataTable FilterTable,
                                           ImportPluginBase[] pluginInstances,
                                           ImportMarkerBase markerInstance,
                                           ImportRuleBase ruleInstance,
                                           Export exportInstance,
                                           List<string> listOfExportedFiles)
        {
            int ItemCount = ObjectsTable.Rows.Count;

            DataTable Results = DataTypes.CreateResultTable();
            // With no object rows the plugins are never queried and a fresh empty result table is
            // returned.
            if (ItemCount == 0)
                return Results;

            DataTable importFilterTable = new DataTable();
            DataTable exportFilterTable = new DataTable();
            DataRow[] processRowsOfType;
            // The filter table's name selects the mode: an import-only or export-only table leaves
            // the other side as an empty DataTable so its loop runs zero times, and any other name
            // rebuilds both lists from the supplied plugin instances.
            if (FilterTable.TableName == "importFilterTable")
                importFilterTable = FilterTable;
            else if (FilterTable.TableName == "exportFilterTable")
                exportFilterTable = FilterTable;
            else
            {
                importFilterTable = DataTypes.GetImportFilterTable(pluginInstances, markerInstance, ruleInstance);
                exportFilterTable = DataTypes.GetExportTypes(exportInstance);
            }
            DataTable result;
            result = DataTypes.CreateResultTable();

            int x;
            // One pass per import filter; each filter row carries its filterText and, in
            // importDllID, the object that handles that file type.
            for (x = 0; x < importFilterTable.Rows.Count; x++)
            {
                // Cancelling skips every remaining import filter, and the export loop checks the
                // same flag, so no exports start either.
                if (CancelationPending)
                    break;

                // Example: filterText 'Marker files' gives "ProcessFlag = True and filterText =
                // 'Marker files' and ConversionType = 'Import'", since the enum value prints as
                // its name.
                string filter = "ProcessFlag = True and filterText = '" + importFilterTable.Rows[x]["filterText"] + "' and ConversionType = '" + ConvertDirection.Import + "'";
                processRowsOfType = ObjectsTable.Select(filter);
                // Filters with no matching rows are skipped, which also guarantees that row 0
                // exists for the batch and error paths below.
                if (processRowsOfType.Length > 0)
                {
                    int i;
                    if (importFilterTable.Rows[x]["importDllID"].GetType().Name == MarkerWrapperName)
                    {
                        // Marker import handles one file per call and logs each separately, so
                        // every object row gets its own result entries and status.
                        ImportMarkerBase markerPlugin = (ImportMarkerBase)importFilterTable.Rows[x]["importDllID"];

                        for (i = 0; i < processRowsOfType.Length; i++)
                        {
                            try
                            {
                                // Added for debugging purpose
                                System.Console.WriteLine("Import markers: " + i);
                                System.Console.WriteLine("CancelationPending: " + CancelationPending);

                                if (CancelationPending)
                                    break;

                                //Update progress bar  
                                StorageArea storageArea = StorageAreas.SplitStorageArea(Conversion.ConvertSQLPath(Convert.ToString(processRowsOfType[i]["Destination"])));
                                // The Destination column is converted with ConvertSQLPath and
                                // split into the two storage-area parts passed as SD and SA.
                                string fileNameParameter = Path.GetFileName(Convert.ToString(processRowsOfType[i]["fullPath"]));
                                // The marker importer receives the directory with a trailing
                                // backslash; the rule importer below gets it without one.
                                string fileDirectoryParameter = Path.GetDirectoryName(Convert.ToString(processRowsOfType[i]["fullPath"])) + "\\";

                                IndicateConversionProgress(fileNameParameter, i);

                                _NET_LogReport results = markerPlugin.ImportMarkerFile(fileNameParameter,
                                                                                       Convert.ToInt16(processRowsOfType[i]["importType"]),
                                                                                       fileDirectoryParameter,
                                                                                       storageArea.SD, storageArea.SA);


                                // individualRows is true with index i, so import-result items
                                // update row i; filesCounter, not i, sets the ID offset so each
                                // file's IDs land in a new block of 1000.
                                GetLogImportData(results.logItems, results.itemCount, result, Convert.ToString(importFilterTable.Rows[x]["filterText"]), filesCounter, processRowsOfType, true, i);
                            }
                            catch (Exception e)
                            {
                                // Added for debugging purpose
                                System.Console.Write(e.Message);

                                // On failure a one-file report is built from this row's
                                // importDllCombo name and full path; grouped is false, so no
                                // ConversionGrouped line is added.
                                LogReport REPORT = GetErrorLog(Convert.ToString(processRowsOfType[i]["importDllCombo"]),
                                                               Convert.ToString(processRowsOfType[i]["fullPath"]),
                                                               e.Message, false);

                                // need to flush the LogItem object now, otherwise the underlying logtext will not be correctly populated by the time the worker thread completes
                                REPORT.Refresh();

                                // Passing i with individualRows true lets any import-result item
                                // in the error report update this file's row.
                                GetLogData(new _NETLogReport(REPORT), result, Convert.ToString(importFilterTable.Rows[x]["filterText"]), filesCounter, processRowsOfType, true, i, ConvertDirection.Import);
                            }
                            // Counted for success and failure alike, so the next file's IDs start
                            // at least 1000 higher.
                            filesCounter++;
                        }
                    }
                    else if (importFilterTable.Rows[x]["importDllID"].GetType().Name == RuleWrapperName)
                    {
                        // Rule import: all files of this filter write into one shared LogReport,
                        // and the whole group is turned into result rows once, after the loop.
                        ImportRuleBase rulePlugin = (ImportRuleBase)importFilterTable.Rows[x]["importDllID"];
                        // operations_rulesImport falls to the default case of Initialize, so the
                        // shared report is named with the ImportRules string.
                        LogReport REPORT = Initialize(ExportOperationTypes.operations_rulesImport);

                        for (i = 0; i < processRowsOfType.Length; i++)
                        {
                            try
                            {
                                // Added for debugging purpose
                                System.Console.WriteLine("Import Rule: " + i);
                                System.Console.WriteLine("CancelationPending: " + CancelationPending);

                                if (CancelationPending)
                                    break;

                                string fileDirectoryParameter = System.IO.Path.GetDirectoryName(Convert.ToString(processRowsOfType[i]["fullPath"]));
                                string fileNameParameter = System.IO.Path.GetFileName(Convert.ToString(processRowsOfType[i]["fullPath"]));

                                IndicateConversionProgress(fileNameParameter, i);

                                // Results are written into the shared REPORT rather than returned;
                                // Destination is passed after ConvertSQLPath.
                                rulePlugin.ImportRulePCW(Conversion.ConvertSQLPath(Convert.ToString(processRowsOfType[i]["Destination"])),
                                                         fileDirectoryParameter,
                                                         fileNameParameter,
                                                         REPORT);
                            }
                            catch (Exception e)
                            {
                                // Added for debugging purpose
                                System.Console.Write(e.Message);

                                // The error is filed under the file's full path in the shared
                                // report.
                                AddLogError(REPORT, Convert.ToString(processRowsOfType[i]["fullPath"]), e.Message);
                                // no break, try to import everything
                            }
                        }

                        // need to flush the LogItem object now, otherwise the underlying logtext will not be correctly populated by the time the worker thread completes
                        REPORT.Refresh();

                        // individualRows is false, so import-result items in the shared report are
                        // matched to the rows in order from row 0, and the whole group uses one
                        // filesCounter value for its ID offset.
                        GetLogData(new _NETLogReport(REPORT), result, Convert.ToString(importFilterTable.Rows[x]["filterText"]), filesCounter, processRowsOfType, false, 0, ConvertDirection.Import);
                        // One increment for the whole rule group, whatever its number of files.
                        filesCounter++;
                    } // ASTM Hook in Plugins
                    else
                    {
                        try
                        {
                            // Added for debugging purpose
                            System.Console.WriteLine("Import Plugins");
                            System.Console.WriteLine("CancelationPending: " + CancelationPending);

                            // Batch plugins get every matching file in one call: each row becomes
                            // a ConvertItem with path, converted destination, notch table and
                            // import type, and the array is copied to unmanaged memory.
                            ConvertFileList fileList = new ConvertFileList();
                            // Create array of files with distinct destinations for marker landmarks 
                            ConvertItem[] convertItems = new ConvertItem[processRowsOfType.Length];
                            fileList.size = processRowsOfType.Length;
                            for (i = 0; i < processRowsOfType.Length; i++)
                            {
                                convertItems[i].filename = Convert.ToString(processRowsOfType[i]["fullPath"]);
                                convertItems[i].destination = Conversion.ConvertSQLPath(Convert.ToString(processRowsOfType[i]["Destination"]));
                                convertItems[i].notchTable = Convert.ToString(processRowsOfType[i]["NotchTable"]);
                                convertItems[i].importType = Convert.ToInt16(processRowsOfType[i]["importType"]);
                            }
                            fileList.convertItems = MarshalArray(convertItems);

                            // Execute the import routine of the plugin.
                            ImportPluginBase plugin = (ImportPluginBase)importFilterTable.Rows[x]["importDllID"];

                            // Progress from batch plugins comes back through this callback, which
                            // runs IndicateConversionProgress and so also advances filesCounter.
                            DcuCallback IndicateCallback = new DcuCallback(IndicateConversionProgress);

                            // The returned report's logItems points to a native array of itemCount
                            // log items read below.
                            _NET_LogReport results = plugin.ImportOfType(fileList, IndicateCallback);

                            // individualRows is false, so the plugin's import-result items are
                            // assigned to the rows in order from row 0.
                            GetLogImportData(results.logItems, results.itemCount, result, Convert.ToString(importFilterTable.Rows[x]["filterText"]), filesCounter, processRowsOfType, false, 0);
                        }
                        catch (Exception e)
                        {
                            // Added for debugging purpose
                            System.Console.Write(e.Message);

                            // An exception fails the whole batch: the error report uses the first
                            // row's name and path, with grouped true so it carries the
                            // ConversionGrouped line, and afterwards every row of the group is
                            // marked ErrorStatus.
                            LogReport REPORT = GetErrorLog(Convert.ToString(processRowsOfType[0]["importDllCombo"]),
                                                           Convert.ToString(processRowsOfType[0]["fullPath"]),
                                                           e.Message, true);

                            // need to flush the LogItem object now, otherwise the underlying logtext will not be correctly populated by the time the worker thread completes
                            REPORT.Refresh();

                            GetLogData(new _NETLogReport(REPORT), result, Convert.ToString(importFilterTable.Rows[x]["filterText"]), filesCounter, processRowsOfType, false, 0, ConvertDirection.Import);
                            for (i = 0; i < processRowsOfType.Length; i++)
                                processRowsOfType[i]["Status"] = Resource.ErrorStatus;
                        }
                        // One increment per batch, whatever the number of files in it.
                        filesCounter++;
                    }
                }
            }

            // Export is also protected by the CancelationPending check in the inner loop
            int y;
            // Each export filter groups its rows under one LogReport and one plugin object taken
            // from exportDllID.
            for (y = 0; y < exportFilterTable.Rows.Count; y++)
            {
                if (CancelationPending)
                    break;

                string filter = "ProcessFlag = True and filterText = '" + exportFilterTable.Rows[y]["filterText"] + "' and ConversionType = '" + ConvertDirection.Export + "'";
                processRowsOfType = ObjectsTable.Select(filter);
                if (processRowsOfType.Length > 0)
                {
                    // The operation is read from the first row only, by name or number through
                    // Enum.Parse, and applies to every row of the group; a value that does not
                    // parse throws here, outside the per-file try.
                    ExportOperationTypes exportOperationtype = (ExportOperationTypes)Enum.Parse(typeof(ExportOperationTypes), Convert.ToString(processRowsOfType[0]["exportType"]));
                    LogReport REPORT = Initialize(exportOperationtype);
                    Export exportPlugin = (Export)exportFilterTable.Rows[y]["exportDllID"];

                    int i;
                    for (i = 0; i < processRowsOfType.Length; i++)
                    {
                        try
                        {
                            // Added for debugging purpose
                            System.Console.WriteLine("Export: " + i);
                            System.Console.WriteLine("CancelationPending: " + CancelationPending);

                            if (CancelationPending)
                                break;

                            IndicateConversionProgress(Path.GetFileName(Convert.ToString(processRowsOfType[i]["filename"])), i);

                            // Operation types other than the five listed make no plugin call and
                            // log nothing, but the row still advances filesCounter.
                            switch (exportOperationtype)
                            {   
                                // AAMA, rules and ASTM exports share ExportPCW, which receives the
                                // operation type as an Int16.
                                case ExportOperationTypes.operations_aamaExport:
                                case ExportOperationTypes.operations_rulesExport:
                                case ExportOperationTypes.operations_astmExport:
                                    // 'filename' and the NotchTable stored in the database are passed on
                                    // 'listOfExportedFiles' tracks the files that were exported... caller can track the files that were non-zero in size and were exported to move them to the hotfolder
                                    exportPlugin.ExportPCW(Convert.ToInt16(exportOperationtype),
                                                          Convert.ToString(processRowsOfType[i]["StorageArea"]),
                                                          Convert.ToString(processRowsOfType[i]["Style_Rule"]),
                                                          Convert.ToString(processRowsOfType[i]["Destination"]),
                                                          Convert.ToString(processRowsOfType[i]["filename"]),
                                                          Convert.ToString(processRowsOfType[i]["NotchTable"]),
                                                          REPORT,
                                                          listOfExportedFiles);
                                    break;
                                case ExportOperationTypes.operations_igesExport:
                                    // 'listOfExportedFiles' tracks the files that were exported... caller can track the files that were non-zero in size and were exported to move them to the hotfolder
                                    exportPlugin.ExportIGES(Convert.ToString(processRowsOfType[i]["StorageArea"]),
                                                          Convert.ToString(processRowsOfType[i]["Style_Rule"]),
                                                          Convert.ToString(processRowsOfType[i]["Destination"]),
                                                          Convert.ToString(processRowsOfType[i]["filename"]),
                                                          REPORT,
                                                          listOfExportedFiles);
                                    break;
                                // The DXF sub-type comes from the row's ExportSubType column, read
                                // as an Int16 and cast to DXFExportType.
                                case ExportOperationTypes.operations_dxfStyle:
                                    // DXF export - additional options
                                    // 'listOfExportedFiles' tracks the files that were exported... caller can track the files that were non-zero in size and were exported to move them to the hotfolder
                                    exportPlugin.ExportDXFOut((DXFExportType)Convert.ToInt16(processRowsOfType[i]["ExportSubType"]),
                                                          Convert.ToString(processRowsOfType[i]["StorageArea"]),
                                                          Convert.ToString(processRowsOfType[i]["Style_Rule"]),
                                                          Convert.ToString(processRowsOfType[i]["Destination"]),
                                                          Convert.ToString(processRowsOfType[i]["filename"]),
                                                          REPORT,
                                                          listOfExportedFiles);
                                    break;
                            }
                        }
                        catch (Exception e)
                        {
                            // Added for debugging purpose
                            System.Console.Write(e.Message);

                            // Destination and filename are joined with no separator, e.g.
                            // 'C:\out\' and 'a.dxf' give the item name 'C:\out\a.dxf'; the loop
                            // then continues with the next row.
                            AddLogError(REPORT, Convert.ToString(processRowsOfType[i]["Destination"]) + Convert.ToString(processRowsOfType[i]["filename"]), e.Message);
                        }
                        filesCounter++;
                        // Added for debugging purpose
                        System.Console.WriteLine("Counter i: " + filesCounter);
                    }
                    // need to flush the LogItem object now, otherwise the underlying logtext will not be correctly populated by the time the worker thread completes
                    REPORT.Refresh();

                    // The group's shared report is converted once with individualRows false, and
                    // its ID offset uses filesCounter after every row of the group has been
                    // counted.
                    GetLogData(new _NETLogReport(REPORT), result, Convert.ToString(exportFilterTable.Rows[y]["filterText"]), filesCounter, processRowsOfType, false, 0, ConvertDirection.Export);
                }
            }

            // Depth numbering starts from the rows with no parent, the root entries of every
            // report, and walks down through the ID and ParentID links.
            AddNodesLevel(result.Select("ParentID is null"), 0, result);

            return result;
        }

        /// <summary>
        /// Builds the file-dialog filter string by joining each import filter row's filter column
        /// with '|', e.g. rows "A|*.a" and "B|*.b" give "A|*.a|B|*.b", and returns it together with
        /// the filter table.
        /// </summary>
        public static ObjectFilter GetFileOpenDialogFilterData(ImportPluginBase[] pluginInstances,
                                                               ImportMarkerBase markerInstance,
                                                               ImportRuleBase ruleInstance)
        {
            ObjectFilter objectFilter;
            string filter = string.Empty;
            DataTable FilterTable = DataTypes.GetImportFilterTable(pluginInstances, markerInstance, ruleInstance);
            for (int i = 0; i < FilterTable.Rows.Count; i++)
            {
                filter = filter + FilterTable.Rows[i]["filter"] + "|";
            }
            // Drops the trailing '|'; with no filter rows the string is empty and Substring(0, -1)
            // throws ArgumentOutOfRangeException.
            filter = filter.Substring(0, filter.Length - 1);
            objectFilter.filter = filter;
            objectFilter.filterTable = FilterTable;
            return objectFilter;
        }


        /// <summary>
        /// Turns a native array of arraySize _NET_LogItem structures at logData into result rows,
        /// one per item. The row index starts at index when individualRows is true, otherwise at 0,
        /// and moves on after each import-result item, so the n-th import result updates the n-th
        /// row from that start.
        /// </summary>
        public static void GetLogImportData(IntPtr logData, int arraySize, DataTable result,
                                            string filter, int fileNumber, DataRow[] processRowsOfType, bool individualRows, int index)
        {
            int i;
            if (individualRows)
                i = index;
            else
                i = 0;
            IntPtr ptr = logData;

            for (int j = 0; j < arraySize; j++)
            {
                DataRow newRow = result.NewRow();
                // Each structure is copied out of native memory, and ptr moves by its marshalled
                // size at the end of the loop, so the items must lie back to back.
                _NET_LogItem logItem = (_NET_LogItem)Marshal.PtrToStructure(ptr, typeof(_NET_LogItem));
                string msg = logItem.Message;
                // Label text: newlines become spaces and tabs become two spaces; a null or empty
                // message is stored unchanged.
                if (!string.IsNullOrEmpty(msg))
                {
                    msg = msg.Replace("\n", " ");
                    msg = msg.Replace("\t", "  ");
                }
                newRow["Root"] = msg;

                // Status precedence is errors, then warnings, then success; e.g. 1 error and 3
                // warnings gives ErrorStatus.
                if (processRowsOfType != null && logItem.ItemType == (Int16)ItemTypes.ItemTypes_ImportResult)
                {
                    if (logItem.Errors > 0)
                        processRowsOfType[i]["Status"] = Resource.ErrorStatus;
                    else if (logItem.Warnings > 0)
                        processRowsOfType[i]["Status"] = Resource.WarningStatus;
                    else
                        processRowsOfType[i]["Status"] = Resource.SuccessStatus;
                    i++;
                }

                // Import results and conversion info show only the file-name part of the message;
                // if Path.GetFileName throws, the cleaned message set above stays.
                if (logItem.ItemType == (Int16)ItemTypes.ItemTypes_ImportResult || logItem.ItemType == (Int16)ItemTypes.ItemTypes_ConversionInfo)
                {
                    try
                    {
                        newRow["Root"] = Path.GetFileName(logItem.Message);
                    }
                    catch { }
                }
                // OrigID and OrigParentID keep the plugin's own numbering, while ID and ParentID
                // get 1000 * fileNumber added: with fileNumber 2 a root (-1, -1) becomes ID 1999,
                // and an item with ID 0 and ParentID -1 becomes ID 2000 under ParentID 1999.
                newRow["OrigParentID"] = logItem.ParentID;
                newRow["OrigID"] = logItem.ID;
                // Items with ID and ParentID both -1 are report roots: they have no parent, carry
                // the object row's destination, path and direction, and are visible by default.
                if (logItem.ID == -1 && logItem.ParentID == -1)
                {
                    // root level
                    newRow["ParentID"] = DBNull.Value;
                    if (processRowsOfType != null)
                    {
                        newRow["Destination"] = processRowsOfType[i]["Destination"];
                        newRow["fullPath"] = processRowsOfType[i]["fullPath"];
                        newRow["ConvertDirection"] = processRowsOfType[i]["ConversionType"];

                        if (logItem.Errors > 0)
                            processRowsOfType[i]["Status"] = Resource.ErrorStatus;
                        else if (logItem.Warnings > 0)
                            processRowsOfType[i]["Status"] = Resource.WarningStatus;
                        else
                            processRowsOfType[i]["Status"] = Resource.SuccessStatus;
                    }
                    newRow["filterText"] = filter;
                    newRow["Visible"] = true;
                }
                else
                {
                    // give child status entries unique ParentIds (based on the total number of files processed (fileNumber), not the total number of ObjectsTable.Rows.Count (arraySize)
                    newRow["ParentID"] = logItem.ParentID + 1000 * fileNumber;
                }
                newRow["ItemType"] = logItem.ItemType;
                newRow["errors"] = logItem.Errors;
                newRow["warnings"] = logItem.Warnings;
                // Saved values other than Saved and NotSaved leave the Saved column unset.
                if (logItem.Saved == (Int16)FileSavedType.FileSaveType_Saved)
                {
                    newRow["Saved"] = Resource.SavedOk;
                }
                else if (logItem.Saved == (Int16)FileSavedType.FileSaveType_NotSaved)
                {
                    newRow["Saved"] = Resource.NotSaved;
                }

                // Conversion errors and info are marked as supposed to save unless their Saved
                // value is 0; piece, candidate and marker info below are always marked true.
                if (logItem.ItemType == (Int16)ItemTypes.ItemTypes_ConversionError || logItem.ItemType == (Int16)ItemTypes.ItemTypes_ConversionInfo)
                {
                    if (logItem.Saved == 0)
                    {
                        newRow["SupposedToSave"] = false;
                    }
                    else
                    {
                        newRow["SupposedToSave"] = true;
                    }
                }

                if (logItem.ItemType == (Int16)ItemTypes.ItemTypes_PieceInfo || logItem.ItemType == (Int16)ItemTypes.ItemTypes_CandidateInfo || logItem.ItemType == (Int16)ItemTypes.ItemTypes_MarkerInfo)
                {
                    newRow["SupposedToSave"] = true;
                }

                // result becomes false once the item has at least one error; warnings alone still
                // count as success.
                if (logItem.Errors > 0)
                    newRow["result"] = false;
                else
                    newRow["result"] = true;

                // make unique ID's for items from multiple conversions
                newRow["ID"] = logItem.ID + 1000 * fileNumber;

                // The full message keeps its line breaks, converted to CRLF.
                if (logItem.Message != null)
                    newRow["message"] = logItem.Message.Replace("\n", "\r\n");
                else
                    newRow["message"] = string.Empty;
                newRow["checked"] = "False";
                newRow["Status"] = logItem.Status;
                newRow["imageIndex"] = AMUtils.GetImageIndex((ItemTypes)logItem.ItemType, (Status)logItem.Status);
                result.Rows.Add(newRow);
                // Advances by the marshalled size of the item just read, e.g. with 40-byte items
                // the third item is read at logData + 80.
                ptr = (IntPtr)((long)ptr + Marshal.SizeOf(logItem));
            }
        }

        /// <summary>
        /// Recursively sets Level to the depth of each row in selection and of its descendants,
        /// found by matching their ParentID to the row's ID; e.g. a root with ID 1999 gets level 0
        /// and its child with ParentID 1999 level 1. Rows with no children get LastItem true, and
        /// rows with children keep whatever LastItem they already had.
        /// </summary>
        private void AddNodesLevel(DataRow[] selection, int level, DataTable tableResults)
        {
            foreach (DataRow dataRow in selection)
            {
                dataRow["Level"] = level;
                // ID is written into the Select expression as a number, so a row is found as a
                // child only when its ParentID equals that value exactly.
                DataRow[] childRow = tableResults.Select("ParentID = " + dataRow["ID"]);
                if (childRow.Length == 0)
                    dataRow["LastItem"] = true;
                AddNodesLevel(childRow, level + 1, tableResults);
            }
        }

        /// <summary>
        /// Copies the items into one block from Marshal.AllocCoTaskMem, back to back at the
        /// marshalled size of the first item; e.g. three 24-byte items take 72 bytes at offsets 0,
        /// 24 and 48. The array must be non-empty because MyArray[0] gives the size, and
        /// ExecuteStepByStep only calls it when at least one row matched.
        /// </summary>
        private static IntPtr MarshalArray(ConvertItem[] MyArray)
        {
            Int32 sizeInBytes = Marshal.SizeOf(MyArray[0]);
            IntPtr arrayPointer = Marshal.AllocCoTaskMem(MyArray.Length * sizeInBytes);
            Int32 i = 0;
            foreach (ConvertItem Item in MyArray)
            {
                IntPtr itemPointer = new IntPtr(arrayPointer.ToInt64() + i);
                // fDeleteOld is false because the block is freshly allocated and holds no earlier
                // structure whose memory would need freeing.
                Marshal.StructureToPtr(Item, itemPointer, false);
                i += sizeInBytes;
            }
            return arrayPointer;
        }

        /// <summary>
        /// Maps an operation type to the resource string used as the new LogReport's name. Any
        /// value not listed, including operations_rulesImport, gets the ImportRules string, the
        /// same string GetLogData compares Conversion item messages against.
        /// </summary>
        public static LogReport Initialize(ExportOperationTypes operationType)
        {
            string name;
            switch (operationType)
            {
                case ExportOperationTypes.operations_aamaExport:
                    name = Resource.ExportAAMA;
                    break;
                case ExportOperationTypes.operations_rulesExport:
                    name = Resource.ExportRules;
                    break;
                case ExportOperationTypes.operations_astmExport:
                    name = Resource.ExportASTM;
                    break;
                case ExportOperationTypes.operations_igesExport:
                    name = Resource.ExportIGES;
                    break;
                case ExportOperationTypes.operations_dxfStyle:
                    name = Resource.ExportDXFOut;
                    break;
                default:
                    // case operations_rulesImport:
                    name = Resource.ImportRules;
                    break;
            }

            return new LogReport(name);
        }

        /// <summary>
        /// Managed counterpart of GetLogImportData: each item of a _NETLogReport becomes a result
        /// row with the same ID offset and status rules. Unlike that method it checks the row index
        /// against processRowsOfType's length, takes the root's fullPath from the item message, and
        /// applies its own Saved and SupposedToSave rules when the latest Conversion item's message
        /// equals Resource.ImportRules.
        /// </summary>
        public static void GetLogData(_NETLogReport REPORT, DataTable result,
                                               string filter, int fileNumber, DataRow[] processRowsOfType, bool individualRows, int index, ConvertDirection direction)
        {
            // Added for debugging purposes
            System.Console.WriteLine("Get Log Data fileNumber: " + fileNumber);

            int useIndividualRow;

            // The row index starts at index for per-file calls and at 0 for grouped reports, and
            // moves forward after each import-result item.
            if (individualRows)
                useIndividualRow = index;
            else
                useIndividualRow = 0;

            _NETLogItem logItem;
            string msg;
            string importDllCombo = string.Empty;

            for (int j = 0; j < REPORT.itemCount; j++)
            {
                DataRow newRow = result.NewRow();
                logItem = REPORT.logItems[j];
                msg = logItem.Message.Replace("\n", " ");
                msg = msg.Replace("\t", "  ");
                newRow["Root"] = msg;

                // The length check makes import-result items beyond the last row update nothing
                // instead of indexing past the array.
                if (processRowsOfType != null && processRowsOfType.GetLength(0) > useIndividualRow && logItem.ItemType == (Int16)ItemTypes.ItemTypes_ImportResult)
                {
                    if (logItem.Errors > 0)
                        processRowsOfType[useIndividualRow]["Status"] = Resource.ErrorStatus;
                    else if (logItem.Warnings > 0)
                        processRowsOfType[useIndividualRow]["Status"] = Resource.WarningStatus;
                    else
                        processRowsOfType[useIndividualRow]["Status"] = Resource.SuccessStatus;
                    useIndividualRow++;
                }

                // Remembers the latest Conversion item's message; the Saved and SupposedToSave
                // rules further down depend on whether it equals the ImportRules string.
                if (logItem.ItemType == (Int16)ItemTypes.ItemTypes_Conversion)
                {
                    importDllCombo = logItem.Message;
                }

                // file names in the messages may include relative paths; show only the file name
                if (logItem.ItemType == (Int16)ItemTypes.ItemTypes_ImportResult)
                {
                    try
                    {
                        newRow["Root"] = Path.GetFileName(logItem.Message);
                    }
                    catch { }
                }

                if (logItem.ItemType == (Int16)ItemTypes.ItemTypes_ConversionInfo)
                {
                    try
                    {
                        newRow["Root"] = Path.GetFileName(logItem.Message);
                    }
                    catch { }
                }

                // Conversion info starts as supposed to save; outside rule-import reports the
                // Saved-based rule below replaces this.
                if (logItem.ItemType == (Int16)ItemTypes.ItemTypes_ConversionInfo)
                {
                    newRow["SupposedToSave"] = true;
                }

                newRow["OrigParentID"] = logItem.ParentID;
                newRow["OrigID"] = logItem.ID;
                // Roots here store the item's own message as fullPath rather than the object row's
                // path.
                if (logItem.ID == -1 && logItem.ParentID == -1)
                {
                    // root level
                    newRow["ParentID"] = DBNull.Value;
                    if (processRowsOfType != null && processRowsOfType.GetLength(0) > useIndividualRow)
                    {
                        newRow["Destination"] = processRowsOfType[useIndividualRow]["Destination"];
                        newRow["fullPath"] = logItem.Message;
                        newRow["ConvertDirection"] = processRowsOfType[useIndividualRow]["ConversionType"];
                    }
                    newRow["filterText"] = filter;
                    newRow["Visible"] = true;
                }
                else
                {
                    // give child status entries unique ParentIds (based on the total number of files processed (fileNumber), not the total number of ObjectsTable.Rows.Count (arraySize)
                    newRow["ParentID"] = logItem.ParentID + 1000 * fileNumber;
                }
                newRow["ItemType"] = logItem.ItemType;
                newRow["errors"] = logItem.Errors;
                newRow["warnings"] = logItem.Warnings;

                if (logItem.Errors > 0)
                    newRow["result"] = false;
                else
                    newRow["result"] = true;

                // Later blocks may overwrite this for piece, candidate and rule-import
                // conversion-info items.
                if (logItem.Saved == (Int16)FileSavedType.FileSaveType_Saved)
                {
                    newRow["Saved"] = Resource.SavedOk;
                }
                else if (logItem.Saved == (Int16)FileSavedType.FileSaveType_NotSaved)
                {
                    newRow["Saved"] = Resource.NotSaved;
                }

                // E.g. a piece item with 0 errors shows SavedOk even if its Saved value was
                // NotSaved.
                if (logItem.ItemType == (Int16)ItemTypes.ItemTypes_PieceInfo || logItem.ItemType == (Int16)ItemTypes.ItemTypes_CandidateInfo)
                {
                    // saved status of piece and candidate items follows their error count
                    if (logItem.Errors == 0)
                    {
                        newRow["Saved"] = Resource.SavedOk;
                    }
                    else
                    {
                        newRow["Saved"] = Resource.NotSaved;
                    }
                }

                // For rule-import reports, conversion info shows as saved exactly when it has no
                // errors.
                if (logItem.ItemType == (Int16)ItemTypes.ItemTypes_ConversionInfo && importDllCombo == Resource.ImportRules)
                {
                    if (logItem.Errors == 0)
                    {
                        newRow["Saved"] = Resource.SavedOk;
                    }
                    else
                    {
                        newRow["Saved"] = Resource.NotSaved;
                    }
                }

                // In rule-import reports this block is skipped, so conversion info keeps true from
                // above and conversion errors get no SupposedToSave value.
                if (logItem.ItemType == (Int16)ItemTypes.ItemTypes_ConversionError || logItem.ItemType == (Int16)ItemTypes.ItemTypes_ConversionInfo)
                {
                    if (importDllCombo != Resource.ImportRules)
                    {
                        if (logItem.Saved == 0)
                        {
                            newRow["SupposedToSave"] = false;
                        }
                        else
                        {
                            newRow["SupposedToSave"] = true;
                        }
                    }
                }

                // Unlike GetLogImportData, marker info items are not forced to true here.
                if (logItem.ItemType == (Int16)ItemTypes.ItemTypes_PieceInfo || logItem.ItemType == (Int16)ItemTypes.ItemTypes_CandidateInfo)
                {
                    newRow["SupposedToSave"] = true;
                }

                // make unique ID's for items from multiple conversions
                newRow["ID"] = logItem.ID + 1000 * fileNumber;

                if (logItem.Message != null)
                    newRow["message"] = logItem.Message.Replace("\n", "\r\n");
                else
                    newRow["message"] = string.Empty;
                newRow["checked"] = "False";
                newRow["Status"] = logItem.Status;
                newRow["imageIndex"] = AMUtils.GetImageIndex((ItemTypes)logItem.ItemType, (Status)logItem.Status);
                result.Rows.Add(newRow);
            }
        }

        /// <summary>
        /// Builds a standalone report named after the failing plugin with one File item holding the
        /// error; grouped adds the ConversionGrouped info line before the error, as the
        /// batch-plugin failure path requests.
        /// </summary>
        private LogReport GetErrorLog(string name, string Filename, string error, bool grouped)
        {
            LogReport ErrorLog = new LogReport(name);
            ErrorLog.OpenItem(Filename, Talnonex.Utils.LogItem.Type.File);
            if (grouped)
                ErrorLog.Info(Properties.Resource.ConversionGrouped);
            ErrorLog.Error(error);
            ErrorLog.CloseItem();
            return ErrorLog;
        }

        /// <summary>
        /// Appends a File item with one error to an existing shared report and leaves its other
        /// items in place; OpenItem and CloseItem are paired so the item is closed before the next
        /// file is logged.
        /// </summary>
        private void AddLogError(LogReport REPORT, string Filename, string error)
        {
            REPORT.OpenItem(Filename, LogItem.Type.File);
            REPORT.Error(error);
            REPORT.CloseItem();
        }

    }
}
