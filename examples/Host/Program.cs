// Plays the host program for the option: creates it, installs it with simulated hardware,
// runs the WPF dispatcher, and offers the host's menu items and sequence lines as typed
// commands. Needs Windows (WPF).
using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using MultiVuLib;
using OpticalMFP;

static class Program
{
    /// <summary>
    /// WPF needs the main thread to be single-threaded apartment, and the dispatcher started below
    /// runs on this thread.
    /// </summary>
    [STAThread]
    static void Main()
    {
        IWpfOptionInterface option = new InterfaceImplementation();
        // The arguments are an option handle of 1, no main window, and a nonzero bSimulating,
        // which installs the option with simulated hardware.
        option.InstallEx(1, 0, 1, 0);
        Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        // Console input is read on a background thread so the dispatcher thread stays free. Being
        // a background thread, it does not keep the process alive once the dispatcher stops.
        new Thread(() => ReadCommands(option, dispatcher)) { IsBackground = true }.Start();
        // This call blocks until InvokeShutdown is called from the command thread.
        Dispatcher.Run();
    }

    static void ReadCommands(IWpfOptionInterface option, Dispatcher dispatcher)
    {
        while (true)
        {
            foreach (var item in MultiVuHost.MenuItems)
            {
                Console.WriteLine("{0,4}  {1}", item.Key, item.Value.Replace("&", ""));
            }
            Console.WriteLine("a menu id, a sequence line (OPM 1 1 2, OPLS 80 1, OPSI \"C:\\Data\\a.png\", OPSR \"C:\\Data\\v.avi\" 30, OPXR 0), or quit");
            // Reaching the end of console input gives null, which is treated the same as typing
            // quit.
            string line = Console.ReadLine() ?? "quit";
            int menuId;
            if (int.TryParse(line, out menuId))
            {
                // Invoke runs the call on the dispatcher thread and blocks the reader until it
                // returns, so commands never overlap.
                dispatcher.Invoke(() => option.CommandMessage(menuId, 0, 0));
            }
            else if (line == "quit")
            {
                dispatcher.Invoke(() => option.UnInstall());
                dispatcher.InvokeShutdown();
                return;
            }
            else
            {
                string mnemonic = line.Split(' ')[0];
                // When no measurement matches, FirstOrDefault returns the default pair, whose Key
                // is 0. That is why 0 is taken to mean the mnemonic is unknown.
                int hMeasure = MultiVuHost.Measurements.FirstOrDefault(m => m.Value == mnemonic).Key;
                if (hMeasure == 0)
                {
                    Console.WriteLine("No measurement is registered as " + mnemonic);
                    continue;
                }
                // The parameters are the line without its mnemonic. For example, "OPLS 80 1"
                // becomes "80 1".
                string parameters = line.Substring(mnemonic.Length).Trim();
                dispatcher.Invoke(() =>
                {
                    // This asks for a sequence command handle, parses the full line into it, runs
                    // the measurement, and prints the editor text the option builds back from the
                    // parsed command.
                    int hSeqCmd = option.GetClassItem(hMeasure, 0, 0);
                    option.ParseCommandString(hMeasure, hSeqCmd, line);
                    option.RunSequenceMeasurement(hMeasure, parameters);
                    Console.WriteLine(option.GetEditorString(hMeasure, hSeqCmd));
                });
            }
        }
    }
}
