/*
 * Tests shared helpers. These are the log tree's error counting and its flattening into
 * _NETLogReport, the split of an SQL-quoted storage-area path, and AMUtils' images and names for
 * item types.
 */
using System.Linq;
using Talnonex.AccuMarkUtils;
using Talnonex.ConversionUtility.ErrorHandling;
using Talnonex.Utils;
using Xunit;

namespace Talnonex.WorkerLibrary.Tests
{
    public class UtilsTests
    {
        // log: file a (warning, piece p (error)), file b (info)
        private static LogReport Log()
        {
            LogReport report = new LogReport("log");
            report.OpenItem("a", LogItem.Type.File);
            report.Warning("w");
            report.OpenItem("p", LogItem.Type.Piece);
            report.Error("e");
            report.CloseItem();
            report.CloseItem();
            report.OpenItem("b", LogItem.Type.File);
            report.Info("i");
            report.CloseItem();
            return report;
        }

        [Fact]
        public void RefreshCountsErrorsAndWarningsUpTheTree()
        {
            // The tree: file a holds warning w and piece p, p holds error e, and file b holds info
            // i.
            LogReport report = Log();

            ((LogItem)report).Refresh();
            ((LogItem)report).Refresh();

            // Refresh runs twice, yet the counts are still 1 and 1. A second Refresh must not add
            // to totals already counted. Info message i counts as neither an error nor a warning.
            Assert.Equal((1, 1), (report.Errors, report.Warnings));
            Assert.Equal((1, 1), (report.Items[0].Errors, report.Items[0].Warnings));
            Assert.Equal((1, 0), (report.Items[0].Items[1].Errors, report.Items[0].Items[1].Warnings));
            Assert.Equal((0, 0), (report.Items[1].Errors, report.Items[1].Warnings));
        }

        [Fact]
        public void NetLogReportNumbersTheRootMinusOneThenDepthFirst()
        {
            LogReport report = Log();
            ((LogItem)report).Refresh();

            // Every message is its own item, so the three files and pieces plus four messages and
            // the root make 7. The root gets ID -1, and the rest are numbered from 0 depth-first.
            // Top-level items a and b have parent -1. Item a is Error even though its own message
            // is only a warning, because its piece holds an error.
            _NETLogReport log = new _NETLogReport(report);

            Assert.Equal(7, log.itemCount);
            Assert.Equal(new[] { "log", "a", "w", "p", "e", "b", "i" }, log.logItems.Select(item => item.Message));
            Assert.Equal(new[] { -1, 0, 1, 2, 3, 4, 5 }, log.logItems.Select(item => item.ID));
            Assert.Equal(new[] { -1, -1, 0, 0, 2, -1, 4 }, log.logItems.Select(item => item.ParentID));
            Status[] expected = { Status.Status_Error, Status.Status_Error, Status.Status_Warning, Status.Status_Error,
                                  Status.Status_Error, Status.Status_OK, Status.Status_OK };
            Assert.Equal(expected.Select(status => (short)status), log.logItems.Select(item => item.Status));
        }

        [Theory]
        [InlineData(@"C:\AccuMark\DATA70", @"C:\AccuMark", "DATA70")]
        [InlineData("/srv/accumark/O''Neil", "/srv/accumark", "O'Neil")]
        [InlineData("DATA70", "", "DATA70")]
        public void StorageAreaPathSplitsIntoDeviceAndName(string sqlPath, string sd, string sa)
        {
            // ConvertSQLPath halves doubled quotes, turning O''Neil into O'Neil. The split is then
            // at the last '\' or '/'. With no separator, as in "DATA70", LastIndexOfAny gives -1,
            // so SD is empty and Substring(0) keeps the whole name.
            StorageArea storageArea = StorageAreas.SplitStorageArea(Conversion.ConvertSQLPath(sqlPath));

            Assert.Equal((sd, sa), (storageArea.SD, storageArea.SA));
        }

        [Fact]
        public void ImagesAndNamesOfItemTypes()
        {
            int[] okImages = System.Enum.GetValues<ItemTypes>().Select(type => AMUtils.GetImageIndex(type, Status.Status_OK)).ToArray();
            int warning = AMUtils.GetImageIndex(ItemTypes.ItemTypes_PieceInfo, Status.Status_Warning);
            int error = AMUtils.GetImageIndex(ItemTypes.ItemTypes_PieceInfo, Status.Status_Error);

            // The distinct count equals all OK images plus 2. That means every item type has its
            // own OK image, and PieceInfo's warning and error images differ from those and from
            // each other.
            Assert.Equal(okImages.Length + 2, okImages.Append(warning).Append(error).Distinct().Count());
            Assert.Equal(error, AMUtils.GetImageIndex(ItemTypes.ItemTypes_MarkerInfo, Status.Status_Error));
            Assert.Equal("MarkerInfo", AMUtils.GetItemTypeName((short)ItemTypes.ItemTypes_MarkerInfo));
            // A number that matches no item type comes back as its digits.
            Assert.Equal("99", AMUtils.GetItemTypeName(99));
        }
    }
}
