/*
 * Numbers the node types of a conversion's result tree, along with the log item types, statuses,
 * save states and export operations built on them. It also turns an item type and a status into a
 * picture index or a display name. ItemTypes reuses the node numbers, so a log item's type is also
 * its node type.
 */
using System;

namespace Talnonex.AccuMarkUtils
{
    // node types of a conversion's result tree, as the report reads them
    public enum ReportNodesTypeDef : short
    {
        /// <summary>
        /// These are numbered 0 to 8 in declaration order, and GetImageIndex counts all nine.
        /// </summary>
        ntExportToolName,
        ntExportFileStatus,
        ntParametricGradedErrors,
        ntImportRuleTable,
        ntPiecePath,
        ntModelSizesSelection,
        ntMarkerFile,
        ntPieceSize,
        ntRuleTableDestination
    }

    // log item types, each the number of the report node it becomes
    public enum ItemTypes : short
    {
        ItemTypes_Conversion = ReportNodesTypeDef.ntExportToolName,
        ItemTypes_ImportResult = ReportNodesTypeDef.ntExportFileStatus,
        ItemTypes_ConversionError = ReportNodesTypeDef.ntParametricGradedErrors,
        ItemTypes_ConversionInfo = ReportNodesTypeDef.ntImportRuleTable,
        ItemTypes_PieceInfo = ReportNodesTypeDef.ntPiecePath,
        ItemTypes_CandidateInfo = ReportNodesTypeDef.ntModelSizesSelection,
        ItemTypes_MarkerInfo = ReportNodesTypeDef.ntMarkerFile
    }

    public enum Status : short
    {
        /// <summary>
        /// The statuses rank OK, warning and error as 0, 1 and 2.
        /// </summary>
        Status_OK = 0,
        Status_Warning,
        Status_Error
    }

    public enum FileProcessingStatusDef : short
    {
        fpsOKStatus = Status.Status_OK
    }

    // 0: an item that saves nothing
    public enum FileSavedType : short
    {
        FileSaveType_Saved = 1,
        FileSaveType_NotSaved = 2
    }

    public enum ExportOperationTypes : short
    {
        operations_aamaExport,
        operations_rulesExport,
        operations_astmExport,
        operations_igesExport,
        operations_dxfStyle,
        operations_rulesImport
    }

    public class AMUtils
    {
        private const string ItemTypesPrefix = "ItemTypes_";

        // one picture a node type, then one for warning and one for error
        public static int GetImageIndex(ItemTypes itemType, Status status)
        {
            // Nine node types give 0 to 8 for the item types, 9 for a warning and 10 for an error.
            // Status wins over item type, so an error on a PieceInfo item (4) still gives 10.
            int nodeTypesCount = Enum.GetValues(typeof(ReportNodesTypeDef)).Length;
            if (status == Status.Status_Error)
                return nodeTypesCount + 1;
            if (status == Status.Status_Warning)
                return nodeTypesCount;
            return (int)itemType;
        }

        public static string GetItemTypeName(short itemType)
        {
            // A number outside ItemTypes comes back as digits, so 8 gives "8"; a defined number
            // loses the prefix, so 3 gives "ConversionInfo".
            if (!Enum.IsDefined(typeof(ItemTypes), itemType))
                return Convert.ToString(itemType);
            return ((ItemTypes)itemType).ToString().Substring(ItemTypesPrefix.Length);
        }
    }
}
