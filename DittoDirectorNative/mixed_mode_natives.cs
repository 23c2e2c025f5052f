// The natives of the Ditto core that the wrapper needs beside those of mixed_mode_interop.cs,
// and the callbacks that it hands to the core.
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Cdecl must match the calling convention the core uses when it calls through these pointers.
	/// A mismatch corrupts the stack on every callback.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal unsafe delegate void ConfigSearchStatusCallback(_DTRemoteClient* client, DTConfigSearchStatus status, void* context);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal unsafe delegate void DeviceCallback(_DTRemoteClient* client, _DTRemoteDevice* device, void* context);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal unsafe delegate void DeviceErrorCallback(_DTRemoteClient* client, _DTRemoteDevice* device, int error, void* context);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal unsafe delegate void ClientCallback(_DTRemoteClient* client, void* context);

	// The functions a client calls back, in the order the core keeps them.
	internal struct DTRemoteClientCallbacks
	{
		/// <summary>
		/// The fields must stay in this order and must all be pointer-sized, because the core reads
		/// the struct by position. Reordering them would send each event to the wrong handler.
		/// </summary>
		public IntPtr configSearchStatus;
		public IntPtr deviceWantsAuth;
		public IntPtr deviceConnected;
		public IntPtr deviceDisconnected;
		public IntPtr deviceListUpdated;
		public IntPtr moderatorAlreadyExists;
		public IntPtr moderatorControlsDisabled;
		public IntPtr moderatorSecurityChanged;
	}

	// Kept alive for as long as the core may call them.
	private static unsafe readonly ConfigSearchStatusCallback configSearchStatusCallback = DispatchConfigSearchStatus;
	private static unsafe readonly DeviceCallback deviceWantsAuthCallback = HandleDeviceWantsAuth;
	private static unsafe readonly DeviceCallback deviceConnectedCallback = HandleDeviceConnected;
	private static unsafe readonly DeviceErrorCallback deviceDisconnectedCallback = HandleDeviceDisconnected;
	private static unsafe readonly ClientCallback deviceListUpdatedCallback = HandleDeviceListUpdated;
	private static unsafe readonly ClientCallback moderatorAlreadyExistsCallback = HandleModeratorAlreadyExists;
	private static unsafe readonly ClientCallback moderatorControlsDisabledCallback = HandleModeratorControlsDisabled;
	private static unsafe readonly ClientCallback moderatorSecurityChangedCallback = HandleModeratorSecurityChanged;

	[DllImport("DittoRemoteCore", CallingConvention = CallingConvention.Cdecl)]
	internal static extern unsafe void* SQObjectRetain(void* obj);

	[DllImport("DittoRemoteCore", CallingConvention = CallingConvention.Cdecl)]
	internal static extern unsafe void DTRemoteClientSetCallbacks(_DTRemoteClient* client, DTRemoteClientCallbacks* callbacks);

	[DllImport("DittoRemoteCore", CallingConvention = CallingConvention.Cdecl)]
	internal static extern void SQLogMessage(_SQLogLevel level, [MarshalAs(UnmanagedType.LPStr)] string tag, [MarshalAs(UnmanagedType.LPStr)] string message);

	internal static unsafe _SQString* StringToSQString(string str)
	{
		// A null string becomes a null native string, not an empty one.
		if (str == null)
		{
			return null;
		}
		// The length passed is the UTF-8 byte count, not the character count. For example, "é" is
		// 1 char but 2 bytes, so 2 is passed. No terminator is appended.
		byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);
		fixed (byte* chars = bytes)
		{
			// The array is pinned only inside this block. For an empty string the fixed pointer is
			// null, so the core gets a null pointer with length 0.
			return SQStringWithCString((sbyte*)chars, (uint)bytes.Length);
		}
	}

	// Registers Module1's dispatchers as the client's callbacks.
	internal static unsafe void SetClientCallbacks(_DTRemoteClient* client)
	{
		// This struct lives in this stack frame, so its address is valid only during the call
		// below.
		DTRemoteClientCallbacks callbacks = new DTRemoteClientCallbacks
		{
			configSearchStatus = Marshal.GetFunctionPointerForDelegate(configSearchStatusCallback),
			deviceWantsAuth = Marshal.GetFunctionPointerForDelegate(deviceWantsAuthCallback),
			deviceConnected = Marshal.GetFunctionPointerForDelegate(deviceConnectedCallback),
			deviceDisconnected = Marshal.GetFunctionPointerForDelegate(deviceDisconnectedCallback),
			deviceListUpdated = Marshal.GetFunctionPointerForDelegate(deviceListUpdatedCallback),
			moderatorAlreadyExists = Marshal.GetFunctionPointerForDelegate(moderatorAlreadyExistsCallback),
			moderatorControlsDisabled = Marshal.GetFunctionPointerForDelegate(moderatorControlsDisabledCallback),
			moderatorSecurityChanged = Marshal.GetFunctionPointerForDelegate(moderatorSecurityChangedCallback),
		};
		DTRemoteClientSetCallbacks(client, &callbacks);
	}

	internal static unsafe string GetDictionaryString(_SQDictionary* dictionary, string key)
	{
		return SQStringToManaged((_SQString*)GetDictionaryObject(dictionary, key));
	}

	internal static unsafe int GetDictionaryInt(_SQDictionary* dictionary, string key)
	{
		_SQNumber* number = (_SQNumber*)GetDictionaryObject(dictionary, key);
		// A missing key gives 0, so a stored 0 and an absent entry look the same.
		return number == null ? 0 : SQNumberSInt32Value(number);
	}

	private static unsafe void* GetDictionaryObject(_SQDictionary* dictionary, string key)
	{
		// The core takes a C string, so the terminator is added by hand. "name" becomes 5 bytes.
		// ASCII turns any non-ASCII key character into '?'.
		byte[] cKey = System.Text.Encoding.ASCII.GetBytes(key + "\0");
		fixed (byte* chars = cKey)
		{
			return SQDictionaryObjectForCKey(dictionary, (sbyte*)chars);
		}
	}
}

namespace DittoDirectorNative
{
	public sealed unsafe partial class DittoRemoteConnection
	{
		public DittoRemoteConnection(_SQDictionary* connection)
		{
			// A key the dictionary lacks leaves the int fields at 0, so startupVisibility falls
			// back to the enum member numbered 0.
			clientIndex = Module1.GetDictionaryInt(connection, "clientIndex");
			name = Module1.GetDictionaryString(connection, "name");
			ipAddress = Module1.GetDictionaryString(connection, "ipAddress");
			startupVisibility = (DTNConnectionStartupVisibility)Module1.GetDictionaryInt(connection, "startupVisibility");
		}
	}
}
