/*
 * Loads the native SRomConfig.dll at run time and binds seven of its exports to stdcall delegates
 * held in public static fields. The delegate fields are null until Load succeeds, so callers must
 * call Load and check its result before invoking any of them, and call UnLoad when done. The
 * library handle and the delegates are shared by every caller in the process.
 * BRTReal.DownloadSromToFile shows the order of use: SetNodeId, RequestLock, ReadSROM,
 * WriteSROMFile, ReleaseLock, Release, then UnLoad.
 */
using System;
using System.Runtime.InteropServices;

namespace OpticalMFP.Hardware
{
    public static class SromConfig
    {
        #region Constants

        /// <summary>
        /// Each delegate type matches one export with the stdcall convention, and a bool return is
        /// marshaled by default as a four-byte Win32 BOOL.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate bool DelegateSetNodeId(uint nodeId);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate bool DelegateIHaveLock();
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate bool DelegateRequestLock(int timeOut);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate bool DelegateReadSROM();
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate bool DelegateWriteSROMFile(string fileName);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void DelegateReleaseLock();
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void DelegateRelease();

        #endregion

        #region DLL Imports

        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr dllHandle, string function);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr dllHandle);

        #endregion

        #region Fields

        /// <summary>
        /// Handle returned by LoadLibrary; IntPtr.Zero means the library is not loaded.
        /// </summary>
        static IntPtr _dll;

        public static DelegateSetNodeId SetNodeId;
        public static DelegateIHaveLock IHaveLock;
        public static DelegateRequestLock RequestLock;
        public static DelegateReadSROM ReadSROM;
        public static DelegateWriteSROMFile WriteSROMFile;
        public static DelegateReleaseLock ReleaseLock;
        public static DelegateRelease Release;

        #endregion

        #region Functions

        #region Load()

        public static bool Load()
        {
            // The DLL is found by name through the standard Windows search order, not by a fixed
            // path.
            _dll = LoadLibrary("SRomConfig.dll");
            if (_dll == IntPtr.Zero)
            {
                return (false);
            }
            // GetProcAddress returns IntPtr.Zero for a missing export, and
            // GetDelegateForFunctionPointer throws on a zero pointer, so a library lacking any of
            // these exports makes Load throw instead of returning false.
            SetNodeId = (DelegateSetNodeId)Marshal.GetDelegateForFunctionPointer(
                    GetProcAddress(_dll, "fnSromCfg_SetNodeId"),
                    typeof(DelegateSetNodeId));
            IHaveLock = (DelegateIHaveLock)Marshal.GetDelegateForFunctionPointer(
                    GetProcAddress(_dll, "fnSromCfg_IHaveLock"),
                    typeof(DelegateIHaveLock));
            RequestLock = (DelegateRequestLock)Marshal.GetDelegateForFunctionPointer(
                    GetProcAddress(_dll, "fnSromCfg_RequestLock"),
                    typeof(DelegateRequestLock));
            ReadSROM = (DelegateReadSROM)Marshal.GetDelegateForFunctionPointer(
                    GetProcAddress(_dll, "fnSromCfg_ReadSROM"),
                    typeof(DelegateReadSROM));
            WriteSROMFile = (DelegateWriteSROMFile)Marshal.GetDelegateForFunctionPointer(
                    GetProcAddress(_dll, "fnSromCfg_WriteSROMFile"),
                    typeof(DelegateWriteSROMFile));
            ReleaseLock = (DelegateReleaseLock)Marshal.GetDelegateForFunctionPointer(
                    GetProcAddress(_dll, "fnSromCfg_ReleaseLock"),
                    typeof(DelegateReleaseLock));
            Release = (DelegateRelease)Marshal.GetDelegateForFunctionPointer(
                    GetProcAddress(_dll, "fnSromCfg_Release"),
                    typeof(DelegateRelease));
            return (true);
        }


        #endregion

        #region UnLoad()

        public static void UnLoad()
        {
            // Freeing only a non-zero handle and then zeroing it means a second UnLoad call does
            // nothing.
            if (_dll != IntPtr.Zero)
            {
                FreeLibrary(_dll);
            }
            _dll = IntPtr.Zero;

        }

        #endregion

        #endregion
    }
}
