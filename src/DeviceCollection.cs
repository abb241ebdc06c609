/*
 * Keeps an ordered list of Device objects that belong to one owner and raises collection-change
 * notifications as devices come and go. Add and RemoveAt are the only paths that change the list.
 * They set or clear the device's ParentDevice before raising CollectionChanged, so listeners
 * already see the updated parent. A handler owned by a dispatcher-bound object on another thread
 * runs through that object's dispatcher, and the rest run on the caller's thread. The navigation
 * helpers FirstDevice, NextDevice and LastDevice return null at the ends instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility
{
    public class DeviceCollection : IEnumerable, INotifyCollectionChanged
    {
        /// <summary>
        /// Owner assigned as ParentDevice to each device added through Add, for example the USBNode
        /// that created this collection.
        /// </summary>
        private DeviceBase _parentDevice;

        /// <summary>Occurs when the collection of items changes.</summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Re-adds each device of the other collection in its order through Add, so each one gets
        /// this collection's owner as parent and raises its own Add notification.
        /// </summary>
        internal void AddRange(DeviceCollection objNewDevices)
        {
            foreach (Device objNewDevice in objNewDevices) 
            {
                Add(objNewDevice);
            }
        }

        private List<Device> _devices = new List<Device>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceCollection" /> class.
        /// </summary>
        /// <param name="parentDevice"></param>
        internal DeviceCollection(DeviceBase parentDevice)
        {
            _parentDevice = parentDevice;
        }


        /// <summary>
        /// Called when [collection changed].
        /// </summary>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs" /> instance containing the event data.</param>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // The delegate is copied into a local first, so a handler that unsubscribes
            // concurrently cannot turn it null between the check and the loop.
            var eventListeners = CollectionChanged;

            if (eventListeners != null)
            {
                // Handlers are delivered one by one because subscribers may belong to different
                // threads.
                foreach (NotifyCollectionChangedEventHandler eh in eventListeners.GetInvocationList())
                {
                    var dispatcherObj = eh.Target as System.Windows.Threading.DispatcherObject;
                    // CheckAccess is false when the caller is not on the dispatcher's thread;
                    // Invoke then blocks until the handler has run there at DataBind priority.
                    if (dispatcherObj != null && dispatcherObj.CheckAccess() == false)
                        dispatcherObj.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, eh, this, e);
                    else
                        eh(this, e);
                }
            }
        }

        internal void RemoveAt(int index)
        {
            // The device is fetched before removal so the event can carry it with its old index;
            // an out-of-range index throws before anything changes.
            var objRemovedDevice = _devices[index];
            _devices.RemoveAt(index);
            // A removed device has no parent.
            objRemovedDevice.ParentDevice = null;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, objRemovedDevice, index));
        }

        internal void Add(Device device)
        {
            _devices.Add(device);
            device.ParentDevice = _parentDevice;
            // The Add notification carries only the item, without an index.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, device));
        }

        /// <summary>
        /// Adds the new Item.
        /// </summary>
        /// <returns>Device</returns>
        internal Device AddNew()
        {
            var objNewDevice = new Device();
            Add(objNewDevice);
            return objNewDevice;
        }

        /// <summary>
        /// Gets the total number of Devices       
        /// </summary>
        public int Count
        {
            get
            {
                return _devices.Count;
            }
        }

        /// <summary>
        /// Indexer: Between 0 and Devices.Count-1.
        /// </summary>
        public Device this[int index]
        {
            get
            {
                return _devices[index];
            }
        }

        /// <summary>
        /// Null when the collection is empty.
        /// </summary>
        internal Device LastDevice
        {
            get
            {
                if (Count > 0)
                {
                    return this[Count - 1];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the index of the input device.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        internal int IndexOf(Device device)
        {
            return _devices.IndexOf(device);
        }


        /// <summary>
        /// Returns null when objDevice is the last item. A device not in the list gives IndexOf -1,
        /// which is below Count - 1 whenever the list is not empty, so the first device is
        /// returned: with Count 3 the result is this[0].
        /// </summary>
        internal Device NextDevice(Device objDevice)
        {
            var intCurrentIndex = IndexOf(objDevice);
            if (intCurrentIndex < Count - 1)
            {
                return this[intCurrentIndex + 1];
            }
            else
            {
                return null;
            }
        }

        internal Device Find(Predicate<Device> match)
        {
            return _devices.Find(match);
        }

        #region IEnumerable Members

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            return _devices.GetEnumerator();
        }

        public Device FirstDevice()
        {
            if (Count > 0)
            {
                return this[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Compares by reference with LastDevice. For an empty collection LastDevice is null, so a
        /// null argument gives true. The ref argument is never reassigned.
        /// </summary>
        public bool IsLastDevice(ref Device objDevice)
        {
            if (objDevice == LastDevice)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// The index advances only when the item is kept, because RemoveAt shifts later items down.
        /// With flags [true, false, true], index 0 removes and leaves [false, true]. The kept item
        /// moves the index to 1, which removes the last one, leaving one device.
        /// </summary>
        internal void RemoveManuallyAddedDevices()
		{	
			int lngIndex = 0;
			while (lngIndex < Count)
			{
				//if this is a manually added device then remove it,
				//otherwise proceed to the next objDevice.
				if (this[lngIndex].AddedManually)
				{
					RemoveAt(lngIndex);
				}
				else
				{
					lngIndex++;
				}
			}
		}
	}
}
