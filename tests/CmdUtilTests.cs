/*
 * Runs CmdUtil.exe in the test's own app domain and checks that its return value is the exit code
 * of the command it starts, or -1 when that program cannot be started.
 */
using System;
using System.IO;
using Xunit;

public class CmdUtilTests
{
	static int Run(params string[] args)
	{
		return AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CmdUtil.exe"), args);
	}

	[Fact]
	public void ReturnsTheExitCodeOfTheCommandItRuns()
	{
		string script = Path.Combine(Path.GetTempPath(), "cmdutil_exit7.sh");
		// The script sleeps before exiting, so a 7 can only come back if CmdUtil waits for the
		// command to finish.
		File.WriteAllText(script, "sleep 1\nexit 7\n");
		Assert.Equal(7, Run("sh", script));
		Assert.Equal(-1, Run("no_such_program_here"));
		Assert.Equal(3, Run("sh", "-c", "exit 3"));
	}
}
