/*
 * Binds a managed decoder module to native code and keeps its native structures and runtime
 * lifecycle in order. Extern declarations reach native decoder, bitstream and configuration
 * routines as well as C runtime and Windows functions. Helpers read, zero and resize native
 * structs through fixed byte offsets and 32-bit pointer slots, and alarm type codes are translated
 * into alarm source and alarm type enums. Load and unload share static state: a load reference
 * count, a GC handle slot holding the current load error message, a nested global lock, and exit
 * callback lists. Those lists keep their pointers encoded and are grown only while the global lock
 * is held.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
    /// <summary>
    /// The lifecycle markers and flags below are static value-type fields marked
    /// FixedAddressValueType, so each keeps one fixed address for its whole lifetime and can be
    /// referred to by raw pointer.
    /// </summary>
    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress ShutdownProgress;

    /// <summary>
    /// Set to 1 by the first OnDomainUnload call that wins the Interlocked.Exchange, which stops
    /// later calls from repeating the unload work; ResetUnloadFlag returns it to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int UnloadHandlerRunning;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress StartupProgress;

    /// <summary>
    /// While this is 0, OnDomainUnload returns without doing anything; ResetHandlerRegistrations
    /// puts it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int HandlerRegistrations;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress UnloadProgress;

    [FixedAddressValueType]
    internal static bool StartupDone;

    [FixedAddressValueType]
    internal static CrtImplementationDetails.Progress ExitProgress;

    /// <summary>
    /// End of the app-domain exit callback list, stored encoded like the matching begin pointer;
    /// both go through DecodePointer before use, and begin equals end while the list is empty.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Holds a GCHandle value as a raw pointer to the lock object used by the global lock helpers,
    /// or null when no lock exists; GetGlobalLockHandle turns it back into a GCHandle.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* GlobalLockHandle;

    /// <summary>
    /// Shared by EnsureGlobalLock and ReleaseGlobalLock, so every scope opened through
    /// AcquireGlobalLockScope must be closed exactly once through EndGlobalLockScope to keep the
    /// count balanced.
    /// </summary>
    [FixedAddressValueType]
    internal static int LockDepth;

    /// <summary>
    /// Capacity of the app-domain exit list counted in entries, not bytes; _initatexit_app_domain
    /// sets it to 32 and _atexit_helper raises it whenever the block grows.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// Windows pointer encoding pair: the exit list begin and end pointers are kept encoded, so
    /// every read passes through DecodePointer and every write through EncodePointer.
    /// </summary>
    [DllImport("KERNEL32.dll")]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern unsafe void* DecodePointer(void* _Ptr);

    [DllImport("KERNEL32.dll")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* EncodePointer(void* _Ptr);

    /// <summary>
    /// Native decoder entry points, implemented outside managed code as MethodImplOptions.Unmanaged
    /// marks them; where a bool comes back it is marshaled as a single byte.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool SetObjectDecoderVideoSource(C_VCDObjectDecoder* p0, C_VCDVidSrcProp* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe C_VCDObjectDecoder* ConstructObjectDecoder(C_VCDObjectDecoder* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool GetFlameDetection(C_VCDLayerDecoder* p0, C_VCDFlameDetectionInfo* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool GetSmokeDetection(C_VCDLayerDecoder* p0, C_VCDSmokeDetectionInfo* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CVCD_Rule* FindConfigRule(CVCD_Config* p0, CVCD_Rule* p1, byte* p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [return: MarshalAs(UnmanagedType.U1)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe bool ReadBitstreamByte(C_BitstreamDecoder* p0, byte* p1);

    [return: MarshalAs(UnmanagedType.U1)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe bool ReadBitstreamUInt(C_BitstreamDecoder* p0, uint* p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe uint GetBitstreamPosition(C_BitstreamDecoder* p0);

    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe bool DecodeLayerData(C_VCDLayerDecoder* p0, sbyte* p1, uint p2, [MarshalAs(UnmanagedType.U1)] bool p3);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe CVCD_Config* ConstructConfig(CVCD_Config* p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe C_VCDLayerDecoder_RTP* ConstructRtpLayerDecoder(C_VCDLayerDecoder_RTP* p0, C_BitstreamEncoder* p1);

    /// <summary>
    /// The two SetEncoderBuffer overloads differ only in the buffer element type; ResetShape uses
    /// the byte overload with the first 1024 bytes of a shape.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetEncoderBuffer(C_BitstreamEncoder* p0, sbyte* p1, uint p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe void DestroyConfig(CVCD_Config* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SetEncoderBuffer(C_BitstreamEncoder* p0, byte* p1, uint p2);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe C_BitstreamEncoder* ConstructBitstreamEncoder(C_BitstreamEncoder* p0);

    /// <summary>
    /// Sized and unsized forms of the native array and scalar delete exist; the fire, smoke and
    /// flame release paths use the unsized DeleteArray, while FreeBlock and ReleaseConfig use the
    /// sized delete.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DeleteArray(void* p0);

    /// <summary>
    /// Allocates the extra zone arrays in ResizeFireZones; a null result is stored there as it is.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* NewArray(uint p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0, uint p1);

    /// <summary>
    /// Called by AllocateAligned when native new returns null and by FreeBlock when the stored base
    /// address fails its distance check.
    /// </summary>
    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _invalid_parameter_noinfo_noreturn();

    /// <summary>
    /// Raw native allocation behind AllocateBytes, AllocateBlock, AllocateCount and
    /// AllocateAligned.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe void* @new(uint p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    internal static extern unsafe void __ExceptionPtrCopy(void* p0, void* p1);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("msvcp140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __ExceptionPtrDestroy(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DeleteArray(void* p0, uint p1);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe void delete(void* p0);

    [DllImport("vcruntime140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe void __std_exception_destroy(__std_exception_data* p0);

    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("vcruntime140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();

    /// <summary>
    /// OnProcessExit calls this only while NativeRuntimeStarted is set.
    /// </summary>
    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [SuppressUnmanagedCodeSecurity]
    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void Sleep(uint p0);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void abort();

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern void __security_init_cookie();

    [DllImport("vcruntime140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool _Init_thread_wait(uint p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern void _Init_thread_notify();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_unlock();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_lock();

    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void terminate();

    internal static int MaxIntValue()
    {
        return int.MaxValue;
    }

    internal static unsafe void DestroyExceptionPointer(std.exception_ptr* self)
    {
        Module1.__ExceptionPtrDestroy(self);
    }

    /// <summary>
    /// Copies _Rhs into self through the runtime and returns self, so assignments can be chained.
    /// </summary>
    [SpecialName]
    internal static unsafe std.exception_ptr* AssignExceptionPointer(std.exception_ptr* self, std.exception_ptr* _Rhs)
    {
        Module1.__ExceptionPtrCopy(self, _Rhs);
        return self;
    }

    /// <summary>
    /// Ignores the size and hands back the given address, so an object is constructed in storage
    /// the caller already owns.
    /// </summary>
    internal static unsafe void* PlaceAt(uint _Size, void* _Where)
    {
        return _Where;
    }

    internal static unsafe void CopyByte(sbyte* _Left, sbyte* _Right)
    {
        *_Left = *_Right;
    }

    internal static unsafe void ReleaseContainerBase(std._Container_base0* self)
    {
    }

    /// <summary>
    /// Writes 0 into the first 32-bit field of self and returns self; the other container is never
    /// read.
    /// </summary>
    [SpecialName]
    internal static unsafe std._Container_base12* InitContainerBase(std._Container_base12* self, std._Container_base12* other)
    {
        *(int*)self = 0;
        return self;
    }

    /// <summary>
    /// Copies the parent's first 32-bit field into the iterator; with a null parent the iterator is
    /// left unchanged.
    /// </summary>
    internal static unsafe void BindIteratorToContainer(std._Iterator_base12* self, std._Container_base12* _Parent)
    {
        if ((void*)_Parent != null)
        {
            *(int*)self = *(int*)_Parent;
        }
    }

    internal static uint ToCount(uint _Count)
    {
        return _Count;
    }

    /// <summary>
    /// Goes straight to native new with no size threshold, unlike AllocateBlock, so memory from
    /// here must not be released through FreeBlock's aligned path.
    /// </summary>
    internal static unsafe void* AllocateBytes(uint _Bytes)
    {
        return Module1.@new(_Bytes);
    }

    /// <summary>
    /// Zeroes three consecutive 16-bit fields at offsets 0, 2 and 4.
    /// </summary>
    internal static unsafe void ClearPtzConfig(C_VCAConfigPTZ* self)
    {
        *(short*)((IntPtr)self + 4) = 0;
        *(short*)((IntPtr)self + 2) = 0;
        *(short*)self = 0;
    }

    /// <summary>
    /// Zeroes 16-bit fields at offsets 0, 2, 4 and 8 and single bytes at 6 and 10; byte 7 is not
    /// written.
    /// </summary>
    internal static unsafe C_VCDDomeInfo* ClearDomeInfo(C_VCDDomeInfo* self)
    {
        *(short*)((IntPtr)self + 4) = 0;
        *(short*)((IntPtr)self + 2) = 0;
        *(short*)self = 0;
        *(sbyte*)((IntPtr)self + 6) = 0;
        *(short*)((IntPtr)self + 8) = 0;
        *(sbyte*)((IntPtr)self + 10) = 0;
        return self;
    }

    /// <summary>
    /// Layout shared by fire, smoke and flame info: a zone count byte at offset 0, sixteen inline
    /// 8-byte zones from offset 2 to 129, and at offset 132 the 32-bit address of an extra zone
    /// array. The address at 132 is set to 0 without freeing what it referred to; ReleaseFireZones
    /// is the method that frees it.
    /// </summary>
    internal static unsafe C_VCDFireDetectionInfo* ClearFireDetectionInfo(C_VCDFireDetectionInfo* self)
    {
        // Each pass clears one 8-byte zone as four shorts, so 16 passes cover 128 bytes, offsets 2
        // through 129.
        short* _Ptr = (short*)((IntPtr)self + 2);
        uint remaining = 16;
        do
        {
            remaining--;
            *(short*)_Ptr = 0;
            *(short*)(_Ptr + 1) = 0;
            *(short*)(_Ptr + 2) = 0;
            *(short*)(_Ptr + 3) = 0;
            _Ptr += 4;
        }
        while (remaining > 0);
        *(int*)((IntPtr)self + 132) = 0;
        *(sbyte*)self = 0;
        return self;
    }

    /// <summary>
    /// Stores the zone count and makes the extra array match it. Counts above 16 get a fresh zeroed
    /// array for zone 16 onward; counts of 16 or less free any extra array and store 0. Zones held
    /// in an old extra array are not carried over. The method returns true on both paths, including
    /// when the allocation yields null.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ResizeFireZones(C_VCDFireDetectionInfo* self, byte number)
    {
        *(byte*)self = number;
        if (number > 16)
        {
            // Example: number 20 gives extraCount 4 and byteCount 32, four 8-byte zones. Because
            // number is a byte, extraCount is at most 239, so the uint.MaxValue saturation branch
            // is never taken.
            int extraCount = number - 16;
            uint byteCount = ((uint)extraCount <= uint.MaxValue / 8) ? (uint)extraCount << 3 : uint.MaxValue;
            FireZone* zones = (FireZone*)Module1.NewArray(byteCount);
            // Stays false only if an exception leaves the try before either branch completes, and
            // in that case the finally frees the new array.
            bool constructed = false;
            FireZone* result;
            try
            {
                if (zones != null)
                {
                    uint remaining = (uint)extraCount;
                    if (remaining > 0)
                    {
                        short* field = (short*)zones;
                        do
                        {
                            remaining--;
                            field[0] = 0;
                            field[1] = 0;
                            field[2] = 0;
                            field[3] = 0;
                            field += 4;
                        }
                        while (remaining > 0);
                    }
                    result = zones;
                    constructed = true;
                }
                else
                {
                    // A null allocation is recorded as a null extra array, and the method still
                    // returns true.
                    result = null;
                    constructed = true;
                }
            }
            finally
            {
                if (!constructed)
                {
                    Module1.DeleteArray(zones, byteCount);
                }
            }
            // A previous extra array is released before its address is replaced.
            Module1.ReleaseFireZones(self);
            *(int*)((IntPtr)self + 132) = (int)result;
        }
        else
        {
            // Shrinking to 16 or fewer zones drops the whole extra array, so zones from 16 onward
            // are lost.
            int zonesAddress = *(int*)((IntPtr)self + 132);
            if (zonesAddress != 0)
            {
                Module1.DeleteArray((void*)zonesAddress);
            }
            *(int*)((IntPtr)self + 132) = 0;
        }
        return true;
    }

    /// <summary>
    /// Returns null for an index at or above the stored count. Indices 0 to 15 address inline zones
    /// at 2 + index*8, and higher indices address the extra array at (index - 16)*8. Example: index
    /// 3 gives offset 26 inside the struct, while index 18 gives the extra array address plus 16.
    /// </summary>
    internal static unsafe FireZone* GetFireZone(C_VCDFireDetectionInfo* self, int index)
    {
        if (index >= *(byte*)self)
        {
            return null;
        }
        if (index < 16)
        {
            return (FireZone*)((IntPtr)self + 2 + index * 8);
        }
        // index*8 - 128 equals (index - 16)*8, the offset inside the array created by
        // ResizeFireZones.
        return (FireZone*)(*(int*)((IntPtr)self + 132) + index * 8 - 128);
    }

    /// <summary>
    /// Frees the extra array but leaves its address at offset 132, so the slot has to be
    /// overwritten or cleared afterwards, as ResizeFireZones does.
    /// </summary>
    internal static unsafe void ReleaseFireZones(C_VCDFireDetectionInfo* self)
    {
        int zonesAddress = *(int*)((IntPtr)self + 132);
        if (zonesAddress != 0)
        {
            Module1.DeleteArray((void*)zonesAddress);
        }
    }

    /// <summary>
    /// Builds an empty shape in place. The bitstream encoder at offset 1024 is constructed first
    /// and is then given the first 1024 bytes of the shape as its buffer. Between those steps, six
    /// int pairs from 1044 and a table of 100 eight-byte points from 1092 to 1891 are zeroed, and
    /// the ints at 1040, 1892, 1896 and 1900 are cleared. Both halves of the pair at 1052 become
    /// 65535, and the byte at 1904 ends as 1.
    /// </summary>
    internal static unsafe C_VCDShape* ResetShape(C_VCDShape* self)
    {
        Module1.ConstructBitstreamEncoder((C_BitstreamEncoder*)((IntPtr)self + 1024));
        int* firstPair = (int*)((IntPtr)self + 1044);
        *firstPair = 0;
        firstPair[1] = 0;
        int* secondPair = (int*)((IntPtr)self + 1052);
        *secondPair = 0;
        secondPair[1] = 0;
        int* thirdPair = (int*)((IntPtr)self + 1060);
        *thirdPair = 0;
        thirdPair[1] = 0;
        int* fourthPair = (int*)((IntPtr)self + 1068);
        *fourthPair = 0;
        fourthPair[1] = 0;
        int* fifthPair = (int*)((IntPtr)self + 1076);
        *fifthPair = 0;
        fifthPair[1] = 0;
        int* sixthPair = (int*)((IntPtr)self + 1084);
        *sixthPair = 0;
        sixthPair[1] = 0;
        // 100 passes of 8 bytes clear 800 bytes, matching the 0 to 99 index range that
        // GetShapePoint accepts.
        uint remaining = 100;
        int* point = (int*)((IntPtr)self + 1092);
        do
        {
            remaining--;
            *point = 0;
            point[1] = 0;
            point += 2;
        }
        while (remaining > 0);
        *(int*)((IntPtr)self + 1040) = 0;
        *(int*)((IntPtr)self + 1892) = 0;
        *(int*)((IntPtr)self + 1896) = 0;
        *(int*)((IntPtr)self + 1900) = 0;
        *fifthPair = 0;
        *(int*)((IntPtr)self + 1080) = 0;
        *sixthPair = 0;
        *(int*)((IntPtr)self + 1088) = 0;
        *(int*)((IntPtr)self + 1044) = 0;
        *(int*)((IntPtr)self + 1048) = 0;
        *(int*)((IntPtr)self + 1052) = 65535;
        *(int*)((IntPtr)self + 1056) = 65535;
        *(int*)((IntPtr)self + 1060) = 0;
        *(int*)((IntPtr)self + 1064) = 0;
        *fourthPair = 0;
        *(int*)((IntPtr)self + 1072) = 0;
        // The encoder was constructed at the top of the method, so it exists before its buffer is
        // assigned here.
        Module1.SetEncoderBuffer((C_BitstreamEncoder*)((IntPtr)self + 1024), (byte*)self, 1024);
        *(sbyte*)((IntPtr)self + 1904) = 1;
        return self;
    }

    /// <summary>
    /// Accessors A to F return the addresses of the six consecutive ints from 1044 through 1064,
    /// the first three pairs ResetShape initializes; callers can write through them.
    /// </summary>
    internal static unsafe int* ShapeEntryPointerA(C_VCDShape* self)
    {
        return (int*)((IntPtr)self + 1044);
    }

    internal static unsafe int* ShapeEntryPointerB(C_VCDShape* self)
    {
        return (int*)((IntPtr)self + 1048);
    }

    internal static unsafe int* ShapeEntryPointerC(C_VCDShape* self)
    {
        return (int*)((IntPtr)self + 1052);
    }

    internal static unsafe int* ShapeEntryPointerD(C_VCDShape* self)
    {
        return (int*)((IntPtr)self + 1056);
    }

    internal static unsafe int* ShapeEntryPointerE(C_VCDShape* self)
    {
        return (int*)((IntPtr)self + 1060);
    }

    internal static unsafe int* ShapeEntryPointerF(C_VCDShape* self)
    {
        return (int*)((IntPtr)self + 1064);
    }

    /// <summary>
    /// Reads the int at offset 1896 as unsigned; ResetShape leaves it at 0.
    /// </summary>
    internal static unsafe uint GetShapeCount(C_VCDShape* self)
    {
        return (uint)*(int*)((IntPtr)self + 1896);
    }

    /// <summary>
    /// Indices 0 to 99 map to 1092 + index*8. Any other index falls back to the first point instead
    /// of failing, including negatives, which the uint cast turns into values above 99. Example:
    /// index 3 gives offset 1116 and index -1 gives offset 1092.
    /// </summary>
    internal static unsafe IntPair* GetShapePoint(C_VCDShape* self, int index)
    {
        IntPtr address;
        if ((uint)index <= 99u)
        {
            address = (IntPtr)self + 1092 + index * 8;
        }
        else
        {
            address = (IntPtr)self + 1092;
        }
        return (IntPair*)address;
    }

    internal static unsafe C_VCDObjectCurrentGlobalPosition* ClearGlobalPosition(C_VCDObjectCurrentGlobalPosition* self)
    {
        *(sbyte*)self = 0;
        return self;
    }

    /// <summary>
    /// Reports 0 regardless of the decoder passed in.
    /// </summary>
    internal static unsafe byte GetDecoderFlags(C_VCDObjectDecoderIfc* self)
    {
        return 0;
    }

    /// <summary>
    /// The code is shifted down by 1 before the switch, so case n stands for type n + 1. Type 7
    /// maps to audio analytics, 19 to custom notify, 40 and 41 to crossline, and 42 to game over.
    /// Every other type returns video analytics, including 0, whose shifted value wraps to -1.
    /// </summary>
    internal static ALARM_EVENT_SOURCE MapAlarmSource(uint type)
    {
        switch ((int)(type - 1))
        {
            case 0:
            case 1:
            case 2:
            case 4:
            case 5:
            case 7:
            case 8:
            case 9:
            case 10:
            case 12:
            case 13:
            case 14:
            case 15:
            case 16:
            case 17:
                return ALARM_EVENT_SOURCE.ALARM_EVENT_SOURCE_VIDEOANALYTICS;
            // Types 4 and 12 have no mapping of their own and reach the video analytics default
            // after the switch.
            case 3:
                break;
            case 6:
                return ALARM_EVENT_SOURCE.ALARM_EVENT_SOURCE_AUDIOANALYTICS;
            case 11:
                break;
            case 18:
                return ALARM_EVENT_SOURCE.ALARM_EVENT_SOURCE_CUSTOM_NOTIFY;
            case 39:
            case 40:
                return ALARM_EVENT_SOURCE.ALARM_EVENT_SOURCE_CROSSLINE;
            case 41:
                return ALARM_EVENT_SOURCE.ALARM_EVENT_SOURCE_GAMEOVER;
        }
        return ALARM_EVENT_SOURCE.ALARM_EVENT_SOURCE_VIDEOANALYTICS;
    }

    /// <summary>
    /// Uses the same shift by 1 as MapAlarmSource. Type 0, types 4 and 12, types 20 to 39 and any
    /// type above 42 fall through to FRAME. Types 15 and 17 both give OUT_OF_PLACE.
    /// </summary>
    internal static ALARM_EVENT_TYPE MapAlarmType(uint type)
    {
        switch ((int)(type - 1))
        {
            case 0:
                return ALARM_EVENT_TYPE.ALARM_EVENT_TYPE_FIGHT;
            case 1:
                return ALARM_EVENT_TYPE.ALARM_EVENT_TYPE_SLEEP;
            case 2:
                return ALARM_EVENT_TYPE.ALARM_EVENT_TYPE_RUN;
            case 3:
                break;
            case 4:
                return ALARM_EVENT_TYPE.ALARM_EVENT_TYPE_FIRE;
            case 5:
                return ALARM_EVENT_TYPE.ALARM_EVENT_TYPE_FALL_DOWN;
            case 6:
                return ALARM_EVENT_TYPE.ALARM_EVENT_TYPE_LEFT;
            case 7:
                return ALARM_EVENT_TYPE.ALARM_EVENT_TYPE_REMOVED;
            case 8:
                return ALARM_EVENT_TYPE.ALARM_EVENT_TYPE_INTERSECT;
            case 9:
                return ALARM_EVENT_TYPE.ALARM_EVENT_TYPE_INTERSEC_PRI;
            case 10:
                return ALARM_EVENT_TYPE.ALARM_EVENT_TYPE_ENTERING;
            case 11:
                break;
            case 12:
                return ALARM_EVENT_TYPE.ALARM_EVENT_TYPE_LEFT_TIMEOUT;
            case 13:
                return ALARM_EVENT_TYPE.ALARM_EVENT_TYPE_TAKEN_TIMEOUT;
            case 14:
                return ALARM_EVENT_TYPE.ALARM_EVENT_TYPE_OUT_OF_PLACE;
            case 15:
                return ALARM_EVENT_TYPE.ALARM_EVENT_TYPE_MISSING_OBJECT;
            case 16:
                return ALARM_EVENT_TYPE.ALARM_EVENT_TYPE_OUT_OF_PLACE;
            case 17:
                return ALARM_EVENT_TYPE.ALARM_EVENT_TYPE_LOITERING;
            case 18:
                return ALARM_EVENT_TYPE.ALARM_EVENT_TYPE_ENTERING_QUEUE;
            case 39:
                return ALARM_EVENT_TYPE.ALARM_EVENT_TYPE_SKELETON_DETECTOR;
            case 40:
                return ALARM_EVENT_TYPE.ALARM_EVENT_TYPE_SKELETON_ALARM;
            case 41:
                return ALARM_EVENT_TYPE.ALARM_EVENT_TYPE_EYE_DETECTOR;
        }
        return ALARM_EVENT_TYPE.ALARM_EVENT_TYPE_FRAME;
    }

    /// <summary>
    /// Runs the native teardown first, then releases the 452-byte block only when bit 0 of flags is
    /// set; the same pointer is returned either way.
    /// </summary>
    internal static unsafe void* ReleaseConfig(CVCD_Config* self, uint flags)
    {
        Module1.DestroyConfig(self);
        if ((flags & 1) != 0)
        {
            Module1.delete(self, 452);
        }
        return self;
    }

    /// <summary>
    /// Smoke info is cleared through the fire detection routine, so it shares that layout: count
    /// byte, sixteen inline zones and the extra array address at 132.
    /// </summary>
    internal static unsafe C_VCDSmokeDetectionInfo* ClearSmokeDetectionInfo(C_VCDSmokeDetectionInfo* self)
    {
        Module1.ClearFireDetectionInfo((C_VCDFireDetectionInfo*)self);
        return self;
    }

    /// <summary>
    /// Reads the same offset 132 as ReleaseFireZones and likewise leaves the address in place after
    /// freeing.
    /// </summary>
    internal static unsafe void ReleaseSmokeZones(C_VCDSmokeDetectionInfo* self)
    {
        int zonesAddress = *(int*)((IntPtr)self + 132);
        if (zonesAddress != 0)
        {
            Module1.DeleteArray((void*)zonesAddress);
        }
    }

    /// <summary>
    /// Flame info reuses the fire layout and clearing routine in the same way as smoke info.
    /// </summary>
    internal static unsafe C_VCDFlameDetectionInfo* ClearFlameDetectionInfo(C_VCDFlameDetectionInfo* self)
    {
        Module1.ClearFireDetectionInfo((C_VCDFireDetectionInfo*)self);
        return self;
    }

    internal static unsafe void ReleaseFlameZones(C_VCDFlameDetectionInfo* self)
    {
        int zonesAddress = *(int*)((IntPtr)self + 132);
        if (zonesAddress != 0)
        {
            Module1.DeleteArray((void*)zonesAddress);
        }
    }

    /// <summary>
    /// Zeroes the four 16-bit fields of one 8-byte zone, the same pattern the fire info loops apply
    /// inline.
    /// </summary>
    internal static unsafe FireZone* ClearFireZone(FireZone* self)
    {
        *(short*)self = 0;
        *(short*)((IntPtr)self + 2) = 0;
        *(short*)((IntPtr)self + 4) = 0;
        *(short*)((IntPtr)self + 6) = 0;
        return self;
    }

    internal static unsafe void ClearFlag(FlagHolder* self)
    {
        *(sbyte*)self = 0;
    }

    internal static unsafe IntPair* ClearIntPair(IntPair* self)
    {
        *(int*)self = 0;
        *(int*)((IntPtr)self + 4) = 0;
        return self;
    }

    /// <summary>
    /// String storage keeps characters inline in its first 16 bytes while the capacity at offset 20
    /// is below 16; from 16 upward, the first 4 bytes hold the address of a heap buffer instead.
    /// Example: capacity 15 returns self, capacity 31 returns the stored address.
    /// </summary>
    internal static unsafe sbyte* GetStringBuffer(StringStorage* self)
    {
        sbyte* ptr = (sbyte*)self;
        if (16 <= *(uint*)((IntPtr)self + 20))
        {
            ptr = (sbyte*)*(int*)self;
        }
        return ptr;
    }

    internal static unsafe void DisposeContainerBase(ContainerBase* self)
    {
    }

    internal static unsafe void DisposeIteratorBase(IteratorBase* self)
    {
    }

    internal static unsafe void DisposeStringRepresentation(StringRepresentation* self)
    {
    }

    internal static unsafe ShortPair* ClearShortPair(ShortPair* self)
    {
        *(short*)self = 0;
        *(short*)((IntPtr)self + 2) = 0;
        return self;
    }

    internal static unsafe void DisposeBxty(StringRepresentation._Bxty* self)
    {
    }

    /// <summary>
    /// Uses the same capacity test as GetStringBuffer: true means the text lives in a heap buffer.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsLongForm(StringRepresentation* self)
    {
        return 16 <= *(uint*)((IntPtr)self + 20);
    }

    internal static unsafe sbyte* GetStringRepresentationBuffer(StringRepresentation* self)
    {
        sbyte* ptr = (sbyte*)self;
        if (16 <= *(uint*)((IntPtr)self + 20))
        {
            ptr = (sbyte*)*(int*)self;
        }
        return ptr;
    }

    /// <summary>
    /// Returns self without reading _Al.
    /// </summary>
    internal static unsafe StringAllocator* CopyAllocator(StringAllocator* self, StringAllocator* _Al)
    {
        return self;
    }

    /// <summary>
    /// These casts reinterpret the same address with no conversion or check.
    /// </summary>
    internal static unsafe StringRepresentation* AsStringRepresentation(ContainerBase* self)
    {
        return (StringRepresentation*)self;
    }

    internal static unsafe StringRepresentation* AsStringRepresentationAlias(ContainerBase* self)
    {
        return (StringRepresentation*)self;
    }

    internal static unsafe StringAllocator* AsStringAllocator(ContainerBase* self)
    {
        return (StringAllocator*)self;
    }

    internal static unsafe StringAllocator* AsStringAllocatorAlias(ContainerBase* self)
    {
        return (StringAllocator*)self;
    }

    internal static unsafe void ResetContainerBase(ContainerBase* self)
    {
    }

    /// <summary>
    /// A heap buffer is freed as capacity + 1 bytes to include the terminator, so capacity 31 frees
    /// 32 bytes. Afterward the size at 16 is 0, the capacity at 20 is 15 and the first inline byte
    /// is 0, which is the empty inline form.
    /// </summary>
    internal static unsafe void ResetStringStorage(StringStorage* self)
    {
        uint capacity = *(uint*)((IntPtr)self + 20);
        if (16 <= capacity)
        {
            Module1.FreeBlock((void*)*(int*)self, capacity + 1);
        }
        *(int*)((IntPtr)self + 16) = 0;
        *(int*)((IntPtr)self + 20) = 15;
        *(sbyte*)self = 0;
    }

    /// <summary>
    /// Reports int.MaxValue as the size limit, while MaxAllocatorSize reports uint.MaxValue.
    /// </summary>
    internal static unsafe uint MaxStringSize(StringStorage* self)
    {
        return int.MaxValue;
    }

    /// <summary>
    /// Compares the pointed-to values and returns one of the two pointers; on a tie the left one
    /// wins, and MinPointer also returns the left one on a tie.
    /// </summary>
    internal static unsafe uint* MaxPointer(uint* _Left, uint* _Right)
    {
        uint* result;
        if (*_Left >= *_Right)
        {
            result = _Left;
        }
        else
        {
            result = _Right;
        }
        return result;
    }

    /// <summary>
    /// Same size rule as AllocateBlock: counts of 4096 or more go through AllocateAligned, zero
    /// returns null, and anything else calls native new. Release with FreeBuffer and the same count
    /// so the aligned case is recognized.
    /// </summary>
    internal static unsafe sbyte* AllocateCount(StringAllocator* self, uint _Count)
    {
        void* ptr;
        if (_Count >= 4096)
        {
            ptr = Module1.AllocateAligned(_Count);
        }
        else if (_Count != 0)
        {
            ptr = Module1.@new(_Count);
        }
        else
        {
            ptr = null;
        }
        return (sbyte*)ptr;
    }

    /// <summary>
    /// Passes the count on so FreeBlock can tell whether the block came from AllocateAligned.
    /// </summary>
    internal static unsafe void FreeBuffer(StringAllocator* self, sbyte* _Ptr, uint _Count)
    {
        Module1.FreeBlock(_Ptr, _Count);
    }

    internal static unsafe StringRepresentation* AsStringRepresentationFromIterator(IteratorBase* self)
    {
        return (StringRepresentation*)self;
    }

    internal static unsafe StringRepresentation* AsStringRepresentationFromIteratorAlias(IteratorBase* self)
    {
        return (StringRepresentation*)self;
    }

    internal static unsafe StringAllocator* AsStringAllocatorFromIterator(IteratorBase* self)
    {
        return (StringAllocator*)self;
    }

    internal static unsafe StringAllocator* AsStringAllocatorFromIteratorAlias(IteratorBase* self)
    {
        return (StringAllocator*)self;
    }

    internal static unsafe uint MaxAllocatorSize(StringAllocator* allocator)
    {
        return uint.MaxValue;
    }

    /// <summary>
    /// Returns a double through Math.Pow, so negative exponents give fractions: IntPower(2, -1) is
    /// 0.5 and IntPower(2, 10) is 1024.
    /// </summary>
    internal static double IntPower(int _Left, int _Right)
    {
        return Math.Pow(_Left, _Right);
    }

    internal static unsafe uint* MinPointer(uint* _Left, uint* _Right)
    {
        uint* result;
        if (*_Right >= *_Left)
        {
            result = _Left;
        }
        else
        {
            result = _Right;
        }
        return result;
    }

    internal static unsafe sbyte* PassThroughPointer(sbyte* _Ptr)
    {
        return _Ptr;
    }

    /// <summary>
    /// Each ContainerOf helper returns the container reported by an STL/CLR input iterator over
    /// key/value pairs.
    /// </summary>
    internal static object ContainerOfAlarmTypes(Microsoft.VisualC.StlClr.Generic.IInputIterator<Microsoft.VisualC.StlClr.GenericPair<uint, ipp_dotnet__vcd_decoder.CVCDDecoder.CVCDAlarmTypes>> _Next)
    {
        return _Next.container();
    }

    internal static object ContainerOfCounters(Microsoft.VisualC.StlClr.Generic.IInputIterator<Microsoft.VisualC.StlClr.GenericPair<byte, ipp_dotnet__vcd_decoder.VCDCounter>> _Next)
    {
        return _Next.container();
    }

    internal static object ContainerOfObjects(Microsoft.VisualC.StlClr.Generic.IInputIterator<Microsoft.VisualC.StlClr.GenericPair<uint, ipp_dotnet__vcd_decoder.VCDObject>> _Next)
    {
        return _Next.container();
    }

    internal static unsafe sbyte** PassThroughPointerPointer(sbyte** _Val)
    {
        return _Val;
    }

    internal static unsafe void NoOpDeallocate(StringAllocator* allocator, sbyte** _Ptr)
    {
    }

    /// <summary>
    /// Copies one 32-bit pointer value from source into _Ptr; the allocator is not used.
    /// </summary>
    internal static unsafe void CopyPointerPointer(StringAllocator* allocator, sbyte** _Ptr, sbyte** source)
    {
        *(int*)_Ptr = *(int*)source;
    }

    /// <summary>
    /// Requests of 4096 bytes or more are aligned by AllocateAligned, zero returns null without
    /// allocating, and anything else goes to native new. FreeBlock applies the same 4096 threshold,
    /// so a block must be freed with the size it was allocated with.
    /// </summary>
    internal static unsafe void* AllocateBlock(uint _Bytes)
    {
        if (_Bytes >= 4096)
        {
            return Module1.AllocateAligned(_Bytes);
        }
        if (_Bytes != 0)
        {
            return Module1.@new(_Bytes);
        }
        return null;
    }

    /// <summary>
    /// Undoes AllocateBlock. For 4096 bytes or more, the real base address is read from the 4 bytes
    /// below _Ptr, and the size is increased by the 35 padding bytes before the sized delete.
    /// </summary>
    internal static unsafe void FreeBlock(void* _Ptr, uint _Bytes)
    {
        if (_Bytes >= 4096)
        {
            _Bytes += 35;
            uint allocation = *(uint*)((IntPtr)_Ptr - 4);
            // Accepts only pointers 4 to 35 bytes above the base, the range AllocateAligned can
            // produce; unsigned wraparound turns a base above _Ptr into a large value that fails.
            // Example: base 0x1000 and pointer 0x1020 give 28.
            if ((nuint)((nint)_Ptr - (int)allocation - 4) <= 31u)
            {
                _Ptr = (void*)allocation;
            }
            else
            {
                Module1._invalid_parameter_noinfo_noreturn();
            }
        }
        Module1.delete(_Ptr, _Bytes);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLessUint(uint _Left, uint _Right)
    {
        return _Left < _Right;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLessByte(byte _Left, byte _Right)
    {
        return _Left < _Right;
    }

    internal static unsafe StringRepresentation._Bxty* PassThroughBxty(StringRepresentation._Bxty* self)
    {
        return self;
    }

    internal static unsafe StringAllocator* PassThroughAllocator(StringAllocator* _Arg)
    {
        return _Arg;
    }

    internal static unsafe sbyte** PassThroughPointerPointerAlias(sbyte** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Over-allocates by 35 bytes and rounds up to a 32-byte boundary that leaves at least 4 bytes
    /// below it, then stores the base address there for FreeBlock. Example: base 0x1000 gives
    /// 0x1023 &amp; ~31 = 0x1020, with 0x1000 written at 0x101C.
    /// </summary>
    internal static unsafe void* AllocateAligned(uint _Bytes)
    {
        uint paddedSize = _Bytes + 35U;
        // The addition wraps for sizes above uint.MaxValue - 35, and the size then saturates to
        // uint.MaxValue.
        if (paddedSize <= _Bytes)
        {
            paddedSize = uint.MaxValue;
        }
        // The base address is held in 32 bits, as is the copy written below the aligned pointer.
        uint block = (uint)Module1.@new(paddedSize);
        if (block == 0U)
        {
            Module1._invalid_parameter_noinfo_noreturn();
        }
        void* ptr = (void*)((block + 35U) & ~31U);
        *(int*)((IntPtr)ptr - 4) = (int)block;
        return ptr;
    }

    /// <summary>
    /// Carries both the failure that started the cleanup and the one raised during it.
    /// </summary>
    internal static void ThrowNestedException(System.Exception innerException, System.Exception nestedException)
    {
        throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadError(string errorMessage)
    {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadErrorWithInner(string errorMessage, System.Exception innerException)
    {
        throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
    }

    internal static void RegisterUninitializer(System.EventHandler handler)
    {
        CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Builds a Guid from the native 16-byte layout: a 32-bit field, two 16-bit fields and eight
    /// single bytes, all read in machine byte order.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe System.Guid ToGuid(_GUID* guid)
    {
        System.Guid result = new System.Guid(*(int*)guid, *(short*)((IntPtr)guid + 4), *(short*)((IntPtr)guid + 6), *(byte*)((IntPtr)guid + 8), *(byte*)((IntPtr)guid + 9), *(byte*)((IntPtr)guid + 10), *(byte*)((IntPtr)guid + 11), *(byte*)((IntPtr)guid + 12), *(byte*)((IntPtr)guid + 13), *(byte*)((IntPtr)guid + 14), *(byte*)((IntPtr)guid + 15));
        return result;
    }

    /// <summary>
    /// Compares the native DllMain reason as unsigned, so only the values 0 and 1 give false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        return (uint)Module1.__scrt_native_dllmain_reason > 1;
    }

    /// <summary>
    /// Ignores the cookie and returns 0; the only work is a GC.KeepAlive call on a boxed constant.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe int KeepAliveCookie(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// Initialization is still needed when per-process work exists but is not done, or when native
    /// work exists, is not done, and the native startup state is still uninitialized.
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsInitialization()
    {
        return (Module1.HasPerProcess() && !Module1.InitializedPerProcess) || (Module1.HasNative() && !Module1.InitializedNative && Module1.__scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLoaded()
    {
        return Module1.Loaded;
    }

    /// <summary>
    /// Clearing HandlerRegistrations turns OnDomainUnload into a no-op until the count is raised
    /// again.
    /// </summary>
    internal static void ResetHandlerRegistrations()
    {
        Module1.HandlerRegistrations = 0;
    }

    /// <summary>
    /// Clearing this lets the next OnDomainUnload call pass its Interlocked.Exchange check again.
    /// </summary>
    internal static void ResetUnloadFlag()
    {
        Module1.UnloadHandlerRunning = 0;
    }

    internal static void ResetStartupDone()
    {
        Module1.StartupDone = false;
    }

    internal static void ResetExitProgress()
    {
        Module1.ExitProgress = CrtImplementationDetails.Progress.NotStarted;
    }

    internal static void ResetUnloadProgress()
    {
        Module1.UnloadProgress = CrtImplementationDetails.Progress.NotStarted;
    }

    internal static void ResetShutdownProgress()
    {
        Module1.ShutdownProgress = CrtImplementationDetails.Progress.NotStarted;
    }

    /// <summary>
    /// Each progress marker goes back to NotStarted so its stage can be tracked from the start
    /// again.
    /// </summary>
    internal static void ResetStartupProgress()
    {
        Module1.StartupProgress = CrtImplementationDetails.Progress.NotStarted;
    }

    /// <summary>
    /// The message is stored before InitializePerProcess runs, so if that call throws, the error
    /// slot already names this stage for GetLoadError.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe void InitializeDefaultAppDomain(CrtImplementationDetails.LanguageSupport* self)
    {
        Module1.SetLoadError((ErrorHandleSlot*)self, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        Module1.InitializePerProcess();
    }

    /// <summary>
    /// Same pattern: the stage message is set first, then OnDomainUnload is handed to the module
    /// uninitializer.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void RegisterUnloadEvents(CrtImplementationDetails.LanguageSupport* self)
    {
        Module1.SetLoadError((ErrorHandleSlot*)self, "The C++ module failed to load during registration for the unload events.\n");
        Module1.RegisterUninitializer(new EventHandler(Module1.OnDomainUnload));
    }

    [SecurityCritical]
    internal static void RunAppExitCallback()
    {
        Module1._app_exit_callback();
    }

    [SecurityCritical]
    internal static unsafe int OnProcessExit(void* cookie)
    {
        // The exit callbacks run before the flags are cleared. The CRT is shut down with _cexit
        // only if NativeRuntimeStarted shows it was started.
        Module1._exit_callback();
        Module1.InitializedPerProcess = false;
        if (Module1.NativeRuntimeStarted)
        {
            Module1._cexit();
            Module1.__scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            Module1.NativeRuntimeStarted = false;
        }
        Module1.InitializedNative = false;
        return 0;
    }

    /// <summary>
    /// Runs the unload work at most once until ResetUnloadFlag clears UnloadHandlerRunning, and
    /// never while HandlerRegistrations is 0.
    /// </summary>
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    internal static void OnDomainUnload(object sender, EventArgs e)
    {
        if (Module1.HandlerRegistrations != 0 && Interlocked.Exchange(ref Module1.UnloadHandlerRunning, 1) == 0)
        {
            // The decrement result is captured before the callbacks run, and only the caller that
            // brings the count to zero goes on to call UnloadModule.
            bool lastReference = Interlocked.Decrement(ref Module1.LoadReferences) == 0;
            Module1.RunAppExitCallback();
            if (lastReference)
            {
                Module1.UnloadModule();
            }
        }
    }

    /// <summary>
    /// Drops the reference that LoadNativeModule added, runs the app exit callback and unloads when
    /// this was the last reference. Any exception raised here is rethrown as a nested-exception
    /// error that still carries innerException, so the original load failure is kept.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void ReleaseOnFailure(CrtImplementationDetails.LanguageSupport* self, System.Exception innerException)
    {
        try
        {
            bool lastReference = Interlocked.Decrement(ref Module1.LoadReferences) == 0;
            Module1.RunAppExitCallback();
            if (lastReference)
            {
                Module1.UnloadModule();
            }
        }
        catch (System.Exception nestedException)
        {
            Module1.ThrowNestedException(innerException, nestedException);
        }
        catch
        {
            // Exceptions that are not System.Exception reach this bare catch and are wrapped with
            // a null nested exception.
            Module1.ThrowNestedException(innerException, null);
        }
    }

    /// <summary>
    /// Creates the GC handle slot that later SetLoadError calls fill; FreeLanguageSupportHandle
    /// releases it.
    /// </summary>
    [SecurityCritical]
    internal static unsafe CrtImplementationDetails.LanguageSupport* InitLanguageSupportHandle(CrtImplementationDetails.LanguageSupport* self)
    {
        Module1.AllocErrorHandle((ErrorHandleSlot*)self);
        return self;
    }

    [SecurityCritical]
    internal static unsafe void FreeLanguageSupportHandle(CrtImplementationDetails.LanguageSupport* self)
    {
        Module1.FreeErrorHandle((ErrorHandleSlot*)self);
    }

    /// <summary>
    /// Load order: set the generic failure message, take a load reference, then initialize. On
    /// failure the reference is released only if it was taken. A ModuleLoadException is then thrown
    /// with whatever message the slot holds at that moment, which later stages may have replaced
    /// with a more specific one.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void LoadNativeModule(CrtImplementationDetails.LanguageSupport* self)
    {
        bool flag = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            Module1.SetLoadError((ErrorHandleSlot*)self, "The C++ module failed to load.\n");
            // The increment sits in the finally of an empty try inside a constrained region, so
            // the reference count and the flag are updated together without being split by an
            // asynchronous interruption.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref Module1.LoadReferences);
                flag = true;
            }
            Module1.InitializeModule(self);
        }
        catch (System.Exception innerException)
        {
            if (flag)
            {
                Module1.ReleaseOnFailure(self, innerException);
            }
            // GetLoadError is read after ReleaseOnFailure, so it reports the message of the last
            // stage that set one.
            Module1.ThrowModuleLoadErrorWithInner(Module1.GetLoadError((ErrorHandleSlot*)self), innerException);
        }
        catch
        {
            if (flag)
            {
                Module1.ReleaseOnFailure(self, null);
            }
            Module1.ThrowModuleLoadErrorWithInner(Module1.GetLoadError((ErrorHandleSlot*)self), null);
        }
    }

    /// <summary>
    /// The slot holds a GCHandle as a 32-bit value, and its Target is the current message string.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe string GetLoadError(ErrorHandleSlot* self)
    {
        IntPtr handleValue = new IntPtr(*(int*)self);
        GCHandle handle = (GCHandle)handleValue;
        return (string)handle.Target;
    }

    /// <summary>
    /// Replaces the handle's target in place, so each stage's message overwrites the previous one;
    /// AllocErrorHandle must have filled the slot first.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe ErrorHandleSlot* SetLoadError(ErrorHandleSlot* self, string message)
    {
        IntPtr handleValue = new IntPtr(*(int*)self);
        GCHandle handle = (GCHandle)handleValue;
        handle.Target = message;
        return self;
    }

    /// <summary>
    /// Frees the GCHandle and zeroes the slot so it no longer refers to the freed handle.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeErrorHandle(ErrorHandleSlot* self)
    {
        IntPtr handleValue = new IntPtr(*(int*)self);
        GCHandle handle = (GCHandle)handleValue;
        handle.Free();
        *(int*)self = 0;
    }

    /// <summary>
    /// Allocates a normal GCHandle with a null target; SetLoadError fills in the message later.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe ErrorHandleSlot* AllocErrorHandle(ErrorHandleSlot* self)
    {
        IntPtr handleValue = (IntPtr)GCHandle.Alloc(null);
        *(int*)self = (int)handleValue.ToPointer();
        return self;
    }

    /// <summary>
    /// Converts the count to uint and forwards to the other __ehvec_dtor overload.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static unsafe void __ehvec_dtor(void* ptr, uint size, int count, delegate*<void*, void> destructor)
    {
        Module1.__ehvec_dtor(ptr, size, (uint)count, destructor);
    }

    /// <summary>
    /// Returns the boxed GCHandle for the lock object, or null when GlobalLockHandle is null.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe System.ValueType GetGlobalLockHandle()
    {
        if (Module1.GlobalLockHandle != null)
        {
            return (System.ValueType)GCHandle.FromIntPtr(new IntPtr(Module1.GlobalLockHandle));
        }
        return null;
    }

    /// <summary>
    /// Clears the stored handle before AllocGlobalLock is called with the new lock object.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void SetGlobalLock(object value)
    {
        Module1.GlobalLockHandle = null;
        Module1.AllocGlobalLock(value);
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasGlobalLock()
    {
        return Module1.GetGlobalLock() != null;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void EnsureGlobalLock()
    {
        if (!Module1.HasGlobalLock())
        {
            Module1.SetGlobalLock(new object());
            Module1.LockDepth = 0;
        }
        // LockDepth counts nested scopes. The lock is created, and the depth reset to 0, only
        // when none exists yet.
        Module1.LockDepth++;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ReleaseGlobalLock()
    {
        Module1.LockDepth--;
        // FreeGlobalLock runs only when the outermost scope ends. Unbalanced calls push the depth
        // below zero.
        if (Module1.LockDepth == 0)
        {
            Module1.FreeGlobalLock();
        }
    }

    /// <summary>
    /// Enter and Exit take the lock object from GetGlobalLock; the Try variants are the ones to use
    /// when the lock may not exist.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void EnterGlobalLock()
    {
        Monitor.Enter(Module1.GetGlobalLock());
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ExitGlobalLock()
    {
        Monitor.Exit(Module1.GetGlobalLock());
    }

    /// <summary>
    /// Returns true only when a lock existed and was entered, so callers can skip the matching exit
    /// otherwise.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterGlobalLock()
    {
        bool flag = false;
        if (Module1.HasGlobalLock())
        {
            Module1.EnterGlobalLock();
            flag = true;
        }
        return flag;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitGlobalLock()
    {
        bool flag = false;
        if (Module1.HasGlobalLock())
        {
            Module1.ExitGlobalLock();
            flag = true;
        }
        return flag;
    }

    /// <summary>
    /// Opens a lock scope, creating the lock if needed, and reports whether a lock is now present;
    /// pair each call with EndGlobalLockScope.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AcquireGlobalLockScope()
    {
        Module1.EnsureGlobalLock();
        return Module1.HasGlobalLock();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EndGlobalLockScope()
    {
        Module1.ReleaseGlobalLock();
    }

    /// <summary>
    /// Appends func to an exit list whose begin and end pointers are kept encoded and whose
    /// capacity, in 4-byte entries, is *__pexit_list_size. Returns -1 for a null func, when no
    /// global lock exists, or when growth runs out of memory. Returns 0 once the entry is stored
    /// and both pointers are re-encoded.
    /// </summary>
    [SecurityCritical]
    internal static unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
    {
        delegate*<void> registered = null;
        if (func == null)
        {
            return -1;
        }
        if (Module1.TryEnterGlobalLock())
        {
            try
            {
                delegate*<void>* begin = (delegate*<void>*)Module1.DecodePointer(*__ponexitbegin_e);
                delegate*<void>* end = (delegate*<void>*)Module1.DecodePointer(*__ponexitend_e);
                // usedBytes divided by 4 is the number of entries already stored.
                int usedBytes = (int)((nint)end - (nint)begin);
                // Grows once the used entries reach capacity. Example: capacity 32 with 128 used
                // bytes gives 31 < 32, so the list grows.
                if (*__pexit_list_size - 1u < (uint)usedBytes >> 2)
                {
                    try
                    {
                        // The block grows by its own size, capped at 2048 bytes, and the capacity
                        // grows by the same number of entries, capped at 512. Example: 32 entries
                        // in 128 bytes become 64 entries in 256 bytes; 600 entries in 2400 bytes
                        // become 1112 entries in 4448 bytes.
                        uint currentBytes = *__pexit_list_size * 4u;
                        uint growth;
                        if (currentBytes < 2048u)
                        {
                            growth = currentBytes;
                        }
                        else
                        {
                            growth = 2048u;
                        }
                        IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(currentBytes + growth)));
                        // end is rebuilt from usedBytes because the reallocated block may have
                        // moved.
                        end = (delegate*<void>*)((nint)grown.ToPointer() + usedBytes);
                        begin = (delegate*<void>*)grown.ToPointer();
                        uint listSize = *__pexit_list_size;
                        uint added;
                        if (512u < listSize)
                        {
                            added = 512u;
                        }
                        else
                        {
                            added = listSize;
                        }
                        *__pexit_list_size = listSize + added;
                    }
                    catch (OutOfMemoryException)
                    {
                        // If the larger growth cannot be allocated, a small fixed growth of four
                        // entries (16 bytes) is tried instead before giving up.
                        IntPtr grown = Marshal.ReAllocHGlobal(new IntPtr(begin), new IntPtr((int)(*__pexit_list_size * 4 + 16)));
                        // end keeps the same distance from the new begin as it had from the old
                        // one.
                        end = (delegate*<void>*)((nint)grown.ToPointer() - (nint)begin + (nint)end);
                        begin = (delegate*<void>*)grown.ToPointer();
                        *__pexit_list_size = *__pexit_list_size + 4u;
                    }
                }
                *end = func;
                end++;
                registered = func;
                *__ponexitbegin_e = (delegate*<void>*)Module1.EncodePointer(begin);
                *__ponexitend_e = (delegate*<void>*)Module1.EncodePointer(end);
            }
            catch (OutOfMemoryException)
            {
            }
            finally
            {
                // The lock taken by TryEnterGlobalLock is released on every path, including the
                // out-of-memory one.
                Module1.TryExitGlobalLock();
            }
            // registered is set only after the store succeeds, so it separates success from a
            // swallowed OutOfMemoryException.
            if (registered != null)
            {
                return 0;
            }
        }
        return -1;
    }

    /// <summary>
    /// Creates the per-module exit list: 128 bytes with room for 32 four-byte entries, and begin
    /// and end both set to the encoded start so the list is empty. Returns 1 only if a lock scope
    /// could be opened.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe int _initatexit_m()
    {
        int result = 0;
        if (Module1.AcquireGlobalLockScope())
        {
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            Module1.__onexitbegin_m = (delegate*<void>*)Module1.EncodePointer(intPtr.ToPointer());
            Module1.__onexitend_m = Module1.__onexitbegin_m;
            Module1.__exit_list_size = 32u;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Same setup for the app-domain list, but it returns 1 even when the lock scope check fails
    /// and nothing was allocated.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        if (Module1.AcquireGlobalLockScope())
        {
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            Module1.__onexitbegin_app_domain = (delegate*<void>*)Module1.EncodePointer(intPtr.ToPointer());
            Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
            Module1.__exit_list_size_app_domain = 32u;
        }
        return 1;
    }

    /// <summary>
    /// Resolves the module that contains CrtImplementationDetails.ThisModule.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Treats the pointer's value as a metadata method token, resolves it in this module and
    /// returns that method's native entry point.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        return (delegate*<void*>)Module1.GetThisModuleHandle().ResolveMethodHandle((int)methodToken).GetFunctionPointer().ToPointer();
    }
}
