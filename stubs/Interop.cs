// Stand-in for AccuMark's conversion interfaces: the types that the worker marshals and the cancel request.
// A real AccuMark installation replaces everything in stubs/.
using System;
using System.Runtime.InteropServices;

namespace Talnonex.ConversionInterfaces.DataTypes
{
    [StructLayout(LayoutKind.Sequential)]
    public struct ConvertItem
    {
        public string filename;
        public string destination;
        public string notchTable;
        public short importType;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ConvertFileList
    {
        public int size;
        public IntPtr convertItems;
    }
}

namespace Talnonex.ConversionInterfaces
{
    public delegate void DcuCallback(string fileName, int fileIndex);

    public enum DXFExportType : short
    {
        Piece,
        Marker
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct _NET_LogItem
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

    // a conversion's log as an engine hands it back: itemCount _NET_LogItems in unmanaged memory
    [StructLayout(LayoutKind.Sequential)]
    public struct _NET_LogReport
    {
        public IntPtr logItems;
        public int itemCount;
    }

    public class DataInterface
    {
        private static volatile bool cancelPending;

        // asks the conversion under way to stop before its next file
        public static void DoCancel()
        {
            cancelPending = true;
        }

        internal static bool CancelPending
        {
            get { return cancelPending; }
        }

        internal static void StartConversion()
        {
            cancelPending = false;
        }
    }
}
