using System;
using System.Runtime.InteropServices;

/// <summary>
/// Start-up and shutdown state of the C++ module. Its native part calls KERNEL32 and ucrtbase,
/// which this platform lacks, so nothing wires this into the assembly's start-up.
/// </summary>
internal partial class Module1
{
    // The module is loaded.
    internal static bool Loaded;
    // The per-process part is initialized.
    internal static bool InitializedPerProcess;
    // Load references, released by OnDomainUnload.
    internal static int LoadReferences;
    // The native runtime was started.
    internal static bool NativeRuntimeStarted;
    // The native part is initialized.
    internal static bool InitializedNative;
    // The process exit list: encoded begin and end, and its capacity in entries.
    internal static unsafe delegate*<void>* __onexitbegin_m;
    internal static unsafe delegate*<void>* __onexitend_m;
    internal static uint __exit_list_size;

    // No DllMain call is under way.
    internal static int __scrt_native_dllmain_reason = -1;
    internal static __scrt_native_startup_state __scrt_current_native_startup_state;

    // Whether the module has a per-process part, and whether it has a native one.
    internal static bool HasPerProcess() => true;
    internal static bool HasNative() => false;

    // Initializes the per-process part in the default domain.
    internal static void InitializePerProcess()
    {
        Module1.InitializedPerProcess = true;
    }

    internal static unsafe void InitializeModule(CrtImplementationDetails.LanguageSupport* self)
    {
        Module1.InitializeDefaultAppDomain(self);
        Module1.RegisterUnloadEvents(self);
        Module1.Loaded = true;
    }

    // The last load reference is gone.
    internal static void UnloadModule()
    {
        Module1.Loaded = false;
    }

    internal static unsafe void AllocGlobalLock(object value)
    {
        Module1.GlobalLockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    internal static unsafe object GetGlobalLock()
    {
        return Module1.GlobalLockHandle == null ? null : GCHandle.FromIntPtr(new IntPtr(Module1.GlobalLockHandle)).Target;
    }

    internal static unsafe void FreeGlobalLock()
    {
        if (Module1.GlobalLockHandle != null)
        {
            GCHandle.FromIntPtr(new IntPtr(Module1.GlobalLockHandle)).Free();
            Module1.GlobalLockHandle = null;
        }
    }

    internal static unsafe void _app_exit_callback()
    {
        Module1.RunExitList(ref Module1.__onexitbegin_app_domain, ref Module1.__onexitend_app_domain);
    }

    internal static unsafe void _exit_callback()
    {
        Module1.RunExitList(ref Module1.__onexitbegin_m, ref Module1.__onexitend_m);
    }

    /// <summary>
    /// Calls the registered functions, last first, then frees the list.
    /// </summary>
    private static unsafe void RunExitList(ref delegate*<void>* encodedBegin, ref delegate*<void>* encodedEnd)
    {
        if (encodedBegin == null)
        {
            return;
        }
        delegate*<void>* begin = (delegate*<void>*)Module1.DecodePointer(encodedBegin);
        delegate*<void>* end = (delegate*<void>*)Module1.DecodePointer(encodedEnd);
        while (end > begin)
        {
            end--;
            (*end)();
        }
        Marshal.FreeHGlobal(new IntPtr(begin));
        encodedBegin = null;
        encodedEnd = null;
    }

    /// <summary>
    /// Destroys count elements of size bytes each, last first.
    /// </summary>
    internal static unsafe void __ehvec_dtor(void* ptr, uint size, uint count, delegate*<void*, void> destructor)
    {
        byte* element = (byte*)ptr + size * count;
        while (count > 0)
        {
            count--;
            element -= size;
            destructor(element);
        }
    }
}
