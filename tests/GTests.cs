/*
 * Checks G's helpers against inputs built in the temp folder: splitting a command line into
 * fields, reading one key from a section of an INI-style file, picking the next unused numbered
 * file name, and writing a raw byte buffer out as an image. Each test compares G's output directly
 * with the expected strings, paths or pixel colours.
 */
using System;
using System.Drawing;
using System.IO;
using OpticalMFP;
using Xunit;

public class GTests
{
    [Fact]
    public void ParseCommandToSubstringsKeepsAQuotedFieldWhole()
    {
        // The double quotes keep the space inside the path in one field, and the double space
        // before 30 produces no empty field.
        Assert.Equal(new[] { "OPSR", @"C:\My Data\run.avi", "30" },
            G.ParseCommandToSubstrings(@"OPSR ""C:\My Data\run.avi""  30"));
        // An empty quoted pair still yields a field, as an empty string.
        Assert.Equal(new[] { "OPSI", "" }, G.ParseCommandToSubstrings(@"OPSI """""));
    }

    [Fact]
    public void ReadConfigParameterFindsTheKeyInItsSection()
    {
        string file = Path.GetTempFileName();
        // Section and key names match regardless of case. A value may follow '=' or a space, and
        // its quotes and the spaces around '=' are dropped. The Type line under General must not
        // be picked up when Camera is asked for.
        File.WriteAllLines(file, new[] { "[General]", "Type=UEYE", "[Camera]", "type = \"ECAM\"", "Exposure 60" });
        string value = "unset";

        G.ReadConfigParameter(file, "CAMERA", "Type", ref value);
        Assert.Equal("ECAM", value);
        G.ReadConfigParameter(file, "camera", "exposure", ref value);
        Assert.Equal("60", value);
        // A missing key or a missing file sets the ref value to an empty string instead of leaving
        // the earlier "60" in place.
        G.ReadConfigParameter(file, "Camera", "Gain", ref value);
        Assert.Equal("", value);
        G.ReadConfigParameter(file + ".missing", "Camera", "Type", ref value);
        Assert.Equal("", value);
    }

    [Fact]
    public void GetNextFileNameCountsPastExistingFiles()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        string fileName = folder + @"\shot.png";
        G.GetNextFileName(ref fileName);
        Assert.Equal(folder + @"\shot.png", fileName);

        File.WriteAllText(Path.Combine(folder, "shot.png"), "");
        File.WriteAllText(Path.Combine(folder, "shot001.png"), "");
        // shot.png and shot001.png are both taken, so a three-digit counter 002 is inserted before
        // the extension.
        G.GetNextFileName(ref fileName);
        Assert.Equal(folder + @"\shot002.png", fileName);
    }

    [Fact]
    public void SaveImageToFileWritesThePixelsGiven()
    {
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
        // The buffer is 4 by 2 pixels at 3 bytes each, 24 bytes in B, G, R order. Row 0 comes
        // first, so the last three bytes are pixel (3, 1).
        byte[] pixels = new byte[4 * 2 * 3];
        pixels[0] = 255;                    // first pixel blue (B, G, R)
        pixels[pixels.Length - 2] = 255;    // last pixel green

        Assert.True(G.SaveImageToFile(file, 4, 2, pixels));
        using (Bitmap bitmap = new Bitmap(file))
        {
            Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), bitmap.GetPixel(3, 1).ToArgb());
            // Bytes left at zero come out black.
            Assert.Equal(Color.FromArgb(0, 0, 0).ToArgb(), bitmap.GetPixel(1, 0).ToArgb());
        }
    }
}
