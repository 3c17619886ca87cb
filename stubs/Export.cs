// Stand-in for AccuMark's conversion interfaces: the export.
// It writes a storage area's item to the destination folder with the format's extension.
using System.Collections.Generic;
using System.IO;
using Talnonex.AccuMarkUtils;
using Talnonex.Utils;

namespace Talnonex.ConversionInterfaces
{
    public class Export
    {
        // AAMA, ASTM (a piece for each BLOCK) and rules
        public void ExportPCW(short exportType, string storageArea, string styleRule, string destination,
                              string fileName, string notchTable, LogReport report, List<string> listOfExportedFiles)
        {
            if (exportType == (short)ExportOperationTypes.operations_rulesExport)
                Write(storageArea, styleRule, destination, Path.ChangeExtension(fileName, ".rul"), report, listOfExportedFiles, null);
            else
                Write(storageArea, styleRule, destination, Path.ChangeExtension(fileName, ".dxf"), report, listOfExportedFiles, LogItem.Type.Piece);
        }

        public void ExportIGES(string storageArea, string styleRule, string destination,
                               string fileName, LogReport report, List<string> listOfExportedFiles)
        {
            Write(storageArea, styleRule, destination, Path.ChangeExtension(fileName, ".igs"), report, listOfExportedFiles, null);
        }

        public void ExportDXFOut(DXFExportType exportType, string storageArea, string styleRule, string destination,
                                 string fileName, LogReport report, List<string> listOfExportedFiles)
        {
            Write(storageArea, styleRule, destination, Path.ChangeExtension(fileName, ".dxf"), report, listOfExportedFiles, null);
        }

        private static void Write(string storageArea, string styleRule, string destination, string fileName,
                                  LogReport report, List<string> listOfExportedFiles, LogItem.Type? stored)
        {
            string target = Path.Combine(destination, fileName);
            if (Storage.Copy(report, fileName, Path.Combine(storageArea, styleRule), target, stored))
                listOfExportedFiles.Add(target);
        }
    }
}
