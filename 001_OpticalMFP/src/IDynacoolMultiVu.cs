/*
 * Declares a late-bound COM interface for calls to the COM object behind it: menu items, error
 * logging, measurement and sequence registration, chamber, field and temperature control and
 * readback, macros, redirects and Qmap files. As an IDispatch interface, each call is dispatched
 * by its DispId rather than by method order, so each id must match the object's. Strings travel as
 * BSTRs. Ref parameters marked In and Out carry the caller's value to the object and bring back
 * what it writes.
 */
using System;
using System.Windows;

namespace OpticalMFP
{
    /// <summary>
    /// The GUID is the interface identity the COM object must match; changing it breaks the
    /// binding.
    /// </summary>
    [System.Runtime.InteropServices.Guid("AB3E26B7-EF6D-48fc-B1C9-B1761736A544")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDynacoolMultiVu
    {
        /// <summary>
        /// hOption comes first, as a plain Int32, in each method that takes it; enbl is likewise
        /// passed as an Int32.
        /// </summary>
        [System.Runtime.InteropServices.DispId(3)]
        int EnableMenuItem([System.Runtime.InteropServices.In] System.Int32 hOption, [System.Runtime.InteropServices.In] System.Int32 msgId, [System.Runtime.InteropServices.In] System.Int32 enbl);

        /// <summary>
        /// msgId is ref with In and Out: the caller's value goes in and the object's value replaces
        /// it on return, and C# requires it to be assigned before the call.
        /// </summary>
        [System.Runtime.InteropServices.DispId(4)]
        int AddMenuItem([System.Runtime.InteropServices.In] System.Int32 hOption, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string menuStr, [System.Runtime.InteropServices.Out, System.Runtime.InteropServices.In] ref System.Int32 msgId);

        [System.Runtime.InteropServices.DispId(5)]
        int CheckMenuItem([System.Runtime.InteropServices.In] System.Int32 hOption, [System.Runtime.InteropServices.In] System.Int32 msgId, [System.Runtime.InteropServices.In] System.Int32 setCheck);

        /// <summary>
        /// severity is the only Int16 parameter in the interface, so passing an int needs a cast.
        /// </summary>
        [System.Runtime.InteropServices.DispId(7)]
        int LogError([System.Runtime.InteropServices.In] System.Int32 hOption, [System.Runtime.InteropServices.In] System.Int16 severity, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string funcName, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string message, [System.Runtime.InteropServices.In] System.Int32 timeout);

        /// <summary>
        /// measureName and progID are marshalled as BSTRs; the other arguments are plain Int32
        /// values.
        /// </summary>
        [System.Runtime.InteropServices.DispId(8)]
        int RegisterMeasurement([System.Runtime.InteropServices.In] System.Int32 hOption, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string measureName, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string progID, [System.Runtime.InteropServices.In] System.Int32 id);

        [System.Runtime.InteropServices.DispId(9)]
        int DeleteMenuItem([System.Runtime.InteropServices.In] System.Int32 hOption, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string menuStr, [System.Runtime.InteropServices.In] System.Int32 msgId);

        /// <summary>
        /// measHandle is a plain Int32 and appears again in SetSeqCmdItem and ClrSeqCmdItem.
        /// </summary>
        [System.Runtime.InteropServices.DispId(10)]
        int UnRegisterMeasurement([System.Runtime.InteropServices.In] System.Int32 hOption, [System.Runtime.InteropServices.In] System.Int32 measHandle);

        [System.Runtime.InteropServices.DispId(11)]
        int SetSeqCmdItem([System.Runtime.InteropServices.In] System.Int32 hOption, [System.Runtime.InteropServices.In] System.Int32 measHandle, [System.Runtime.InteropServices.In] System.Int32 seqHandle);

        [System.Runtime.InteropServices.DispId(12)]
        int ClrSeqCmdItem([System.Runtime.InteropServices.In] System.Int32 hOption, [System.Runtime.InteropServices.In] System.Int32 measHandle, [System.Runtime.InteropServices.In] System.Int32 seqCmdHandle);

        [System.Runtime.InteropServices.DispId(13)]
        int DisplayGraph([System.Runtime.InteropServices.In] System.Int32 hOption, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string path);

        [System.Runtime.InteropServices.DispId(14)]
        int SetChamber([System.Runtime.InteropServices.In] System.Int32 code);

        /// <summary>
        /// These setters take inputs only; approach and mode are Int32 codes whose values are not
        /// defined in this interface.
        /// </summary>
        [System.Runtime.InteropServices.DispId(15)]
        int SetField([System.Runtime.InteropServices.In] System.Double field, [System.Runtime.InteropServices.In] System.Double rate, [System.Runtime.InteropServices.In] System.Int32 approach, [System.Runtime.InteropServices.In] System.Int32 mode);

        [System.Runtime.InteropServices.DispId(16)]
        int SetTemperature([System.Runtime.InteropServices.In] System.Double temp, [System.Runtime.InteropServices.In] System.Double rate, [System.Runtime.InteropServices.In] System.Int32 mode);

        [System.Runtime.InteropServices.DispId(20)]
        int SequenceMeasure([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string seqstr);

        /// <summary>
        /// Returns void, so this call gives no status code back.
        /// </summary>
        [System.Runtime.InteropServices.DispId(21)]
        void SetHoldoffState([System.Runtime.InteropServices.In] System.Int32 state);

        [System.Runtime.InteropServices.DispId(22)]
        int GetMacroState();

        [System.Runtime.InteropServices.DispId(26)]
        int RunMacro([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string macroFile);

        /// <summary>
        /// Readbacks fill their ref arguments; since the parameters are In and Out, the caller's
        /// initial values are sent as well.
        /// </summary>
        [System.Runtime.InteropServices.DispId(30)]
        int GetTemperature([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Double temp, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Int32 state);

        [System.Runtime.InteropServices.DispId(31)]
        int GetField([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Double field, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Int32 state);

        [System.Runtime.InteropServices.DispId(32)]
        int GetChamber([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Int32 state);

        [System.Runtime.InteropServices.DispId(37)]
        int GetPressure([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Double pressure, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Int32 units);

        /// <summary>
        /// Returns its value directly as a double rather than through a ref argument.
        /// </summary>
        [System.Runtime.InteropServices.DispId(38)]
        System.Double GetTimeStamp();

        [System.Runtime.InteropServices.DispId(39)]
        int GetTemperatureSetpoints([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Double temperature, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Double rate, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out] ref System.Int32 mode);

        /// <summary>
        /// Without attributes, these by-value UInt64 parameters still marshal as input only.
        /// </summary>
        [System.Runtime.InteropServices.DispId(50)]
        int UnregisterRedirect(System.UInt64 optionId, System.UInt64 component);

        [System.Runtime.InteropServices.DispId(60)]
        int RegisterRedirectEx([System.Runtime.InteropServices.In] System.UInt64 optionId, [System.Runtime.InteropServices.In] System.UInt64 component, [System.Runtime.InteropServices.In] System.UInt64 cobIdControl, [System.Runtime.InteropServices.In] System.UInt64 cobIdDisplay, [System.Runtime.InteropServices.In] System.UInt64 tempMode);

        /// <summary>
        /// descriptions is an In/Out BSTR: the caller's string is sent and replaced with the
        /// object's on return.
        /// </summary>
        [System.Runtime.InteropServices.DispId(61)]
        int LoadQmapFile([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string optName, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string filePath, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string descriptions);

        /// <summary>
        /// itemsMask goes in as a 64-bit value, and the result comes back through the ref BSTR
        /// data.
        /// </summary>
        [System.Runtime.InteropServices.DispId(64)]
        int GetQmapData([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string optName, [System.Runtime.InteropServices.In] System.UInt64 itemsMask, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string data);

        /// <summary>
        /// Takes the same optName used with LoadQmapFile and GetQmapData.
        /// </summary>
        [System.Runtime.InteropServices.DispId(65)]
        int ReleaseQmap([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string optName);

    }
}
