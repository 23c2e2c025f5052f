/*
 * Wraps a native remote client and its receiver devices as managed objects. DittoDirectorNative
 * owns one native client created in Setup, which must run before the members that call that
 * client, since they all pass its pointer. Setup also registers this object as the callback
 * context. GetDevices wraps each native device in a DittoRemoteDevice, which retains the native
 * object for its lifetime and snapshots its name, connection flag and connection list. Each
 * DittoRemoteConnection points back to its device, and ApproveDenyReceiverConnection uses that
 * link to reach the native receiver. Devices that ask for authentication are queued in a native
 * list that DTNativeSendRoomPassword answers in one go and then empties.
 */
using System.Collections.Generic;

namespace DittoDirectorNative
{
	public enum DTNConfigSearchStatus
	{
		Started = 0,
		Failed = 1,
		Succeeded = 2,
	}

	public enum DTNConnectionStartupVisibility
	{
		ConnectAndShow = 0,
		ConnectAndHide = 1,
		Prompt = 2,
	}

	public enum DTNRemoteSecurityType
	{
		None = 0,
		OnScreenCode = 1,
		OneTimeCode = 2,
		Password = 3,
	}

	/// <summary>
	/// Receives the client's events. DittoDirectorNative only stores the implementation given to
	/// SetNativeCallback and hands it back from GetNativeCallback.
	/// </summary>
	public interface IDittoDirectorCallback
	{
		void DTNativeConfigSearchStatusCallback(DTNConfigSearchStatus status);

		void DTNativeRemoteDeviceWantsAuthCallback(DTNRemoteSecurityType securityType, string roomName);
		void DTNativeRemoteDeviceConnectedCallback();
		void DTNativeRemoteDeviceDisconnectedCallback(int error, bool anyReceiversConnected);
		void DTNativeRemoteDeviceListUpdatedCallback();
		void DTNativeRemoteAlreadyHasModeratorCallback();
		void DTNativeRemoteModeratorControlsDisabledCallback(string roomName);
		void DTNativeRemoteModeratorSecurityChangedCallback();
	}

	public sealed partial class DittoRemoteConnection
	{
		private int clientIndex;
		private string name;
		private string ipAddress;
		private DTNConnectionStartupVisibility startupVisibility;
		/// <summary>
		/// RefreshConnections sets this to the owning device. ApproveDenyReceiverConnection reads
		/// it to reach the native receiver, so it must be non-null by then.
		/// </summary>
		private DittoRemoteDevice remote;

		public int ClientIndex
		{
			get { return clientIndex; }
		}

		public string Name
		{
			get { return name; }
		}

		public string IpAddress
		{
			get { return ipAddress; }
		}

		public DTNConnectionStartupVisibility StartupVisibility
		{
			get { return startupVisibility; }
		}

		public DittoRemoteDevice Remote
		{
			get { return remote; }
			set { remote = value; }
		}
	}

	public sealed unsafe class DittoRemoteDevice
	{
		/// <summary>
		/// Retained in the constructor and released only in the finalizer, so the native device
		/// stays valid while this wrapper is reachable.
		/// </summary>
		private readonly _DTRemoteDevice* receiver;
		private bool isConnected;
		private string name;
		private List<DittoRemoteConnection> connections;

		/// <summary>
		/// Name and IsConnected are read once here and are not re-read later by this class.
		/// RefreshConnections always assigns a list, so Connections is never null after
		/// construction.
		/// </summary>
		public DittoRemoteDevice(_DTRemoteDevice* _receiver)
		{
			receiver = (_DTRemoteDevice*)Module1.SQObjectRetain(_receiver);
			connections = null;

			_SQString* nameString = Module1.DTRemoteDeviceGetName(_receiver);

			name = Module1.SQStringToManaged(nameString);
			isConnected = Module1.DTRemoteDeviceGetIsConnected(_receiver);

			RefreshConnections();
		}

		~DittoRemoteDevice()
		{
			Module1.SQObjectRelease(receiver);
		}

		/// <summary>
		/// Builds the new list aside and swaps it in at the end, so Connections never shows a
		/// half-built list. Entries whose type is not a dictionary are skipped; for example, a
		/// three-entry array with one non-dictionary entry yields two connections.
		/// </summary>
		public void RefreshConnections()
		{
			List<DittoRemoteConnection> newConnections = new List<DittoRemoteConnection>();
			_SQArray* connectionsArray = Module1.DTRemoteDeviceGetConnections(receiver);
			for (uint i = 0; i < Module1.SQArrayCount(connectionsArray); i++) {
				_SQDictionary* connection = (_SQDictionary*)Module1.SQArrayObjectAtIndex(connectionsArray, i);
				if (Module1.SQObjectGetType(connection) == _SQObjectType.OT_DICTIONARY) {
					DittoRemoteConnection remoteConnection = new DittoRemoteConnection(connection);
					remoteConnection.Remote = this;
					newConnections.Add(remoteConnection);
				}
			}
			// Released after the loop, once no entry of the array is read again.
			Module1.SQObjectRelease(connectionsArray);
			connections = newConnections;
		}

		public string Name
		{
			get { return name; }
		}

		public bool IsConnected
		{
			get { return isConnected; }
			// Nothing in this class refreshes the flag after construction; only this setter
			// changes it.
			set { isConnected = value; }
		}

		public List<DittoRemoteConnection> Connections
		{
			get { return connections; }
		}

		public _DTRemoteDevice* GetNativeReceiver() { return receiver; }
	}

	public unsafe class DittoDirectorNative
	{
		private IDittoDirectorCallback callback;
		private _DTRemoteClient* remoteClient;
		/// <summary>
		/// Allocated in Setup. It keeps this object reachable while native code holds the pointer
		/// made from it.
		/// </summary>
		private System.Runtime.InteropServices.GCHandle voidContextHandle;

		/// <summary>
		/// Null means no device is waiting on auth. CheckAndAddDevicesWaitingOnAuthIfNeeded builds
		/// the list and DTNativeSendRoomPassword empties it.
		/// </summary>
		private _SQList* devicesWaitingForAuth;

		public DittoDirectorNative()
		{
			devicesWaitingForAuth = null;
		}

		/// <summary>
		/// Must run once before any member that uses remoteClient. The native strings are released
		/// right after DTRemoteClientCreate, and the callback context is set before
		/// SetClientCallbacks.
		/// </summary>
		public void Setup(bool verboseLogging, string apiServer)
		{
			Zaltefen.Logger.Start(verboseLogging ? Zaltefen.LogLevel.Verbose : Zaltefen.LogLevel.Info);
			Zaltefen.Logger.EnableConsoleOutput();

			_SQString* apiServerString = Module1.StringToSQString(apiServer);
			_SQString* clientName = Module1.StringToSQString(System.Environment.MachineName);
			remoteClient = Module1.DTRemoteClientCreate(apiServerString, clientName);
			Module1.SQObjectRelease(apiServerString);
			Module1.SQObjectRelease(clientName);

			// The GCHandle stops this object from being collected and gives an IntPtr that
			// converts back to it; that IntPtr is the pointer native code holds as the context.
			voidContextHandle = System.Runtime.InteropServices.GCHandle.Alloc(this);
			Module1.DTRemoteClientSetCallbackContext(remoteClient, System.Runtime.InteropServices.GCHandle.ToIntPtr(voidContextHandle).ToPointer());
			Module1.SetClientCallbacks(remoteClient);
		}

		/// <summary>
		/// Each call makes fresh wrappers, so two calls give distinct objects for the same native
		/// device, each holding its own retain. An empty native list yields an empty list.
		/// </summary>
		public List<DittoRemoteDevice> GetDevices()
		{
			List<DittoRemoteDevice> devices = new List<DittoRemoteDevice>();
			for (_SQList* item = Module1.DTRemoteClientGetDevices(remoteClient); item != null; item = item->next) {
				devices.Add(new DittoRemoteDevice((_DTRemoteDevice*)item->element));
			}
			return devices;
		}

		// One prompt serves every receiver of the room: true only for the first device waiting on auth.
		public bool CheckAndAddDevicesWaitingOnAuthIfNeeded(_DTRemoteDevice* device)
		{
			// Example: the first device finds the list null and gets true; a second device
			// arriving before the password is sent gets false.
			bool firstWaiting = devicesWaitingForAuth == null;
			devicesWaitingForAuth = Module1.SQListAppend(devicesWaitingForAuth, device, 0);
			return firstWaiting;
		}

		public void SetNativeCallback(IDittoDirectorCallback callback)
		{
			this.callback = callback;
		}

		public IDittoDirectorCallback GetNativeCallback()
		{
			return callback;
		}

		public bool DTNativeGetConfigWithRoomCode(string roomCode)
		{
			_SQString* str = Module1.StringToSQString(roomCode);
			bool retVal = Module1.DTRemoteClientGetConfigWithRoomCode(remoteClient, str);
			Module1.SQObjectRelease(str);
			return retVal;
		}

		public void DTNativeConnectToDevices()
		{
			Module1.DTRemoteClientConnectToDevices(remoteClient);
		}

		public void DTNativeDisconnectFromDevices()
		{
			Module1.DTRemoteClientDisconnectFromDevices(remoteClient);
		}

		/// <summary>
		/// A null password is treated as a cancel and disconnects from all devices instead of
		/// sending. Either way the waiting list is cleared afterwards, so the next device needing
		/// auth prompts again.
		/// </summary>
		public void DTNativeSendRoomPassword(string password)
		{
			if (password == null) {
				Module1.DTRemoteClientDisconnectFromDevices(remoteClient);
			} else {
				_SQString* str = Module1.StringToSQString(password);
				Module1.DTRemoteClientSendRoomPassword(remoteClient, str);
				Module1.SQObjectRelease(str);
			}

			if (devicesWaitingForAuth != null) {
				_SQList* item;
				// Each pass removes the head element and keeps the returned list as the new head,
				// stopping when SQListRemove returns null.
				do {
					item = devicesWaitingForAuth;
					_DTRemoteDevice* device = (_DTRemoteDevice*)item->element;
					item = Module1.SQListRemove(item, device);
					devicesWaitingForAuth = item;
				} while (item != null);
			}

			devicesWaitingForAuth = null;
		}

		public bool GetEnableApproveDeny()
		{
			return Module1.DTRemoteClientGetEnableApproveDeny(remoteClient);
		}

		public void SetEnableApproveDeny(bool enable)
		{
			Module1.DTRemoteClientSetEnableApproveDeny(remoteClient, enable);
		}

		/// <summary>
		/// Needs connection.Remote to be set, which RefreshConnections does for every connection it
		/// builds.
		/// </summary>
		public void ApproveDenyReceiverConnection(DittoRemoteConnection connection, bool approve)
		{
			_DTRemoteDevice* device = connection.Remote.GetNativeReceiver();
			if (!approve) {
				// Denying a connection still at the Prompt stage sends a deny answer; any other
				// connection is disconnected instead.
				if (connection.StartupVisibility == DTNConnectionStartupVisibility.Prompt)
					Module1.DTRemoteClientApproveDenyReceiverConnection(remoteClient, device, connection.ClientIndex, false);
				else
					Module1.DTRemoteClientDisconnectReceiverConnection(remoteClient, device, connection.ClientIndex);
			} else {
				Module1.DTRemoteClientApproveDenyReceiverConnection(remoteClient, device, connection.ClientIndex, true);
			}
		}

		public string GetRoomName()
		{
			return Module1.SQStringToManaged(Module1.DTRemoteClientGetRoomName(remoteClient));
		}

		public DTNRemoteSecurityType GetSecurityType()
		{
			// This cast and the one in GetConfigStatus map by number, so these enums' values must
			// match what the native client returns.
			return (DTNRemoteSecurityType)Module1.DTRemoteClientGetSecurityType(remoteClient);
		}

		public DTNConfigSearchStatus GetConfigStatus()
		{
			return (DTNConfigSearchStatus)Module1.DTRemoteClientGetConfigStatus(remoteClient);
		}
	}
}
