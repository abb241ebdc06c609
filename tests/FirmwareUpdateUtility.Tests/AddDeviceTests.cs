/*
 * Tests devices added by hand, the add-device dialog's rules for serial numbers, bays and hardware
 * revisions, and the /add command-line switch. Each test builds its ports and units from the
 * strings given to StandIn and checks the Reprogrammer's USBNodes tree. The first test also shows
 * that the next discovery rebuilds the tree and drops hand-added entries.
 */
using System;
using System.Linq;
using Xunit;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Tests
{
    public class AddDeviceTests
    {
        [Fact]
        public void UnitsAddedByHandTakeTheirFlagsAndGoAtTheNextDiscovery()
        {
            // The rack string is the only port, so after discovery node 0 holds the rack as its
            // one root device.
            using (var standIn = new StandIn("70000001 0x11 70000001 BSC103 3.2.1 1 3 - Rack"))
            {
                standIn.Discover();
                USBNode node = standIn.Reprogrammer.USBNodes[0];
                Device rack = node.RootDevices[0];

                // Added to the node, the unit is appended after the rack, which is why it is read
                // back as RootDevices[1].
                standIn.Reprogrammer.AddDeviceManually(node, "70000002", 2, 0x50, true);
                // Added to a device rather than a node, so the card goes among the rack's
                // children; the destination argument works out to 0x21 + 2 - 1 = 0x22, the value
                // asserted below.
                standIn.Reprogrammer.AddDeviceManually(rack, "90000003", 3, 0x21 + 2 - 1, true);

                Device unit = node.RootDevices[1];
                Assert.True(unit.AddedManually);
                Assert.Equal(0x50, unit.MessageDestinationID);
                // No type is passed to AddDeviceManually; both asserted types are derived from the
                // arguments it was given.
                Assert.Equal(Server.DeviceType.BSCProcessorVersion2, unit.DeviceType);
                Device card = Assert.Single(rack.ChildDevices.Cast<Device>());
                Assert.Same(rack, card.ParentDevice);
                Assert.Equal(0x22, card.MessageDestinationID);
                Assert.Equal(Server.DeviceType.BSC202ChildCardProcessorVersion2, card.DeviceType);
                Assert.True(card.Programmable);

                // Rediscovery keeps the discovered rack object itself (Assert.Same) but drops both
                // entries that were added by hand.
                standIn.Discover();

                Assert.Same(rack, Assert.Single(node.RootDevices.Cast<Device>()));
                Assert.Empty(rack.ChildDevices);
            }
        }

        [Fact]
        public void AddDeviceDialogRulesForSerialNumbersBaysAndHardwareVersions()
        {
            // A card serial in a 70 rack gets bays 1 to 3, while a 27 port gets none.
            Assert.Equal(new[] { 1, 2, 3 }, Server.ValidBayNumbers("70000001", "90000003"));
            Assert.Empty(Server.ValidBayNumbers("27000001", "90000003"));
            Assert.Equal(new[] { 1, 2, 3 }, Server.ValidHardwareRevisions("41000001"));
            Assert.Empty(Server.ValidHardwareRevisions("11000001"));
            // Eight digits pass; seven digits or hex letters fail.
            Assert.True(Server.StringIsValidSerialNumber("83000001"));
            Assert.False(Server.StringIsValidSerialNumber("8300001"));
            Assert.False(Server.StringIsValidSerialNumber("83ABCDEF"));
        }

        [Fact]
        public void AddSwitchesPutEachUnitUnderItsPort()
        {
            using (var standIn = new StandIn("83000001 0x50 83000001 TDC001 1.0.0 1 1 apt DC Servo Driver", "27000001 0x50 27000001 KDC101 2.1.4 2 1 stm32 Motor Controller"))
            {
                USBNodeCollection nodes = standIn.Reprogrammer.USBNodes;

                // Traced: "83:" matches the port by prefix, and "27000001:" matches it by full
                // serial. "83000004-2" adds hardware version 2, and "27000005" with no version
                // gets 1. "27-3" adds 27000000 with version 3. No new ports appear.
                mdlMain.AddDevicesManually("FirmwareUpdateUtility.exe /add 83:83000004-2 /add 27000001:27000005 /add 27:27-3", nodes);

                Assert.Equal(new[] { "83000001", "27000001" }, Enumerable.Range(0, nodes.Count).Select(i => nodes[i].SerialNumber));
                Assert.Equal(new[] { "83000004-2" }, nodes[0].RootDevices.Cast<Device>().Select(d => d.SerialNumber + "-" + d.HardwareVersion));
                Assert.Equal(new[] { "27000005-1", "27000000-3" }, nodes[1].RootDevices.Cast<Device>().Select(d => d.SerialNumber + "-" + d.HardwareVersion));
                Assert.True(nodes[1].RootDevices[1].AddedManually);
            }
        }

        [Fact]
        public void SwitchIsLookedForOnTheProgramsCommandLine()
        {
            string absent = "/no-such-switch";
            // Taken from the test host's real arguments, so this checks that CommandLineSwitchSet
            // reads the process command line.
            string present = Environment.GetCommandLineArgs().First(a => a.Length > 0 && !a.Contains(" "));

            Assert.False(mdlMain.CommandLineSwitchSet(ref absent));
            Assert.True(mdlMain.CommandLineSwitchSet(ref present));
        }
    }
}
