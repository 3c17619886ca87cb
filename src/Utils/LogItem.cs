/*
 * Builds a conversion log as a tree of items, each with a message, a type, error and warning
 * counts and a save state. LogReport is the root and keeps a stack of open items. OpenItem adds an
 * item under the top one and pushes it, CloseItem pops it, and Info, Warning and Error add message
 * leaves under whatever item is on top. Refresh then sums the counts up the tree.
 */
using System.Collections.Generic;
using Talnonex.AccuMarkUtils;

namespace Talnonex.Utils
{
    // a node of a conversion log
    public class LogItem
    {
        /// <summary>
        /// Each value is the matching ItemTypes number, so 5 is not used.
        /// </summary>
        public enum Type : short
        {
            Conversion = ItemTypes.ItemTypes_Conversion,
            File = ItemTypes.ItemTypes_ImportResult,
            Message = ItemTypes.ItemTypes_ConversionError,
            RuleTable = ItemTypes.ItemTypes_ConversionInfo,
            Piece = ItemTypes.ItemTypes_PieceInfo,
            Marker = ItemTypes.ItemTypes_MarkerInfo
        }

        public string Message;
        public Type ItemType;
        public int Errors;
        public int Warnings;
        public FileSavedType Saved;
        public List<LogItem> Items = new List<LogItem>();

        public LogItem(string message, Type itemType)
        {
            Message = message;
            ItemType = itemType;
        }

        // an item with items below it counts the errors and warnings of all of them
        public void Refresh()
        {
            // A leaf keeps its own counts, while an item with children has its counts replaced by
            // their sums; a file holding one error and two warnings gets 1 and 2.
            if (Items.Count == 0)
                return;
            Errors = 0;
            Warnings = 0;
            foreach (LogItem item in Items)
            {
                item.Refresh();
                Errors += item.Errors;
                Warnings += item.Warnings;
            }
        }
    }

    // the root of a conversion log; items are added under the one open
    public class LogReport : LogItem
    {
        private Stack<LogItem> openItems = new Stack<LogItem>();

        public LogReport(string name)
            : base(name, Type.Conversion)
        {
            // The root is the bottom of the stack, so items added before any OpenItem go directly
            // under it.
            openItems.Push(this);
        }

        public LogItem OpenItem(string message, Type type)
        {
            LogItem item = AddItem(message, type, 0, 0);
            openItems.Push(item);
            return item;
        }

        public void CloseItem()
        {
            // The root is never popped, so an extra CloseItem does nothing.
            if (openItems.Count > 1)
                openItems.Pop();
        }

        public void Info(string message)
        {
            AddItem(message, Type.Message, 0, 0);
        }

        public void Warning(string message)
        {
            AddItem(message, Type.Message, 0, 1);
        }

        public void Error(string message)
        {
            AddItem(message, Type.Message, 1, 0);
        }

        private LogItem AddItem(string message, Type type, int errors, int warnings)
        {
            LogItem item = new LogItem(message, type);
            item.Errors = errors;
            item.Warnings = warnings;
            openItems.Peek().Items.Add(item);
            return item;
        }
    }
}
