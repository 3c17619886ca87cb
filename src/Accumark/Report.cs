/*
 * Turns a flat report DataTable into one or more display tables with fixed, resource-named
 * columns. The rows of the input form a tree through ID and ParentID, and ItemType gives each row
 * its kind. GetReportTables reads the ConvertDirection of the first row and hands the table to the
 * import or export builder. Each builder runs several private table makers and keeps only the
 * tables that got rows. Every maker walks the tree with repeated Select calls, from
 * ntExportToolName rows down through ntExportFileStatus rows, and GetNestedMessages folds
 * graded-error children into numbered message text. GetUpdatedReportTable and
 * GetImportReportTables first delete rows from the table they receive, so the caller's table is
 * changed.
 */
using System;
using System.Data;
using System.Collections;
using System.IO;

using Talnonex.Utils;
using Talnonex.ConversionUtility;
using Talnonex.AccuMarkUtils;
using Talnonex.Properties;

namespace Talnonex.WorkerLibrary
{
    /// <summary>
    /// Stateless: every member is static and works only on the DataTable passed in, so calls share
    /// no state apart from that table, which some methods change in place.
    /// </summary>
    public class Report
    {
        /// <summary>
        /// Builds one flattened table that copies chosen columns from every remaining row of
        /// reportTable and replaces the numeric ItemType with its name from
        /// AMUtils.GetItemTypeName. With fPDS set, the fullPath, Destination and filterText columns
        /// are left out.
        /// </summary>
        public static System.Data.DataTable GetUpdatedReportTable(System.Data.DataTable reportTable, bool fPDS)
        {
            // A null input yields an empty table with no columns rather than an exception.
            if (reportTable == null)
            {
                return new System.Data.DataTable();
            }

            //  exclude nodes when no info is within or Saved without errors and warnings
            System.Data.DataRow[] arrRows = reportTable.Select("(ItemType = " + (short) ReportNodesTypeDef.ntRuleTableDestination + 
                ") or (ItemType = " + (short) ReportNodesTypeDef.ntParametricGradedErrors + " and errors = 0 and warnings = 0)");
            // Rows are gathered by Select first and removed afterwards, so Rows is never changed
            // while it is being enumerated. The removal changes the caller's table: every
            // ntRuleTableDestination row goes, and so does every ntParametricGradedErrors row
            // whose errors and warnings are both 0. A graded-error row with errors = 0 and
            // warnings = 2 stays.
            foreach (System.Data.DataRow drRow in arrRows)
            {
                reportTable.Rows.Remove(drRow);
            }

            //  create report table with chosen columns only in specified order
            string[] arrSelectedColumnNames;
            // The name list also fixes the column order. Each name must exist in reportTable,
            // because the copy below indexes source rows by these names and DataRow throws
            // ArgumentException for an unknown column.
            if (fPDS)
            {
                arrSelectedColumnNames = new string[] {
                    "ItemType",
                    "message",
                    "errors",
                    "warnings",
                    "Status",
                    "result" };
            }
            else
            {
                arrSelectedColumnNames = new string[] {
                    "fullPath", 
                    "Destination",
                    "filterText",
                    "ItemType",
                    "message",
                    "errors",
                    "warnings",
                    "Status",
                    "result" };
            }
            // The output is a new table, so choosing and ordering columns here leaves the columns
            // of reportTable untouched.
            System.Data.DataTable dtReportCVS = TableUtils.CreateDataTable("CVSReport", arrSelectedColumnNames);

            //  fill CVS table with corresponding column only from reportTable
            System.Data.DataRow drReportCVS;
            // One output row per remaining source row, in the source's order.
            foreach (System.Data.DataRow drReport in reportTable.Rows)
            {
                drReportCVS = dtReportCVS.NewRow();
                // The loop runs over the output's columns rather than the source's, and that is
                // what drops source columns that are not listed.
                foreach (System.Data.DataColumn dataColumn in dtReportCVS.Columns)
                {
                    if (dataColumn.ColumnName == "ItemType")
                    {
                        // ItemType goes through Convert.ToInt16, so the source value must fit a
                        // short; the output cell holds the type name instead of the number.
                        drReportCVS[dataColumn.ColumnName] =
                            AMUtils.GetItemTypeName(System.Convert.ToInt16(drReport[dataColumn.ColumnName]));
                    }
                    else
                    {
                        // Every other column copies the source value unchanged, DBNull included.
                        drReportCVS[dataColumn.ColumnName] = drReport[dataColumn.ColumnName];
                    }
                }
                dtReportCVS.Rows.Add(drReportCVS);
            }

            return dtReportCVS;
        }

        /// <summary>
        /// Chooses the builder from the ConvertDirection cell of the first row only; other rows are
        /// not consulted. Convert.ToString turns the enum into its member name, so the cell must
        /// read Import or Export as text, or hold the enum value itself. The table must be non-null
        /// and hold at least one row, because Rows[0] is read before any check.
        /// </summary>
        public static System.Data.DataTable[] GetReportTables(System.Data.DataTable reportTable)
        {
            System.Data.DataTable[] arrDtCVS = null;

            if (System.Convert.ToString(reportTable.Rows[0]["ConvertDirection"]) == System.Convert.ToString(ConversionUtility.DataTypes.ConvertDirection.Import))
            {
                //Import
                arrDtCVS = Report.GetImportReportTables(reportTable);
            }
            else if (System.Convert.ToString(reportTable.Rows[0]["ConvertDirection"]) == System.Convert.ToString(ConversionUtility.DataTypes.ConvertDirection.Export))
            {
                //Export
                arrDtCVS = Report.GetExportReportTables(reportTable);
            }
            // Null is returned when the direction matches neither value. Otherwise both builders
            // return a non-null array, which may be empty.
            return arrDtCVS;
        }

        /// <summary>
        /// Builds up to five export tables in a fixed order: AAMA and ASTM tables that list pieces,
        /// then Rules, DXFOut and IGES tables with one row per exported file. Unlike the import
        /// path, this one does not remove rows from reportTable.
        /// </summary>
        public static System.Data.DataTable[] GetExportReportTables(System.Data.DataTable reportTable)
        {
            System.Data.DataTable[] arrDtCVS = null;

            //temporary collection of tables
            ArrayList arrListDataTables = new ArrayList();

            // A null table produces a one-element array holding an empty table. A non-null table
            // with nothing to report yields a zero-length array instead.
            if (reportTable == null)
            {
                arrDtCVS = new System.Data.DataTable[1];
                arrDtCVS[0] = new System.Data.DataTable();
                return arrDtCVS;
            }

            //  get export tables with pieces
            int currentTableNumber = 1;

            // currentTableNumber is incremented for every export type, whether or not its table is
            // kept, so each table name stays tied to the type's position: AAMA gets 1, ASTM 2,
            // Rules 3, DXFOut 4 and IGES 5. The ASTM table is named with 2 even when AAMA produced
            // nothing.
            string[] arrayExportTypes = {Resource.ExportAAMA, Resource.ExportASTM};
            for (int i = 0; i < arrayExportTypes.GetLength(0); i++)
            {
                System.Data.DataTable dtCVS = GetExportReportTableWithPieces(reportTable, arrayExportTypes[i], currentTableNumber++);
                // Tables with no rows are dropped, so the returned array can be shorter than the
                // list of types.
                if (dtCVS!= null && dtCVS.Rows.Count > 0)
                {
                    arrListDataTables.Add(dtCVS);
                }
            }

            //  Markers and Rule Tables
            string[] arrayExportTypes2 = {Resource.ExportRules, Resource.ExportDXFOut, Resource.ExportIGES };
            // Entry i of this array is the second-column heading for entry i of arrayExportTypes2,
            // so the two arrays must keep the same length and order.
            string[] arrayExportStrings = {Resource.RuleTable, Resource.PieceMarker, Resource.Piece };
            for (int i2 = 0; i2 < arrayExportTypes2.GetLength(0); i2++)
            {
                System.Data.DataTable dtCVS2 = GetExportReportTableWithoutPieces(reportTable, arrayExportTypes2[i2], arrayExportStrings[i2], currentTableNumber++);
                if (dtCVS2 != null && dtCVS2.Rows.Count > 0)
                {
                    arrListDataTables.Add(dtCVS2);
                }
            }
            //  make the final table array

            arrDtCVS = new System.Data.DataTable[arrListDataTables.Count];
            // CopyTo fills the typed array from the untyped ArrayList; every element added above
            // is a DataTable.
            arrListDataTables.CopyTo(arrDtCVS);

            return arrDtCVS;
        }

        
        /// <summary>
        /// Makes one table for a single piece-based export type. For each ntExportToolName row
        /// whose message equals sExportType, every ntExportFileStatus child becomes a summary row.
        /// The rows after it list, in this order, pieces under ntModelSizesSelection children,
        /// pieces directly under the file, and ntImportRuleTable children. Piece rows leave the
        /// header column empty, so only the row order ties a piece to its file.
        /// </summary>
        private static System.Data.DataTable GetExportReportTableWithPieces(
            System.Data.DataTable reportTable, // report DataTable
            string sExportType, // Resource.ExportAAMA, Resource.ExportASTM
            int tableCounter)
        {
            // The first column's heading includes the export type, so tables for different types
            // have differently named first columns.
            string sTableHeader = Resource.Export + " " + sExportType;
            string[] arrSelectedColumnNames = {sTableHeader, 
               Resource.Piece, 
               Resource.SavedStatus, 
               Resource.ErrorCount, 
               Resource.ErrorMessages, 
               Resource.WarningCount, 
               Resource.WarningMessages };
            DataTable dtReportCVS = 
                TableUtils.CreateDataTable("ReportExport" + sExportType + tableCounter, arrSelectedColumnNames);
            // Only the error and warning count columns are switched to Int32, and each column's
            // default is cleared before its type change. File rows set these counts only when a
            // problem was found, so on a clean file the cells keep the column default.
            dtReportCVS.Columns[arrSelectedColumnNames[3]].DefaultValue = null;
            dtReportCVS.Columns[arrSelectedColumnNames[3]].DataType = System.Type.GetType("System.Int32");
            dtReportCVS.Columns[arrSelectedColumnNames[5]].DefaultValue = null;
            dtReportCVS.Columns[arrSelectedColumnNames[5]].DataType = System.Type.GetType("System.Int32");

            string sSelectExpr = "(ItemType = " + (short) ReportNodesTypeDef.ntExportToolName + ")";
            DataRow[] arrRowsSource = reportTable.Select(sSelectExpr);
            foreach (DataRow drRow in arrRowsSource)
            {
                // The tool row's message holds the export type name; tool rows of other types are
                // skipped, so each call reports one type only.
                string sSorceExportType = System.Convert.ToString(drRow["message"]);
                if (sSorceExportType != sExportType)
                {
                    continue;
                }
                // ID must hold a boxed int: the unboxing cast throws InvalidCastException for any
                // other numeric type, short and long included.
                int parentID = (int) drRow["ID"];
                sSelectExpr = "(ItemType = " + (short) ReportNodesTypeDef.ntExportFileStatus + ") and (ParentID = " + parentID + " )";
                DataRow[] arrRowsConverted = 
                    reportTable.Select(sSelectExpr);
                // The destination comes from the tool row, so every file under one tool shares it.
                // A DBNull destination converts to an empty string and gets the short header form
                // below.
                string sDestination = System.Convert.ToString(drRow["Destination"]);
                foreach (DataRow drExport in arrRowsConverted)
                {
                    // The file row's ID is the parent key for everything listed beneath it.
                    int parentPieceID = (int) drExport["ID"];
                    string sConvertedFileName = System.Convert.ToString(drExport["message"]);
                    // Both GetNestedMessages calls below share these four accumulators, so
                    // numbering continues between them. Two errors directly under the file give 1)
                    // and 2), and an error under one of its rule-table destinations then becomes
                    // 3).
                    int nErrorCount = 0;
                    int nWarningCount = 0;
                    string sErrors = string.Empty;
                    string sWarnings = string.Empty;
                    // Only graded errors with a nonzero count are fetched; GetNestedMessages would
                    // skip the zero rows anyway, so the filter only narrows the Select.
                    sSelectExpr = "(ItemType = " + 
                        Convert.ToInt16(ReportNodesTypeDef.ntParametricGradedErrors) + 
                        " and (errors > 0 or warnings > 0)) and (ParentID = " + parentPieceID + " )";
                    Report.GetNestedMessages(reportTable, sSelectExpr, ref nErrorCount, ref sErrors, ref nWarningCount, ref sWarnings);

                    // Problems recorded under ntRuleTableDestination children are folded into the
                    // file's own row rather than getting rows of their own.
                    sSelectExpr = "(ItemType = " +
                        Convert.ToInt16(ReportNodesTypeDef.ntRuleTableDestination) + ") and (ParentID = " + parentPieceID + " )";
                    DataRow[] arrRowsRT = 
                        reportTable.Select(sSelectExpr);
                    foreach (DataRow drRuleTable in arrRowsRT)
                    {
                        int parentRuleTableID = (int) drRuleTable["ID"];

                        sSelectExpr = "(ItemType = " +
                            Convert.ToInt16(ReportNodesTypeDef.ntParametricGradedErrors) + 
                            " and (errors > 0 or warnings > 0)) and (ParentID = " + parentRuleTableID + " )";
                        Report.GetNestedMessages(reportTable, sSelectExpr, ref nErrorCount, ref sErrors, ref nWarningCount, ref sWarnings);
                    }

                    DataRow drCVS = dtReportCVS.NewRow();
                    // With a destination, the header cell spans three lines: the export text with
                    // the file name, the Destination label, then the destination and file name
                    // joined by a backslash.
                    if (String.IsNullOrEmpty(sDestination))
                    {
                        drCVS[sTableHeader] = Resource.Export + " " + sConvertedFileName;
                    }
                    else
                    {
                        drCVS[sTableHeader] = Resource.Export + " " + sConvertedFileName + 
                            ",\n" + Resource.Destination + ":\n" + sDestination + "\\" + sConvertedFileName;
                    }
                    drCVS[Resource.SavedStatus] = GetSaveResult(drExport);
                    // Counts and messages are written only when something was found, so a clean
                    // file leaves these cells unset rather than 0 and empty. The piece rows below
                    // always write them.
                    if (nErrorCount > 0 || nWarningCount > 0)
                    {
                        drCVS[Resource.ErrorCount] = nErrorCount;
                        drCVS[Resource.WarningCount] = nWarningCount;
                        drCVS[Resource.ErrorMessages] = sErrors;
                        drCVS[Resource.WarningMessages] = sWarnings;
                    }

                    dtReportCVS.Rows.Add(drCVS);

                    // Pieces reached through ntModelSizesSelection are listed before pieces
                    // directly under the file. Both kinds appear as plain piece rows, with no mark
                    // of which path found them.
                    sSelectExpr = "(ItemType = " + 
                        Convert.ToInt16(ReportNodesTypeDef.ntModelSizesSelection) + ") and (ParentID = " + parentPieceID + " )";
                    DataRow[] arrRows = 
                        reportTable.Select(sSelectExpr);
                    foreach (DataRow drFormat in arrRows)
                        {
                            // Each ntModelSizesSelection child only groups pieces; the grouping
                            // row itself produces no output row.
                            int parentFormatID = (int) drFormat["ID"];
                            sSelectExpr = "(ItemType = " + 
                                Convert.ToInt16(ReportNodesTypeDef.ntPiecePath) + ") and (ParentID = " + parentFormatID + " )";
                            DataRow[] arrRows2 = 
                                reportTable.Select(sSelectExpr);
                            foreach (DataRow drPiece in arrRows2)
                            {
                                int pieceID = (int) drPiece["ID"];
                                // Each piece starts with fresh counters, so its message numbering
                                // restarts at 1).
                                int errorCount = 0;
                                int warningCount = 0;
                                string errorMessages = string.Empty;
                                string warningMessages = string.Empty;
                                // This Select does not filter on errors or warnings, but
                                // GetNestedMessages still counts only rows with a positive errors
                                // or warnings value.
                                sSelectExpr = "(ItemType = " +
                                    Convert.ToInt16(ReportNodesTypeDef.ntParametricGradedErrors) + 
                                    ") and (ParentID = " + pieceID + " )";
                                Report.GetNestedMessages(reportTable, sSelectExpr, ref errorCount, ref errorMessages, ref warningCount, ref warningMessages);

                                drCVS = dtReportCVS.NewRow();
                                // Piece rows fill the Piece column and leave the header column
                                // empty, so a reader links them to the preceding file row by
                                // position.
                                drCVS[Resource.Piece] = drPiece["message"].ToString();
                                drCVS[Resource.SavedStatus] = GetSaveResult(drPiece);
                                drCVS[Resource.ErrorCount] = errorCount;
                                drCVS[Resource.WarningCount] = warningCount;
                                drCVS[Resource.ErrorMessages] = errorMessages;
                                drCVS[Resource.WarningMessages] = warningMessages;

                                dtReportCVS.Rows.Add(drCVS);
                            }
                        }

                    sSelectExpr = "(ItemType = " + 
                        Convert.ToInt16(ReportNodesTypeDef.ntPiecePath) + ") and (ParentID = " + parentPieceID + " )";
                    DataRow[] arrRows3 = 
                        reportTable.Select(sSelectExpr);
                    foreach (DataRow drPiece in arrRows3)
                    {
                        int pieceID = (int) drPiece["ID"];
                        int errorCount = 0;
                        int warningCount = 0;
                        string errorMessages = string.Empty;
                        string warningMessages = string.Empty;
                        sSelectExpr = "(ItemType = " + 
                            Convert.ToInt16(ReportNodesTypeDef.ntParametricGradedErrors) + ") and (ParentID = " + pieceID + " )";
                        Report.GetNestedMessages(reportTable, sSelectExpr, ref errorCount, ref errorMessages, ref warningCount, ref warningMessages);

                        drCVS = dtReportCVS.NewRow();
                        drCVS[Resource.Piece] = drPiece["message"].ToString();
                        drCVS[Resource.SavedStatus] = GetSaveResult(drPiece);
                        drCVS[Resource.ErrorCount] = errorCount;
                        drCVS[Resource.WarningCount] = warningCount;
                        drCVS[Resource.ErrorMessages] = errorMessages;
                        drCVS[Resource.WarningMessages] = warningMessages;

                        dtReportCVS.Rows.Add(drCVS);
                    }

                    // Imported rule tables under the file get rows of their own, with the
                    // RuleTable text in the header column. Only their graded errors with nonzero
                    // counts are gathered.
                    sSelectExpr = "(ItemType = " + 
                        Convert.ToInt16(ReportNodesTypeDef.ntImportRuleTable) + ") and (ParentID = " + parentPieceID + " )";
                    DataRow[] arrRows4 = 
                        reportTable.Select(sSelectExpr);
                    foreach (DataRow drRuleTable in arrRows4)
                    {
                        // ID of the imported rule table, which is the parent of its graded errors.
                        int ruleTableID = (int) drRuleTable["ID"];

                        sSelectExpr = "(ItemType = " +
                            Convert.ToInt16(ReportNodesTypeDef.ntParametricGradedErrors) + 
                            " and (errors > 0 or warnings > 0)) and (ParentID = " + ruleTableID + " )";
                        // Rule-table rows keep their own counters, so their numbering is
                        // independent of the file row's.
                        int nRuleTableErrorCount = 0;
                        int nRuleTableWarningCount = 0;
                        string sRuleTableErrors = string.Empty;
                        string sRuleTableWarnings = string.Empty;
                        Report.GetNestedMessages(reportTable, sSelectExpr, ref nRuleTableErrorCount, ref sRuleTableErrors, ref nRuleTableWarningCount, ref sRuleTableWarnings);

                        drCVS = dtReportCVS.NewRow();
                        drCVS[sTableHeader] = Resource.RuleTable;
                        drCVS[Resource.Piece] = drRuleTable["message"].ToString();
                        drCVS[Resource.SavedStatus] = GetSaveResult(drRuleTable);
                        drCVS[Resource.ErrorCount] = nRuleTableErrorCount;
                        drCVS[Resource.WarningCount] = nRuleTableWarningCount;
                        drCVS[Resource.ErrorMessages] = sRuleTableErrors;
                        drCVS[Resource.WarningMessages] = sRuleTableWarnings;

                        dtReportCVS.Rows.Add(drCVS);
                    }
                }
            }
            return dtReportCVS;
        }


        // Rule Tables and Markers
        private static System.Data.DataTable GetExportReportTableWithoutPieces(
            System.Data.DataTable reportTable, // report DataTable
            string sExportType, // Resource.ExportRules, Resource.ExportDXFOut, Resource.ExportIGES
            string secondColumn, // Resource.RuleTable/PieceMarker/Piece
            int tableCounter)
        {
            // Makes one table for an export type that produces whole files rather than pieces: one
            // row for each ntExportFileStatus child of every matching tool row. Problems under the
            // file, under its ntRuleTableDestination children and under its ntImportRuleTable
            // children all merge into that single row. Numbering continues across the three
            // sources.
            string sTableHeader = Resource.Export + " " + sExportType;
            string[] arrSelectedColumnNames = {sTableHeader, 
               secondColumn, 
               Resource.SavedStatus, 
               Resource.ErrorCount, 
               Resource.ErrorMessages, 
               Resource.WarningCount, 
               Resource.WarningMessages };
            DataTable dtReportCVS = 
                TableUtils.CreateDataTable("ReportExport" + sExportType + tableCounter, arrSelectedColumnNames);
            // Same Int32 count columns as the piece-based table; the other columns keep the types
            // that CreateDataTable gave them.
            dtReportCVS.Columns[arrSelectedColumnNames[3]].DefaultValue = null;
            dtReportCVS.Columns[arrSelectedColumnNames[3]].DataType = System.Type.GetType("System.Int32");
            dtReportCVS.Columns[arrSelectedColumnNames[5]].DefaultValue = null;
            dtReportCVS.Columns[arrSelectedColumnNames[5]].DataType = System.Type.GetType("System.Int32");

            string sSelectExpr = "(ItemType = " + (short) ReportNodesTypeDef.ntExportToolName + ")";
            DataRow[] arrRowsSource = reportTable.Select(sSelectExpr);
            foreach (DataRow drRow in arrRowsSource)
            {
                string sSorceExportType = System.Convert.ToString(drRow["message"]);
                if (sSorceExportType != sExportType)
                {
                    continue;
                }
                int parentID = (int) drRow["ID"];
                sSelectExpr = "(ItemType = " + (short) ReportNodesTypeDef.ntExportFileStatus + ") and (ParentID = " + parentID + " )";
                DataRow[] arrRowsConverted = 
                    reportTable.Select(sSelectExpr);
                string sDestination = System.Convert.ToString(drRow["Destination"]);
                foreach (DataRow drExport in arrRowsConverted)
                {
                    int parentPieceID = (int) drExport["ID"];
                    string sConvertedFileName = System.Convert.ToString(drExport["message"]);
                    int nErrorCount = 0;
                    int nWarningCount = 0;
                    string sErrors = string.Empty;
                    string sWarnings = string.Empty;
                    sSelectExpr = "(ItemType = " + 
                        Convert.ToInt16(ReportNodesTypeDef.ntParametricGradedErrors) + 
                        " and (errors > 0 or warnings > 0)) and (ParentID = " + parentPieceID + " )";
                    Report.GetNestedMessages(reportTable, sSelectExpr, ref nErrorCount, ref sErrors, ref nWarningCount, ref sWarnings);

                    sSelectExpr = "(ItemType = " +
                        Convert.ToInt16(ReportNodesTypeDef.ntRuleTableDestination) + ") and (ParentID = " + parentPieceID + " )";
                    DataRow[] arrRowsRT = 
                        reportTable.Select(sSelectExpr);
                    foreach (DataRow drRuleTable in arrRowsRT)
                    {
                        int parentRuleTableID = (int) drRuleTable["ID"];

                        sSelectExpr = "(ItemType = " +
                            Convert.ToInt16(ReportNodesTypeDef.ntParametricGradedErrors) + 
                            " and (errors > 0 or warnings > 0)) and (ParentID = " + parentRuleTableID + " )";
                        Report.GetNestedMessages(reportTable, sSelectExpr, ref nErrorCount, ref sErrors, ref nWarningCount, ref sWarnings);
                    }

                    // Unlike the piece-based table, imported rule tables here add to the file row
                    // instead of getting rows of their own.
                    sSelectExpr = "(ItemType = " +
                        Convert.ToInt16(ReportNodesTypeDef.ntImportRuleTable) + ") and (ParentID = " + parentPieceID + " )";
                    DataRow[] arrRowsRT2 = 
                        reportTable.Select(sSelectExpr);
                    foreach (DataRow drRuleTable in arrRowsRT2)
                    {
                        int parentRuleTableID = (int) drRuleTable["ID"];

                        sSelectExpr = "(ItemType = " +
                            Convert.ToInt16(ReportNodesTypeDef.ntParametricGradedErrors) + 
                            " and (errors > 0 or warnings > 0)) and (ParentID = " + parentRuleTableID + " )";
                        Report.GetNestedMessages(reportTable, sSelectExpr, ref nErrorCount, ref sErrors, ref nWarningCount, ref sWarnings);
                    }

                    DataRow drCVS = dtReportCVS.NewRow();
                    if (String.IsNullOrEmpty(sDestination))
                    {
                        drCVS[sTableHeader] = Resource.Export + " " + sConvertedFileName;
                    }
                    else
                    {
                        drCVS[sTableHeader] = Resource.Export + " " + sConvertedFileName + 
                            ",\n" + Resource.Destination + ":\n" + sDestination + "\\" + sConvertedFileName;
                    }
                    // The second column gets the file name without directory or extension, so a
                    // converted name rules.rul shows as rules; the first column keeps the full
                    // name.
                    drCVS[secondColumn] = Path.GetFileNameWithoutExtension(sConvertedFileName);
                    drCVS[Resource.SavedStatus] = GetSaveResult(drExport);
                    // Counts are always written here, so a clean file shows 0 and empty messages,
                    // unlike the file row of the piece-based table.
                    drCVS[Resource.ErrorCount] = nErrorCount;
                    drCVS[Resource.WarningCount] = nWarningCount;
                    drCVS[Resource.ErrorMessages] = sErrors;
                    drCVS[Resource.WarningMessages] = sWarnings;

                    dtReportCVS.Rows.Add(drCVS);
                }
            }
            return dtReportCVS;
        }

        /// <summary>
        /// Builds up to three import tables in a fixed order: models, rule tables, markers. It
        /// first deletes the same rows GetUpdatedReportTable removes, changing the caller's table,
        /// so no maker sees ntRuleTableDestination rows or graded-error rows with no errors and no
        /// warnings.
        /// </summary>
        public static System.Data.DataTable[] GetImportReportTables(System.Data.DataTable reportTable)
        {
            System.Data.DataTable[] arrDtCVS = null;

            //temporary collection of tables
            ArrayList arrListDataTables = new ArrayList();

            // Same null handling as the export path: one empty table in a one-element array.
            if (reportTable == null)
            {
                arrDtCVS = new System.Data.DataTable[1];
                arrDtCVS[0] = new System.Data.DataTable();
                return arrDtCVS;
            }

            //  exclude nodes when no info is within or Saved without errors and warnings
            System.Data.DataRow[] arrRows = reportTable.Select("(ItemType = " + (short) ReportNodesTypeDef.ntRuleTableDestination + 
                ") or (ItemType = " + (short) ReportNodesTypeDef.ntParametricGradedErrors + " and errors = 0 and warnings = 0)");
            // Select first, remove afterwards, so Rows is not changed while it is enumerated.
            foreach (System.Data.DataRow drRow in arrRows)
            {
                reportTable.Rows.Remove(drRow);
            }

            //get import models
            {
                // Each maker sees the whole pruned table, and its result is kept only when it has
                // at least one row.
                System.Data.DataTable dtCVS = null;
                dtCVS = Report.GetImportReportTableForModels(reportTable);

                if (dtCVS!= null && dtCVS.Rows.Count > 0)
                    {
                        arrListDataTables.Add(dtCVS);
                    }
            }

            //get import Rule Tables
            {
                System.Data.DataTable dtCVS = null;
                dtCVS = Report.GetImportReportTableForRuleTables(reportTable);

                if (dtCVS!= null && dtCVS.Rows.Count > 0)
                    {
                      arrListDataTables.Add(dtCVS);
                    }
            }

            //import Markers
            {
                System.Data.DataTable dtCVS = null;
                dtCVS = Report.GetImportReportTableForMarkers(reportTable);

                if (dtCVS!= null && dtCVS.Rows.Count > 0)
                    {
                      arrListDataTables.Add(dtCVS);
                    }
            }

            //make the final table array
            arrDtCVS = new System.Data.DataTable[arrListDataTables.Count];
            arrListDataTables.CopyTo(arrDtCVS);

            return arrDtCVS;
        }

        /// <summary>
        /// Reports imported models. For each ntExportToolName row it takes every ntExportFileStatus
        /// child that has no ntMarkerFile children; it does not look at ntImportRuleTable children.
        /// For each such file it writes, in order: a model header (once per tool row), a project
        /// row, one row per size followed by that size's pieces, an optional row of project-level
        /// errors, rows for pieces outside any size, and a totals row. Header and project rows are
        /// added first and taken out again later if nothing under them was reported.
        /// </summary>
        private static System.Data.DataTable GetImportReportTableForModels(
            System.Data.DataTable reportTable) // report DataTable
        {
            string[] arrSelectedColumnNames = {Resource.Model, 
               Resource.Piece, 
               Resource.SavedStatus, 
               Resource.ErrorCount, 
               Resource.ErrorMessages, 
               Resource.WarningCount, 
               Resource.WarningMessages,
               Resource.AllSizes,
               Resource.OkSizes };
            DataTable dtReportCVS = 
                TableUtils.CreateDataTable("CVSReportModels", arrSelectedColumnNames);
            // AllSizes and OkSizes are Int32 as well. Piece rows fill them only when the piece has
            // ntPieceSize children.
            dtReportCVS.Columns[arrSelectedColumnNames[3]].DefaultValue = null;
            dtReportCVS.Columns[arrSelectedColumnNames[3]].DataType = System.Type.GetType("System.Int32");
            dtReportCVS.Columns[arrSelectedColumnNames[5]].DefaultValue = null;
            dtReportCVS.Columns[arrSelectedColumnNames[5]].DataType = System.Type.GetType("System.Int32");
            dtReportCVS.Columns[arrSelectedColumnNames[7]].DefaultValue = null;
            dtReportCVS.Columns[arrSelectedColumnNames[7]].DataType = System.Type.GetType("System.Int32");
            dtReportCVS.Columns[arrSelectedColumnNames[8]].DefaultValue = null;
            dtReportCVS.Columns[arrSelectedColumnNames[8]].DataType = System.Type.GetType("System.Int32");

            string sSelectExpr = "(ItemType = " + Convert.ToInt16(ReportNodesTypeDef.ntExportToolName) + ")";
            DataRow[] arrRowsSource = reportTable.Select(sSelectExpr);
            foreach (DataRow drRow in arrRowsSource)
            {
                // The tool row's message becomes the model name in the header row.
                int parentMarkerModelID = (int) drRow["ID"];
                bool addMarkerModelNode = false;
                string sMarkerModelName = System.Convert.ToString(drRow["message"]);
                sSelectExpr = "(ItemType = " + (short) ReportNodesTypeDef.ntExportFileStatus + 
                    ") and (ParentID = " + parentMarkerModelID + " )";
                DataRow[] arrModelSizesRows = 
                    reportTable.Select(sSelectExpr);
                string sDestination = System.Convert.ToString(drRow["Destination"]);
                DataRow drMarkerModel = null;
                // drMarkerModel and isModelReportAdded span all files of this tool row. The header
                // is created at most once and is removed at the end if no file produced a totals
                // row.
                bool isModelReportAdded = false;
                foreach (DataRow drImport in arrModelSizesRows)
                {
                    // This file row's ID is the parent for sizes, pieces and graded errors, and
                    // also the key for the marker test below.
                    int parentImportModelSizeID = (int) drImport["ID"];
                    sSelectExpr = "(ItemType = " +
                        Convert.ToInt16(ReportNodesTypeDef.ntMarkerFile) +
                        ") and (ParentID = " + parentImportModelSizeID + " )";
                    DataRow[] arrModelSelectionCriteriaRows = 
                        reportTable.Select(sSelectExpr);
                    // Files with ntMarkerFile children are skipped here;
                    // GetImportReportTableForMarkers reports them.
                    if (arrModelSelectionCriteriaRows.GetLength(0) <= 0)
                    {
                        DataRow drCVS;
                        // The header row is added for the first qualifying file only, so several
                        // files under one tool share one header.
                        if (addMarkerModelNode == false)
                        {
                            addMarkerModelNode = true;
                            drCVS = dtReportCVS.NewRow();
                            drCVS[Resource.Model] = sMarkerModelName;
                            dtReportCVS.Rows.Add(drCVS);
                            drMarkerModel = drCVS;
                        }
                        //!-----------------------------------Report Model.
                        DataRow drCVS2 = dtReportCVS.NewRow();
                        // The project row stacks the file message, the DestStorage label and the
                        // tool's destination on three lines. It is kept in drReportProj so it can
                        // be removed if the file turns out to have nothing to report.
                        drCVS2[Resource.Model] = drImport["message"] + "\n" + Resource.DestStorage + "\n" + sDestination;
                        dtReportCVS.Rows.Add(drCVS2);
                        DataRow drReportProj = drCVS2; // keep for further assigmnent
                        sSelectExpr = "(ItemType = " +
                            Convert.ToInt16(ReportNodesTypeDef.ntModelSizesSelection) +
                            ") and (ParentID = " + parentImportModelSizeID + " )";
                        DataRow[] arrSizesRows = 
                            reportTable.Select(sSelectExpr);
                        //---------------------------------------------------------------- Report Descendants: Model Size Nodes, Model Size Status, Graded Errors

                        int nSizesCollected = 0;
                        // These counters cover one file and feed its totals row. They count pieces
                        // found under sizes and directly under the file, pieces whose status text
                        // equals SavedOk, the summed AllSizes and OkSizes of those pieces, and
                        // errors and warnings.
                        int nPiecesCollected = 0;
                        int nImportedPiecesCollected = 0;
                        int nErrorCount = 0;
                        int nWarningCount = 0;
                        int nAllSizesCollected = 0;
                        int nOkSizesCollected = 0;
                        foreach (DataRow drSize in arrSizesRows)
                        {
                            int parentModelSizeID = (int) drSize["ID"];
                            string sModelSize = drSize["message"].ToString();
                            int nCurrentSizeErrorCount = 0;
                            int nCurrentSizeWarningCount = 0;

                            drCVS = dtReportCVS.NewRow();
                            drCVS[Resource.Model] = sModelSize;
                            drCVS[Resource.SavedStatus] = GetSaveResult(drSize);
                            // The size row's counts come from the size's own errors and warnings
                            // columns, read as short, with values that are not positive shown as
                            // 0. Its message text comes from its graded-error children, so the two
                            // can differ: errors = 3 with one graded-error child shows 3 next to a
                            // single 1) line.
                            if (System.Convert.ToInt16(drSize["errors"]) > 0)
                            {
                                drCVS[Resource.ErrorCount] = drSize["errors"];
                                nCurrentSizeErrorCount = System.Convert.ToInt16(drSize["errors"]);
                            }
                            else
                            {
                                drCVS[Resource.ErrorCount] = 0;
                            }

                            if (System.Convert.ToInt16(drSize["warnings"]) > 0)
                            {
                                drCVS[Resource.WarningCount] = drSize["warnings"];
                                nCurrentSizeWarningCount = System.Convert.ToInt16(drSize["warnings"]);
                            }
                            else
                            {
                                drCVS[Resource.WarningCount] = 0;
                            }

                            // errorCountNodes and warningCountNodes only drive the message
                            // numbering; they are not written to any cell.
                            string errorMessages = string.Empty;
                            string warningMessages = string.Empty;
                            int errorCountNodes = 0;
                            int warningCountNodes = 0;
                            sSelectExpr = "(ItemType = " +
                                Convert.ToInt16(ReportNodesTypeDef.ntParametricGradedErrors) + 
                                ") and (ParentID = " + parentModelSizeID + " )";
                            Report.GetNestedMessages(
                                reportTable, 
                                sSelectExpr, 
                                ref errorCountNodes,
                                ref errorMessages, 
                                ref warningCountNodes, 
                                ref warningMessages);
                            drCVS[Resource.ErrorMessages] = errorMessages;
                            drCVS[Resource.WarningMessages] = warningMessages;

                            dtReportCVS.Rows.Add(drCVS);

                            // nSizesCollected counts every size row, even one with no problems or
                            // pieces, and that alone is enough to keep the totals row.
                            nSizesCollected++;

                            //!-------------------------------------------------Pieces

                            sSelectExpr = "(ItemType = " + 
                                Convert.ToInt16(ReportNodesTypeDef.ntPiecePath) + 
                                ") and (ParentID = " + parentModelSizeID + " )";
                            DataRow[] arrPiecesRows = 
                                reportTable.Select(sSelectExpr);
                            // Each piece row repeats the size name in the Model column.
                            foreach (DataRow drPiece in arrPiecesRows)
                            {
                                int parentPieceID = (int) drPiece["ID"];
                                string pieceMessage = drPiece["message"].ToString();
                                int nErrorCount2 = 0;
                                int nWarningCount2 = 0;
                                string sErrors = string.Empty;
                                string sWarnings = string.Empty;
                                sSelectExpr = "(ItemType = " +
                                    Convert.ToInt16(ReportNodesTypeDef.ntParametricGradedErrors) + 
                                    ") and (ParentID = " + parentPieceID + " )";
                                Report.GetNestedMessages(
                                    reportTable, 
                                    sSelectExpr, 
                                    ref nErrorCount2,
                                    ref sErrors, 
                                    ref nWarningCount2, 
                                    ref sWarnings);

                                // GetNestedSizes sets nAllSizes to the number of ntPieceSize
                                // children and adds one to nOkSizes for each child whose Status is
                                // fpsOKStatus. nOkSizes must start at 0 because it is only
                                // incremented.
                                sSelectExpr = "(ItemType = " +
                                    Convert.ToInt16(ReportNodesTypeDef.ntPieceSize) + 
                                    ") and (ParentID = " + parentPieceID + " )";
                                int nAllSizes = 0;
                                int nOkSizes = 0;
                                GetNestedSizes(
                                    reportTable,
                                    sSelectExpr,
                                    ref nAllSizes,
                                    ref nOkSizes);

                                drCVS = dtReportCVS.NewRow();
                                drCVS[Resource.Model] = sModelSize;
                                drCVS[Resource.Piece] = pieceMessage;
                                drCVS[Resource.SavedStatus] = GetSaveResult(drPiece);
                                drCVS[Resource.ErrorCount] = nErrorCount2;
                                drCVS[Resource.ErrorMessages] = sErrors;
                                drCVS[Resource.WarningCount] = nWarningCount2;
                                drCVS[Resource.WarningMessages] = sWarnings;
                                // Size columns are written only for pieces with at least one size
                                // child; other pieces leave them unset.
                                if (nAllSizes > 0)
                                {
                                    drCVS[Resource.AllSizes] = nAllSizes;
                                    drCVS[Resource.OkSizes] = nOkSizes;
                                }

                                dtReportCVS.Rows.Add(drCVS);

                                nPiecesCollected++;

                                // The cast to string holds because GetSaveResult always returns a
                                // string. Only the exact SavedOk text counts as imported.
                                if ((string) drCVS[Resource.SavedStatus] == Resource.SavedOk)
                                {
                                    nImportedPiecesCollected++;
                                }
                                nAllSizesCollected += nAllSizes;
                                nOkSizesCollected += nOkSizes;
                            } // messages for pieces under model size

                            // Only the size's own counts go into the file totals. The message
                            // counts of pieces under the size, nErrorCount2 and nWarningCount2,
                            // are not added, whereas the counts of pieces directly under the file
                            // are added below.
                            nErrorCount += nCurrentSizeErrorCount;
                            nWarningCount += nCurrentSizeWarningCount;
                        } // messages for model size

                        //!---------------------------------------------------Project Import Errors

                        int nErrorCount3 = 0;
                        int nWarningCount3 = 0;
                        string sErrors2 = string.Empty;
                        string sWarnings2 = string.Empty;
                        // Graded errors directly under the file get a separate row with no model
                        // or piece text. The row is added only when at least one error or warning
                        // was found, and its counts also go into the totals.
                        sSelectExpr = "(ItemType = " + 
                            Convert.ToInt16(ReportNodesTypeDef.ntParametricGradedErrors) + 
                            ") and (ParentID = " + parentImportModelSizeID + " )";
                        Report.GetNestedMessages(reportTable, sSelectExpr, ref nErrorCount3, ref sErrors2, ref nWarningCount3, ref sWarnings2);
                        nErrorCount += nErrorCount3;
                        nWarningCount += nWarningCount3;

                        if (nErrorCount3 > 0 || nWarningCount3 > 0)
                        {
                            drCVS = dtReportCVS.NewRow();
                            drCVS[Resource.ErrorCount] = nErrorCount3;
                            drCVS[Resource.ErrorMessages] = sErrors2;
                            drCVS[Resource.WarningCount] = nWarningCount3;
                            drCVS[Resource.WarningMessages] = sWarnings2;

                            dtReportCVS.Rows.Add(drCVS);
                        }
                        //!------------------------------------------------------Pieces without model size
                        sSelectExpr = "(ItemType = " +
                            Convert.ToInt16(ReportNodesTypeDef.ntPiecePath) + 
                            ") and (ParentID = " + parentImportModelSizeID + " )";
                        DataRow[] arrProjectPiecesRows = 
                            reportTable.Select(sSelectExpr);
                        // Pieces directly under the file get no Model text, which sets them apart
                        // from pieces listed under a size.
                        foreach (DataRow drPiece in arrProjectPiecesRows)
                        {
                            int parentPieceID = (int) drPiece["ID"];
                            int nErrorCount4 = 0;
                            int nWarningCount4 = 0;
                            string sErrors = string.Empty;
                            string sWarnings = string.Empty;
                            sSelectExpr = "(ItemType = " +
                                Convert.ToInt16(ReportNodesTypeDef.ntParametricGradedErrors) + 
                                ") and (ParentID = " + parentPieceID + " )";
                            Report.GetNestedMessages(reportTable, sSelectExpr, ref nErrorCount4, ref sErrors, ref nWarningCount4, ref sWarnings);

                            sSelectExpr = "(ItemType = " +
                                Convert.ToInt16(ReportNodesTypeDef.ntPieceSize) + 
                                ") and (ParentID = " + parentPieceID + " )";
                            int nAllSizes = 0;
                            int nOkSizes = 0;
                            GetNestedSizes(
                                reportTable,
                                sSelectExpr,
                                ref nAllSizes,
                                ref nOkSizes);

                            drCVS = dtReportCVS.NewRow();
                            drCVS[Resource.Piece] = drPiece["message"].ToString();
                            drCVS[Resource.SavedStatus] = GetSaveResult(drPiece);
                            drCVS[Resource.ErrorCount] = nErrorCount4;
                            drCVS[Resource.ErrorMessages] = sErrors;
                            drCVS[Resource.WarningCount] = nWarningCount4;
                            drCVS[Resource.WarningMessages] = sWarnings;
                            if (nAllSizes > 0)
                            {
                                drCVS[Resource.AllSizes] = nAllSizes;
                                drCVS[Resource.OkSizes] = nOkSizes;
                            }

                            dtReportCVS.Rows.Add(drCVS);

                            nPiecesCollected++;

                            if ((string) drCVS[Resource.SavedStatus] == Resource.SavedOk)
                            {
                                nImportedPiecesCollected++;
                            }
                            nAllSizesCollected += nAllSizes;
                            nOkSizesCollected += nOkSizes;

                            nErrorCount += nErrorCount4;
                            nWarningCount += nWarningCount4;
                        }

                        //!--------------------------------Project, inside model selection
                        if (nPiecesCollected > 0 || nSizesCollected > 0 || nErrorCount > 0 || nWarningCount > 0)
                        {
                            // The totals row appears when the file had any size, piece, error or
                            // warning. Its Piece cell shows the piece count and its SavedStatus
                            // cell the count of pieces saved OK, each followed by the PiecesCount
                            // text: four pieces of which three saved OK give 4 and 3. Otherwise
                            // the project row is removed, leaving no row for the file.
                            drCVS = dtReportCVS.NewRow();
                            drCVS[Resource.Model] = Resource.Totals;
                            drCVS[Resource.Piece] = System.Convert.ToString(nPiecesCollected) + " " + Resource.PiecesCount;
                            drCVS[Resource.SavedStatus] = System.Convert.ToString(nImportedPiecesCollected) + " " + Resource.PiecesCount;
                            drCVS[Resource.ErrorCount] = nErrorCount;
                            drCVS[Resource.WarningCount] = nWarningCount;
                            if (nAllSizesCollected > 0)
                            {
                                drCVS[Resource.AllSizes] = nAllSizesCollected;
                                drCVS[Resource.OkSizes] = nOkSizesCollected;
                            }
                            dtReportCVS.Rows.Add(drCVS);
                            isModelReportAdded = true;
                        }
                        else
                        {
                            dtReportCVS.Rows.Remove(drReportProj);
                        }
                    }
                }
                // If no file of this tool row produced totals, the shared header is removed too.
                // Once any file has totals the header stays, even when project rows of other files
                // were removed.
                if ((isModelReportAdded == false) && (drMarkerModel != null))
                {
                    dtReportCVS.Rows.Remove(drMarkerModel);
                }
            }
            return dtReportCVS;
        }

        /// <summary>
        /// Reports imported rule tables. For each ntExportFileStatus child of any ntExportToolName
        /// row that has ntImportRuleTable children, it writes one row per rule table and then an
        /// optional row of problems recorded directly under the file. Files without rule-table
        /// children produce nothing.
        /// </summary>
        private static System.Data.DataTable GetImportReportTableForRuleTables(
            System.Data.DataTable reportTable) // report DataTable
        {
            string[] arrSelectedColumnNames = {Resource.ImportRuleTable, 
               Resource.RuleTable, 
               Resource.SavedStatus, 
               Resource.ErrorCount, 
               Resource.ErrorMessages, 
               Resource.WarningCount, 
               Resource.WarningMessages };
            DataTable dtReportCVS = 
                TableUtils.CreateDataTable("CVSReportRuleTables", arrSelectedColumnNames);
            dtReportCVS.Columns[arrSelectedColumnNames[3]].DefaultValue = null;
            dtReportCVS.Columns[arrSelectedColumnNames[3]].DataType = System.Type.GetType("System.Int32");
            dtReportCVS.Columns[arrSelectedColumnNames[5]].DefaultValue = null;
            dtReportCVS.Columns[arrSelectedColumnNames[5]].DataType = System.Type.GetType("System.Int32");

            // Every tool row is walked; unlike the export makers, there is no check on the tool
            // row's message.
            string sSelectExpr = "(ItemType = " + Convert.ToInt16(ReportNodesTypeDef.ntExportToolName) + ")";
            DataRow[] arrRowsSource = reportTable.Select(sSelectExpr);
            foreach (DataRow drRow in arrRowsSource)
            {
                int parentImportRuleTableID = (int) drRow["ID"];
                sSelectExpr = "(ItemType = " + 
                    Convert.ToInt16(ReportNodesTypeDef.ntExportFileStatus) + ") and (ParentID = " + parentImportRuleTableID + " )";
                DataRow[] arrRuleTableRows = 
                    reportTable.Select(sSelectExpr);
                string sDestination = System.Convert.ToString(drRow["Destination"]);
                foreach (DataRow drImport in arrRuleTableRows)
                {
                    int parentRuleTableID = (int) drImport["ID"];
                    // The file message, the DestStorage label and the destination together form
                    // the first cell of every rule-table row of this file, so that text repeats on
                    // each row.
                    string sImportFileName = System.Convert.ToString(drImport["message"]);
                    sSelectExpr = "(ItemType = " + 
                        Convert.ToInt16(ReportNodesTypeDef.ntImportRuleTable) + ") and (ParentID = " + parentRuleTableID + " )";
                    DataRow[] arrPiecePathsRows = 
                        reportTable.Select(sSelectExpr);
                    // report only the Imported ones
                    if (arrPiecePathsRows.GetLength(0) != 0)
                    {
                        foreach (DataRow drPiecePath in arrPiecePathsRows)
                        {
                            // Counters restart for each rule table, so its messages are numbered
                            // from 1).
                            int parentPIECEPATHID = (int) drPiecePath["ID"];
                            int nErrorCount2 = 0;
                            int nWarningCount2 = 0;
                            string sErrors = string.Empty;
                            string sWarnings = string.Empty;
                            sSelectExpr = "(ItemType = " +
                                Convert.ToInt16(ReportNodesTypeDef.ntParametricGradedErrors) + 
                                ") and (ParentID = " + parentPIECEPATHID + " )";
                            Report.GetNestedMessages(
                                reportTable, 
                                sSelectExpr, 
                                ref nErrorCount2, 
                                ref sErrors, 
                                ref nWarningCount2, 
                                ref sWarnings);

                            DataRow drCVS = dtReportCVS.NewRow();
                            drCVS[Resource.ImportRuleTable] = sImportFileName + "\n" + Resource.DestStorage + "\n" + sDestination;
                            drCVS[Resource.RuleTable] = drPiecePath["message"];
                            drCVS[Resource.SavedStatus] = GetSaveResult(drPiecePath);
                            drCVS[Resource.ErrorCount] = nErrorCount2;
                            drCVS[Resource.WarningCount] = nWarningCount2;
                            drCVS[Resource.ErrorMessages] = sErrors;
                            drCVS[Resource.WarningMessages] = sWarnings;

                            dtReportCVS.Rows.Add(drCVS);
                        }

                        //!------------------------------------------------------Project Import Errors

                        int nErrorCount3 = 0;
                        int nWarningCount3 = 0;
                        string sErrors2 = string.Empty;
                        string sWarnings2 = string.Empty;
                        sSelectExpr = "(ItemType = " +
                            Convert.ToInt16(ReportNodesTypeDef.ntParametricGradedErrors) + 
                            ") and (ParentID = " + parentRuleTableID + " )";
                        Report.GetNestedMessages(reportTable, sSelectExpr, ref nErrorCount3, ref sErrors2, ref nWarningCount3, ref sWarnings2);

                        // The file-level problem row sets all of its text cells to empty strings
                        // rather than leaving them unset, and it is added only when something was
                        // found.
                        if (nErrorCount3 > 0 || nWarningCount3 > 0)
                        {
                            DataRow drCVS = dtReportCVS.NewRow();
                            drCVS[Resource.ImportRuleTable] = string.Empty;
                            drCVS[Resource.RuleTable] = string.Empty;
                            drCVS[Resource.SavedStatus] = string.Empty;
                            drCVS[Resource.ErrorCount] = nErrorCount3;
                            drCVS[Resource.WarningCount] = nWarningCount3;
                            drCVS[Resource.ErrorMessages] = sErrors2;
                            drCVS[Resource.WarningMessages] = sWarnings2;

                            dtReportCVS.Rows.Add(drCVS);
                        }
                    }
                }
            }
            return dtReportCVS;
        }

        /// <summary>
        /// Same shape as the rule-table maker, keyed on ntMarkerFile children: one row per marker
        /// file, then an optional row for problems directly under the imported file. These are the
        /// files that GetImportReportTableForModels skips.
        /// </summary>
        private static System.Data.DataTable GetImportReportTableForMarkers(
            System.Data.DataTable reportTable) // report DataTable
        {
            string[] arrSelectedColumnNames = {Resource.ImportMarker, 
               Resource.Marker, 
               Resource.SavedStatus, 
               Resource.ErrorCount, 
               Resource.ErrorMessages, 
               Resource.WarningCount, 
               Resource.WarningMessages };
            DataTable dtReportCVS = 
                TableUtils.CreateDataTable("CVSReportMarkers", arrSelectedColumnNames);
            dtReportCVS.Columns[arrSelectedColumnNames[3]].DefaultValue = null;
            dtReportCVS.Columns[arrSelectedColumnNames[3]].DataType = System.Type.GetType("System.Int32");
            dtReportCVS.Columns[arrSelectedColumnNames[5]].DefaultValue = null;
            dtReportCVS.Columns[arrSelectedColumnNames[5]].DataType = System.Type.GetType("System.Int32");

            string sSelectExpr = "(ItemType = " + Convert.ToInt16(ReportNodesTypeDef.ntExportToolName) + ")";
            DataRow[] arrRowsSource = reportTable.Select(sSelectExpr);
            foreach (DataRow drRow in arrRowsSource)
            {
                int parentImportMarkerFileID = (int) drRow["ID"];
                sSelectExpr = "(ItemType = " +
                    Convert.ToInt16(ReportNodesTypeDef.ntExportFileStatus) + 
                    ") and (ParentID = " + parentImportMarkerFileID + " )";
                DataRow[] arrRuleTableRows = 
                    reportTable.Select(sSelectExpr);
                string sDestination = System.Convert.ToString(drRow["Destination"]);
                foreach (DataRow drImport in arrRuleTableRows)
                {
                    // Despite its name, this variable holds the ID of the ntExportFileStatus row,
                    // which is the parent of the marker files.
                    int parentRuleTableID = (int) drImport["ID"];
                    string sImportFileName = System.Convert.ToString(drImport["message"]);
                    sSelectExpr = "(ItemType = " +
                        Convert.ToInt16(ReportNodesTypeDef.ntMarkerFile) + 
                        ") and (ParentID = " + parentRuleTableID + " )";
                    DataRow[] arrMarkerFileRows = 
                        reportTable.Select(sSelectExpr);
                    // report only the Imported ones
                    if (arrMarkerFileRows.GetLength(0) != 0)
                    {
                        foreach (DataRow drMarkerFile in arrMarkerFileRows)
                        {
                            int parentMarkerFileID = (int) drMarkerFile["ID"];
                            int nErrorCount2 = 0;
                            int nWarningCount2 = 0;
                            string sErrors = string.Empty;
                            string sWarnings = string.Empty;
                            sSelectExpr = "(ItemType = " +
                                Convert.ToInt16(ReportNodesTypeDef.ntParametricGradedErrors) + 
                                ") and (ParentID = " + parentMarkerFileID + " )";
                            Report.GetNestedMessages(
                                reportTable, 
                                sSelectExpr, 
                                ref nErrorCount2, 
                                ref sErrors, 
                                ref nWarningCount2, 
                                ref sWarnings);

                            DataRow drCVS = dtReportCVS.NewRow();
                            // As in the rule-table maker, the file text with label and destination
                            // repeats on every marker row of this file.
                            drCVS[Resource.ImportMarker] = sImportFileName + "\n" + Resource.DestStorage + "\n" + sDestination;
                            drCVS[Resource.Marker] = drMarkerFile["message"];
                            drCVS[Resource.SavedStatus] = GetSaveResult(drMarkerFile);
                            drCVS[Resource.ErrorCount] = nErrorCount2;
                            drCVS[Resource.WarningCount] = nWarningCount2;
                            drCVS[Resource.ErrorMessages] = sErrors;
                            drCVS[Resource.WarningMessages] = sWarnings;

                            dtReportCVS.Rows.Add(drCVS);
                        }

                        //!------------------------------------------------------Project Import Errors

                        int nErrorCount3 = 0;
                        int nWarningCount3 = 0;
                        string sErrors2 = string.Empty;
                        string sWarnings2 = string.Empty;
                        sSelectExpr = "(ItemType = " + 
                            Convert.ToInt16(ReportNodesTypeDef.ntParametricGradedErrors) + 
                            ") and (ParentID = " + parentRuleTableID + " )";
                        // Graded errors directly under the file, rather than under one of its
                        // markers, form the trailing row.
                        Report.GetNestedMessages(reportTable, sSelectExpr, ref nErrorCount3, ref sErrors2, ref nWarningCount3, ref sWarnings2);

                        if (nErrorCount3 > 0 || nWarningCount3 > 0)
                        {
                            DataRow drCVS = dtReportCVS.NewRow();
                            drCVS[Resource.ImportMarker] = string.Empty;
                            drCVS[Resource.Marker] = string.Empty;
                            drCVS[Resource.SavedStatus] = string.Empty;
                            drCVS[Resource.ErrorCount] = nErrorCount3;
                            drCVS[Resource.WarningCount] = nWarningCount3;
                            drCVS[Resource.ErrorMessages] = sErrors2;
                            drCVS[Resource.WarningMessages] = sWarnings2;

                            dtReportCVS.Rows.Add(drCVS);
                        }
                    }
                }
            }
            return dtReportCVS;
        }

        /// <summary>
        /// Appends one numbered line per selected row to sErrors or sWarnings and raises the
        /// matching counter. A row counts once, however large its errors value. It goes to errors
        /// when errors &gt; 0, otherwise to warnings when warnings &gt; 0, and rows with neither
        /// are ignored. The counters and texts are ref parameters, so callers can run several
        /// selections into one running list.
        /// </summary>
        private static void GetNestedMessages(
            System.Data.DataTable dtSource, // report DataTable
            string sSelectExpr, // where to find row
            ref int nErrorCount,
            ref string sErrors,
            ref int nWarningCount,
            ref string sWarnings)
        {
            DataRow[] arrRows = 
                dtSource.Select(sSelectExpr);
            foreach (DataRow drNot in arrRows)
            {
                if (Convert.ToInt16(drNot["errors"]) > 0)
                {
                    nErrorCount++;
                    // A newline goes only between entries, so the text never starts with one.
                    // Starting from 0 and empty, rows with messages a and b give 1) a, newline, 2)
                    // b and a count of 2; a later call on the same variables adds a newline and 3)
                    // c.
                    if (sErrors != string.Empty)
                    {
                        sErrors = sErrors + "\n";
                    }
                    sErrors = sErrors + nErrorCount + ") " + drNot["message"];
                }
                else if (Convert.ToInt16(drNot["warnings"]) > 0)
                {
                    nWarningCount++;
                    if (sWarnings != string.Empty)
                    {
                        sWarnings = sWarnings + "\n";
                    }
                    sWarnings = sWarnings + nWarningCount + ") " + drNot["message"];
                }
            }
        }

        /// <summary>
        /// Counts the selected rows and how many of them have Status equal to fpsOKStatus. The OK
        /// count is added to the incoming value, so callers must pass nOkSizesCount as 0: three
        /// size rows, two of them OK, give 3 and 2.
        /// </summary>
        private static void GetNestedSizes(
            System.Data.DataTable dtSource, // report DataTable
            string sSelectExpr, // where to find row
            ref int nAllSizesCount,
            ref int nOkSizesCount)
        {
            DataRow[] arrRows = 
                dtSource.Select(sSelectExpr);
            // Assigned, not added: any incoming total is overwritten.
            nAllSizesCount = arrRows.GetLength(0);
            foreach (DataRow drNot in arrRows)
            {
                // Status goes through Convert.ToInt16, so it must be numeric and fit a short.
                if (Convert.ToInt16(drNot["Status"]) == (short) FileProcessingStatusDef.fpsOKStatus)
                {
                    nOkSizesCount++;
                }
            }
        }

        /// <summary>
        /// Maps the Saved cell to display text. TRUE in any casing becomes SavedOk and FALSE
        /// becomes NotSaved. Any other text is returned as is, including the empty string that
        /// Convert.ToString gives for DBNull. A Boolean cell converts to True or False and so
        /// matches.
        /// </summary>
        private static string GetSaveResult(
            System.Data.DataRow drReport) // report DataRow
        {
            string sSaveStatus = System.Convert.ToString(drReport["Saved"]);
            if (String.Compare(sSaveStatus, "TRUE", true) == 0)
            {
                sSaveStatus = Resource.SavedOk;
            }
            else if (String.Compare(sSaveStatus, "FALSE", true) == 0)
            {
                sSaveStatus = Resource.NotSaved;
            }

            return sSaveStatus;
        }
    }
} 
