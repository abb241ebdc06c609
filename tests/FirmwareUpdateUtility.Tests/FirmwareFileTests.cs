/*
 * Checks how firmware files are parsed and compared. On the parsing side: Intel HEX checksum
 * errors, S-record line errors, PIC24F row padding and splitting, and MCS record text. On the
 * comparison side: Server matches a device against the firmware files in a folder and gives
 * InDate, Older, Newer or Unknown. Each folder test writes one file name into StandIn.Folder and
 * varies only the device's version or the file name.
 */
using System;
using System.IO;
using System.Linq;
using Thorlabs.MotionControl.FirmwareUpdateUtility.IntelHex;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Motorola;
using Thorlabs.MotionControl.FirmwareUpdateUtility.PIC24F;
using Xunit;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Tests
{
    public class FirmwareFileTests
    {
        [Fact]
        public void IntelHexLineWithBadChecksumIsRefused()
        {
            using (var standIn = new StandIn())
            {
                // HexLine gives a line with a correct checksum; the bad copy replaces its last two
                // hex digits, the checksum byte, with 00.
                string good = StandIn.HexLine(0x0010, 0, 1, 2, 3);
                string bad = good.Substring(0, good.Length - 2) + "00";
                // The good line comes first, so the error comes from the second line.
                string path = standIn.Write("bad.hex", good, bad);

                var error = Assert.Throws<FileFormatException>(() => RecordCollection.ReadIntelHexFile(path));
                Assert.Contains("checksum", error.Message);
            }
        }

        [Theory]
        [InlineData("S1 not a record")]
        [InlineData("")]
        public void InvalidSRecordLineIsNamedByItsNumber(string line)
        {
            using (var standIn = new StandIn())
            {
                // The first line is a valid header, so both a malformed and an empty second line
                // must be reported by their 1-based number.
                string path = standIn.Write("bad.s", "S00600004844521B", line);

                var error = Assert.Throws<FormatException>(() => SRecordCollection.Create(path));
                Assert.Contains("line 2", error.Message);
            }
        }

        [Fact]
        public void Pic24RowsArePaddedAndSplitAtTheRowBoundary()
        {
            // 8 bytes at byte address 0xFC straddle the rows that start at 0x000 and 0x100.
            var records = new DataRecordCollection { new IntelHex.DataRecord(0xFC) { Data = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 } } };

            var rows = PIC24FJ64GA104.CreateRowData(records);

            // Row addresses are half the byte addresses: byte 0x000 gives 0x00 and byte 0x100
            // gives 0x80.
            Assert.Equal(new[] { 0x00, 0x80 }, rows.Select(r => r.Address));
            // Bytes the file does not write are padded in the pattern FF FF FF 00.
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0x00 }, rows[0].Data.Take(4));
            // Skip(0xFC) leaves exactly the 4 bytes 1 to 4, so row 0 is 0x100 bytes long and holds
            // only the first half of the record.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, rows[0].Data.Skip(0xFC));
            // The other half starts row 1 at its offset 0, followed by padding.
            Assert.Equal(new byte[] { 5, 6, 7, 8, 0xFF, 0xFF, 0xFF, 0x00 }, rows[1].Data.Take(8));
        }

        [Theory]
        [InlineData(2, 1, 4, Server.SoftwareState.InDate)]
        [InlineData(2, 1, 3, Server.SoftwareState.Older)]
        [InlineData(2, 2, 0, Server.SoftwareState.Newer)]
        public void SoftwareStateComparesTheDeviceWithTheFirmwareFileName(int major, int minor, int revision, Server.SoftwareState expected)
        {
            using (var standIn = new StandIn())
            {
                standIn.Write("163065_01_03_020104.hex");
                var device = new Device { SerialNumber = "27000001", DeviceType = Server.DeviceType.KDCProcessorVersion2, SoftwareVersion = new Version(major, minor, 0, revision) };

                Assert.Equal(expected, Server.SoftwareVersionState(standIn.Folder, device));
            }
        }

        [Fact]
        public void McsRecordTextCarriesItsTypeAndChecksum()
        {
            var record = new SilexMCS.Record(0x0010, SilexMCS.RecordType.DataRecord) { Data = new byte[] { 1, 2, 3 } };

            // Checksum trace: 0x03 + 0x00 + 0x10 + 0x00 + 0x01 + 0x02 + 0x03 = 0x19, and 0x100 -
            // 0x19 = 0xE7.
            Assert.Equal(":03001000010203E7", record.RecordString());
        }

        [Fact]
        public void DeviceWithNoSoftwareVersionIsOlderThanItsFirmwareFile()
        {
            using (var standIn = new StandIn())
            {
                standIn.Write("163065_01_03_020104.hex");
                // A matching file exists, so a null version counts as Older rather than Unknown.
                var device = new Device { SerialNumber = "27000001", DeviceType = Server.DeviceType.KDCProcessorVersion2, SoftwareVersion = null };

                Assert.Equal(Server.SoftwareState.Older, Server.SoftwareVersionState(standIn.Folder, device));
            }
        }

        [Theory]
        [InlineData("163065_01_03_020104.hex", "27000001", 2, 2, 1, 4)]
        [InlineData("161580_01_01_010001.s", "81000001", 1, 1, 0, 1)]
        public void InDateCheckReadsTheVersionFieldOfHexAndSFiles(string file, string serial, int hardwareVersion, int major, int minor, int revision)
        {
            using (var standIn = new StandIn())
            {
                standIn.Write(file);
                var device = new Device { SerialNumber = serial, HardwareVersion = hardwareVersion, SoftwareVersion = new Version(major, minor, 0, revision) };
                // No DeviceType is given here; SetFlagsBasedOnSerialNumber sets it from the
                // serial, for both a .hex and a .s file.
                device.SetFlagsBasedOnSerialNumber();

                Assert.True(Server.SoftwareVersionInDate(standIn.Folder, ref device));
            }
        }

        [Fact]
        public void SoftwareStateIsUnknownWhenNoFirmwareFileMatches()
        {
            using (var standIn = new StandIn())
            {
                // The name differs from the matching file only in the middle field, so no file
                // matches and the state stays Unknown despite the equal version.
                standIn.Write("163065_01_02_020104.hex");
                var device = new Device { SerialNumber = "27000001", DeviceType = Server.DeviceType.KDCProcessorVersion2, SoftwareVersion = new Version(2, 1, 0, 4) };

                device.SetSoftwareVersionState(standIn.Folder);

                Assert.Equal(Server.SoftwareState.Unknown, device.SoftwareState);
            }
        }
    }
}
