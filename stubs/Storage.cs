// Stand-in for AccuMark's conversion interfaces: its storage, kept as plain files.
// A storage area is the folder of its path, an item in it is a file named as the item, without extension.
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Talnonex.AccuMarkUtils;
using Talnonex.ConversionUtility.ErrorHandling;
using Talnonex.Utils;

namespace Talnonex.ConversionInterfaces
{
    internal static class Storage
    {
        // logs the file: saved, with what it holds under it, when the source was copied to the target;
        // else not saved, with an error that names the missing source
        internal static bool Copy(LogReport report, string fileMessage, string source, string target, LogItem.Type? stored)
        {
            LogItem file = report.OpenItem(fileMessage, LogItem.Type.File);
            bool found = File.Exists(source);
            if (found)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(target)));
                File.Copy(source, target, true);
                file.Saved = FileSavedType.FileSaveType_Saved;
                if (stored.HasValue)
                {
                    string[] names = stored == LogItem.Type.Piece ? BlockNames(target) : new string[] { Path.GetFileName(target) };
                    foreach (string name in names)
                    {
                        report.OpenItem(name, stored.Value).Saved = FileSavedType.FileSaveType_Saved;
                        report.CloseItem();
                    }
                }
            }
            else
            {
                file.Saved = FileSavedType.FileSaveType_NotSaved;
                report.Error("Not found: " + source);
            }
            report.CloseItem();
            return found;
        }

        // the name of each BLOCK section of a DXF file: group code 2 after "0 BLOCK"
        private static string[] BlockNames(string path)
        {
            List<string> names = new List<string>();
            string[] lines = File.ReadAllLines(path);
            bool inBlock = false;
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                string code = lines[i].Trim();
                string value = lines[i + 1].Trim();
                if (code == "0")
                {
                    inBlock = value == "BLOCK";
                }
                else if (inBlock && code == "2")
                {
                    names.Add(value);
                    inBlock = false;
                }
            }
            return names.ToArray();
        }

        // the log in unmanaged memory, as an engine hands it back
        internal static _NET_LogReport ToNative(LogReport report)
        {
            report.Refresh();
            _NETLogReport log = new _NETLogReport(report);
            int size = Marshal.SizeOf(typeof(_NET_LogItem));
            _NET_LogReport native;
            native.itemCount = log.itemCount;
            native.logItems = Marshal.AllocHGlobal(size * log.itemCount);
            for (int j = 0; j < log.itemCount; j++)
            {
                _NET_LogItem item;
                item.Message = log.logItems[j].Message;
                item.ItemType = log.logItems[j].ItemType;
                item.Errors = log.logItems[j].Errors;
                item.Warnings = log.logItems[j].Warnings;
                item.ID = log.logItems[j].ID;
                item.ParentID = log.logItems[j].ParentID;
                item.Saved = log.logItems[j].Saved;
                item.Status = log.logItems[j].Status;
                Marshal.StructureToPtr(item, native.logItems + j * size, false);
            }
            return native;
        }
    }
}
