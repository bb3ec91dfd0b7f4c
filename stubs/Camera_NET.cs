// Stand-in for Camera_NET (DirectShow capture graphs) with no camera attached: a device lists
// no resolutions, and a camera graph delivers no images.
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices.ComTypes;

namespace Camera_NET
{
    public class Resolution
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class ResolutionList : List<Resolution>
    {
    }

    public class CameraChoice
    {
        public void UpdateDeviceList()
        {
        }
    }

    public class Camera
    {
        public Resolution Resolution { get; set; }

        public static ResolutionList GetResolutionList(IMoniker moniker)
        {
            return new ResolutionList();
        }

        public void Initialize(IMoniker moniker) { }
        public void BuildGraph() { }
        public void RunGraph() { }
        public void StopGraph() { }
        public void CloseAll() { }
        public bool IsNextImageReady() { return false; }
        public Bitmap SnapshotSourceImage() { return null; }
        public byte[] GetNextImageBytes() { return null; }
    }
}
