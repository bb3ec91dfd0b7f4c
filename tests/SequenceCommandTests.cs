/*
 * Round-trips sequence commands through their saved file line: GetFileString output is parsed into
 * a fresh instance, which must return 0 and then show the same parameters or editor text. Each
 * test also feeds a short or malformed line and expects a return of 1, with the earlier parameters
 * left as they were. The last test checks that two commands made one after the other get different
 * handles.
 */
using OpticalMFP;
using Xunit;

public class SequenceCommandTests
{
    [Fact]
    public void MoveLineIsReadBackIntoTheSameParameters()
    {
        SeqCmdMove saved = new SeqCmdMove();
        saved.SetParams(2, false, 3);
        SeqCmdMove loaded = new SeqCmdMove();
        Assert.Equal(0, loaded.ParseCommandString(saved.GetFileString()));
        // Axis 2 shows as Y, forward false as Backward and speed 3 as Large step.
        Assert.Equal("Positioner Move: Y Backward Large step", loaded.GetEditorString());

        // With only two values after the keyword the line is refused, and the values from the
        // earlier parse must survive.
        Assert.Equal(1, loaded.ParseCommandString("OPM 1 1"));
        int axis, speed;
        bool forward;
        loaded.GetParams(out axis, out forward, out speed);
        // Putting the values into object arrays lets one assertion compare the int, bool and int
        // together.
        Assert.Equal(new object[] { 2, false, 3 }, new object[] { axis, forward, speed });
    }

    [Fact]
    public void LampShutterLineIsReadBackIntoTheSameParameters()
    {
        SeqCmdLampShutter saved = new SeqCmdLampShutter();
        // Lamp level 75 with the shutter closed, which the editor text shows as Close.
        saved.SetParams(75, false);
        SeqCmdLampShutter loaded = new SeqCmdLampShutter();
        Assert.Equal(0, loaded.ParseCommandString(saved.GetFileString()));
        Assert.Equal("Lamp/Shutter: Lamp=75, Shutter=Close", loaded.GetEditorString());

        // A lamp level without the shutter field is refused, and the editor text keeps the earlier
        // values.
        Assert.Equal(1, loaded.ParseCommandString("OPLS 10"));
        Assert.Equal("Lamp/Shutter: Lamp=75, Shutter=Close", loaded.GetEditorString());
    }

    [Fact]
    public void SaveImageLineKeepsAPathWithSpaces()
    {
        SeqCmdSaveImage saved = new SeqCmdSaveImage();
        saved.SetParams(@"C:\My Data\shot.png");
        SeqCmdSaveImage loaded = new SeqCmdSaveImage();
        // The path contains a space, so the round trip passes only if the saved line keeps it in
        // one field.
        Assert.Equal(0, loaded.ParseCommandString(saved.GetFileString()));
        Assert.Equal(@"Camera: Save Image 'C:\My Data\shot.png'", loaded.GetEditorString());

        // An unquoted path with a space splits into extra fields, so the line is refused.
        Assert.Equal(1, loaded.ParseCommandString(@"OPSI C:\My Data\other.png"));
        Assert.Equal(@"Camera: Save Image 'C:\My Data\shot.png'", loaded.GetEditorString());
    }

    [Fact]
    public void StartRecordingLineIsReadBackIntoTheSameParameters()
    {
        SeqCmdStartRecording saved = new SeqCmdStartRecording();
        saved.SetParams(@"C:\My Data\run.avi", 30);
        SeqCmdStartRecording loaded = new SeqCmdStartRecording();
        Assert.Equal(0, loaded.ParseCommandString(saved.GetFileString()));
        string fileName;
        int framesPerMin;
        loaded.GetParams(out fileName, out framesPerMin);
        Assert.Equal(@"C:\My Data\run.avi", fileName);
        Assert.Equal(30, framesPerMin);

        // A frame rate alone, with no file name, is refused, and the earlier file name and rate
        // remain.
        Assert.Equal(1, loaded.ParseCommandString("OPSR 60"));
        Assert.Equal(@"Camera: Start Recording 'C:\My Data\run.avi', 30", loaded.GetEditorString());
    }

    [Fact]
    public void StopRecordingLineNeedsItsPlaceholder()
    {
        SeqCmdStopRecording command = new SeqCmdStopRecording();
        // GetFileString writes the keyword with a placeholder field. The bare keyword OPXR without
        // it is refused.
        Assert.Equal(0, command.ParseCommandString(command.GetFileString()));
        Assert.Equal(1, command.ParseCommandString("OPXR"));
    }

    [Fact]
    public void CommandsCreatedBackToBackGetDifferentHandles()
    {
        // HSeqCmd must differ even for two instances created with nothing in between.
        Assert.NotEqual(new SeqCmdMove().HSeqCmd, new SeqCmdMove().HSeqCmd);
    }
}
