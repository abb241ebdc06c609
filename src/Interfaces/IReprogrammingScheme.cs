// Encapsulates the implementation of reprogramming for a range of microcontrollers.

using Thorlabs.MotionControl.FirmwareUpdateUtility.Interfaces;
using Thorlabs.MotionControl.FirmwareUpdateUtility.IntelHex;

// Sub namespace of FirmwareUpdateUtility
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Interfaces
{
    // Restricts access to internal (program) classes, variables, and methods...
    internal interface IReprogrammingScheme
    {
        /// <summary>
        /// Callers are expected to load the program before any write, since the write steps read
        /// the loaded data.
        /// </summary>
        void LoadProgram();
        DataRecordCollection CreateRowData(DataRecordCollection dataRecords);
        void EraseProgramMemory(IReadWrite communicationPort);
        void Reset(IWrite communicationPort);
        void VerifyOK(IReadWrite communicationPort);
        /// <summary>
        /// The callback receives progress while program data is sent through the given port.
        /// </summary>
        void WriteProgramMemory(IReadWrite communicationPort, DataRecordCollection rowRecords, Reprogrammer.WriteProgress callback);
    }
}
