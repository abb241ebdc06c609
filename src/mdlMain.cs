/*
 * Handles command-line switches. CommandLineSwitchSet reports whether a given token appears among
 * the process arguments. AddDevicesManually turns each '/add' token and the argument after it into
 * a Device marked as added manually. It attaches that device to the USB node for its port and
 * creates the node when the collection has none with that serial number. Any error while adding is
 * wrapped in one Exception.
 */
using System;
using System.Windows;
using System.Security.Permissions;
using System.Windows.Threading;
using Thorlabs.MotionControl.FirmwareUpdateUtility.FTD2XX;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility
{
    static class mdlMain
    {
        /// <summary>
        /// Adds devices manually after the program has been run from the command line. Each
        /// device goes under the node of its port, which is added when objUSBNodes lacks it.
        /// </summary>
        public static void AddDevicesManually(string strSwitches, USBNodeCollection objUSBNodes)
        {
            string[] strLineElements;
            int i;
            string[] strDevicePathArray = null;
            string strNodeSerialNumber = null;
            USBNode objNode = null;
            Device newDevice = null;
            int intSN = 0;
            int intHWVersion = 0;
            int intPositionOfHyphen = 0;

            try
            {
                // An empty switch string adds nothing.
                if ((strSwitches.Length > 0) & (strSwitches.Length >= strSwitches.Length))
                {
                    strLineElements = strSwitches.Split(' ');

                    for (i = 0; i <= strLineElements.Length - 1; i++)
                    {
                        if (strLineElements[i] == "/add" & i + 1 < strLineElements.Length)
                        {
                            newDevice = new Device();

                            // The argument after /add has the form port:device; an argument
                            // without a colon fails on the second part and is wrapped by the catch
                            // below.
                            strDevicePathArray = strLineElements[i + 1].Split(':');

                            // A two-character first part is matched against the serial numbers of
                            // attached devices by prefix; the port's serial must be a number.
                            if (strDevicePathArray[0].Length == 2) // Length is 2 so the argument only contains the start of the serial number
                            {
                                strNodeSerialNumber = FTDI.Port.AllDeviceInformation().Find(device => device.SerialNumber.StartsWith(strDevicePathArray[0])).SerialNumber;
                            }
                            else
                            {
                                strNodeSerialNumber = strDevicePathArray[0];
                            }
                            int.Parse(strNodeSerialNumber);


                            // The device part may be two digits or a full serial number, either
                            // one optionally followed by a hyphen and a hardware version.
                            intPositionOfHyphen = strDevicePathArray[1].IndexOf("-", 0, StringComparison.OrdinalIgnoreCase);

                            // Examples: '83' gives 83000000 with version 1, and '83-2' gives
                            // 83000000 with version 2. A hyphen after more than three characters,
                            // as in '83123456-3', splits serial and version. A hyphen at position
                            // 0, 1 or 3, or another length without one, matches no branch and
                            // keeps the serial and version left by an earlier /add, or 0.
                            if (strDevicePathArray[1].Length == 2)
                            {
                                intSN = int.Parse(strDevicePathArray[1] + "000000");
                                intHWVersion = 1;
                            }
                            else if (strDevicePathArray[1].Length == Server.SerialNumberStringLength & intPositionOfHyphen == -1)
                            {
                                intSN = int.Parse(strDevicePathArray[1]);
                                intHWVersion = 1;
                            }
                            else if (intPositionOfHyphen == 2)
                            {
                                intSN = int.Parse(strDevicePathArray[1].Substring(0, 2) + "000000");
                                intHWVersion = int.Parse(strDevicePathArray[1].Substring(intPositionOfHyphen + 1));
                            }
                            else if (intPositionOfHyphen > 3)
                            {
                                intSN = int.Parse(strDevicePathArray[1].Substring(0, intPositionOfHyphen));
                                intHWVersion = int.Parse(strDevicePathArray[1].Substring(intPositionOfHyphen + 1));
                            }

                            newDevice.SerialNumber = intSN.ToString();

                            newDevice.SetFlagsBasedOnSerialNumber();

                            newDevice.HardwareVersion = intHWVersion;

                            newDevice.SetFlagsBasedOnSerialNumber();

                            newDevice.AddedManually = true;

                            newDevice.SoftwareResetable = false;

                            newDevice.ShortDescription = "Unknown";

                            // Nodes are matched by exact port serial number; a new node is added
                            // with empty strings for its other two values.
                            objNode = objUSBNodes.Find(node => node.SerialNumber == strNodeSerialNumber);
                            if (objNode == null)
                            {
                                objNode = objUSBNodes.Add(strNodeSerialNumber, string.Empty, string.Empty);
                            }
                            objNode.RootDevices.Add(newDevice);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to add devices manually.", ex);
            }
        }

        public static bool CommandLineSwitchSet(ref string strSwitch)
        {
            // GetCommandLineArgs includes the program path as its first element, and joining with
            // spaces then splitting again breaks any argument that contains spaces into separate
            // tokens.
            string strSwitches = string.Join(" ", Environment.GetCommandLineArgs());
            string[] strLineElements;

            if ((strSwitches.Length > 0) & (strSwitches.Length >= strSwitch.Length))
            {
                strLineElements = strSwitches.Split(' ');

                foreach (string strLine in strLineElements)
                {
                    // Tokens must match exactly and case-sensitively; the ref parameter is only
                    // read.
                    if (strLine == strSwitch)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
