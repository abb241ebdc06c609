/*
 * Exception for failures reading a Silex MCS file that can carry the file's path. The path is also
 * written under the name Path when the exception is serialized.
 */
using System;
using System.Runtime.Serialization;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.SilexMCS
{
    [Serializable()]
    public class MCSFileReadException : Exception
    {
        private string _path;
        internal MCSFileReadException(string message) : base(message) { }
        internal MCSFileReadException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Only this constructor sets the path.
        /// </summary>
        internal MCSFileReadException(string message, string path,  Exception innerException) : base(message, innerException) { _path = path; }
        public string Path { get { return _path; } set { _path= value;}}
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
 	        base.GetObjectData(info, context);
            info.AddValue("Path", _path);
        }
    }
}
