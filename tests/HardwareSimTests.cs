using OpticalMFP.Hardware;
using Xunit;

public class HardwareSimTests
{
    [Fact]
    public void CameraSimInitLoadsTheSampleImage()
    {
        CameraSim camera = new CameraSim();
        Assert.True(camera.Init());
    }
}
