using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace WelvoVia.Centaur.ComHandler
{
	/// <summary>
	/// <see cref="SynchedSocketMap"/> provides dictionary that maps a socket id to a device id.
	/// Mapping is bijective. A new Device id can only be created if it has no previous socket id assigned.
	/// A device id can be overridden with a new socketID.
	/// All methods are synchronized and hence thread-safe.
	/// </summary>
	public class SynchedSocketMap
	{
		protected Object syncSocketMap;
		protected Dictionary<uint, uint> socketMap = new Dictionary<uint, uint>();

		public SynchedSocketMap()
		{
			this.syncSocketMap = new object();
			// Replaces the dictionary created in the field initializer; both are empty, so nothing
			// is lost.
			socketMap = new Dictionary<uint, uint>();
		}

		/// <summary>
		/// Returns a snapshot taken under the lock, so the caller may enumerate it while the map
		/// changes.
		/// </summary>
		public List<uint> GetConnectedDeviceIDs()
		{
			List<uint> l;
			lock (syncSocketMap)
			{
				l = socketMap.Values.ToList();
			}
			return l;
		}

		/// <summary>
		/// Registers a new device
		/// </summary>
		/// <remarks><see cref="SynchedSocketMap"/> detects and corrects inconsistent socket mappings.</remarks>
		/// <param name="SocketID"></param>
		/// <param name="DeviceID"></param>
		/// <returns>returns true if a new mapping was inserted.</returns>
		public bool RegisterSocket(uint SocketID, uint DeviceID)
		{
			bool inserted = false;

			// ensure consistency of mapping. If device id is already mapped to another socket write warning and replace mapping
			uint oldSocketID;
			// This lookup takes the lock on its own, so another thread can change the map before
			// the removal below; the two steps are not atomic.
			bool socketIDfound = TryGetSocketID(DeviceID, out oldSocketID);
			if (socketIDfound)
				if (oldSocketID != SocketID)
				{
					// Drops the device's old socket so one device never ends up on two sockets.
					lock (syncSocketMap)
					{
						socketMap.Remove(oldSocketID);
					}
					Trace.TraceWarning("Socket mapping SocketID({0})-->DeviceID({1}) is replaced to avoid inconsistent socket mapping (replaced by: SocketID({2})-->DeviceID({3})).",
						oldSocketID,
						DeviceID,
						SocketID,
						DeviceID
						);
				}

			lock (syncSocketMap)
			{
				// A socket already mapped to another device is reassigned to this one and counts
				// as no insert, so the return value is false.
				if (socketMap.ContainsKey(SocketID))
				{
					uint socketDeviceID = socketMap[SocketID];
					if (socketDeviceID != DeviceID)
					{
						Trace.TraceWarning("SocketID {0} is overwritten by DeviceID {1} (previous val: {2}).", SocketID, DeviceID, socketMap[SocketID]);
						socketMap[SocketID] = DeviceID;
					}
				}
				else
				{
					socketMap.Add(SocketID, DeviceID);
					inserted = true;
				}
			}
			return (inserted);
		}

		/// <summary>
		/// Linear scan over all entries because the map is keyed by socket; on a miss socketID is
		/// 0, so check the return value.
		/// </summary>
		public bool TryGetSocketID(uint deviceID, out uint socketID)
		{
			bool found = false;
			socketID = 0;
			lock (syncSocketMap)
			{
				foreach (KeyValuePair<uint, uint> x in socketMap)
				{
					if (x.Value == deviceID)
					{
						socketID = x.Key;
						found = true;
						break;
					}
				}
			}
			return (found);
		}

		public bool TryGetDeviceID(uint socketID, out uint deviceID)
		{
			bool found;
			lock (syncSocketMap)
			{
				found = socketMap.TryGetValue(socketID, out deviceID);
			}
			return (found);
		}

		public void DeRegisterSocket(uint socketID)
		{
			lock (syncSocketMap)
			{
				socketMap.Remove(socketID);
			}
		}

		public void Clear()
		{
			lock (syncSocketMap)
			{
				socketMap.Clear();
			}
		}
	}
}
