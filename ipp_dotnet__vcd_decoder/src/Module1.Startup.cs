using System;
using System.Runtime.InteropServices;

/// <summary>
/// Start-up and shutdown state of the C++ module. Its native part calls KERNEL32 and ucrtbase,
/// which this platform lacks, so nothing wires this into the assembly's start-up.
/// </summary>
internal partial class Module1
{
    // The module is loaded.
    internal static bool ov;
    // The per-process part is initialized.
    internal static bool ox;
    // Load references, released by OnDomainUnload.
    internal static int oy;
    // The native runtime was started.
    internal static bool pb;
    // The native part is initialized.
    internal static bool pe;
    // The process exit list: encoded begin and end, and its capacity in entries.
    internal static unsafe delegate*<void>* po;
    internal static unsafe delegate*<void>* ps;
    internal static uint pp;

    // No DllMain call is under way.
    internal static int __scrt_native_dllmain_reason = -1;
    internal static __scrt_native_startup_state __scrt_current_native_startup_state;

    // Whether the module has a per-process part, and whether it has a native one.
    internal static bool uf() => true;
    internal static bool ug() => false;

    // Initializes the default domain.
    internal static void uj()
    {
        Module1.ox = true;
    }

    internal static unsafe void ux(Runtime2.LanguageSupport* self)
    {
        Module1.FailDefaultDomainLoad(self);
        Module1.RegisterUnloadEvents(self);
        Module1.ov = true;
    }

    // The last load reference is gone.
    internal static void va()
    {
        Module1.ov = false;
    }

    internal static unsafe void vn(object value)
    {
        Module1.FlsValueHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    internal static unsafe object vo()
    {
        return Module1.FlsValueHandle == null ? null : GCHandle.FromIntPtr(new IntPtr(Module1.FlsValueHandle)).Target;
    }

    internal static unsafe void vp()
    {
        if (Module1.FlsValueHandle != null)
        {
            GCHandle.FromIntPtr(new IntPtr(Module1.FlsValueHandle)).Free();
            Module1.FlsValueHandle = null;
        }
    }

    internal static unsafe void _app_exit_callback()
    {
        Module1.RunExitList(ref Module1.__onexitbegin_app_domain, ref Module1.__onexitend_app_domain);
    }

    internal static unsafe void _exit_callback()
    {
        Module1.RunExitList(ref Module1.po, ref Module1.ps);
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
