// Stand-in for AccuMark's conversion interfaces: the importers.
// Each stores its files in a storage-area folder under their names without extension and logs what it stored.
using System.IO;
using System.Runtime.InteropServices;
using Talnonex.ConversionInterfaces.DataTypes;
using Talnonex.Utils;

namespace Talnonex.ConversionInterfaces
{
    public abstract class ImportPluginBase
    {
        public abstract string Filter { get; }

        public abstract _NET_LogReport ImportOfType(ConvertFileList fileList, DcuCallback callback);
    }

    // ASTM files: a piece for each BLOCK of the DXF
    public class ImportASTM : ImportPluginBase
    {
        public override string Filter
        {
            get { return "ASTM (*.dxf)|*.dxf"; }
        }

        public override _NET_LogReport ImportOfType(ConvertFileList fileList, DcuCallback callback)
        {
            DataInterface.StartConversion();
            LogReport report = new LogReport(Filter.Split('|')[0]);
            int size = Marshal.SizeOf(typeof(ConvertItem));
            for (int i = 0; i < fileList.size && !DataInterface.CancelPending; i++)
            {
                ConvertItem item = Marshal.PtrToStructure<ConvertItem>(fileList.convertItems + i * size);
                callback(Path.GetFileName(item.filename), i);
                Storage.Copy(report, item.filename, item.filename,
                             Path.Combine(item.destination, Path.GetFileNameWithoutExtension(item.filename)),
                             LogItem.Type.Piece);
            }
            return Storage.ToNative(report);
        }
    }

    public abstract class ImportMarkerBase
    {
        public abstract string Filter { get; }

        public abstract _NET_LogReport ImportMarkerFile(string fileName, int importType, string fileDirectory, string SD, string SA);
    }

    public class ImportMarkerWrapper : ImportMarkerBase
    {
        public override string Filter
        {
            get { return "Markers (*.mrk)|*.mrk"; }
        }

        // fileDirectory comes with a trailing '\'
        public override _NET_LogReport ImportMarkerFile(string fileName, int importType, string fileDirectory, string SD, string SA)
        {
            LogReport report = new LogReport(Filter.Split('|')[0]);
            string source = Path.Combine(fileDirectory.TrimEnd('\\'), fileName);
            Storage.Copy(report, source, source,
                         Path.Combine(SD, SA, Path.GetFileNameWithoutExtension(fileName)),
                         LogItem.Type.Marker);
            return Storage.ToNative(report);
        }
    }

    public class ImportRuleBase
    {
        public string Filter
        {
            get { return "Rule tables (*.rul)|*.rul"; }
        }

        public void ImportRulePCW(string destination, string fileDirectory, string fileName, LogReport report)
        {
            string source = Path.Combine(fileDirectory, fileName);
            Storage.Copy(report, source, source,
                         Path.Combine(destination, Path.GetFileNameWithoutExtension(fileName)),
                         LogItem.Type.RuleTable);
        }
    }
}
