using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace CmdUtil
{
	class Program
	{
		static int Main(string[] args)
		{
			string program = "";
			string arguments = "";
			string message = "";
			Process process = new Process();
			int index;
			int retVal = 0;

			if (args.Length > 0)
			{
				program = args[0];
			}
			// Each remaining argument is followed by one space, so "a", "b" become "a b ". One that
			// is empty or holds a space, tab or quote is put in quotes, with its quotes and the
			// backslashes before them escaped, so the program gets it back whole: a b becomes "a b".
			for (index = 1; index <= args.Length - 1; index++)
			{
				string argument = args[index];
				if (argument == "" || argument.IndexOfAny(new char[] { ' ', '\t', '"' }) >= 0)
					argument = "\"" + Regex.Replace(Regex.Replace(argument, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1") + "\"";
				arguments += argument + " ";
			}

			if ((program == "") || (program == "/?"))
			{
				message = "Usage:" + Environment.NewLine;
				message += "    CmdUtil.exe command [parameters]" + Environment.NewLine + Environment.NewLine;
				message += "Executes internal or external <command> with optional <parameters>." + Environment.NewLine + Environment.NewLine;
				message += "This simple utility was created to allow Inno Setup to execute internal" + Environment.NewLine;
				message += "commands such as pnputil.exe on Windows 10 without 'Command not recognized' or 'Access is denied' errors," + Environment.NewLine;
				message += "which are probably the result of the extra security of Windows 10." + Environment.NewLine;
				MessageBox.Show(message, "CmdUtil.exe");
				return 0;
			}

			try
			{
				process.StartInfo.FileName = program;
				process.StartInfo.Arguments = arguments;
				// Redirection and CreateNoWindow take effect only without the shell.
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.RedirectStandardOutput = true;
				process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				process.StartInfo.CreateNoWindow = true;
				process.Start();
				// Draining the redirected output until it closes keeps the child from blocking on
				// a full pipe; this returns only after the child closes its output.
				process.StandardOutput.ReadToEnd();
				while (!process.HasExited)
				{
                    // virtually no delay here...
				}
			}
			catch (Exception)
			{
                retVal = -1;
			}
			// -1 means starting or waiting failed; otherwise the child's exit code is returned.
			if (retVal != -1)
			{
				retVal = process.ExitCode;
			}
			return retVal;
		}
	}
}
