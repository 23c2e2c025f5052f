// Native types of the Ditto core as the wrapper sees them, and the module scaffolding that mixed_mode_interop.cs names.

// Opaque native objects, used through pointers only.
public struct _DTRemoteClient { }
public struct _DTRemoteDevice { }
public struct _SQString { }
public struct _SQArray { }
public struct _SQDictionary { }
public struct _SQNumber { }

// A node of a native list: the element first, then the next node.
public unsafe struct _SQList
{
	/// <summary>
	/// The layout must match the native node: the element pointer first, then the next pointer.
	/// </summary>
	public void* element;
	public _SQList* next;
}

/// <summary>
/// These numbers must match the core's own type codes.
/// </summary>
internal enum _SQObjectType
{
	OT_STRING = 0,
	OT_NUMBER = 1,
	OT_ARRAY = 2,
	OT_DICTIONARY = 3,
	OT_REMOTE_DEVICE = 4,
}

// Same order as Zaltefen.LogLevel.
internal enum _SQLogLevel
{
	/// <summary>
	/// These values are passed straight to SQLogMessage, so renumbering them changes the level the
	/// core logs at.
	/// </summary>
	E = 0,
	W = 1,
	I = 2,
	D = 3,
	V = 4,
}

/// <summary>
/// These values arrive from the core in ConfigSearchStatusCallback and must keep its numbering.
/// </summary>
internal enum DTConfigSearchStatus
{
	Started = 0,
	Failed = 1,
	Succeeded = 2,
}

internal enum DTRemoteSecurityType
{
	None = 0,
	OnScreenCode = 1,
	OneTimeCode = 2,
	Password = 3,
}

// C++/CLI's gcroot<T>: a GCHandle to a managed object, kept in native memory.
internal unsafe struct gcroot
{
	public void* handle;
}

internal unsafe struct DetailOpaqueBlock8
{
	public void* block;
}

// Room for the Windows WSADATA of either bitness; WSAStartup fills it.
internal unsafe struct WSAData
{
	public fixed byte data[408];
}

internal unsafe struct __std_exception_data
{
	public sbyte* _What;
	public bool _DoFree;
}

internal unsafe struct _EXCEPTION_POINTERS
{
	public void* ExceptionRecord;
	public void* ContextRecord;
}

internal enum __scrt_native_startup_state
{
	uninitialized = 0,
}

namespace CrtImplementationDetails
{
	internal enum Progress
	{
	}

	internal unsafe struct LanguageSupport
	{
		public gcroot errorMessageHandle;
	}

	internal class ThisModule
	{
	}

	internal class ModuleLoadException : System.Exception
	{
		public ModuleLoadException(string message) : base(message) { }

		public ModuleLoadException(string message, System.Exception innerException) : base(message, innerException) { }
	}

	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		public System.Exception NestedException { get; }

		public ModuleLoadExceptionHandlerException(string message, System.Exception innerException, System.Exception nestedException) : base(message, innerException)
		{
			NestedException = nestedException;
		}
	}

	// Runs the module's unload handlers when the app domain unloads.
	internal class ModuleUninitializer
	{
		internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

		internal void AddHandler(System.EventHandler handler)
		{
			System.AppDomain.CurrentDomain.DomainUnload += handler;
		}
	}
}

// Startup state of the module and the short helpers that mixed_mode_interop.cs calls.
internal partial class Module1
{
	internal static uint __scrt_native_dllmain_reason = uint.MaxValue;
	internal static __scrt_native_startup_state __scrt_current_native_startup_state;
	internal static bool NativeStartupComplete;
	internal static bool AppDomainExitCallbacksPending;
	internal static bool CrtStartedByModule;
	internal static bool ProcessExitCleanupPending;
	internal static int ModulesLoaded;
	internal static unsafe delegate*<void>* ProcessExitListBegin;
	internal static unsafe delegate*<void>* ProcessExitListEnd;
	internal static ulong ProcessExitListSize;

	/// <summary>
	/// Any non-zero flag counts as initialized.
	/// </summary>
	internal static bool IsModuleInitialized() { return InitializedFlag != 0; }

	internal static bool IsDefaultAppDomain() { return System.AppDomain.CurrentDomain.IsDefaultAppDomain(); }

	internal static void ThrowModuleLoadFailed() { ThrowLoadError("The C++ module failed to load.\n"); }

	/// <summary>
	/// The app-domain exit list is set up before the flag is set. This means the module never
	/// reports itself initialized without that list.
	/// </summary>
	internal static unsafe void InitializeModule(CrtImplementationDetails.LanguageSupport* d)
	{
		_initatexit_app_domain();
		InitializedFlag = 1;
		NativeStartupComplete = true;
	}

	internal static unsafe void RunProcessExitCleanup() { RunExitCleanup(null); }

	internal static unsafe void AllocateManagedHandle(object value)
	{
		// The handle keeps value from being collected until FreeManagedHandle runs. It is stored
		// as a raw pointer so native memory can hold it.
		ManagedHandleSlot = System.Runtime.InteropServices.GCHandle.ToIntPtr(System.Runtime.InteropServices.GCHandle.Alloc(value)).ToPointer();
	}

	internal static System.ValueType ReadManagedHandle() { return GetManagedHandleValue(); }

	internal static unsafe void FreeManagedHandle()
	{
		// The slot is cleared after Free, so a second call does nothing. Without that,
		// GCHandle.Free would be called on an already freed handle.
		if (ManagedHandleSlot != null)
		{
			System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(ManagedHandleSlot)).Free();
			ManagedHandleSlot = null;
		}
	}

	internal static unsafe void _app_exit_callback() { RunExitList(__onexitbegin_app_domain, __onexitend_app_domain); }

	internal static unsafe void _exit_callback() { RunExitList(ProcessExitListBegin, ProcessExitListEnd); }

	// Calls, last first, the functions registered between the two encoded ends of an exit list.
	private static unsafe void RunExitList(delegate*<void>* encodedBegin, delegate*<void>* encodedEnd)
	{
		// A null begin means no list was ever set up, so nothing runs.
		if (encodedBegin == null)
			return;
		// Both ends are stored encoded and must be decoded before any comparison or call.
		delegate*<void>* begin = (delegate*<void>*)DecodePointer(encodedBegin);
		for (delegate*<void>* entry = (delegate*<void>*)DecodePointer(encodedEnd); entry > begin; )
		{
			// The end points one past the last entry, so the decrement comes first. With three
			// entries this calls begin+2, then begin+1, then begin.
			entry--;
			// Null entries are skipped.
			if (*entry != null)
				(*entry)();
		}
	}
}
