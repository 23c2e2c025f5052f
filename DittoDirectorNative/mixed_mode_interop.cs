internal partial class Module1
{
	/// <summary>
	/// The FixedAddressValueType attribute keeps each of these statics at one address for the life
	/// of the process, so native code and the pointer code here can hold their addresses.
	/// ShutdownFlag is the once-only latch for OnDomainUnload. The first caller swaps it from 0 to
	/// 1 and gets through; later callers see 1 and do nothing. ResetStartupFlag sets it back to 0.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static int ShutdownFlag;
	/// <summary>
	/// A progress marker for module start-up. Within this class it is only ever set back to 0, by
	/// ResetProgressCurrent.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static CrtImplementationDetails.Progress ProgressCurrent;
	/// <summary>
	/// A progress marker that is set back to 0 by ResetProgressPending.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static CrtImplementationDetails.Progress ProgressPending;
	/// <summary>
	/// OnDomainUnload does no cleanup at all while this is 0. ResetInitializedFlag sets it back to
	/// 0.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static int InitializedFlag;
	/// <summary>
	/// Set back to false by ResetLoadPending.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static bool LoadPending;
	/// <summary>
	/// A progress marker that is set back to 0 by ResetProgressPrevious.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static CrtImplementationDetails.Progress ProgressPrevious;
	/// <summary>
	/// A progress marker that is set back to 0 by ResetProgressFinal.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static CrtImplementationDetails.Progress ProgressFinal;
	/// <summary>
	/// The end of the app-domain exit list. _initatexit_app_domain sets it to the same encoded
	/// value as the begin field, which marks the list as empty.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitend_app_domain;
	/// <summary>
	/// Holds a GCHandle as a raw pointer, and null means no handle. GetManagedHandleValue turns the
	/// pointer back into a GCHandle. SetManagedHandleValue clears it before a new handle is
	/// allocated.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static unsafe void* ManagedHandleSlot;
	/// <summary>
	/// The number of holders of the managed handle. IncrementRefCount restarts it at 0 whenever the
	/// handle is missing, and DecrementRefCount frees the handle when the count drops to 0.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static int RefCount;
	/// <summary>
	/// The capacity of the app-domain exit list, counted in entries and not bytes. The 256-byte
	/// block holds 32 function pointers of 8 bytes each in a 64-bit process.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static ulong __exit_list_size_app_domain;
	/// <summary>
	/// The start of the app-domain exit list. It is stored in the form EncodePointer returns, so it
	/// must go through DecodePointer before it can be used as an address.
	/// </summary>
	[System.Runtime.CompilerServices.FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// Reverses EncodePointer. The exit-list pointers kept in this class are stored encoded, so
	/// they point nowhere useful until they are decoded.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint="DecodePointer", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall, ThrowOnUnmappableChar=false, BestFitMapping=false)]
	[System.Security.SecurityCritical]
	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* DecodePointer(void* _Ptr);
	/// <summary>
	/// Encodes a pointer so that the stored value is not the raw address. _initatexit_m and
	/// _initatexit_app_domain store their list starts this way.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint="EncodePointer", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall, ThrowOnUnmappableChar=false, BestFitMapping=false)]
	[System.Security.SecurityCritical]
	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* EncodePointer(void* _Ptr);
	/// <summary>
	/// Takes the same level enum that SQLogStart takes.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static void SQLogUpdateLevel(_SQLogLevel level);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static void SQLogStart(_SQLogLevel level);

	/// <summary>
	/// Converts UTF-16 text to a multibyte code page. On failure it returns 0, and because
	/// SetLastError is on, the Win32 error can then be read with Marshal.GetLastWin32Error.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet=System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling=true, SetLastError=true, ThrowOnUnmappableChar=false)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe int WideCharToMultiByte(uint codePage, uint flags, char* wideChars, int wideCharCount, sbyte* multiBytes, int multiByteSize, sbyte* DefaultChar, int* UsedDefaultChar);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void* AllocateBlock(ulong size);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static void SQLogEnableConsoleOutput();

	/// <summary>
	/// There are two delete overloads. This one also passes the block size; the one bound further
	/// down takes only the pointer.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void delete(void* block, ulong size);

	/// <summary>
	/// This C++ runtime helper and __std_exception_destroy work as a pair on the message data of a
	/// C++ exception object.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("VCRUNTIME140.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet=System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling=true, SetLastError=true, ThrowOnUnmappableChar=false)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void __std_exception_copy(__std_exception_data* source, __std_exception_data* destination);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static void SQLogEnableSystemOutput();

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void FreeSized(void* block, ulong size);

	/// <summary>
	/// ReleaseNativeHandle frees through this call.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void FreeBlock(void* block);

	[System.Runtime.InteropServices.DllImport("VCRUNTIME140.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet=System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling=true, SetLastError=true, ThrowOnUnmappableChar=false)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void __std_exception_destroy(__std_exception_data* data);

	/// <summary>
	/// A bounded formatter. The arguments pointer is a C variable-argument list, not a managed
	/// array.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe int vsnprintf_s(sbyte* buffer, ulong bufferSize, ulong maxCount, sbyte* format, sbyte* arguments);

	/// <summary>
	/// Reports the number of converted characters through the first pointer, with the terminating
	/// zero counted. A nonzero return is an error code.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("ucrtbase.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet=System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling=true, SetLastError=true, ThrowOnUnmappableChar=false)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe int wcstombs_s(ulong* convertedCount, sbyte* destination, ulong destinationSize, char* source, ulong maxCount);

	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet=System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling=true, SetLastError=true, ThrowOnUnmappableChar=false)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void* LocalFree(void* memory);

	/// <summary>
	/// When the allocate-buffer flag is passed, the system allocates the output buffer itself, and
	/// that buffer has to be freed with LocalFree.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet=System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling=true, SetLastError=true, ThrowOnUnmappableChar=false)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe uint FormatMessageW(uint flags, void* source, uint messageId, uint languageId, char* buffer, uint size, sbyte** Arguments);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void delete(void* block);

	/// <summary>
	/// This is LocalAlloc bound under another name. Memory from it is released with LocalFree.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint="LocalAlloc", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet=System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling=true, SetLastError=true, ThrowOnUnmappableChar=false)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void* AllocateLocalMemory(uint flags, ulong size);

	/// <summary>
	/// Returns the C characters of an SQString. SQStringToManaged checks the length and the object
	/// type before it calls this.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe sbyte* SQStringCString(_SQString* obj);

	/// <summary>
	/// Builds an SQString from a C string with an explicit length, so the text does not have to end
	/// in a zero byte at that length.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe _SQString* SQStringWithCString(sbyte* cString, uint length);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe _SQObjectType SQObjectGetType(void* obj);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe uint SQStringGetLength(_SQString* obj);

	[System.Runtime.InteropServices.DllImport("ucrtbase.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet=System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling=true, SetLastError=true, ThrowOnUnmappableChar=false)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe sbyte* _strdup(sbyte* _String);

	/// <summary>
	/// Creates the client pointer that every DTRemoteClient call below takes as its first argument.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe _DTRemoteClient* DTRemoteClientCreate(_SQString* firstString, _SQString* secondString);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe _SQString* DTRemoteClientGetRoomName(_DTRemoteClient* client);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void DTRemoteClientConnectToDevices(_DTRemoteClient* client);

	/// <summary>
	/// Stores an opaque context pointer on the client. The Handle methods below decode their
	/// context argument with GCHandle.FromIntPtr as a DittoDirectorNative. Any context set here
	/// that reaches them must therefore be a value produced by GCHandle.ToIntPtr for such an
	/// object.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void DTRemoteClientSetCallbackContext(_DTRemoteClient* client, void* context);

	/// <summary>
	/// MarshalAs U1 passes the bool as a single byte instead of the four-byte Win32 BOOL that
	/// P/Invoke uses by default. The other bool arguments and returns in this class are marshalled
	/// the same way.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void DTRemoteClientApproveDenyReceiverConnection(_DTRemoteClient* client, _DTRemoteDevice* device, int code, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool isApprove);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void SQObjectRelease(void* obj);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void DTRemoteClientDisconnectReceiverConnection(_DTRemoteClient* client, _DTRemoteDevice* device, int errorCode);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	extern internal static unsafe bool DTRemoteClientGetConfigWithRoomCode(_DTRemoteClient* client, _SQString* roomCode);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe DTRemoteSecurityType DTRemoteClientGetSecurityType(_DTRemoteClient* client);

	/// <summary>
	/// Winsock calls need a successful WSAStartup first. The requested version is packed into a
	/// ushort with the major number in the low byte. A return of 0 means success.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("WS2_32.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet=System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling=true, SetLastError=true, ThrowOnUnmappableChar=false)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe int WSAStartup(ushort versionRequested, WSAData* data);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe _SQList* SQListAppend(_SQList* list, void* newElement, ulong num_bytes_to_copy);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	extern internal static unsafe bool DTRemoteClientIsAnyReceiverConnected(_DTRemoteClient* client);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void SQKVStoreSetWindowsRegistryPath(sbyte* newPath);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void SQLogEnableFileOutput(sbyte* logFileName, sbyte* logDirPath);

	/// <summary>
	/// Returns the client's device list as a native SQList pointer.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe _SQList* DTRemoteClientGetDevices(_DTRemoteClient* client);

	/// <summary>
	/// Wraps a C string as an SQString constant.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe _SQString* __SQStringMakeConstantString(sbyte* cString);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	extern internal static unsafe bool DTRemoteClientGetEnableApproveDeny(_DTRemoteClient* client);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void DTRemoteClientSetEnableApproveDeny(_DTRemoteClient* client, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool enable);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void DTRemoteClientSendRoomPassword(_DTRemoteClient* client, _SQString* password);

	/// <summary>
	/// The value returned here has the same type that DispatchConfigSearchStatus receives and then
	/// casts to the managed enum.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe DTConfigSearchStatus DTRemoteClientGetConfigStatus(_DTRemoteClient* pClient);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void DTRemoteClientDisconnectFromDevices(_DTRemoteClient* client);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe _SQList* SQListRemove(_SQList* list, void* elementToRemove);

	/// <summary>
	/// The result is read with SQArrayCount and SQArrayObjectAtIndex.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe _SQArray* DTRemoteDeviceGetConnections(_DTRemoteDevice* device);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe _SQString* DTRemoteDeviceGetName(_DTRemoteDevice* pDevice);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe int SQNumberSInt32Value(_SQNumber* obj);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe uint SQArrayCount(_SQArray* array);

	/// <summary>
	/// Looks up a dictionary entry by a C-string key and returns an untyped object pointer.
	/// SQObjectGetType can check that pointer before it is cast.
	/// </summary>
	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void* SQDictionaryObjectForCKey(_SQDictionary* dictionary, sbyte* key);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void* SQArrayObjectAtIndex(_SQArray* array, uint index);

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	extern internal static unsafe bool DTRemoteDeviceGetIsConnected(_DTRemoteDevice* device);

	[System.Runtime.InteropServices.DllImport("VCRUNTIME140.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet=System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling=true, SetLastError=true, ThrowOnUnmappableChar=false)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);

	[System.Runtime.InteropServices.DllImport("VCRUNTIME140.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet=System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling=true, SetLastError=true, ThrowOnUnmappableChar=false)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void** __current_exception_context();

	[System.Runtime.InteropServices.DllImport("ucrtbase.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet=System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling=true, SetLastError=true, ThrowOnUnmappableChar=false)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static void terminate();

	[System.Runtime.InteropServices.DllImport("VCRUNTIME140.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet=System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling=true, SetLastError=true, ThrowOnUnmappableChar=false)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void** __current_exception();

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static unsafe void* _getFiberPtrId();

	[System.Runtime.InteropServices.DllImport("ucrtbase.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet=System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling=true, SetLastError=true, ThrowOnUnmappableChar=false)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static void _cexit();

	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet=System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling=true, SetLastError=true, ThrowOnUnmappableChar=false)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static void Sleep(uint dwMilliseconds);

	[System.Runtime.InteropServices.DllImport("ucrtbase.dll", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet=System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling=true, SetLastError=true, ThrowOnUnmappableChar=false)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static void abort();

	[System.Runtime.InteropServices.DllImport("DittoRemoteCore", CallingConvention=System.Runtime.InteropServices.CallingConvention.Cdecl)]
	[System.Security.SuppressUnmanagedCodeSecurity]
	extern internal static void __security_init_cookie();

	/// <summary>
	/// Frees the pointer stored in the first pointer-sized field of the block, not the block
	/// itself. The memory of the block stays with whoever owns it.
	/// </summary>
	internal unsafe static void ReleaseNativeHandle(DetailOpaqueBlock8* d)
	{
		FreeBlock(*(void**)d);
	}

	/// <summary>
	/// A null pointer gives null. Otherwise the characters are read up to the terminating zero
	/// byte.
	/// </summary>
	internal unsafe static string ToManagedString(sbyte* charArray)
	{
		if (charArray == null)
		{
			return null;
		}
		return new string(charArray);
	}

	/// <summary>
	/// Three cases give null: a null pointer, a length of 0, or an object whose type is not
	/// OT_STRING. An empty native string therefore comes back as null, not as "". The null test
	/// comes first, and the &amp;&amp; chain stops there, so the native getters are never called
	/// with a null pointer.
	/// </summary>
	internal unsafe static string SQStringToManaged(_SQString* sqString)
	{
		string retString = null;
		if (sqString != null && SQStringGetLength(sqString) > 0U && SQObjectGetType(sqString) == _SQObjectType.OT_STRING)
		{
			retString = new string(SQStringCString(sqString));
		}
		return retString;
	}

	/// <summary>
	/// Native callbacks receive the GCHandle of the owning DittoDirectorNative as their context,
	/// and FromIntPtr turns it back into the object. The status is cast straight to
	/// DTNConfigSearchStatus, so the numbers in the native and managed enums have to match.
	/// </summary>
	internal unsafe static void DispatchConfigSearchStatus(_DTRemoteClient* client, DTConfigSearchStatus status, void* context)
	{
		System.IntPtr contextPointer = new System.IntPtr(context);
		System.Runtime.InteropServices.GCHandle contextHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(contextPointer);
		((DittoDirectorNative.DittoDirectorNative)contextHandle.Target).GetNativeCallback().DTNativeConfigSearchStatusCallback((DittoDirectorNative.DTNConfigSearchStatus)status);
	}

	/// <summary>
	/// The auth callback is raised only when CheckAndAddDevicesWaitingOnAuthIfNeeded returns true
	/// for this device; otherwise the handler returns without notifying. The room name and security
	/// type come from the client, not the device, and an empty room name reaches the callback as
	/// null.
	/// </summary>
	internal unsafe static void HandleDeviceWantsAuth(_DTRemoteClient* client, _DTRemoteDevice* device, void* context)
	{
		System.IntPtr contextPointer = new System.IntPtr(context);
		System.Runtime.InteropServices.GCHandle contextHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(contextPointer);
		DittoDirectorNative.DittoDirectorNative nativeObject = (DittoDirectorNative.DittoDirectorNative)contextHandle.Target;
		DittoDirectorNative.IDittoDirectorCallback callback = nativeObject.GetNativeCallback();
		if (nativeObject.CheckAndAddDevicesWaitingOnAuthIfNeeded(device))
		{
			_SQString* roomNameString = DTRemoteClientGetRoomName(client);
			DittoDirectorNative.DTNRemoteSecurityType type = (DittoDirectorNative.DTNRemoteSecurityType)DTRemoteClientGetSecurityType(client);
			string roomName = SQStringToManaged(roomNameString);
			callback.DTNativeRemoteDeviceWantsAuthCallback(type, roomName);
		}
	}

	/// <summary>
	/// Forwards the connect event with no arguments, so the device pointer is not passed on to the
	/// managed side.
	/// </summary>
	internal unsafe static void HandleDeviceConnected(_DTRemoteClient* client, _DTRemoteDevice* device, void* context)
	{
		System.IntPtr contextPointer = new System.IntPtr(context);
		System.Runtime.InteropServices.GCHandle contextHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(contextPointer);
		((DittoDirectorNative.DittoDirectorNative)contextHandle.Target).GetNativeCallback().DTNativeRemoteDeviceConnectedCallback();
	}

	/// <summary>
	/// Receivers that are still connected are counted from the client while this handler runs. The
	/// managed side can therefore tell a last disconnect (false) from a partial one (true), along
	/// with the native error code.
	/// </summary>
	internal unsafe static void HandleDeviceDisconnected(_DTRemoteClient* client, _DTRemoteDevice* device, int error, void* context)
	{
		System.IntPtr contextPointer = new System.IntPtr(context);
		System.Runtime.InteropServices.GCHandle contextHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(contextPointer);
		DittoDirectorNative.IDittoDirectorCallback callback = ((DittoDirectorNative.DittoDirectorNative)contextHandle.Target).GetNativeCallback();
		bool anyConnected = DTRemoteClientIsAnyReceiverConnected(client);
		callback.DTNativeRemoteDeviceDisconnectedCallback(error, anyConnected);
	}

	/// <summary>
	/// Forwards the list-updated event. The managed side is expected to read the devices again
	/// itself.
	/// </summary>
	internal unsafe static void HandleDeviceListUpdated(_DTRemoteClient* client, void* context)
	{
		System.IntPtr contextPointer = new System.IntPtr(context);
		System.Runtime.InteropServices.GCHandle contextHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(contextPointer);
		((DittoDirectorNative.DittoDirectorNative)contextHandle.Target).GetNativeCallback().DTNativeRemoteDeviceListUpdatedCallback();
	}

	/// <summary>
	/// Forwards the moderator-exists event with no data.
	/// </summary>
	internal unsafe static void HandleModeratorAlreadyExists(_DTRemoteClient* client, void* context)
	{
		System.IntPtr contextPointer = new System.IntPtr(context);
		System.Runtime.InteropServices.GCHandle contextHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(contextPointer);
		((DittoDirectorNative.DittoDirectorNative)contextHandle.Target).GetNativeCallback().DTNativeRemoteAlreadyHasModeratorCallback();
	}

	/// <summary>
	/// Reads the room name at the time of the event. An empty or non-string name reaches the
	/// callback as null.
	/// </summary>
	internal unsafe static void HandleModeratorControlsDisabled(_DTRemoteClient* client, void* context)
	{
		System.IntPtr contextPointer = new System.IntPtr(context);
		System.Runtime.InteropServices.GCHandle contextHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(contextPointer);
		DittoDirectorNative.IDittoDirectorCallback callback = ((DittoDirectorNative.DittoDirectorNative)contextHandle.Target).GetNativeCallback();
		string roomName = SQStringToManaged(DTRemoteClientGetRoomName(client));
		callback.DTNativeRemoteModeratorControlsDisabledCallback(roomName);
	}

	/// <summary>
	/// Forwards the security-changed event with no data. The new security type can be read later
	/// with DTRemoteClientGetSecurityType.
	/// </summary>
	internal unsafe static void HandleModeratorSecurityChanged(_DTRemoteClient* client, void* context)
	{
		System.IntPtr contextPointer = new System.IntPtr(context);
		System.Runtime.InteropServices.GCHandle contextHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(contextPointer);
		((DittoDirectorNative.DittoDirectorNative)contextHandle.Target).GetNativeCallback().DTNativeRemoteModeratorSecurityChangedCallback();
	}

	/// <summary>
	/// Used when cleanup after a failed load throws as well. Both the first exception and the one
	/// from cleanup are kept in the thrown exception.
	/// </summary>
	internal static void ThrowNestedLoadException(System.Exception innerException, System.Exception nestedException)
	{
		throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	/// <summary>
	/// Throws a module load exception that carries only the message.
	/// </summary>
	internal static void ThrowLoadError(string errorMessage)
	{
		throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
	}

	internal static void ThrowLoadErrorWithInner(string errorMessage, System.Exception innerException)
	{
		throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
	}

	/// <summary>
	/// Passes the handler to the shared ModuleUninitializer, which OnDomainUnload is registered
	/// with in FailUnloadRegistration.
	/// </summary>
	internal static void RegisterUnloadHandler(System.EventHandler handler)
	{
		CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	/// <summary>
	/// 0 and 1 are the Windows DllMain reasons for process detach and process attach, and managed
	/// code is reported unsafe during those. Every other value, thread attach and detach included,
	/// counts as safe.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		switch (__scrt_native_dllmain_reason)
		{
			case 0U:
			case 1U:
				return false;
		}
		return true;
	}

	/// <summary>
	/// The cookie argument is never read, and the method always returns 0.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal unsafe static int KeepCookieAlive(void* cookie)
	{
		System.GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// &amp;&amp; binds tighter than ||. The result is true in two cases: the module is initialized
	/// and no app-domain exit callbacks are pending; or this is the default domain, no process-exit
	/// cleanup is pending, and native startup is back to uninitialized. For example, initialized
	/// with nothing pending gives true whatever the second group holds.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool ShouldUninitializeNative()
	{
		return IsModuleInitialized() && !AppDomainExitCallbacksPending || IsDefaultAppDomain() && !ProcessExitCleanupPending && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized;
	}

	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool IsNativeStartupComplete()
	{
		return NativeStartupComplete;
	}

	/// <summary>
	/// Each Reset method sets one state field back to its zero value. ResetStartupFlag is the one
	/// that clears ShutdownFlag.
	/// </summary>
	internal static void ResetInitializedFlag()
	{
		InitializedFlag = 0;
	}

	internal static void ResetStartupFlag()
	{
		ShutdownFlag = 0;
	}

	internal static void ResetLoadPending()
	{
		LoadPending = false;
	}

	internal static void ResetProgressPrevious()
	{
		ProgressPrevious = 0;
	}

	internal static void ResetProgressCurrent()
	{
		ProgressCurrent = 0;
	}

	internal static void ResetProgressFinal()
	{
		ProgressFinal = 0;
	}

	internal static void ResetProgressPending()
	{
		ProgressPending = 0;
	}

	/// <summary>
	/// The message is stored before ThrowModuleLoadFailed runs, so anything that reads the load
	/// error message afterwards reports the default-domain stage.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal unsafe static void FailDefaultDomainInit(CrtImplementationDetails.LanguageSupport* d)
	{
		SetLoadErrorMessage((gcroot*)d, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		ThrowModuleLoadFailed();
	}

	/// <summary>
	/// The message is set before the handler is added. If adding OnDomainUnload throws, the load
	/// error that gets reported names the unload-registration stage.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal unsafe static void FailUnloadRegistration(CrtImplementationDetails.LanguageSupport* d)
	{
		SetLoadErrorMessage((gcroot*)d, "The C++ module failed to load during registration for the unload events.\n");
		RegisterUnloadHandler(new System.EventHandler(OnDomainUnload));
	}

	/// <summary>
	/// Runs the app exit callback. OnDomainUnload and ReleaseOnFailure call this before they decide
	/// on process-level cleanup.
	/// </summary>
	[System.Security.SecurityCritical]
	internal static void RunAppExitCallback()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// The steps run in this order: run the exit callback, clear the pending flag, then shut the C
	/// runtime down with _cexit only if this module started it. After _cexit the startup state goes
	/// back to uninitialized, which ShouldUninitializeNative checks. ProcessExitCleanupPending is
	/// cleared last, and the method always returns 0.
	/// </summary>
	[System.Security.SecurityCritical]
	internal unsafe static int RunExitCleanup(void* cookie)
	{
		_exit_callback();
		AppDomainExitCallbacksPending = false;
		if (CrtStartedByModule)
		{
			_cexit();
			__scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
			CrtStartedByModule = false;
		}
		ProcessExitCleanupPending = false;
		return 0;
	}

	/// <summary>
	/// Runs at most once. InitializedFlag must be set, and Interlocked.Exchange lets only the first
	/// caller through. The app exit callback always runs, but process-level cleanup runs only for
	/// the caller that brings ModulesLoaded to 0. With two modules loaded, the first unload takes
	/// the count to 1 and skips cleanup; the second takes it to 0 and runs it.
	/// </summary>
	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
	[System.Runtime.ConstrainedExecution.PrePrepareMethod]
	[System.Security.SecurityCritical]
	internal static void OnDomainUnload(object sender, System.EventArgs e)
	{
		if (InitializedFlag != 0 && System.Threading.Interlocked.Exchange(ref ShutdownFlag, 1) == 0)
		{
			bool shouldRelease = System.Threading.Interlocked.Decrement(ref ModulesLoaded) == 0;
			RunAppExitCallback();
			if (shouldRelease)
			{
				RunProcessExitCleanup();
			}
		}
	}

	/// <summary>
	/// Gives back the ModulesLoaded increment made by LoadNativeModule, in the same way
	/// OnDomainUnload does. If the cleanup throws, ThrowNestedLoadException wraps that exception
	/// together with the original load failure. The bare catch handles thrown objects that are not
	/// System.Exception and passes null as the nested exception.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
	internal unsafe static void ReleaseOnFailure(CrtImplementationDetails.LanguageSupport* d, System.Exception innerException)
	{
		try
		{
			bool shouldRelease = System.Threading.Interlocked.Decrement(ref ModulesLoaded) == 0;
			RunAppExitCallback();
			if (shouldRelease)
			{
				RunProcessExitCleanup();
			}
		}
		catch(System.Exception exception)
		{
			ThrowNestedLoadException(innerException, exception);
		}
		catch
		{
			ThrowNestedLoadException(innerException, null);
		}
	}

	/// <summary>
	/// Gives the gcroot a fresh empty GCHandle and returns the same pointer. This has to run before
	/// the load error message can be set or read through it.
	/// </summary>
	[System.Security.SecurityCritical]
	internal unsafe static CrtImplementationDetails.LanguageSupport* AllocateLanguageSupport(CrtImplementationDetails.LanguageSupport* d)
	{
		AllocateAppDomainHandle((gcroot*)d);
		return d;
	}

	/// <summary>
	/// Frees the handle made by AllocateLanguageSupport. After this the gcroot holds null.
	/// </summary>
	[System.Security.SecurityCritical]
	internal unsafe static void FreeLanguageSupport(CrtImplementationDetails.LanguageSupport* d)
	{
		FreeAppDomainHandle((gcroot*)d);
	}

	/// <summary>
	/// The default message is stored first, so a failure anywhere in InitializeModule reports at
	/// least this text unless a later step stores its own.
	/// </summary>
	[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal unsafe static void LoadNativeModule(CrtImplementationDetails.LanguageSupport* d)
	{
		bool lockTaken = false;
		System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetLoadErrorMessage((gcroot*)d, "The C++ module failed to load.\n");
			// The increment sits in the finally block of an empty try inside a constrained region,
			// so a thread abort cannot land between the increment and setting lockTaken. lockTaken
			// then tells the catch blocks whether there is a count for ReleaseOnFailure to give
			// back.
			System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				System.Threading.Interlocked.Increment(ref ModulesLoaded);
				lockTaken = true;
			}
			InitializeModule(d);
		}
		catch(System.Exception exception)
		{
			if (lockTaken)
			{
				ReleaseOnFailure(d, exception);
			}
			// The message read here is whatever was stored last, so a stage that set its own
			// message is the one reported.
			ThrowLoadErrorWithInner(GetLoadErrorMessage((gcroot*)d), exception);
		}
		catch
		{
			if (lockTaken)
			{
				ReleaseOnFailure(d, null);
			}
			// Handles thrown objects that are not System.Exception. There is no inner exception to
			// attach.
			ThrowLoadErrorWithInner(GetLoadErrorMessage((gcroot*)d), null);
		}
	}

	/// <summary>
	/// The first pointer of a gcroot holds a GCHandle whose target is the current load error
	/// message. The cast throws if that target is not a string.
	/// </summary>
	[System.Security.SecuritySafeCritical]
	internal unsafe static string GetLoadErrorMessage(gcroot* d)
	{
		System.IntPtr handlePointer = new System.IntPtr(*(void**)d);
		System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)handlePointer;
		return (string)handle.Target;
	}

	/// <summary>
	/// A GCHandle copy refers to the same table entry, so setting Target on this local copy changes
	/// the shared handle. The same gcroot pointer is returned.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal unsafe static gcroot* SetLoadErrorMessage(gcroot* d, string message)
	{
		System.IntPtr handlePointer = new System.IntPtr(*(void**)d);
		System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)handlePointer;
		handle.Target = message;
		return d;
	}

	/// <summary>
	/// Frees the handle and nulls the slot. A later read then finds null instead of a handle that
	/// has already been freed.
	/// </summary>
	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal unsafe static void FreeAppDomainHandle(gcroot* d)
	{
		System.IntPtr handlePointer = new System.IntPtr(*(void**)d);
		System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)handlePointer;
		handle.Free();
		*(void**)d = null;
	}

	/// <summary>
	/// Allocates a normal handle with no target and stores its value in the slot.
	/// SetLoadErrorMessage fills in the target later.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecuritySafeCritical]
	internal unsafe static gcroot* AllocateAppDomainHandle(gcroot* d)
	{
		System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.Alloc(null);
		System.IntPtr handlePointer = (System.IntPtr)handle;
		*(void**)d = handlePointer.ToPointer();
		return d;
	}

	/// <summary>
	/// Returns the GCHandle boxed as a ValueType, or null when the slot is empty.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal unsafe static System.ValueType GetManagedHandleValue()
	{
		if (ManagedHandleSlot != null)
		{
			System.IntPtr handlePointer = new System.IntPtr(ManagedHandleSlot);
			return (System.ValueType)System.Runtime.InteropServices.GCHandle.FromIntPtr(handlePointer);
		}
		return null;
	}

	/// <summary>
	/// Clears the slot before AllocateManagedHandle stores the new one.
	/// </summary>
	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal unsafe static void SetManagedHandleValue(object value)
	{
		ManagedHandleSlot = null;
		AllocateManagedHandle(value);
	}

	/// <summary>
	/// True when ReadManagedHandle returns anything other than null.
	/// </summary>
	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool HasManagedHandle()
	{
		return ReadManagedHandle() != null;
	}

	/// <summary>
	/// Creates the handle lazily around a fresh object, both the first time and after a free.
	/// RefCount restarts at 0 at that point, so the first holder always sees 1. For example, with
	/// no handle and a stale count of 5, the handle is made, the count becomes 0, and then it
	/// becomes 1.
	/// </summary>
	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static void IncrementRefCount()
	{
		if (!HasManagedHandle())
		{
			SetManagedHandleValue(new object());
			RefCount = 0;
		}
		RefCount = RefCount + 1;
	}

	/// <summary>
	/// When the count reaches 0 the handle is freed, so the next IncrementRefCount creates a new
	/// one.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal static void DecrementRefCount()
	{
		RefCount = RefCount - 1;
		if (RefCount == 0)
		{
			FreeManagedHandle();
		}
	}

	/// <summary>
	/// Always increments the count, then reports whether a handle exists afterwards.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool TryAcquireRef()
	{
		IncrementRefCount();
		return HasManagedHandle();
	}

	/// <summary>
	/// Gives back one reference taken by TryAcquireRef.
	/// </summary>
	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal static void ReleaseRef()
	{
		DecrementRefCount();
	}

	/// <summary>
	/// On success this reserves a 256-byte unmanaged block for the process-exit list. Begin and end
	/// both hold the encoded start, which means the list is empty. The size is 32 entries: 256
	/// bytes divided by 8-byte function pointers. It returns 1 on success and 0 when no reference
	/// could be taken.
	/// </summary>
	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		bool managed = true;
		int ret = 0;
		if (TryAcquireRef() == managed)
		{
			System.IntPtr memory = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
			void* encoded = EncodePointer(memory.ToPointer());
			ProcessExitListBegin = (delegate*<void>*)encoded;
			ProcessExitListEnd = ProcessExitListBegin;
			ProcessExitListSize = 32;
			ret = 1;
		}
		return ret;
	}

	/// <summary>
	/// Does the same as _initatexit_m for the app-domain list. Unlike _initatexit_m, it returns 1
	/// even when no reference was taken.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal unsafe static int _initatexit_app_domain()
	{
		bool managed = true;
		if (TryAcquireRef() == managed)
		{
			System.IntPtr memory = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
			void* encoded = EncodePointer(memory.ToPointer());
			__onexitbegin_app_domain = (delegate*<void>*)encoded;
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32;
		}
		return 1;
	}

	/// <summary>
	/// Returns the handle of the module that holds ThisModule, which ResolveMethodPointer resolves
	/// tokens against.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	internal static System.ModuleHandle GetThisModuleHandle()
	{
		return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// The pointer value is really a metadata method token. It is cast to int, resolved in this
	/// module, and the method's native entry point is returned as a callable pointer. A value that
	/// is not a valid method token in this module makes ResolveMethodHandle throw.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.Security.SecurityCritical]
	internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		System.ModuleHandle moduleHandle = GetThisModuleHandle();
		System.RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)(void*)methodToken);
		System.IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
