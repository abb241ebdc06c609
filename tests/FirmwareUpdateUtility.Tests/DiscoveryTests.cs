/*
 * Checks hardware discovery over StandIn ports. It covers how the firmware folder sets a unit's
 * software state and how unit, rack and bay-card strings become USBNodes and their device trees.
 * It also checks that power and open-port state pass from a rack to its cards. Finally, ports
 * removed from StandIn are dropped at the next discovery, and ports are left closed when the
 * search fails.
 */
using System;
using System.Linq;
using Xunit;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Tests
{
    public class DiscoveryTests
    {
        [Fact]
        public void CustomFirmwareFolderGivesTheSoftwareState()
        {
            using (var standIn = new StandIn())
            {
                // The first assert below checks that the Reprogrammer looks for firmware in
                // StandIn.Folder, where this file is written.
                standIn.Write("163065_01_03_020104.hex");
                // The version matches the one this file name carries, so the state comes out
                // InDate.
                var device = new Device { SerialNumber = "27000001", DeviceType = Server.DeviceType.KDCProcessorVersion2, SoftwareVersion = new Version(2, 1, 0, 4) };

                device.SetSoftwareVersionState(standIn.Reprogrammer.FirmwarePathInUse());

                Assert.Equal(standIn.Folder, standIn.Reprogrammer.FirmwarePathInUse());
                Assert.Equal(Server.SoftwareState.InDate, device.SoftwareState);
            }
        }

        [Fact]
        public void DiscoverHardwareFindsUnitsRacksAndBaysAndDropsUnpluggedPorts()
        {
            string single = "27000001 0x50 27000001 KDC101 2.1.4 2 1 stm32 Motor Controller";
            string flashDisableFirst = "85000001 0x50 85000001 TSC001 1.0.3 1 1 srec Solenoid Controller";
            // The rack string shares its port serial with usedBay, which is what puts the card
            // under the rack.
            string rack = "70000001 0x11 70000001 BSC103 3.2.1 1 2 - Rack";
            string usedBay = "70000001 0x22 90000002 BSC1CARD 4.0.2 1 1 srec Rack";
            using (var standIn = new StandIn(single, flashDisableFirst, rack, usedBay))
            {
                // Only the KDC101 unit gets a matching file, so the TSC001 unit and the card stay
                // Unknown.
                standIn.Write("163065_01_03_020104.hex");

                standIn.Discover();

                var nodes = standIn.Reprogrammer.USBNodes;
                // Node order follows the order the port strings were given to StandIn.
                Assert.Equal(new[] { "27000001", "85000001", "70000001" }, Enumerable.Range(0, nodes.Count).Select(i => nodes[i].SerialNumber));
                Device unit = nodes[0].RootDevices[0];
                Assert.Equal("27000001", unit.SerialNumber);
                Assert.Equal("KDC101", unit.ShortDescription);
                Assert.Equal(new Version(2, 1, 0, 4), unit.SoftwareVersion);
                Assert.Equal(2, unit.HardwareVersion);
                Assert.Equal(Server.SoftwareState.InDate, unit.SoftwareState);
                Assert.Equal("TSC001", nodes[1].RootDevices[0].ShortDescription);
                Assert.Equal(Server.SoftwareState.Unknown, nodes[1].RootDevices[0].SoftwareState);
                Device rackDevice = nodes[2].RootDevices[0];
                Assert.Equal("BSC103", rackDevice.ShortDescription);
                // The card's string carries port serial 70000001, so it becomes the rack's one
                // child rather than a fourth node.
                Device card = Assert.Single(rackDevice.ChildDevices.Cast<Device>());
                Assert.Equal("90000002", card.SerialNumber);
                Assert.Equal(0x22, card.MessageDestinationID);
                Assert.Equal(Server.SoftwareState.Unknown, card.SoftwareState);
                Assert.False(nodes[0].IncompleteRXMessageRead);

                // The power state and the open port reach the rack's cards; "Rack" is a short description.
                standIn.Reprogrammer.DiscoverPowerOnState();
                Assert.True(card.PowerIsOn);
                standIn.Reprogrammer.OpenComms(ref rackDevice);
                Assert.True(card.CommunicationsOpen);
                standIn.Reprogrammer.CloseComms(rackDevice);
                Assert.False(card.CommunicationsOpen);

                // flashDisableFirst is left out, so the next Discover drops its port while the
                // other two keep their order.
                standIn.Units(single, rack, usedBay);
                standIn.Discover();

                Assert.Equal(new[] { "27000001", "70000001" }, Enumerable.Range(0, nodes.Count).Select(i => nodes[i].SerialNumber));
            }
        }

        [Fact]
        public void FailedDiscoveryClosesThePortsItOpened()
        {
            // No query is known for serial prefix 11, so the search fails at the second port.
            using (var standIn = new StandIn("27000003 0x50 27000003 KDC101 2.1.4 2 1 stm32 Motor Controller", "11000001 0x50 11000001 XYZ001 1.0.0 1 1 - Unknown Unit"))
            {
                standIn.Discover();

                var nodes = standIn.Reprogrammer.USBNodes;
                // Both ports stay listed although the search stopped at the second.
                Assert.Equal(2, nodes.Count);
                Assert.False(nodes[0].CommunicationsOpen);
                Assert.False(nodes[1].CommunicationsOpen);
            }
        }
    }
}
