/*
 * Flashes the older unit kinds and a rack card. An S-record image goes to a DSP unit, an Intel HEX
 * image to a legacy PIC unit as memory messages, and an MCS image to an FPGA card in a rack bay. A
 * hand-added PIC24F unit is flashed only after a power cycle. Each test compares what StandIn
 * recorded for a serial number with the file; the last also follows the PropertyChanged prompts
 * and shows that a search refused during flashing does not run later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Thorlabs.MotionControl.FirmwareUpdateUtility.IntelHex;
using Thorlabs.MotionControl.FirmwareUpdateUtility.PIC24F;
using Xunit;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Tests
{
    public class LegacyFlashTests
    {
        [Fact]
        public void DspUnitReceivesTheSRecordStream()
        {
            // Written unchanged into the .s file, so the expected stream is just these lines
            // joined.
            string[] image =
            {
                "S00F000068656C6C6F202020202000003C",
                "S11F00007C0802A6900100049421FFF07C6C1B787C8C23783C6000003863000026",
                "S111003848656C6C6F20776F726C642E0A0042",
                "S9030000FC"
            };
            using (var standIn = new StandIn("81000001 0x50 81000001 TPZ001 1.0.0 1 1 srec Piezo Driver"))
            {
                standIn.Write("161580_01_01_010001.s", image);
                standIn.Discover();
                Device unit = standIn.Reprogrammer.USBNodes[0].RootDevices[0];
                Assert.Equal(Server.DeviceType.TPZProcessorVersion1, unit.DeviceType);

                Assert.Null(standIn.Flash(unit));

                // The recorded text has no separators, so each record goes out whole and in file
                // order.
                Assert.Equal(string.Concat(image), standIn.RecordedText("81000001"));
            }
        }

        [Fact]
        public void LegacyPicUnitIsWrittenThroughMemoryMessages()
        {
            // The record at 0x0040 comes after 0x0100, so the expected order below is file order,
            // not address order.
            string[] image =
            {
                StandIn.HexLine(0x0000, 0, 0xEF, 0x01),
                StandIn.HexLine(0x0100, 0, 1, 2, 3, 4, 5, 6, 7, 8),
                StandIn.HexLine(0x3D00, 0, 9, 9),
                StandIn.HexLine(0x0040, 0, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18, 0x19, 0x1A, 0x1B, 0x1C, 0x1D, 0x1E, 0x1F),
                StandIn.HexLine(0x0000, 1)
            };
            using (var standIn = new StandIn("83000001 0x50 83000001 TDC001 1.0.0 1 1 apt DC Servo Driver"))
            {
                string path = standIn.Write("161625_01_01_010001.hex", image);
                standIn.Discover();
                Device unit = standIn.Reprogrammer.USBNodes[0].RootDevices[0];
                Assert.Equal(Server.DeviceType.TDCProcessor, unit.DeviceType);

                Assert.Null(standIn.Flash(unit));

                // Traced: the records at 0x0000 and 0x3D00 are excluded, leaving the two at 0x0100
                // and 0x0040.
                var written = RecordCollection.ReadIntelHexFile(path).Where(r => r.RecordType == RecordType.DataRecord && r.Address != 0 && r.Address < 0x3D00).ToList();
                string[] recorded = standIn.Recorded("83000001");
                Assert.Equal(written.Count, recorded.Length);
                for (int i = 0; i < written.Count; i++)
                {
                    // Each entry starts with the halved address, 0x0100 giving "0080" and 0x0040
                    // giving "0020", then the data; StartsWith allows anything after.
                    Assert.StartsWith((written[i].Address / 2).ToString("X4") + " " + StandIn.Hex(written[i].Data), recorded[i]);
                }
            }
        }

        [Fact]
        public void FpgaCardInARackBayReceivesTheImage()
        {
            // Both strings share port 77000001, so the card becomes child 0 of the rack.
            using (var standIn = new StandIn("77000001 0x11 77000001 TDI001 1.0.0 1 1 - Rack", "77000001 0x21 78000001 TDITRIG 1.0.0 1 1 fpga Rack"))
            {
                string path = standIn.Write("162303_02_02_010000.mcs", ":020000040000FA", ":0400000011223344EE", ":00000001FF");
                standIn.Discover();
                Device card = standIn.Reprogrammer.USBNodes[0].RootDevices[0].ChildDevices[0];
                Assert.Equal(Server.DeviceType.TDITriggerProcessor, card.DeviceType);

                Assert.Null(standIn.Flash(card));

                // The card receives the MCS file's text exactly as written, record marks and
                // checksums included.
                Assert.Equal(File.ReadAllText(path), standIn.RecordedText("78000001"));
            }
        }

        [Fact]
        public void UnitAddedByHandIsFlashedAfterThePowerCycle()
        {
            string port = "67000009 0x50 67000009 TBD001 1.0.0 1 1 pic Brushless Controller";
            using (var standIn = new StandIn(port))
            {
                string path = standIn.Write("162468_01_02_010001.hex", StandIn.HexLine(0x0000, 0, 1, 2, 3, 4), StandIn.HexLine(0x0000, 1));
                var prompts = new List<string>();
                Exception busyStart = null;
                // Answers the prompts as an operator would: on power-off it removes the port from
                // StandIn, and on power-on it puts the port back.
                standIn.Reprogrammer.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "TargetDeviceNeedsToBePoweredOff" && standIn.Reprogrammer.TargetDeviceNeedsToBePoweredOff)
                    {
                        prompts.Add("off");
                        // The worker is busy flashing, so a search cannot start now.
                        busyStart = busyStart ?? Xunit.Record.Exception(() => standIn.Reprogrammer.StartHardwareDiscovery());
                        standIn.Units();
                    }
                    // Logged so that a search begun by the refused start would show up in prompts.
                    if (e.PropertyName == "DeviceSearchInProgress")
                    {
                        prompts.Add("search");
                    }
                    if (e.PropertyName == "TargetDeviceNeedsToBePoweredOn" && standIn.Reprogrammer.TargetDeviceNeedsToBePoweredOn)
                    {
                        prompts.Add("on");
                        standIn.Units(port);
                    }
                };
                // The serial-and-description overload runs before the unit is added under node 0
                // with destination 0x50.
                standIn.Reprogrammer.AddDeviceManually("67000009", "Brushless Controller");
                standIn.Reprogrammer.AddDeviceManually(standIn.Reprogrammer.USBNodes[0], "67000009", 1, 0x50, true);

                Device unit = standIn.Reprogrammer.USBNodes[0].RootDevices[0];

                Assert.Null(standIn.Flash(unit));

                // No "search" entry, so the refused start never raised DeviceSearchInProgress.
                Assert.Equal(new[] { "off", "on" }, prompts);
                Assert.IsType<InvalidOperationException>(busyStart);
                // The written rows match the PIC24F rows built from the file, so flashing went
                // ahead after the port came back.
                Assert.Equal(FlashTests.Blocks(PIC24FJ64GA104.CreateRowData(FlashTests.DataRecords(path)), "X6"), standIn.Recorded("67000009"));

                // The refused search does not run along with the next flash.
                Assert.Null(standIn.Flash(unit));
                // The second run prompts off and on again and still shows no search.
                Assert.Equal(new[] { "off", "on", "off", "on" }, prompts);
            }
        }
    }
}
