/*
 * Drives one USB serial adapter, identified by its serial number, through the FTDI port wrapper.
 * OpenComms opens and configures the port, the send and read methods move bytes, and CloseComms
 * releases the handle. The device handle is the shared state: a non-zero value means open, and
 * most methods pass it straight to the port calls. Each successful send or read raises a local
 * event and then repeats it on the parent USBNodeCollection with this node's index, so one
 * listener on the collection sees traffic from every node. The node also owns the root devices
 * attached to it and a receive time-out countdown derived from the time-out period.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Communications;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.USB;
using FTDI = Thorlabs.MotionControl.FirmwareUpdateUtility.FTD2XX.FTDI;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility
{
    public class USBNode : DeviceBase, IWrite, IRead, IReadWrite, INotifyPropertyChanged
    {
        #region "Events"

        internal delegate void MessageSentEventHandler(ref LegacyUSBPacket packet);

        internal delegate void RawBytesSentEventHandler(ref byte[] bytBytes);

        internal delegate void BytesSentEventHandler();

        internal delegate void BytesReceivedEventHandler();

        /// <summary>
        /// The packet is passed by ref, so a handler can replace it, and the parent collection then
        /// receives whatever packet the local handlers left.
        /// </summary>
        internal event MessageSentEventHandler MessageSent;

        internal event RawBytesSentEventHandler RawBytesSent;

        internal event BytesSentEventHandler BytesSent;

        internal event BytesReceivedEventHandler BytesReceived;

        #endregion

        #region "Consts"

        /// <summary>
        /// Milliseconds per receive poll; RXTimeOutReset divides the time-out period by it to get a
        /// cycle count.
        /// </summary>
        internal const short g_cnstRXPollInterval = 50;

        /// <summary>
        /// Default receive time-out in milliseconds. GetLegacyPacket uses this constant directly
        /// rather than RXTimeOutPeriod.
        /// </summary>
        internal const Int32 DefaultCommsTimeOutPeriod = 2000;
        
        #endregion

        // Message header positions
        private object[] MSG_H_IDENT = new object[2];

        private object[] MSG_H_UNION = new object[2];

        private object MSG_H_DEST;

        private object MSG_H_SOURCE;

        // Used for USB/RS232 devices
        private string _serialNumber;

       
        /// <summary>
        /// Gets the next root device.
        /// </summary>
        /// <param name="rootDevice">The root device.</param>
        /// <returns></returns>
        internal Device NextRootDevice(Device rootDevice)
        {
            return _rootDevices.NextDevice(rootDevice);
        }

        // Used for USB devices
        private string _description;

        /// <summary>
        /// Native handle filled by OpenComms; IntPtr.Zero means closed, which CommunicationsOpen,
        /// Purge and CloseComms test.
        /// </summary>
        private IntPtr _deviceHandle;

        /// <summary>
        /// Devices attached directly to this node, created in the constructor with this node as
        /// their parent.
        /// </summary>
        private DeviceCollection _rootDevices;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Partly received text; IncompleteRXMessageRead reports true while it is non-empty, and
        /// DiscardPartReadMessage resets it.
        /// </summary>
        private string m_strReadBuffer = "";

        // the length of the receive time-out in milliseconds


        private int m_lngRXTimeOutPeriod = DefaultCommsTimeOutPeriod;

        // How many bytes the last read failed to get adding to any message in the queue
        private int m_lngRXMessageBytesMissing = 0;

        private bool m_blnDeviceSearchInProgress = false;

        internal int RXMessageBytesMissing
        {
            get { return m_lngRXMessageBytesMissing; }
            set { m_lngRXMessageBytesMissing = value; }
        }

        internal bool IncompleteRXMessageRead
        {
            get
            {
                // The buffer starts as empty text, and DiscardPartReadMessage empties it again.
                return (m_strReadBuffer.Length > 0);
            }
        }

        internal int RXTimeOutPeriod
        {
            get
            {
                return m_lngRXTimeOutPeriod;
            }
            // Setting the period also restarts the countdown, so the new period takes effect at
            // once: 1000 ms gives 1000 / 50 = 20 cycles.
            set
            {
                m_lngRXTimeOutPeriod = value;
                RXTimeOutReset();
            }
        }

        internal string ReadBuffer
        {
            get
            {
                return m_strReadBuffer;
            }
            set
            {
                //this could break it. but is required for testing.  
                m_strReadBuffer = value;
            }
        }

        internal bool CommunicationsOpen
        {
            get
            {
                return (_deviceHandle != IntPtr.Zero);
            }
        }

        /// <summary>
        /// Poll cycles left before RXTimedOut reports true; it is set only by RXTimeOutReset and
        /// the constructor.
        /// </summary>
        private int m_lngCyclesBeforeRXTimeOut = 0;

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        /// <summary>
        /// Back-reference set by USBNodeCollection's Add(string, string, string) and AddNode. While
        /// it is null, events stay local to this node.
        /// </summary>
        private USBNodeCollection m_objParentUSBNodeCollection = null;

        internal USBNodeCollection ParentUSBNodeCollection
        {
            get
            {
                return m_objParentUSBNodeCollection;
            }
            set
            {
                m_objParentUSBNodeCollection = value;
            }
        }


        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                _serialNumber = value;
            }
        }

        private string _USBIcon = "USBIcon.jpg";

        public string USBIcon
        {
            get
            {
                return _USBIcon;
            }

            set
            {
                _USBIcon = value;
            }
        }

        protected void NotifyPropertyChanged(string sProp)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(sProp));
            }
        }

        /// <summary>
        /// Builds the root-device list, the packet histories and the time-out countdown before any
        /// port is opened.
        /// </summary>
        internal USBNode()
        {
            Class_Initialize_Renamed();
        }

        /// <summary>
        /// The finalizer closes the handle. A failed close is dropped, because an exception on the
        /// finalizer thread would end the process.
        /// </summary>
        ~USBNode()
        {
            try
            {
                CloseComms();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Parses the first two characters of the serial number as an integer, so "83123456" gives
        /// 83. It throws when the serial number is null or shorter than two characters, or when
        /// those characters are not a number.
        /// </summary>
        internal int SerialNumberPreFix
        {
            get
            {
                return  Int32.Parse(_serialNumber.ToString().Substring(0, 2));
            }
        }

        public DeviceCollection RootDevices
        {
            get
            {
                return _rootDevices;
            }
            
        }

        /// <summary>
        /// Works depth-first. It first strips each root device's own manually added children, then
        /// removes the root device itself if it was added manually. The index advances only when
        /// nothing was removed, because RemoveAt shifts the rest down.
        /// </summary>
        internal void RemoveManuallyAddedChildDevices()
		{
			int index=0;

			while (index < _rootDevices.Count)
			{
				//Individually remove all manually added child Devices.
				Device objThisDevice = _rootDevices[index];				
				objThisDevice.RemoveManuallyAddedChildDevices();

				//if this is a manually added device then remove it,
				//otherwise proceed to the next objThisDevice.
				if (objThisDevice.AddedManually)
				{
					_rootDevices.RemoveAt(index);		
				}
				else
				{
					index = index +1;
				}
			}
		}


        internal bool DeviceSearchInProgress
        {
            get
            {
                return m_blnDeviceSearchInProgress;
            }
            set
            {
                m_blnDeviceSearchInProgress = value;
            }
        }

        /// <exception cref="Exception">Thrown when the communication port throws.</exception>
        internal void ClearHardwareBuffer()
        {
            // Drops whatever waits in the adapter's receive and transmit buffers; exceptions from
            // the port pass out unwrapped.
            FTDI.Port.Purge(_deviceHandle, FTDI.Purge.PurgeRx);
            FTDI.Port.Purge(_deviceHandle, FTDI.Purge.PurgeTx);
        }

        /// <summary>
        /// Clears all the buffers and message queues that are not related to the hardware.
        /// </summary>
        internal void ClearMessageQueueAndReadBuffer()
        {
            DiscardPartReadMessage();
        }

        /// <summary>
        /// Clears all the buffers and message queues (including those on the actual unit).
        /// </summary>
        internal void ClearAllBuffersAndMessageQueue()
        {
            // The software buffer is cleared first, so it is empty even when the hardware purge
            // fails and the wrapping exception is thrown.
            ClearMessageQueueAndReadBuffer();
            try
            {
                ClearHardwareBuffer();
            }
            catch (Exception e)
            {
                throw new Exception("failed to clear hardware buffer.", e);
            }
        }

        internal bool HasConnectedDevices()
        {
            return _rootDevices.Count > 0;
        }

        /// <summary>
        /// Compares by reference with the last root device. It returns false for an empty list,
        /// even for a null argument, unlike DeviceCollection.IsLastDevice.
        /// </summary>
        internal bool IsLastRootDevice(ref Device objRootDevice)
        {
            if (_rootDevices.Count > 0)
            {
                if (objRootDevice == _rootDevices[_rootDevices.Count - 1])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the countdown holds zero. After a reset that happens only when the period is
        /// below one poll interval, for example 40 ms / 50 = 0.
        /// </summary>
        internal bool RXTimedOut()
        {
            return (m_lngCyclesBeforeRXTimeOut == 0);
        }

        internal void RXTimeOutReset()
        {
            // Integer division truncates: 2000 / 50 = 40 cycles, and 120 / 50 = 2.
            m_lngCyclesBeforeRXTimeOut = m_lngRXTimeOutPeriod / g_cnstRXPollInterval;
        }

        /// <summary>
        /// Reads the RX buffer without creating opaque messages (used primarily for parsing server responses)
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="bytesToRead">Count of bytes to read from the RX buffer</param>
        /// <param name="bytesRead">Count of bytes actually read</param>
        public void Read(ref byte[] buffer, int bytesToRead, ref int bytesRead)
        {

            var intBytesInQueue = BytesInRXQueue();

            // Sets the port time-outs to 5000 and 1000 ms before reading; the setting stays on the
            // handle for later port operations.
            FTDI.Port.SetTimeOuts(_deviceHandle, 5000, 1000);

            // The caller's array is replaced by a new one of exactly bytesToRead bytes, and
            // bytesRead tells how many of them were filled.
            buffer = new byte[bytesToRead];
            try
            {
                FTDI.Port.Read(_deviceHandle, ref buffer, bytesToRead, out bytesRead);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to read RX buffer.", e);
            }

            // BytesReceived fires only after a read that did not throw.
            OnBytesReceived();
        }
        private void AddPacketToRXHistory(LegacyUSBPacket packet)
        {
            if (packet == null)
                throw new ArgumentNullException("Message cannto be null.");

            while (m_objRXMessageHistory.Count > 10)
            {
                m_objRXMessageHistory.RemoveAt(1);
            }
        }

        private void AddPacketToTXHistory(ref LegacyUSBPacket packet)
        {
            while (m_objTXMessageHistory.Count > 10)
            {
                m_objTXMessageHistory.RemoveAt(1);
            }
        }

        internal void DiscardPartReadMessage()
        {
            // Clear the read buffer:
            m_strReadBuffer = "";
            m_lngRXMessageBytesMissing = 0;
        }

        /// <summary>
        /// Reads one legacy packet. It waits for the fixed-size header, learns from the header how
        /// many extra bytes follow, waits for those, then joins both parts and parses them. Both
        /// waits poll the adapter in a tight loop without sleeping.
        /// </summary>
        internal void GetLegacyPacket(out LegacyUSBPacket packet)
        {
            //assumption: there is at least 6 bytes to read.
            int ret;

            int rxBufferSize = 0;
            byte[] responseBuffer;
            byte[] headerBuffer = new byte[Server.MGMSG_PKT_HDR_SIZE];
            byte[] remainingMessageBuffer = new byte[] { };

            int totalBytesRead;
            int bytesToRead;

            var runningTime = TimeSpan.Zero;
            var startTime = DateTime.Now;

            // Busy-waits until the adapter reports at least a header's worth of bytes or the time
            // budget, counted from the start of the call, runs out.
            while ((rxBufferSize < Server.MGMSG_PKT_HDR_SIZE) & (runningTime.TotalMilliseconds < DefaultCommsTimeOutPeriod))
            {
                FTDI.Port.NumberOfBytesInRxBuffer(_deviceHandle, out rxBufferSize);
                runningTime = DateTime.Now - startTime;
            }
            if (rxBufferSize < Server.MGMSG_PKT_HDR_SIZE)
            {
                throw new TimeoutException("Timeout waiting for RX message");
            }

            FTDI.Port.Read(_deviceHandle, ref headerBuffer, Server.MGMSG_PKT_HDR_SIZE, out ret);
            OnBytesReceived();
            // Subtracts the bytes just consumed, so rxBufferSize estimates what is still queued
            // for the payload check below.
            rxBufferSize -= ret;
            // The return value is ignored; bytesToRead is whatever the parser wrote to the out
            // parameter.
            LegacyUSBPacket.TryParseNumberOfExtraBytes(headerBuffer, out bytesToRead);

            if (bytesToRead > 0) //if there are no remaining bytes to read, we can skip this step
            {
                // runningTime is not reset, so the payload wait gets only what is left of the
                // shared budget: if the header took 1500 ms, the payload has about 500 ms.
                while ((rxBufferSize < bytesToRead) & (runningTime.TotalMilliseconds < DefaultCommsTimeOutPeriod))
                {
                    FTDI.Port.NumberOfBytesInRxBuffer(_deviceHandle, out rxBufferSize);
                    runningTime = DateTime.Now - startTime;
                }


                if (rxBufferSize < bytesToRead)
                {
                    throw new TimeoutException("Timeout waiting for RX message");
                }

                remainingMessageBuffer = new byte[bytesToRead];

                FTDI.Port.Read(_deviceHandle, ref remainingMessageBuffer, bytesToRead, out ret);
                OnBytesReceived();

            }
            // With no extra bytes, remainingMessageBuffer is still the empty array, so the
            // response is just the header.
            totalBytesRead = headerBuffer.Length + remainingMessageBuffer.Length;
            responseBuffer = new byte[totalBytesRead];
            headerBuffer.CopyTo(responseBuffer, 0);

            remainingMessageBuffer.CopyTo(responseBuffer, headerBuffer.Length);

            // A parse failure shows up as a null packet, which is turned into a
            // CommunicationException.
            LegacyUSBPacket.TryParse(responseBuffer, out packet);
            if (packet == null)
                throw new CommunicationException("Could not parse message packet");

        }

        /// <summary>
        /// Sends a legacy USB packet.
        /// </summary>
        /// <param name="packet">The packet to send.</param>
        internal void SendLegacyPacket(LegacyUSBPacket packet)
        {
			int intBytesSent=0;

            var bytData = packet.Bytes();

            try
            {
                // Only Communications.Exceptions.CommunicationException is caught and wrapped
                // here. Other exceptions from the port propagate unchanged and skip the history
                // and the events.
                FTDI.Port.Write(_deviceHandle, bytData, bytData.Length, out intBytesSent);
            }
            catch (Communications.Exceptions.CommunicationException e)
            {
                throw new Communications.Exceptions.CommunicationException("Failed to send a legacy USB packet.", e);
            }

            // History and events follow only a write that did not throw; intBytesSent is not
            // checked, so a short write still counts as sent.
            AddPacketToTXHistory(ref packet);

            OnBytesSent();
            RaiseMessageSentEvent(ref packet);
        }

        /// <summary>
        /// Asks the adapter on each call how many bytes wait in its receive buffer.
        /// </summary>
        internal int BytesInRXQueue()
        {
            int lngBytesInQueue = 0;
            FTDI.Port.NumberOfBytesInRxBuffer(_deviceHandle, out lngBytesInQueue);
            return lngBytesInQueue;
        }

        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        public void Write(byte[] buffer, int offset, int count)
        {

            //This code moves the characters in the message across into a single array
            var t = new byte[count];
            var bytPos = 0;

            // Copies buffer[offset .. offset + count - 1] into a new array, so offset 2 with count
            // 3 copies indices 2, 3 and 4. A count of 0 sends an empty array.
            for (int i = offset; i <= (offset + count - 1); i++)
            {
                t[bytPos] = buffer[i];
                bytPos = bytPos + 1;
            }
            SendRawBytes(ref t);
        }

        internal void SendRawByte(byte data)
        {
            // The single byte is wrapped in an array so it goes through the same write call and
            // RawBytesSent event as multi-byte sends.
            var bytOut = new byte[] { data };
            int intBytesWritten;
            try
            {
                FTDI.Port.Write(_deviceHandle, bytOut, bytOut.Length, out intBytesWritten);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to send raw byte.", e);
            }

            OnBytesSent();
            RaiseRawBytesSentEvent(ref bytOut);
        }

        internal void SendRawBytes(ref byte[] data)
        {
            int intBytesWritten;
            try
            {
                FTDI.Port.Write(_deviceHandle, data, data.Length, out intBytesWritten);
            }
            catch (Exception e)
            {
                throw new Exception("Failed to send raw bytes failed.", e);
            }

            OnBytesSent();
            RaiseRawBytesSentEvent(ref data);
        }

        internal void Purge()
        {
            // Does nothing when the port is closed, unlike ClearHardwareBuffer, which hands the
            // handle to the port either way.
            if (_deviceHandle != IntPtr.Zero)
            {
                FTDI.Port.Purge(_deviceHandle, FTDI.Purge.PurgeRx);
                FTDI.Port.Purge(_deviceHandle, FTDI.Purge.PurgeTx);
            }
        }

        internal void SetBitMode(byte mask, FTDI.BitModes mode)
        {
            FTDI.Port.SetBitMode(_deviceHandle, mask, mode);
        }
		
        internal void CloseComms()
        {
            // A second close does nothing because the handle is zeroed after a successful close.
            // If Close throws, the handle stays set and the exception is wrapped.
            if (_deviceHandle != IntPtr.Zero)
            {
                try
                {
                    FTDI.Port.Close(_deviceHandle);
                }
                catch (Exception e)
                {
                    throw new Exception("Failed to close communication port.", e);
                }
                _deviceHandle = IntPtr.Zero;
            }
        }		

        /// <summary>
        /// The order of steps matters. It opens by serial number, sets 115200 baud, 8 data bits, 1
        /// stop bit and the given parity, resets, chooses flow control, raises RTS and waits 150
        /// ms. It purges both buffers last so bytes produced during setup are not read later.
        /// </summary>
        internal void OpenComms(Server.FlowControl enmFlowControlType, FTDI.Parity parityType)
        {
            //create communication structures
            FTDI.Port.Open(_serialNumber, out _deviceHandle);
            FTDI.Port.SetBaudRate(_deviceHandle, 115200);


            // Sets communication parameters
            FTDI.Port.SetDataCharacteristics(_deviceHandle, FTDI.DataBits.EightBits, FTDI.StopBits.FT_STOP_BITS_1, parityType);

            // Purges all buffers	
            FTDI.Port.ResetDevice(_deviceHandle);

            // Sets the flow control behavior of the device	

            if (enmFlowControlType == Server.FlowControl.RTSCTSFlowControl)
            {
                FTDI.Port.SetFlowControl(_deviceHandle, FTDI.FlowControl.RtsCts, 0, 0);
            }
            else
            {
                if (enmFlowControlType == Server.FlowControl.XonXoffFlowControl)
                {
                    // XON/XOFF passes 17 and 19 as the on and off characters; the other modes pass
                    // 0 for both.
                    FTDI.Port.SetFlowControl(_deviceHandle, FTDI.FlowControl.XonXoff, 17, 19);
                }
                else
                {
                    FTDI.Port.SetFlowControl(_deviceHandle, FTDI.FlowControl.None, 0, 0);
                }
            }

            FTDI.Port.SetRts(_deviceHandle);
            System.Threading.Thread.Sleep(150);
            FTDI.Port.Purge(_deviceHandle, FTDI.Purge.PurgeRx | FTDI.Purge.PurgeTx);

            // ensures FT not expecting RX Xon

        }

        //Persists the sending and receiving History
        private LegacyUSBPacketCollection m_objTXMessageHistory;

        private LegacyUSBPacketCollection m_objRXMessageHistory;


        /// <summary>
        /// Local subscribers run before the parent collection is told.
        /// </summary>
        private void RaiseMessageSentEvent(ref LegacyUSBPacket packet)
        {
            if ((MessageSent != null))
            {
                MessageSent(ref packet);
            }

            // Bubble up the event
			if (m_objParentUSBNodeCollection != null)
			{				
				// Passes the event up with this node's index. ItemNumber gives -1 if the node is
				// not in the collection.
				m_objParentUSBNodeCollection.ChildUSBNodeSentMessageEvent(m_objParentUSBNodeCollection.ItemNumber(this),packet);
			}	
        }

        private void OnBytesSent()
        {
            if ((BytesSent != null))
            {
                BytesSent();
            }

            // Bubble up the event
            if (m_objParentUSBNodeCollection != null)
            {
                // ItemNumber scans the parent's list on every send or read event, and gives -1 if
                // this node is no longer in it.
                m_objParentUSBNodeCollection.OnUSBNodeSentBytes(m_objParentUSBNodeCollection.ItemNumber(this));
            }
        }

        private void OnBytesReceived()
        {
            if ((BytesReceived != null))
            {
                BytesReceived();
            }

            // Bubble up the event
            if (m_objParentUSBNodeCollection != null)
            {
                m_objParentUSBNodeCollection.OnUSBNodeReceivedBytes(m_objParentUSBNodeCollection.ItemNumber(this));
            }
        }

        private void RaiseRawBytesSentEvent(ref byte[] bytData)
        {
            if ((RawBytesSent != null))
            {
                RawBytesSent(ref bytData);
            }

            // Bubble up the event
            if (m_objParentUSBNodeCollection != null)
            {
                m_objParentUSBNodeCollection.ChildUSBNodeSentRawBytesEvent(m_objParentUSBNodeCollection.ItemNumber(this),bytData);
            }
        }

        /// <summary>
        /// Prepares the state a new node needs before use; the countdown starts at 2000 / 50 = 40
        /// cycles.
        /// </summary>
        private void Class_Initialize_Renamed()
        {
            //  Initialize the message History
            _rootDevices = new DeviceCollection(this);
            m_objTXMessageHistory = new LegacyUSBPacketCollection();
            m_objRXMessageHistory = new LegacyUSBPacketCollection();

            MSG_H_IDENT[0] = 0;
            MSG_H_IDENT[1] = 1;
            MSG_H_UNION[0] = 2;
            MSG_H_UNION[1] = 3;
            MSG_H_DEST = 4;
            MSG_H_SOURCE = 5;

            m_lngRXTimeOutPeriod = DefaultCommsTimeOutPeriod;
            m_lngCyclesBeforeRXTimeOut = m_lngRXTimeOutPeriod / g_cnstRXPollInterval;
        }
    }
}
