/*
 * Finds the image-setting and exposure controls of the selected camera by walking the node
 * topology of its capture filter. AssignInterfaces binds the chosen moniker to the filter and
 * queries it for IKsTopologyInfo. It reads each node's type GUID and creates an instance of the
 * first node of each wanted type, asking for IVideoProcAmp or ICameraControl. The raw objects and
 * their typed views go into fields of the partial class, which CloseCamera later releases. The
 * interop declarations below are called by vtable slot, so the order of their members matters, not
 * their names.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using DirectShowLib;

namespace OpticalMFP.Hardware
{
    /// <summary>
    /// The camera's video-proc-amp and camera-control interfaces.
    /// </summary>
    internal static partial class DirectShowCamera
    {
        /// <summary>
        /// Binding with the IUnknown interface id asks the moniker for the filter object as a plain
        /// COM object; the casts that follow then query it for the interfaces that are needed.
        /// </summary>
        private static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        /// <summary>
        /// Node type GUIDs are compared exactly against the results of get_NodeType. A node of any
        /// other type is passed over.
        /// </summary>
        private static readonly Guid KSNODETYPE_VIDEO_PROCESSING = new Guid("DFF229E5-F70F-11D0-B917-00A0C9223196");
        private static readonly Guid KSNODETYPE_VIDEO_CAMERA_TERMINAL = new Guid("DFF229E6-F70F-11D0-B917-00A0C9223196");

        //	Gets the control interfaces of the selected camera from the first node of each type in its
        //	capture filter.
        //	NOTES:
        //		Each stays null when the device has no such node; CloseCamera releases them.
        private static void AssignInterfaces()
        {
            // With no camera selected the method returns before the fields are cleared. Any
            // interfaces from an earlier call therefore stay as they were.
            if (_cameraMoniker == null) return;
            Guid iid = IID_IUnknown;
            object filter;
            // The iid is passed by ref. It is reassigned before each CreateNodeInstance call, so
            // one variable serves all three requests.
            _cameraMoniker.BindToObject(null, null, ref iid, out filter);
            // The as cast does a COM QueryInterface. A filter without a topology gives null,
            // numNodes stays 0, and the loop does not run, so both interfaces end up null.
            IKsTopologyInfo topology = filter as IKsTopologyInfo;
            // The fields are cleared before the loop because the null checks below pick only the
            // first matching node. A stale object from an earlier camera would block that choice.
            _VideoProcAmpObj = null;
            _CameraControlObj = null;
            uint numNodes = 0;
            if (topology != null) topology.get_NumNodes(out numNodes);
            for (uint node = 0; node < numNodes; node++)
            {
                Guid nodeType;
                // A nonzero HRESULT means the node's type could not be read, so that node is
                // skipped rather than ending the search. For example, if node 0 fails and node 1
                // is video processing, node 1 is still used.
                if (topology.get_NodeType(node, out nodeType) != 0) continue;
                // The null test keeps the first video-processing node. A filter with processing
                // nodes at indexes 2 and 5 gets the one at index 2.
                if (nodeType == KSNODETYPE_VIDEO_PROCESSING && _VideoProcAmpObj == null)
                {
                    iid = typeof(IVideoProcAmp).GUID;
                    // The HRESULT from CreateNodeInstance is not checked. The out object alone
                    // decides what the later cast yields.
                    topology.CreateNodeInstance(node, ref iid, out _VideoProcAmpObj);
                }
                if (nodeType == KSNODETYPE_VIDEO_CAMERA_TERMINAL && _CameraControlObj == null)
                {
                    iid = typeof(ICameraControl).GUID;
                    topology.CreateNodeInstance(node, ref iid, out _CameraControlObj);
                }
            }
            // The as casts give null when a created node object does not expose the interface.
            // Callers must test these typed fields before each use.
            _iVideoProcAmp = _VideoProcAmpObj as IVideoProcAmp;
            _iCameraControl = _CameraControlObj as ICameraControl;
            // Only the wrapper of the filter is released here. The node objects stay referenced
            // through the fields until CloseCamera releases them.
            if (filter != null) Marshal.ReleaseComObject(filter);
        }
    }

    /// <summary>
    /// Topology of a capture filter (vidcap.h): its nodes and their interfaces.
    /// </summary>
    [ComImport, Guid("720D4AC0-7533-11D0-A5D6-28DB04C10000"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IKsTopologyInfo
    {
        /// <summary>
        /// Member order must match the native vtable: because of ComImport with
        /// InterfaceIsIUnknown, each method is called by its slot position. The first methods are
        /// declared only to fill slots ahead of the ones that are used.
        /// </summary>
        [PreserveSig] int get_NumCategories(out uint count);
        [PreserveSig] int get_Category(uint index, out Guid category);
        [PreserveSig] int get_NumConnections(out uint count);
        [PreserveSig] int get_ConnectionInfo(uint index, out KSTOPOLOGY_CONNECTION info);
        /// <summary>
        /// The caller supplies the name buffer and its size in bufSize. nameLen receives the length
        /// the node name needs.
        /// </summary>
        [PreserveSig] int get_NodeName(uint nodeId, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, uint bufSize, out uint nameLen);
        [PreserveSig] int get_NumNodes(out uint count);
        [PreserveSig] int get_NodeType(uint nodeId, out Guid nodeType);
        /// <summary>
        /// PreserveSig returns the HRESULT instead of throwing. The created node comes back as an
        /// IUnknown-marshalled object that still has to be cast.
        /// </summary>
        [PreserveSig] int CreateNodeInstance(uint nodeId, ref Guid iid, [MarshalAs(UnmanagedType.IUnknown)] out object instance);
    }

    /// <summary>
    /// Sequential layout keeps the four uint fields in declaration order, matching the native
    /// structure that get_ConnectionInfo fills.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct KSTOPOLOGY_CONNECTION
    {
        public uint FromNode, FromNodePin, ToNode, ToNodePin;
    }

    /// <summary>
    /// Video proc amp of a capture device (vidcap.h), in its vtable order up to Gain.
    /// </summary>
    [ComImport, Guid("4050560E-42A7-413A-85C2-09269A2D0F44"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IVideoProcAmp
    {
        /// <summary>
        /// Some put methods take int flags and others take VideoProcAmpFlags. Because that enum is
        /// int-based, both marshal as the same 32-bit value.
        /// </summary>
        [PreserveSig] int get_BacklightCompensation(out int value, out int flags);
        [PreserveSig] int put_BacklightCompensation(int value, int flags);
        [PreserveSig] int getRange_BacklightCompensation(out int min, out int max, out int steppingDelta, out int defaultValue, out int capsFlags);
        [PreserveSig] int get_Brightness(out int value, out int flags);
        [PreserveSig] int put_Brightness(int value, VideoProcAmpFlags flags);
        [PreserveSig] int getRange_Brightness(out int min, out int max, out int steppingDelta, out int defaultValue, out int capsFlags);
        [PreserveSig] int get_ColorEnable(out int value, out int flags);
        [PreserveSig] int put_ColorEnable(int value, int flags);
        [PreserveSig] int getRange_ColorEnable(out int min, out int max, out int steppingDelta, out int defaultValue, out int capsFlags);
        [PreserveSig] int get_Contrast(out int value, out int flags);
        [PreserveSig] int put_Contrast(int value, VideoProcAmpFlags flags);
        [PreserveSig] int getRange_Contrast(out int min, out int max, out int steppingDelta, out int defaultValue, out int capsFlags);
        [PreserveSig] int get_Gamma(out int value, out int flags);
        [PreserveSig] int put_Gamma(int value, VideoProcAmpFlags flags);
        [PreserveSig] int getRange_Gamma(out int min, out int max, out int steppingDelta, out int defaultValue, out int capsFlags);
        [PreserveSig] int get_Saturation(out int value, out int flags);
        [PreserveSig] int put_Saturation(int value, VideoProcAmpFlags flags);
        [PreserveSig] int getRange_Saturation(out int min, out int max, out int steppingDelta, out int defaultValue, out int capsFlags);
        [PreserveSig] int get_Sharpness(out int value, out int flags);
        [PreserveSig] int put_Sharpness(int value, VideoProcAmpFlags flags);
        [PreserveSig] int getRange_Sharpness(out int min, out int max, out int steppingDelta, out int defaultValue, out int capsFlags);
        [PreserveSig] int get_WhiteBalance(out int value, out int flags);
        [PreserveSig] int put_WhiteBalance(int value, VideoProcAmpFlags flags);
        [PreserveSig] int getRange_WhiteBalance(out int min, out int max, out int steppingDelta, out int defaultValue, out int capsFlags);
        [PreserveSig] int get_Gain(out int value, out int flags);
        [PreserveSig] int put_Gain(int value, VideoProcAmpFlags flags);
    }

    /// <summary>
    /// Camera control of a capture device (vidcap.h), in its vtable order up to Exposure.
    /// </summary>
    [ComImport, Guid("2BA1785D-4D1B-44EF-85E8-C7F1D3F20184"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ICameraControl
    {
        /// <summary>
        /// Only the first two slots are declared. Calling any later ICameraControl method would
        /// need every slot before it declared in order.
        /// </summary>
        [PreserveSig] int get_Exposure(out int value, out int flags);
        [PreserveSig] int put_Exposure(int value, int flags);
    }
}
