using System;
using System.Text;
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    /// <summary>
    /// Represents an event advertisement about a hardware unit.
    /// </summary>
    [Serializable]
    public class HardwareRichEventAdvertisement : DeviceMessage
    {
        #region Constants
        private const int NotesIndex = 4;

        private const int NotesByteCount = 64;
        private const int CodeIndex = 2;

        #endregion

        #region Private Fields
        
        private UInt16 _code;
        #endregion

        #region Public Fields
        /// <summary>
        /// Gets or sets a description of the event being advertised.
        /// </summary>
        public string Notes
        {
            get { return _notes; }
            set
            {
                if (value == null) 
                { 
                    throw new Exception("Notes cannot be null."); 
                }
                _notes = value;
            }
        }

        private string _notes = String.Empty; 
        
        /// <summary>
        /// Initialises a new instance of the <see cref="HardwareRichEventAdvertisement"/> class.
        /// </summary>
        public HardwareRichEventAdvertisement(string serialNumber)
        {

        }

        /// <summary>
        /// Initialises a new instance of the <see cref="HardwareRichEventAdvertisement"/> class.
        /// </summary>
        public HardwareRichEventAdvertisement()
        {
            
        }

        /// <summary>
        /// Reads the code at offset 2 and 64 bytes of UTF-8 notes at offset 4, with trailing nulls
        /// trimmed. The data must hold at least 68 bytes.
        /// </summary>
        internal HardwareRichEventAdvertisement(byte[] message)
        {
            UTF8Encoding uTF8Encoding = new UTF8Encoding();

            _code = BitConverter.ToUInt16(message, CodeIndex);

            _notes = uTF8Encoding.GetString(message, NotesIndex, NotesByteCount);
            _notes = _notes.TrimEnd("\0".ToCharArray());
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the code identifying the event being advertised.
        /// </summary>
        public UInt16 Code
        {
            get { return _code; }
            set
            {
                _code = value;
            }
        }

        #endregion

        #region Public Methods

        internal override byte[] Bytes(int destination, int source)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Properties
        internal override MessageType IDNumber
        {
            get { return MessageType.HardwareRichEventAdvertisement; }
        }
        #endregion
    }
}
