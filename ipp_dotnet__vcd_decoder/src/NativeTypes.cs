/*
 * Names the C++ module's native types so managed code can hold pointers to them; none has fields,
 * so their contents are reached only through byte offsets. A StructLayout Size fixes sizeof and
 * the pointer step for a type, while an unsized empty struct measures one byte. The enums give
 * native codes managed names, and the CrtImplementationDetails types carry load errors and the
 * domain-unload hook.
 */
using System;
using System.Runtime.InteropServices;

// The native types of the C++ module, known here only through pointers. Where Module1 reads fixed
// offsets, the size covers them; the rest have no managed view of their contents.
internal struct C_VCDLayerDecoder_RTP { }
/// <summary>
/// Unsized empty structs have sizeof 1, so use them only as pointer targets; stepping or indexing
/// such a pointer moves one byte, not one native object.
/// </summary>
internal struct C_VCDLayerDecoder { }
/// <summary>
/// With Size 452, pointer arithmetic on CVCD_Config* steps 452 bytes per element; changing the size
/// moves every offset computed from it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 452)] internal struct CVCD_Config { }
internal struct CVCD_Rule { }
internal struct C_BitstreamEncoder { }
internal struct C_BitstreamDecoder { }
internal struct C_VCDObjectDecoder { }
internal struct C_VCDObjectDecoderIfc { }
internal struct C_VCDVidSrcProp { }
/// <summary>
/// The flame, smoke and fire detection infos share the same 136-byte size.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 136)] internal struct C_VCDFlameDetectionInfo { }
[StructLayout(LayoutKind.Sequential, Size = 136)] internal struct C_VCDSmokeDetectionInfo { }
[StructLayout(LayoutKind.Sequential, Size = 136)] internal struct C_VCDFireDetectionInfo { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct FireZone { }
[StructLayout(LayoutKind.Sequential, Size = 1905)] internal struct C_VCDShape { }
[StructLayout(LayoutKind.Sequential, Size = 11)] internal struct C_VCDDomeInfo { }
[StructLayout(LayoutKind.Sequential, Size = 6)] internal struct C_VCAConfigPTZ { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct C_VCDObjectCurrentGlobalPosition { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct IntPair { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct ShortPair { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct FlagHolder { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct StringStorage { }
/// <summary>
/// The 24-byte size holds for this struct alone; the nested _Bxty is an unsized empty struct.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct StringRepresentation
{
    internal struct _Bxty { }
}
internal struct StringAllocator { }
internal struct ContainerBase { }
internal struct IteratorBase { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct ErrorHandleSlot { }
internal struct __std_exception_data { }
internal struct _EXCEPTION_POINTERS { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _GUID { }

/// <summary>
/// Module1 leaves __scrt_current_native_startup_state at its default, which is uninitialized, the
/// member valued 0.
/// </summary>
internal enum __scrt_native_startup_state { uninitialized, initializing, initialized }

/// <summary>
/// Members carry no explicit values, so each equals its declaration position starting at 0;
/// inserting or reordering members renumbers all later ones.
/// </summary>
internal enum ALARM_EVENT_SOURCE
{
    ALARM_EVENT_SOURCE_VIDEOANALYTICS,
    ALARM_EVENT_SOURCE_AUDIOANALYTICS,
    ALARM_EVENT_SOURCE_CUSTOM_NOTIFY,
    ALARM_EVENT_SOURCE_CROSSLINE,
    ALARM_EVENT_SOURCE_GAMEOVER
}

internal enum ALARM_EVENT_TYPE
{
    /// <summary>
    /// FRAME is 0 and the enum's default; CVCDAlarmTypeHelper.getAlarmTypes treats a code mapped to
    /// it as unnamed and leaves it out.
    /// </summary>
    ALARM_EVENT_TYPE_FRAME,
    ALARM_EVENT_TYPE_FIGHT,
    /// <summary>
    /// The member names matter at run time: getAlarmTypes stores type.ToString() as each alarm
    /// type's name, which decodePacket copies into an event's m_ruleType, so renaming a member
    /// changes that text.
    /// </summary>
    ALARM_EVENT_TYPE_SLEEP,
    ALARM_EVENT_TYPE_RUN,
    ALARM_EVENT_TYPE_FIRE,
    ALARM_EVENT_TYPE_FALL_DOWN,
    ALARM_EVENT_TYPE_LEFT,
    ALARM_EVENT_TYPE_REMOVED,
    ALARM_EVENT_TYPE_INTERSECT,
    ALARM_EVENT_TYPE_INTERSEC_PRI,
    ALARM_EVENT_TYPE_ENTERING,
    ALARM_EVENT_TYPE_LEFT_TIMEOUT,
    ALARM_EVENT_TYPE_TAKEN_TIMEOUT,
    ALARM_EVENT_TYPE_OUT_OF_PLACE,
    ALARM_EVENT_TYPE_MISSING_OBJECT,
    ALARM_EVENT_TYPE_LOITERING,
    ALARM_EVENT_TYPE_ENTERING_QUEUE,
    ALARM_EVENT_TYPE_SKELETON_DETECTOR,
    ALARM_EVENT_TYPE_SKELETON_ALARM,
    ALARM_EVENT_TYPE_EYE_DETECTOR
}

namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct exception_ptr { }
    internal struct _Container_base0 { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _Container_base12 { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _Iterator_base12 { }
}

namespace CrtImplementationDetails
{
    /// <summary>
    /// Holds the handle of the load error message, read through ErrorHandleSlot.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct LanguageSupport { }

    /// <summary>
    /// Like the other enums, its values follow declaration order: NotStarted 0, Started 1, Finished
    /// 2.
    /// </summary>
    internal enum Progress { NotStarted, Started, Finished }

    internal class ThisModule { }

    internal class ModuleLoadException : Exception
    {
        public ModuleLoadException(string message) : base(message) { }
        public ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Keeps a second exception in NestedException, separate from the InnerException passed to the
    /// base class.
    /// </summary>
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        public Exception NestedException { get; }

        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
            : base(message, innerException)
        {
            NestedException = nestedException;
        }
    }

    internal class ModuleUninitializer
    {
        /// <summary>
        /// One shared instance, created when the class is first used.
        /// </summary>
        internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        /// <summary>
        /// Subscribes to the current domain's DomainUnload; nothing here removes the handler, and
        /// adding the same handler twice makes it run twice.
        /// </summary>
        internal void AddHandler(EventHandler handler)
        {
            AppDomain.CurrentDomain.DomainUnload += handler;
        }
    }
}
