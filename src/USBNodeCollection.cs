/*
 * Holds the USB nodes the program works with and exposes their traffic as collection-level events.
 * Nodes created or added through Add(string, string, string) and AddNode get a back-reference to
 * this collection. Each such node then calls the ChildUSBNode and OnUSBNode methods with its own
 * index, which become the MessageSent, SentRawBytes, SentBytes and ReceivedBytes events. List
 * changes raise CollectionChanged, passed to a dispatcher thread when a handler belongs to one.
 * Removal does not clear a node's back-reference, so a removed node keeps reporting here with
 * index -1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.ComponentModel.Design.Serialization;
using System.Collections.Specialized;
using Thorlabs.MotionControl.FirmwareUpdateUtility.FTD2XX;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.USB;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility
{


    public class USBNodeCollection : IEnumerable, INotifyPropertyChanged, INotifyCollectionChanged
    {
        #region Event Args

        /// <summary>
        /// Names the node that raised a byte-level event by its index at that moment, or -1 when
        /// the node was not found in the collection.
        /// </summary>
        public class NodeIdentifyingEventArgs : EventArgs
        {

            public NodeIdentifyingEventArgs(int nodeIndex)
            {
                this.USBnode = nodeIndex;
            }

            public int USBnode { get; private set; }
        }

        /// <summary>
        /// Carries the sending node's index together with the legacy packet it sent.
        /// </summary>
        public class LegacyUSBPacketEventArgs : EventArgs
        {
            public LegacyUSBPacketEventArgs(int nodeIndex, LegacyUSBPacket packet)
            {
                this.USBnode = nodeIndex;
                this.Packet = packet;
            }

            public int USBnode { get; private set; }

            public LegacyUSBPacket Packet { get; private set; }
        }


        /// <summary>
        /// Carries the sending node's index together with the raw bytes it wrote.
        /// </summary>
        public class RawBytesPacketEventArgs : System.EventArgs
        {
            public RawBytesPacketEventArgs(int nodeIndex, byte[] bytByte)
            {
                this.USBnode = nodeIndex;
                this.Packet = bytByte;
            }

            public int USBnode { get; private set; }

            public byte[] Packet { get; private set; }
        }

        #endregion

        #region "Events"


        public delegate void MessageSentEventHandler(object sender, USBNodeCollection.LegacyUSBPacketEventArgs e);

        public delegate void SentRawBytesEventHandler(object sender, USBNodeCollection.RawBytesPacketEventArgs e);

        public delegate void SentBytesEventHandler(object sender, USBNodeCollection.NodeIdentifyingEventArgs e);

        public delegate void ReceivedBytesEventHandler(object sender, USBNodeCollection.NodeIdentifyingEventArgs e);

        public event MessageSentEventHandler MessageSent;

        public event SentRawBytesEventHandler SentRawBytes;

        public event SentBytesEventHandler SentBytes;

        public event ReceivedBytesEventHandler ReceivedBytes;


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Occurs when the collection of items changes.</summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        public IEnumerator GetEnumerator()
        {
            return _nodes.GetEnumerator();
        }

        /// <summary>
        /// Adds without setting the node's back-reference; Add(string, string, string) and AddNode
        /// set it afterwards.
        /// </summary>
        internal void Add(USBNode node)
        {
            _nodes.Add(node);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, node));
        }

        /// <summary>
        /// Lets us know how many <see cref="USBNode" />s this collection holds.
        /// </summary>
        public int Count
        {
            get
            {
                return _nodes.Count;
            }
        }

        /// <summary>
        /// An underlying list of <see cref="USBNode" />s
        /// </summary>
        private List<USBNode> _nodes = new List<USBNode>();

        #region "Construction & Destruction"

        public USBNodeCollection()
        {
        }

        #endregion

        /// <summary>
        /// Called when [collection changed].
        /// </summary>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Same delivery as in DeviceCollection: a handler owned by a DispatcherObject of
            // another thread runs through Dispatcher.Invoke, which waits for it to finish.
            var eventListeners = CollectionChanged;

            if (eventListeners != null)
            {
                foreach (NotifyCollectionChangedEventHandler eh in eventListeners.GetInvocationList())
                {
                    var dispatcherObj = eh.Target as System.Windows.Threading.DispatcherObject;
                    if (dispatcherObj != null && dispatcherObj.CheckAccess() == false)
                        dispatcherObj.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, eh, this, e);
                    else
                        eh(this, e);
                }
            }
        }

        /// <summary>
        /// The sender argument is not used; the event always names this collection as its source.
        /// </summary>
        protected virtual void OnPropertyChanged(object sender, string propertyName)
        {
            PropertyChangedEventHandler eh = this.PropertyChanged;

            if (eh != null)
            {
                eh(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #region "Event Handlers"

        /// <summary>
        /// Called by a child node after it sent a packet; the event args are built only when
        /// someone subscribes.
        /// </summary>
        public void ChildUSBNodeSentMessageEvent(int lngUSBNode, LegacyUSBPacket packet)
        {
            if ((MessageSent != null))
            {
                MessageSent(this, new USBNodeCollection.LegacyUSBPacketEventArgs(lngUSBNode, packet));
            }
        }

        public void ChildUSBNodeSentRawBytesEvent(int lngUSBNode, byte[] bytBytes)
        {
            if ((this.SentRawBytes != null))
            {
                SentRawBytes(this, new USBNodeCollection.RawBytesPacketEventArgs(lngUSBNode, bytBytes));
            }
        }

        internal void OnUSBNodeSentBytes(int index)
        {
            if ((SentBytes != null))
            {
                SentBytes(this, new NodeIdentifyingEventArgs(index));
            }
        }

        internal void OnUSBNodeReceivedBytes(int index)
        {
            if ((ReceivedBytes != null))
            {
                ReceivedBytes(this, new NodeIdentifyingEventArgs(index));
            }
        }

        #endregion

        /// <exception cref="Exception">Thrown when the underlying node clear method throws an exception.</exception>
        public void ClearAllBuffersAndMessageQueues()
        {
            // Stops at the first node whose clear throws, so later nodes are left uncleared.
            foreach (USBNode node in this)
            {
                node.ClearAllBuffersAndMessageQueue();
            }
        }

        /// <summary>
        /// Uses string ==, so the comparison is exact and case-sensitive, and a null argument
        /// matches a node whose SerialNumber is null.
        /// </summary>
        public bool NodeSerialNumberExist(string strSerialNumber)
        {
            foreach (USBNode node in this)
            {
                if (strSerialNumber == node.SerialNumber)
                {
                    return true;
                }
            }
            return false;
        }

        public USBNode this[int index]
        {
            get
            {               
                    return _nodes[index];                
            }
        }

        public USBNode Find(Predicate<USBNode> match)
        {
            return _nodes.Find(match);
        }

        
        /// <summary>
        /// Returns the last matching index, or -1 if the node is missing.
        /// </summary>
        public int ItemNumber(USBNode objUSBNode)
        {
            // There is no early exit, so a node listed twice gives its highest index: at positions
            // 0 and 2 the result is 2.
            int index = -1;

            for (int i = 0; i < Count; i++)
            {
                if (objUSBNode == this[i])
                {
                    index = i;
                }
            }

            return index;
        }

        /// <summary>
        /// Creates a node with the given serial number and description, adds it, then sets its
        /// back-reference. sKey is read only for its Length, so a null sKey throws before the node
        /// is added.
        /// </summary>
        public USBNode Add(string strSerialNumber, string strDescription, string sKey)
        {
            USBNode objNewUSBNode = new USBNode();
            objNewUSBNode.SerialNumber = strSerialNumber;
            objNewUSBNode.Description  = strDescription;

            if (sKey.Length == 0)
            {
                Add(objNewUSBNode);
            }
            else
            {
                Add(objNewUSBNode);
            }

            //'Assign a reference to the parent collection, so that events can be bubbled up, and sub nodes
            //'can be removed from a collection by a sub node.
            objNewUSBNode.ParentUSBNodeCollection = this;
            //'Return a reference to the new USBNode.
            return objNewUSBNode;
        }

        //'This adds a an already existing Node to the NodeCollection
        public USBNode AddNode(USBNode objNewNode)
        {
            //'And add the reference to it to this collection.
            Add(objNewNode);

            //'Assign a reference to the parent collection, so that events can be bubbled up, and sub nodes
            //'can be removed from a collection by a sub node.
            objNewNode.ParentUSBNodeCollection = this;
            return objNewNode;
        }

        /// <summary>
        /// The index is passed by ref but never changed.
        /// </summary>
        public void Remove(ref int vntIndexKey)
        {
           
           RemoveAt(vntIndexKey);
        }

        /// <param name="index"></param>
        internal void RemoveAt(int index)
        {
            // The node is captured before removal so the Remove event can carry it with its former
            // index.
            var removedNode = _nodes[index];
            _nodes.RemoveAt(index);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedNode, index));            
        }


        internal void Remove(USBNode node)
        {
            // For a node not in the list, IndexOf gives -1 and Remove changes nothing, yet a
            // Remove event with index -1 is still raised.
            var removeIndex = _nodes.IndexOf(node);            
            _nodes.Remove(node);            
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, node, removeIndex));
        }

        public void RemoveAll()
        {
           
            // Always removes the first node, so n nodes give n Remove events, each with index 0.
            while (Count > 0)
            {
                RemoveAt(0);
            }
        }

        /// <param name="objNode"></param>
        /// <exception cref="Exception"></exception>
        public void RemoveNode(USBNode objNode)
        {
            // Removes only the first matching reference, and throws when the node is absent,
            // unlike Remove(USBNode).
            int i = 0;
            for (i = 0; i < Count; i++)
            {
                if (this[i] == objNode)
                {
                    RemoveAt(i);
                    return;
                }
            }
            throw new Exception("Failed to remove node");
        }
    }
}
