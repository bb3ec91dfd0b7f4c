/*
 * Checks the simulated camera and positioner, and that the real camera classes fail Init and
 * report a no-response status when no device is attached.
 */
using OpticalMFP.Hardware;
using Xunit;

public class HardwareSimTests
{
    [Fact]
    public void CameraSimInitLoadsTheSampleImage()
    {
        CameraSim camera = new CameraSim();
        Assert.True(camera.Init());
        Assert.True(camera.StartCapture());
        // Right after capture starts, no frame is reported ready yet.
        Assert.False(camera.IsNextImageReady());
    }

    [Fact]
    public void PositionerSimStepsBySizeWithinItsLimits()
    {
        PositionerSim positioner = new PositionerSim();
        int x, y;
        positioner.MoveX(true, PositionerBase.SPEED_SLOW);
        positioner.MoveX(true, PositionerBase.SPEED_MED);
        positioner.MoveY(false, PositionerBase.SPEED_FAST);
        positioner.MoveY(false, 0);
        positioner.GetXY(out x, out y);
        // A slow and a medium step forward must add up to 11. A fast step back plus a step at
        // speed 0 must add up to -100.
        Assert.Equal(11, x);
        Assert.Equal(-100, y);

        for (int i = 0; i < 5; i++)
        {
            positioner.MoveX(true, PositionerBase.SPEED_FAST);
            positioner.MoveY(false, PositionerBase.SPEED_FAST);
        }
        positioner.GetXY(out x, out y);
        // Five more fast steps on each axis run into the limits: x stops at 400 and y at -300.
        Assert.Equal(400, x);
        Assert.Equal(-300, y);
    }

    [Fact]
    public void RealCamerasWithoutADeviceReportNoCamera()
    {
        string status;
        CameraBase ueye = new CameraIDSuEye();
        Assert.False(ueye.Init());
        ueye.GetStatusString(out status);
        // The status strings are compared exactly, so each camera class's wording matters.
        Assert.Equal("NO RESPONSE FROM CAMERA", status);

        CameraBase ecam = new CameraECam();
        Assert.False(ecam.Init());
        ecam.GetStatusString(out status);
        Assert.Equal("NO RESPONSE FROM ECAM CAMERA", status);
    }
}
