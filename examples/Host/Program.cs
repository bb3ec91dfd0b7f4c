// Plays the host program for the option: creates it, installs it with simulated hardware,
// runs the WPF dispatcher, and offers the host's menu items and a Move sequence step as typed
// commands. Needs Windows (WPF).
using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using MultiVuLib;
using OpticalMFP;

static class Program
{
    [STAThread]
    static void Main()
    {
        IWpfOptionInterface option = new InterfaceImplementation();
        option.InstallEx(1, 0, 1, 0);
        Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        new Thread(() => ReadCommands(option, dispatcher)) { IsBackground = true }.Start();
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
            Console.WriteLine("move <axis 1-3> <forward 0/1> <step 1-3>, quit");
            string line = Console.ReadLine() ?? "quit";
            int menuId;
            if (int.TryParse(line, out menuId))
            {
                dispatcher.Invoke(() => option.CommandMessage(menuId, 0, 0));
            }
            else if (line.StartsWith("move "))
            {
                string parameters = line.Substring(5);
                int hMeasure = MultiVuHost.Measurements.First(m => m.Value == SeqCmdMove.GetMnemonicString()).Key;
                dispatcher.Invoke(() =>
                {
                    int hSeqCmd = option.GetClassItem(hMeasure, 0, 0);
                    option.ParseCommandString(hMeasure, hSeqCmd, SeqCmdMove.GetMnemonicString() + " " + parameters);
                    option.RunSequenceMeasurement(hMeasure, parameters);
                    Console.WriteLine(option.GetEditorString(hMeasure, hSeqCmd));
                });
            }
            else if (line == "quit")
            {
                try
                {
                    dispatcher.Invoke(() => option.UnInstall());
                }
                catch (ArgumentException e)
                {
                    // The host stand-in is not a COM object, so releasing it fails.
                    Console.WriteLine(e.Message);
                }
                dispatcher.InvokeShutdown();
                return;
            }
        }
    }
}
