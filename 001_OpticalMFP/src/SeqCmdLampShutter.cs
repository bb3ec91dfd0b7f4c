/*
 * A sequence command that sets lamp brightness and shutter state. It holds the two values, lets
 * the user edit them through SeqCmdLampShutterWindow, writes them as a text line with
 * GetFileString and reads them back with ParseCommandString. RunSequenceMeasurement parses its
 * parameters and applies them through G.GetLampShutter(); a brightness of 0 or less means the lamp
 * is off.
 */
using System;
using System.IO.Ports;
using System.Windows;

using MultiVuLib;

namespace OpticalMFP {
public class SeqCmdLampShutter
{
    public const    int Id = 1;
    public static int HMeasurement;
    public readonly int  HSeqCmd;     // Unique CMD ID number within measurement.

    private int _lampBrightness;
    private bool _shutterOpen;
    protected MultiVu Mv;
    

    /// <summary>
    /// Spins until DateTime.Now reaches a new tick value before taking the ID, so two commands
    /// built in quick succession get different HSeqCmd values; the cast keeps only part of the
    /// 64-bit tick count.
    /// </summary>
    public SeqCmdLampShutter() 
    {
        // Unique CMD ID number within measurement
        DateTime tStart = DateTime.Now;
        long timer = tStart.Ticks;
        do
        {   // Time resolution is 50ms on Win7 64 bit OS, need to wait ~!
            tStart = DateTime.Now;
        } while (tStart.Ticks == timer);
        tStart = DateTime.Now;
        HSeqCmd = (int)tStart.Ticks;

        _lampBrightness = 50;
        _shutterOpen = true;
    }


    public void SetParams(int lampBrightness, bool shutterOpen)
    {
        _lampBrightness = lampBrightness;
        _shutterOpen = shutterOpen;
    }


    public void GetParams(out int lampBrightness, out bool shutterOpen)
    {
        lampBrightness = _lampBrightness;
        shutterOpen = _shutterOpen;
    }


    public static string GetMnemonicString()
    {   
        return("OPLS");
    }   


    public static string GetToolbarString()
    {
        return("Lamp/Shutter");
    }


    /// <summary>
    /// Returns 0 after OK and 1 after Cancel or close; only OK copies the dialog's values back, so
    /// in every other case the command is unchanged.
    /// </summary>
    public int EditSeqCommand()
    {
        SeqCmdLampShutterWindow dlg = null;
        bool? result = false;

        dlg = new SeqCmdLampShutterWindow( G.GetMvWindow() );

        dlg.SetParameters(_lampBrightness, _shutterOpen);

        // Display the dialog box and read the response 
        result = dlg.ShowDialog();
        if (result == true)
        {   // if user clicked the OK button read every dlg element value 
            dlg.GetParameters(out _lampBrightness, out _shutterOpen);
        }

        return((result==true)? 0: 1);
    }


    /// <summary>
    /// For example, brightness 75 with the shutter open gives Lamp/Shutter: Lamp=75, Shutter=Open,
    /// and brightness 0 gives Lamp=OFF.
    /// </summary>
    public string GetEditorString()
    {
        string str = "";
        if (_lampBrightness > 0)
        {   
            str = "Lamp/Shutter: Lamp=" + string.Format("{0:D1}", _lampBrightness) + ", ";
        }
        else
        {
            str = "Lamp/Shutter: Lamp=OFF, ";
        }

        if (_shutterOpen)
        {
            str += "Shutter=Open";
        }
        else
        {
            str += "Shutter=Close";
        }
        return (str);
    }

    /// <summary>
    /// D1 writes at least one digit with no padding, and the shutter flag becomes 1 or 0, so 75
    /// with the shutter open gives OPLS 75 1.
    /// </summary>
    public string GetFileString()
    {   
        string str;
        str =  GetMnemonicString() + " " + 
               string.Format("{0:D1}", _lampBrightness) + " " + 
               string.Format("{0:D1}", Convert.ToInt32(_shutterOpen));
        return (str);
    }


    /// <summary>
    /// Expects the mnemonic plus two values, as GetFileString writes them; any other count returns
    /// 1 and leaves the fields unchanged. A non-numeric value becomes 0, so an unreadable flag
    /// means shutter closed.
    /// </summary>
    public int ParseCommandString(string commandString)
    {
        string[] split = G.ParseCommandToSubstrings(commandString);

        // check number of params after command
        //    Lamp/Shutter power closed
        if (split.Length != 3)
        {
            return (1);
        }

        int iTmp;
        int.TryParse(split[1], out _lampBrightness);
        int.TryParse(split[2], out iTmp);
        _shutterOpen = (iTmp != 0);

        return(0);
    }


    public int RunSequenceMeasurement(string paramString)
    {
        // paramString holds only the values, so the mnemonic is prepended to reuse
        // ParseCommandString; for example, 75 1 becomes OPLS 75 1.
        string thisString = GetMnemonicString() + " " + paramString;
        ParseCommandString(thisString);
        
        G.GetLampShutter().SetLamp(_lampBrightness);
        G.GetLampShutter().OpenShutter(_shutterOpen);

        G.GetMv().SetHoldoffState(-1);

        return (0);
    }

} // class
} // namespace
