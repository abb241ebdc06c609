/*
 * Checks that legacy USB packets keep their addresses and refuse messages they can't parse, that
 * the PIC24F and DSPIC33F loaders keep escaped framing bytes as data, that the STM32 Get reply
 * gives the version and command list, and that hex text converts to bytes. A fake port feeds fixed
 * reply bytes to the device code.
 */
using System;
using System.Collections.Generic;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Common.Extensions.System;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.USB;
using Xunit;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Tests
{
    public class ProtocolTests
    {
        /// <summary>A port that hands out the given reply bytes and drops what is written.</summary>
        private sealed class ReplyPort : IReadWrite
        {
            private readonly Queue<byte> _reply;

            internal ReplyPort(params byte[] reply)
            {
                _reply = new Queue<byte>(reply);
            }

            /// <summary>
            /// The buffer is replaced, not filled in place, and bytesRead ends at the count
            /// actually copied, so asking for 16 bytes from a 6-byte reply gives bytesRead 6 with
            /// ten trailing zeros.
            /// </summary>
            public void Read(ref byte[] buffer, int bytesToRead, ref int bytesRead)
            {
                buffer = new byte[bytesToRead];
                for (bytesRead = 0; bytesRead < bytesToRead && _reply.Count > 0; bytesRead++)
                {
                    buffer[bytesRead] = _reply.Dequeue();
                }
            }

            /// <summary>
            /// Written bytes are dropped, so these tests check only how replies are parsed.
            /// </summary>
            public void Write(byte[] buffer, int offset, int count)
            {
            }
        }

        [Fact]
        public void MessagesKeepTheirAddressesAndRefuseWhatTheyCannotHold()
        {
            LegacyUSBPacket packet;

            // A bay-used advertisement with no extra data, from the rack at 0x11 to the PC at 0x01.
            Assert.True(LegacyUSBPacket.TryParse(new byte[] { 0x61, 0x00, 0x02, 0x01, 0x01, 0x11 }, out packet));
            Assert.Equal(0x01, packet.DestinationAddress);
            Assert.Equal(0x11, packet.SourceAddress);
            // A defined message that no class is parsed into is refused rather than thrown.
            Assert.False(LegacyUSBPacket.TryParse(new byte[] { 0x05, 0x00, 0x00, 0x00, 0x50, 0x01 }, out packet));

            var advertisement = new HardwareRichEventAdvertisement();
            // Notes throws on null instead of storing it.
            Assert.ThrowsAny<Exception>(() => advertisement.Notes = null);
            advertisement.Notes = "Limit switch";
            Assert.Equal("Limit switch", advertisement.Notes);
        }

        [Fact]
        public void EscapedFramingBytesInALoaderReplyAreKeptAsData()
        {
            // The payload is the end byte 0x04, escaped, followed by the checksum 0xFC.
            byte[] reply = { 0x55, 0x55, 0x05, 0x04, 0xFC, 0x04 };
            byte[] data;

            // Each loader gets its own port, because reading empties the port's queue.
            PIC24F.Device.GetPacket(new ReplyPort(reply), out data, 16);
            Assert.Equal(new byte[] { 0x04, 0xFC }, data);

            DSPIC33F.Device.GetPacket(new ReplyPort(reply), out data, 16);
            Assert.Equal(new byte[] { 0x04, 0xFC }, data);
        }

        [Fact]
        public void Stm32GetHandsBackTheBootloaderVersionAndCommands()
        {
            byte version;
            STM32.Bootloader.Commands[] commands;

            // After the first 0x79 ACK, 0x02 is one less than the number of bytes that follow, so
            // three follow: version 0x31 and command codes 0x00 and 0x21. A closing 0x79 ACK ends
            // the reply.
            STM32.Device.Get(new ReplyPort(0x79, 0x02, 0x31, 0x00, 0x21, 0x79), out version, out commands);

            Assert.Equal(0x31, version);
            Assert.Equal(new[] { STM32.Bootloader.Commands.Get, STM32.Bootloader.Commands.Go }, commands);
        }

        [Fact]
        public void HexTextWithNonHexCharactersIsRefused()
        {
            // Text of odd length is read as if it had a leading zero, so "ABC" becomes 0x0A, 0xBC.
            Assert.Equal(new byte[] { 0x0A, 0xBC }, "ABC".HexStringToBytes());
            Assert.Throws<FormatException>(() => "12ZZ".HexStringToBytes());
        }
    }
}
