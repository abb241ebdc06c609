namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Core
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Holds a version number.
    /// </summary>
    public struct SoftwareVersion
    {
        #region Fields

        /// <summary>
        /// The major version.
        /// </summary>
        private int _major;

        /// <summary>
        /// The minor version.
        /// </summary>
        private int _minor;

        /// <summary>
        /// The revision number.
        /// </summary>
        private int _revision;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the major version.
        /// </summary>
        [DataMember]
        public int Major
        {
            get { return _major; }
            set { _major = value; }
        }

        /// <summary>
        /// Gets or sets the minor version.
        /// </summary>
        [DataMember]
        public int Minor
        {
            get { return _minor; }
            set { _minor = value; }
        }

        /// <summary>
        /// Gets or sets the revision number.
        /// </summary>
        [DataMember]
        public int Revision
        {
            get { return _revision; }
            set { _revision = value; }
        }
        #endregion

        #region Methods


        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // The parts are joined with dots, so major 1, minor 23, revision 0 gives "1.23.0".
            return _major.ToString() + "." + _minor.ToString() + "." + _revision.ToString();
        }

        #endregion
    }
}
