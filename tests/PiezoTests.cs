/*
 * Drives a piezo Controller and checks the bytes it queues in FPGALink.Fifo and the board
 * registers it writes. The registers are read back through a separate FPGA object connected with
 * the same program file. The tests cover enabling and disabling axis drive, stepping one axis with
 * a shaped waveform, and ramping a scan in fixed increments. They also cover the error raised when
 * the program file does not exist.
 */
using System.IO;
using BRIRIREX.Piezo;
using Xunit;

public class PiezoTests
{
    /// <summary>
    /// Path.GetTempFileName creates an empty file, so Connect gets a path that exists. The failing
    /// test appends .missing to it.
    /// </summary>
    private readonly string _program = Path.GetTempFileName();

    /// <summary>
    /// Each read opens and disposes its own FPGA connection, so what it returns is register state
    /// written through the controller's connection.
    /// </summary>
    private ulong ReadBoardRegister(byte address)
    {
        using (FPGA fpga = new FPGA())
        {
            fpga.Connect(_program);
            return fpga.ReadRegister(address);
        }
    }

    [Fact]
    public void ControllerStepsAnAxisThroughTheBoard()
    {
        using (Controller controller = new Controller())
        {
            controller.Connect(_program);
            Assert.True(controller.Connected);
            controller.EnableDrive(Axis.X | Axis.Z);
            // Register 3 holds the enabled axes as a bit mask: X | Z reads 5 and all axes read 7,
            // so Y is bit value 2.
            Assert.Equal(5UL, ReadBoardRegister(3));

            FPGALink.Fifo.Clear();
            WaveformSettings settings = new WaveformSettings { Peak = 27000, PeakDly = 100, PeakCurve = 2.0, TailDly = 1, TailCurve = 999.0, SlipTime = 230, PulseCount = 16 };
            controller.Step(Axis.Y, settings, true);
            // A step queues the full waveform at four bytes per point.
            Assert.Equal(Waveform.MaxPoints * 4, FPGALink.Fifo.Count);
            // First point of the rise from -27000 to the peak: -26998 (0x968A) for PeakDly 100.
            Assert.Equal(new byte[] { 0x96, 0x8A, 0, 100 }, FPGALink.Fifo.GetRange(0, 4));
            // Register 5 holds the stepped axis. Register 4 holds 15 << 8 for PulseCount 16.
            Assert.Equal((ulong)Axis.Y, ReadBoardRegister(5));
            Assert.Equal(15UL << 8, ReadBoardRegister(4));

            controller.EnableDrive();
            Assert.Equal(7UL, ReadBoardRegister(3));
            // EnableDrive with no argument enables every axis, as the mask of 7 shows.
            Assert.True(controller.IsDriveEnabled(Axis.Y));
            controller.DisableDrive();
            Assert.Equal(0UL, ReadBoardRegister(3));
            Assert.False(controller.IsDriveEnabled(Axis.X));
        }
    }

    [Fact]
    public void ScanRampsInStepsToTheTarget()
    {
        using (Controller controller = new Controller())
        {
            controller.Connect(_program);
            controller.EnableDrive(Axis.X);
            FPGALink.Fifo.Clear();
            controller.Scan(Axis.X, 1000, 300);
            // Each point is a big-endian position followed by a big-endian 2000 (0x07D0). The
            // positions run 0, 300, 600, 900 and then 1000, so the last increment is shortened to
            // land exactly on the target.
            byte[] expected = { 0, 0, 0x07, 0xD0, 0x01, 0x2C, 0x07, 0xD0, 0x02, 0x58, 0x07, 0xD0, 0x03, 0x84, 0x07, 0xD0, 0x03, 0xE8, 0x07, 0xD0 };
            Assert.Equal(expected, FPGALink.Fifo.GetRange(0, 20));
            // Register 4 holds the number of points, five here.
            Assert.Equal(5UL, ReadBoardRegister(4));
            Assert.Equal((ulong)Axis.X, ReadBoardRegister(5));
            Assert.Equal(1000, controller.OutputTicks(Axis.X));
            // Y was never scanned and reports -32768.
            Assert.Equal(-32768, controller.OutputTicks(Axis.Y));

            FPGALink.Fifo.Clear();
            controller.Scan(Axis.X, 1000, 300);
            // Scanning to the position the axis already holds queues nothing.
            Assert.Empty(FPGALink.Fifo);

            // 256 points of 10 ticks do not reach 30000, so the whole waveform is played.
            controller.Scan(Axis.X, 30000, 10);
            // The full 256-point waveform reads back as 0 in register 4.
            Assert.Equal(0UL, ReadBoardRegister(4));
        }
    }

    [Fact]
    public void ConnectFailsWithoutTheProgramFile()
    {
        using (Controller controller = new Controller())
        {
            FPGAException e = Assert.Throws<FPGAException>(() => controller.Connect(_program + ".missing"));
            // The exception message is compared exactly.
            Assert.Equal("Failed to program FPGA", e.Message);
        }
    }
}
