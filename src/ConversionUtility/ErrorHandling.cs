/*
 * Flattens a LogReport tree into an array of plain structs linked by ID and ParentID, walking the
 * tree depth first. Each struct copies the item's message, type, counts and save state, and
 * derives a status from the counts.
 */
using System.Collections.Generic;
using Talnonex.AccuMarkUtils;
using Talnonex.Utils;

namespace Talnonex.ConversionUtility.ErrorHandling
{
    public struct _NETLogItem
    {
        public string Message;
        public short ItemType;
        public int Errors;
        public int Warnings;
        public int ID;
        public int ParentID;
        public short Saved;
        public short Status;
    }

    // a conversion log as a list: its root first with ID and ParentID -1, then every item depth first, numbered from 0
    public class _NETLogReport
    {
        public _NETLogItem[] logItems;
        public int itemCount;

        public _NETLogReport(LogReport report)
        {
            List<_NETLogItem> items = new List<_NETLogItem>();
            AddItem(items, report, -1, -1);
            logItems = items.ToArray();
            itemCount = logItems.Length;
        }

        private static void AddItem(List<_NETLogItem> items, LogItem item, int id, int parentID)
        {
            _NETLogItem logItem;
            logItem.Message = item.Message;
            logItem.ItemType = (short)item.ItemType;
            // Counts are copied as they stand and Refresh is not called here, so a parent's totals
            // are current only if it was refreshed beforehand.
            logItem.Errors = item.Errors;
            logItem.Warnings = item.Warnings;
            logItem.ID = id;
            logItem.ParentID = parentID;
            logItem.Saved = (short)item.Saved;
            // Errors outrank warnings: 2 errors and 5 warnings give Status_Error, and only zero of
            // both gives Status_OK.
            if (item.Errors > 0)
                logItem.Status = (short)Status.Status_Error;
            else if (item.Warnings > 0)
                logItem.Status = (short)Status.Status_Warning;
            else
                logItem.Status = (short)Status.Status_OK;
            items.Add(logItem);
            // A child's ID is its list position less one. A root with children A, which holds A1,
            // and B gives A the ID 0, A1 1 and B 2, with parent IDs -1, 0 and -1.
            foreach (LogItem child in item.Items)
            {
                // the root is -1, so the first item below it is numbered 0
                AddItem(items, child, items.Count - 1, id);
            }
        }
    }
}
