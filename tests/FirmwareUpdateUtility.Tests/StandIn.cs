using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// The stand-in driver reads its units from one environment variable, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Tests
{
    /// <summary>
    /// A temporary folder holding the stand-in driver's device file, the firmware files and what
    /// the stand-in units record, with a Reprogrammer reading its firmware from that folder.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        internal readonly string Folder = Path.Combine(Path.GetTempPath(), "fwu-" + Guid.NewGuid().ToString("N"));
        internal readonly Reprogrammer Reprogrammer = new Reprogrammer();

        internal StandIn(params string[] units)
        {
            Directory.CreateDirectory(Folder);
            Units(units);
            Environment.SetEnvironmentVariable("FTD2XX_STUB_DEVICES", Path.Combine(Folder, "devices.txt"));
            Reprogrammer.CustomFirmwarePath = Folder;
            Reprogrammer.UseCustomFirmwareLocation = true;
        }

        /// <summary>Rewrites the device file: what is not listed is unplugged.</summary>
        internal void Units(params string[] units)
        {
            File.WriteAllLines(Path.Combine(Folder, "devices.txt"), units);
        }

        internal string Write(string name, params string[] lines)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        internal string[] Recorded(string unitSerial)
        {
            string path = Path.Combine(Folder, unitSerial + ".flash");
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        internal string RecordedText(string unitSerial)
        {
            return File.ReadAllText(Path.Combine(Folder, unitSerial + ".flash"));
        }

        internal static string Hex(IEnumerable<byte> bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        /// <summary>An Intel HEX line with its checksum.</summary>
        internal static string HexLine(int address, int type, params byte[] data)
        {
            byte[] line = new byte[] { (byte)data.Length, (byte)(address >> 8), (byte)address, (byte)type }.Concat(data).ToArray();
            return ":" + Hex(line) + ((byte)(0x100 - line.Sum(b => b))).ToString("X2");
        }

        /// <summary>Runs discovery as the Discover Hardware button does and waits for its end.</summary>
        internal void Discover()
        {
            var done = new ManualResetEventSlim();
            System.ComponentModel.PropertyChangedEventHandler handler = (s, e) =>
            {
                if (e.PropertyName == "DeviceSearchInProgress" && !Reprogrammer.DeviceSearchInProgress) { done.Set(); }
            };
            Reprogrammer.PropertyChanged += handler;
            Reprogrammer.StartHardwareDiscovery();
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "discovery did not end");
            Reprogrammer.PropertyChanged -= handler;
            // The worker reports the end of the search just before it is free again.
            Thread.Sleep(300);
        }

        /// <summary>Flashes the device as the Flash Firmware button does; returns the error raised, if any.</summary>
        internal Exception Flash(Device device)
        {
            Exception error = null;
            var done = new ManualResetEventSlim();
            Reprogrammer.ProgrammingCompleteHandler complete = (s, e) => done.Set();
            Reprogrammer.ProgrammingErrorHandler failed = (s, e) => { error = e.Exception; done.Set(); };
            Reprogrammer.ProgrammingComplete += complete;
            Reprogrammer.ProgrammingError += failed;
            Reprogrammer.DeviceToProgram = device;
            Reprogrammer.StartReprogrammingDevice();
            Assert.True(done.Wait(TimeSpan.FromSeconds(120)), "programming did not end");
            Reprogrammer.ProgrammingComplete -= complete;
            Reprogrammer.ProgrammingError -= failed;
            Thread.Sleep(300);
            return error;
        }

        public void Dispose()
        {
            Reprogrammer.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
