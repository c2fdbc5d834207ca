/*
 * Lists the displays Windows is currently driving, with the friendly monitor name of each, through
 * the user32 display-configuration calls. GetAvailableAdapterData first asks
 * GetDisplayConfigBufferSizes how many active paths and mode entries exist. It then allocates
 * arrays of those sizes and has QueryDisplayConfig fill them. Each path holds indices into the
 * mode array for its source and its target, and the target entry's adapter LUID and id are handed
 * to MonitorFriendlyName, which asks DisplayConfigGetDeviceInfo for the name. No state is kept
 * between calls, and the private structs below go to native code as they are, so their field order
 * and types fix the layout the API reads and writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Com.Galnobex.Common.Screen;

/// <summary>
/// Helper class for working with the system-level screen settings
/// </summary>
public class QueryDisplayConfigHelper
{
    // https://stackoverflow.com/questions/132117/get-a-monitors-friendly-name-and-avoid-index-mismatch-with-the-displaydevice-s

    #region Win32

    // https://msdn.microsoft.com/en-us/library/windows/desktop/dd162489.aspx
    private const int ERROR_SUCCESS = 0;

    /// <summary>
    /// Returns 0 on success and a Win32 error code otherwise; the two counts are only meaningful
    /// after success.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern int GetDisplayConfigBufferSizes(QUERY_DEVICE_CONFIG_FLAGS Flags, out uint numPathArrayElements, out uint numModeInfoArrayElements);

    /// <summary>
    /// The two counts go in as the capacity of the arrays and come back as the number of entries
    /// actually written; the topology pointer is passed as IntPtr.Zero, which is what the API
    /// expects unless QDC_DATABASE_CURRENT is set.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern int QueryDisplayConfig(
        QUERY_DEVICE_CONFIG_FLAGS flags,
        ref uint numPathArrayElements,
        [Out] DISPLAYCONFIG_PATH_INFO[] pathInfoArray,
        ref uint numModeInfoArrayElements,
        [Out] DISPLAYCONFIG_MODE_INFO[] modeInfoArray,
        IntPtr currentTopologyId);

    /// <summary>
    /// The struct is passed by reference so the call can write the name fields back into it; its
    /// header tells the call which request this is and how large the buffer is.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern int DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_TARGET_DEVICE_NAME deviceName);

    // https://technet.microsoft.com/en-us/magazine/ff715782.aspx
    // https://msdn.microsoft.com/en-us/library/windows/desktop/dd145136.aspx
    // https://msdn.microsoft.com/en-us/library/windows/desktop/dd145244.aspx
    // https://msdn.microsoft.com/en-us/library/windows/desktop/dd145237.aspx

    private enum DISPLAYCONFIG_SCANLINE_ORDERING : uint
    {
        DISPLAYCONFIG_SCANLINE_ORDERING_UNSPECIFIED = 0,
        DISPLAYCONFIG_SCANLINE_ORDERING_PROGRESSIVE = 1,
        DISPLAYCONFIG_SCANLINE_ORDERING_INTERLACED = 2,
        DISPLAYCONFIG_SCANLINE_ORDERING_INTERLACED_UPPERFIELDFIRST =
            DISPLAYCONFIG_SCANLINE_ORDERING_INTERLACED,
        DISPLAYCONFIG_SCANLINE_ORDERING_INTERLACED_LOWERFIELDFIRST = 3,
        DISPLAYCONFIG_SCANLINE_ORDERING_FORCE_UINT32 = 0xFFFFFFFF
    }

    private struct DISPLAYCONFIG_RATIONAL
    {
        public uint Numerator;
        public uint Denominator;
    }

    private enum DISPLAYCONFIG_ROTATION : uint
    {
        DISPLAYCONFIG_ROTATION_IDENTITY = 1,
        DISPLAYCONFIG_ROTATION_ROTATE90 = 2,
        DISPLAYCONFIG_ROTATION_ROTATE180 = 3,
        DISPLAYCONFIG_ROTATION_ROTATE270 = 4,
        DISPLAYCONFIG_ROTATION_FORCE_UINT32 = 0xFFFFFFFF
    }

    private enum DISPLAYCONFIG_SCALING : uint
    {
        DISPLAYCONFIG_SCALING_IDENTITY = 1,
        DISPLAYCONFIG_SCALING_CENTERED = 2,
        DISPLAYCONFIG_SCALING_STRETCHED = 3,
        DISPLAYCONFIG_SCALING_ASPECTRATIOCENTEREDMAX = 4,
        DISPLAYCONFIG_SCALING_CUSTOM = 5,
        DISPLAYCONFIG_SCALING_PREFERRED = 128,
        DISPLAYCONFIG_SCALING_FORCE_UINT32 = 0xFFFFFFFF
    }

    private enum DISPLAYCONFIG_PIXELFORMAT : uint
    {
        DISPLAYCONFIG_PIXELFORMAT_8BPP = 1,
        DISPLAYCONFIG_PIXELFORMAT_16BPP = 2,
        DISPLAYCONFIG_PIXELFORMAT_24BPP = 3,
        DISPLAYCONFIG_PIXELFORMAT_32BPP = 4,
        DISPLAYCONFIG_PIXELFORMAT_NONGDI = 5,
        DISPLAYCONFIG_PIXELFORMAT_FORCE_UINT32 = 0xffffffff
    }

    private enum DISPLAYCONFIG_MODE_INFO_TYPE : uint
    {
        DISPLAYCONFIG_MODE_INFO_TYPE_SOURCE = 1,
        DISPLAYCONFIG_MODE_INFO_TYPE_TARGET = 2,
        DISPLAYCONFIG_MODE_INFO_TYPE_FORCE_UINT32 = 0xFFFFFFFF
    }

    /// <summary>
    /// The fields are private and never read here, but they give sourceMode its native size so
    /// every later mode entry lands at the right offset.
    /// </summary>
    private struct POINTL
    {
        private int x;
        private int y;
    }

    private struct DISPLAYCONFIG_2DREGION
    {
        public uint cx;
        public uint cy;
    }

    private struct DISPLAYCONFIG_VIDEO_SIGNAL_INFO
    {
        public ulong pixelRate;
        public DISPLAYCONFIG_RATIONAL hSyncFreq;
        public DISPLAYCONFIG_RATIONAL vSyncFreq;
        public DISPLAYCONFIG_2DREGION activeSize;
        public DISPLAYCONFIG_2DREGION totalSize;
        public uint videoStandard;
        public DISPLAYCONFIG_SCANLINE_ORDERING scanLineOrdering;
    }

    private struct DISPLAYCONFIG_SOURCE_MODE
    {
        public uint width;
        public uint height;
        public DISPLAYCONFIG_PIXELFORMAT pixelFormat;
        public POINTL position;
    }

    private struct DISPLAYCONFIG_TARGET_MODE
    {
        public DISPLAYCONFIG_VIDEO_SIGNAL_INFO targetVideoSignalInfo;
    }

    /// <summary>
    /// Both members start at offset 0, so the union is as large as its larger member, and only the
    /// one that matches the entry's infoType holds meaningful data.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct DISPLAYCONFIG_MODE_INFO_UNION
    {
        [FieldOffset(0)]
        public DISPLAYCONFIG_TARGET_MODE targetMode;

        [FieldOffset(0)]
        public DISPLAYCONFIG_SOURCE_MODE sourceMode;
    }

    /// <summary>
    /// Only infoType, id and adapterId are read by this class; the union is there so each array
    /// element has the native size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct DISPLAYCONFIG_MODE_INFO
    {
        public DISPLAYCONFIG_MODE_INFO_TYPE infoType;
        public uint id;
        public LUID adapterId;
        public DISPLAYCONFIG_MODE_INFO_UNION modeInfo;
    }

    // https://msdn.microsoft.com/en-us/library/windows/desktop/dd145249.aspx
    private enum DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY : uint
    {
        /// <summary>
        /// OTHER and FORCE_UINT32 share 0xFFFFFFFF, and INTERNAL below sets only the top bit, so
        /// these values are not a dense range.
        /// </summary>
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_OTHER = 0xFFFFFFFF,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_HD15 = 0,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_SVIDEO = 1,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_COMPOSITE_VIDEO = 2,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_COMPONENT_VIDEO = 3,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_DVI = 4,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_HDMI = 5,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_LVDS = 6,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_D_JPN = 8,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_SDI = 9,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_DISPLAYPORT_EXTERNAL = 10,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_DISPLAYPORT_EMBEDDED = 11,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_UDI_EXTERNAL = 12,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_UDI_EMBEDDED = 13,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_SDTVDONGLE = 14,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_MIRACAST = 15,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_INTERNAL = 0x80000000,
        DISPLAYCONFIG_OUTPUT_TECHNOLOGY_FORCE_UINT32 = 0xFFFFFFFF
    }

    /// <summary>
    /// Only QDC_ONLY_ACTIVE_PATHS is used here, and both native calls must receive the same flag so
    /// the counts match what is then queried.
    /// </summary>
    [Flags]
    private enum QUERY_DEVICE_CONFIG_FLAGS : uint
    {
        QDC_ALL_PATHS = 0x00000001,
        QDC_ONLY_ACTIVE_PATHS = 0x00000002,
        QDC_DATABASE_CURRENT = 0x00000004
    }

    /// <summary>
    /// The private fields are never read but keep targetAvailable and statusFlags at their native
    /// offsets; targetAvailable marshals as a 4-byte Win32 BOOL, the default for bool in a struct.
    /// </summary>
    private struct DISPLAYCONFIG_PATH_TARGET_INFO
    {
        public LUID adapterId;
        public uint id;
        public uint modeInfoIdx;
        private DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY outputTechnology;
        private DISPLAYCONFIG_ROTATION rotation;
        private DISPLAYCONFIG_SCALING scaling;
        private DISPLAYCONFIG_RATIONAL refreshRate;
        private DISPLAYCONFIG_SCANLINE_ORDERING scanLineOrdering;
        public bool targetAvailable;
        public uint statusFlags;
    }

    private struct DISPLAYCONFIG_PATH_SOURCE_INFO
    {
        public LUID adapterId;
        public uint id;
        public uint modeInfoIdx;
        public uint statusFlags;
    }

    private struct DISPLAYCONFIG_PATH_INFO
    {
        public DISPLAYCONFIG_PATH_SOURCE_INFO sourceInfo;
        public DISPLAYCONFIG_PATH_TARGET_INFO targetInfo;
        public uint flags;
    }

    // https://msdn.microsoft.com/en-us/library/windows/desktop/ff918785.aspx

    private enum DISPLAYCONFIG_DEVICE_INFO_TYPE : uint
    {
        DISPLAYCONFIG_DEVICE_INFO_GET_SOURCE_NAME = 1,
        DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME = 2,
        DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_PREFERRED_MODE = 3,
        DISPLAYCONFIG_DEVICE_INFO_GET_ADAPTER_NAME = 4,
        DISPLAYCONFIG_DEVICE_INFO_SET_TARGET_PERSISTENCE = 5,
        DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_BASE_TYPE = 6,
        DISPLAYCONFIG_DEVICE_INFO_FORCE_UINT32 = 0xFFFFFFFF
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct DISPLAYCONFIG_DEVICE_INFO_HEADER
    {
        /// <summary>
        /// type selects what DisplayConfigGetDeviceInfo returns, and size must match the full
        /// request struct the header is embedded in.
        /// </summary>
        public DISPLAYCONFIG_DEVICE_INFO_TYPE type;
        public uint size;
        public LUID adapterId;
        public uint id;
    }

    private struct DISPLAYCONFIG_TARGET_DEVICE_NAME_FLAGS
    {
        public uint value;
    }

    /// <summary>
    /// CharSet.Unicode makes the ByValTStr buffers UTF-16, so 64 and 128 characters take 128 and
    /// 256 bytes of the struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DISPLAYCONFIG_TARGET_DEVICE_NAME
    {
        public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
        public DISPLAYCONFIG_TARGET_DEVICE_NAME_FLAGS flags;
        public DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY outputTechnology;
        public ushort edidManufactureId;
        public ushort edidProductCodeId;
        public uint connectorInstance;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string monitorFriendlyDeviceName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string monitorDevicePath;
    }

    /// <summary>
    /// An adapter identifier split into low and high 32-bit halves; it is copied through unchanged
    /// and is never compared or printed here.
    /// </summary>
    private struct LUID
    {
        public uint LowPart;
        public int HighPart;
    };

    #endregion

    /// <summary>
    /// Sends one target-name request for a target given by its adapter LUID and target id, and
    /// returns the friendly monitor name the call wrote into the struct, or null when the call
    /// fails.
    /// </summary>
    private static string MonitorFriendlyName(LUID adapterId, uint targetId)
    {
        var deviceName = new DISPLAYCONFIG_TARGET_DEVICE_NAME();

        // The API checks size against the full structure, including the fixed 64 and 128 character
        // buffers.
        deviceName.header.size = (uint)Marshal.SizeOf(typeof(DISPLAYCONFIG_TARGET_DEVICE_NAME));
        // The LUID and id must belong to the same target; both come from one target mode entry in
        // GetAvailableAdapterData.
        deviceName.header.adapterId = adapterId;
        deviceName.header.id = targetId;
        deviceName.header.type = DISPLAYCONFIG_DEVICE_INFO_TYPE.DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME;

        var error = DisplayConfigGetDeviceInfo(ref deviceName);

        if (error != ERROR_SUCCESS)
        {
            // A failed lookup gives a null Name in the resulting AdapterData, not an exception.
            return null;
        }

        return deviceName.monitorFriendlyDeviceName;
    }

    /// <summary>
    /// Gets the 'friendly' data for the adapter
    /// </summary>
    /// <returns>An array of <see cref="AdapterData"/> record types</returns>

    public static AdapterData[] GetAvailableAdapterData()
    {
        // Only active paths are counted, so disconnected or disabled displays never appear in the
        // result.
        var error = GetDisplayConfigBufferSizes(QUERY_DEVICE_CONFIG_FLAGS.QDC_ONLY_ACTIVE_PATHS, out var pathCount, out var modeCount);

        // Failure gives null rather than an empty array, so callers can tell a failed query from a
        // machine with no active displays, which gives an empty array.
        if (error != ERROR_SUCCESS)
        {
            return null;
        }

        // Arrays are sized from the counts just queried; if the display setup changes between the
        // two calls QueryDisplayConfig fails and null is returned.
        var displayPaths = new DISPLAYCONFIG_PATH_INFO[pathCount];
        // These are arrays of value types, so each entry starts zeroed before the native call
        // writes into it.
        var displayModes = new DISPLAYCONFIG_MODE_INFO[modeCount];

        error = QueryDisplayConfig(QUERY_DEVICE_CONFIG_FLAGS.QDC_ONLY_ACTIVE_PATHS, ref pathCount,
            displayPaths, ref modeCount, displayModes, IntPtr.Zero);

        if (error != ERROR_SUCCESS)
        {
            return null;
        }

        // Uses the pathCount updated by QueryDisplayConfig, not the allocated length.
        var n = (int)pathCount;

        var listAdapterData = new List<AdapterData>();

        // Each path names its source and target modes, so a source shared by cloned targets is
        // paired with each of them.
        for (var i = 0; i < n; i++)
        {
            // For example, a path whose sourceInfo.modeInfoIdx is 1 and targetInfo.modeInfoIdx is
            // 0 reads displayModes[1] as modeInfo1 and displayModes[0] as modeInfo2.
            var modeInfo1 = displayModes[displayPaths[i].sourceInfo.modeInfoIdx];
            var modeInfo2 = displayModes[displayPaths[i].targetInfo.modeInfoIdx];

            // The type of the first entry decides which is the source.
            var sourceInfo = modeInfo1.infoType == DISPLAYCONFIG_MODE_INFO_TYPE.DISPLAYCONFIG_MODE_INFO_TYPE_SOURCE
                ? modeInfo1
                : modeInfo2;
            // Both choices test modeInfo1 alone, so sourceInfo and targetInfo are always the two
            // different entries of the pair, swapped when the first is not a source.
            var targetInfo = modeInfo1.infoType == DISPLAYCONFIG_MODE_INFO_TYPE.DISPLAYCONFIG_MODE_INFO_TYPE_SOURCE
                ? modeInfo2
                : modeInfo1;

            // Id is one-based, e.g. source id 0 becomes 1; the name comes from the target half of
            // the pair.
            listAdapterData.Add(new AdapterData(sourceInfo.id + 1, MonitorFriendlyName(targetInfo.adapterId, targetInfo.id)));
        }

        // Entries keep the order of the paths the API returned.
        return listAdapterData.ToArray();
    }

    /// <summary>
    /// The 'friendly' data for the adapter
    /// </summary>
    /// <param name="Id">Adapter ID</param>
    /// <param name="Name">Adapter display name</param>
    public record AdapterData(uint Id, string Name);
}
