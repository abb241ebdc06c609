using System.Linq;
using Xunit;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Tests
{
    public class AddDeviceTests
    {
        [Fact]
        public void UnitsAddedByHandTakeTheirFlagsAndGoAtTheNextDiscovery()
        {
            using (var standIn = new StandIn("70000001 0x11 70000001 BSC103 3.2.1 1 3 - Rack"))
            {
                standIn.Discover();
                USBNode node = standIn.Reprogrammer.USBNodes[0];
                Device rack = node.RootDevices[0];

                standIn.Reprogrammer.AddDeviceManually(node, "70000002", 2, 0x50, true);
                standIn.Reprogrammer.AddDeviceManually(rack, "90000003", 3, 0x21 + 2 - 1, true);

                Device unit = node.RootDevices[1];
                Assert.True(unit.AddedManually);
                Assert.Equal(0x50, unit.MessageDestinationID);
                Assert.Equal(Server.DeviceType.BSCProcessorVersion2, unit.DeviceType);
                Device card = Assert.Single(rack.ChildDevices.Cast<Device>());
                Assert.Same(rack, card.ParentDevice);
                Assert.Equal(0x22, card.MessageDestinationID);
                Assert.Equal(Server.DeviceType.BSC202ChildCardProcessorVersion2, card.DeviceType);
                Assert.True(card.Programmable);

                standIn.Discover();

                Assert.Same(rack, Assert.Single(node.RootDevices.Cast<Device>()));
                Assert.Empty(rack.ChildDevices);
            }
        }

        [Fact]
        public void AddDeviceDialogRulesForSerialNumbersBaysAndHardwareVersions()
        {
            Assert.Equal(new[] { 1, 2, 3 }, Server.ValidBayNumbers("70000001", "90000003"));
            Assert.Empty(Server.ValidBayNumbers("27000001", "90000003"));
            Assert.Equal(new[] { 1, 2, 3 }, Server.ValidHardwareRevisions("41000001"));
            Assert.Empty(Server.ValidHardwareRevisions("11000001"));
            Assert.True(Server.StringIsValidSerialNumber("83000001"));
            Assert.False(Server.StringIsValidSerialNumber("8300001"));
            Assert.False(Server.StringIsValidSerialNumber("83ABCDEF"));
        }
    }
}
