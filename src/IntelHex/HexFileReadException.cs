/*
 * Raised when a hex file cannot be read. It carries the file path along with the message and the
 * inner error, and it writes the path into serialized data under the name "Path".
 */
using System;
using System.Runtime.Serialization;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.IntelHex
{
    #region "Exceptions"
    [global::System.Serializable]
    public class HexFileReadException : Exception
    {
        private string _path;

        internal HexFileReadException(string message) : base(message) { }
        internal HexFileReadException(string message, System.Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Only this constructor sets the path; the other two leave it null unless the property is
        /// assigned later.
        /// </summary>
        internal HexFileReadException(string message, string path, System.Exception innerException) : base(message, innerException) { _path = path; }

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Path", _path);
        }
    }
    #endregion
}
