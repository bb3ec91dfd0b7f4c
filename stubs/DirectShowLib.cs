// Stand-in for DirectShowLib with no video devices attached: the video input category lists
// no devices, so DirectShowCamera finds no camera.
using System;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class DsDevice
    {
        public string Name { get; private set; }
        public IMoniker Mon { get; private set; }

        public static DsDevice[] GetDevicesOfCat(Guid category)
        {
            return new DsDevice[0];
        }
    }

    public enum CameraControlFlags
    {
        Auto = 1,
        Manual = 2
    }

    public enum VideoProcAmpFlags
    {
        Auto = 1,
        Manual = 2
    }
}
