/*
 * Flashes single units found by discovery and compares what StandIn recorded for each serial
 * number with blocks built from the same firmware file. The STM32 unit expects one block per data
 * record, and the PIC24F and dsPIC33F units expect one block per padded row. Flash returns null on
 * success and the exception otherwise. The last two tests use that to check that a missing file
 * writes nothing and that a loader with no reply leaves the port closed.
 */
using System.IO;
using System.Linq;
using Thorlabs.MotionControl.FirmwareUpdateUtility.DSPIC33F;
using Thorlabs.MotionControl.FirmwareUpdateUtility.IntelHex;
using Thorlabs.MotionControl.FirmwareUpdateUtility.PIC24F;
using Xunit;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Tests
{
    public class FlashTests
    {
        /// <summary>
        /// Starts with a type-4 record and ends with a type-1 end-of-file record. The record at
        /// 0x00FC crosses the 0x100 byte boundary, so the row tests get two rows, and the PIC tests
        /// drop the first line with Skip(1).
        /// </summary>
        private static readonly string[] HexImage =
        {
            StandIn.HexLine(0x0000, 4, 0x08, 0x00),
            StandIn.HexLine(0x0000, 0, 0x00, 0x50, 0x00, 0x20, 0x55, 0x04, 0x05, 0x08, 0x11, 0x12, 0x13, 0x14, 0x21, 0x22, 0x23, 0x24),
            StandIn.HexLine(0x0010, 0, 0xA1, 0xA2, 0xA3, 0xA4, 0xA5, 0xA6, 0xA7, 0xA8),
            StandIn.HexLine(0x00FC, 0, 0xB1, 0xB2, 0xB3, 0xB4, 0xB5, 0xB6, 0xB7, 0xB8),
            StandIn.HexLine(0x0000, 1)
        };

        /// <summary>
        /// Parses with the product's own readers, so expected blocks come from the written file
        /// rather than from fixed bytes.
        /// </summary>
        internal static DataRecordCollection DataRecords(string path)
        {
            RecordCollection records = RecordCollection.ReadIntelHexFile(path);
            return DataRecordCollection.Create(ref records);
        }

        internal static string[] Blocks(DataRecordCollection records, string addressFormat)
        {
            // One "address data" string per block, with the address in the given hex format, as
            // StandIn.Recorded returns them.
            return records.Select(r => r.Address.ToString(addressFormat) + " " + StandIn.Hex(r.Data)).ToArray();
        }

        [Fact]
        public void Stm32UnitReachedByTheCbusPulseIsWrittenRecordForRecord()
        {
            using (var standIn = new StandIn("27000002 0x50 27000002 KDC101 2.1.4 2 1 stm32 Motor Controller"))
            {
                string image = standIn.Write("163065_01_03_020105.hex", HexImage);
                standIn.Discover();
                Device unit = standIn.Reprogrammer.USBNodes[0].RootDevices[0];
                Assert.Equal(Server.DeviceType.KDCProcessorVersion2, unit.DeviceType);

                // Null means Flash raised no exception.
                Assert.Null(standIn.Flash(unit));

                // One recorded block for each data record, in order, with its 8-digit address.
                Assert.Equal(Blocks(DataRecords(image), "X8"), standIn.Recorded("27000002"));
                // The run also sets the Reprogrammer's flag that the target was reprogrammed.
                Assert.True(standIn.Reprogrammer.TargetDeviceHasBeenReprogrammed);
            }
        }

        [Fact]
        public void Pic24fUnitIsWrittenRowForRow()
        {
            using (var standIn = new StandIn("67000001 0x50 67000001 TBD001 1.0.0 1 1 pic Brushless Controller"))
            {
                string image = standIn.Write("162468_01_02_010001.hex", HexImage.Skip(1).ToArray());
                standIn.Discover();

                Assert.Null(standIn.Flash(standIn.Reprogrammer.USBNodes[0].RootDevices[0]));

                // The expected rows come from the same CreateRowData the Pic24 row test checks,
                // with 6-digit row addresses.
                Assert.Equal(Blocks(PIC24FJ64GA104.CreateRowData(DataRecords(image)), "X6"), standIn.Recorded("67000001"));
            }
        }

        [Fact]
        public void Dspic33fUnitIsWrittenRowForRow()
        {
            using (var standIn = new StandIn("37000001 0x50 37000001 MFF101 1.0.0 1 1 pic Filter Flipper"))
            {
                string image = standIn.Write("169557_01_02_010001.hex", HexImage.Skip(1).ToArray());
                standIn.Discover();

                Assert.Null(standIn.Flash(standIn.Reprogrammer.USBNodes[0].RootDevices[0]));

                Assert.Equal(Blocks(DSPIC33FJ32MC304.CreateRowData(DataRecords(image)), "X6"), standIn.Recorded("37000001"));
            }
        }

        [Fact]
        public void MissingFirmwareFileIsReportedAndNothingIsWritten()
        {
            using (var standIn = new StandIn("27000002 0x50 27000002 KDC101 2.1.4 2 1 stm32 Motor Controller"))
            {
                // No firmware file is written before flashing.
                standIn.Discover();

                var error = standIn.Flash(standIn.Reprogrammer.USBNodes[0].RootDevices[0]);

                Assert.IsType<FileNotFoundException>(error);
                // Both flags stay false and nothing is recorded, so the missing file stops the run
                // before any write.
                Assert.False(standIn.Reprogrammer.Reprogramming);
                Assert.False(standIn.Reprogrammer.TargetDeviceHasBeenReprogrammed);
                Assert.Empty(standIn.Recorded("27000002"));
            }
        }

        [Fact]
        public void LoaderThatDoesNotAnswerFailsTheRunAndClosesThePort()
        {
            // The unit behind this port takes APT messages only, so the PIC24F erase gets no reply.
            using (var standIn = new StandIn("67000002 0x50 67000002 TBD001 1.0.0 1 1 apt Brushless Controller"))
            {
                standIn.Write("162468_01_02_010001.hex", HexImage.Skip(1).ToArray());
                standIn.Discover();

                Assert.NotNull(standIn.Flash(standIn.Reprogrammer.USBNodes[0].RootDevices[0]));

                // Flash returned an exception, yet the port is closed and the run is no longer
                // marked as reprogramming.
                Assert.False(standIn.Reprogrammer.USBNodes[0].CommunicationsOpen);
                Assert.False(standIn.Reprogrammer.Reprogramming);
            }
        }
    }
}
