/*
 * Starts Galralia.exe in separate processes with a Norwegian LANG and the stubs directory first on
 * PATH. Each test reads standard output to its end, gathers standard error lines into a
 * StringBuilder, and polls that for the balloon that reports the server cannot be reached. The
 * file also drives NotifyIcon's tray callback directly through a subclass.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Galralia;
using Xunit;

// Galralia.exe run as a user runs it, through the copy of the Mono runtime named Galralia that the build puts beside it.
// "/uninstall" ends every other Galralia process: these tests run one at a time.
public class LauncherTests
{
	static readonly string dir = AppDomain.CurrentDomain.BaseDirectory;

	/// <summary>
	/// Although this value is named serverUrl, it is combined with file names as a directory, and
	/// the tests copy programs into it.
	/// </summary>
	static readonly string server = ConfigurationManager.OpenExeConfiguration(Path.Combine(dir, "Galralia.exe")).AppSettings.Settings["serverUrl"].Value;

	const string unreachable = "balloon error \"Galralia Online Services\": Galralia server cannot be reached";

	static Process start(string args, StringBuilder errors)
	{
		ProcessStartInfo info = new ProcessStartInfo(Path.Combine(dir, "Galralia"), "Galralia.exe " + args);
		info.WorkingDirectory = dir;
		info.UseShellExecute = false;
		info.RedirectStandardOutput = true;
		info.RedirectStandardError = true;
		// A Norwegian LANG is why every expected greeting is "Hei".
		info.EnvironmentVariables["LANG"] = "nb_NO.UTF-8";
		// This puts the stubs directory, four levels above the output directory, ahead of the
		// inherited PATH, so programs the launcher starts by name are looked up there first.
		info.EnvironmentVariables["PATH"] = Path.GetFullPath(Path.Combine(dir, "../../../../stubs")) + ":" + info.EnvironmentVariables["PATH"];
		Process process = Process.Start(info);
		// The handler runs off the test thread, so it locks errors before appending to it.
		process.ErrorDataReceived += (sender, e) => { lock (errors) errors.AppendLine(e.Data); };
		process.BeginErrorReadLine();
		return process;
	}

	static void waitFor(StringBuilder errors, string line)
	{
		Stopwatch watch = Stopwatch.StartNew();
		// The loop polls every 100 ms for up to 60 seconds, and the assert below fails with the
		// gathered text if the line never arrived.
		while (!errors.ToString().Contains(line) && watch.Elapsed.TotalSeconds < 60)
		{
			Thread.Sleep(100);
		}
		Assert.Contains(line, errors.ToString());
	}

	[Fact]
	public void RunsTheProgramAgainWithTheArgumentsItHandsBack()
	{
		Process launcher = start("Hello.exe Ann Bob", new StringBuilder());
		// Hello greets Ann and hands back ["Bob"], so the launcher runs it again; that second run
		// greets Bob and hands back an empty array.
		Assert.Equal("Hei, Ann!\nHei, Bob!\n", launcher.StandardOutput.ReadToEnd());
		Assert.True(launcher.WaitForExit(60000));
		Assert.Equal(0, launcher.ExitCode);
	}

	[Fact]
	public void DetachReturnsAtOnceAndTheNewInstanceRunsTheProgramOnceTheServerHasIt()
	{
		string program = Path.Combine(server, "Later.exe");
		File.Delete(program);
		StringBuilder errors = new StringBuilder();
		Process detach = start("/detach Later.exe Ann", errors);
		try
		{
			Assert.True(detach.WaitForExit(60000));
			waitFor(errors, unreachable);
			File.Copy(Path.Combine(server, "Hello.exe"), program);
			// Although the detach process has exited, the greeting arrives on its standard output,
			// written by the instance it started once Later.exe exists.
			Assert.Equal("Hei, Ann!\n", detach.StandardOutput.ReadToEnd());
		}
		finally
		{
			File.Delete(program);
		}
	}

	[Fact]
	public void UninstallEndsTheWaitingInstanceAndStartsMsiexec()
	{
		StringBuilder errors = new StringBuilder();
		Process waiting = start("Missing.exe", errors);
		waitFor(errors, unreachable);
		Assert.False(waiting.HasExited);

		Process uninstall = start("/uninstall", new StringBuilder());
		Assert.Equal("msiexec: uninstall {B1A0C792-C497-44AD-8030-A46A9D4A2792}\n", uninstall.StandardOutput.ReadToEnd());
		Assert.True(waiting.WaitForExit(60000));
	}
}

public class NotifyIconTests
{
	class ShellCallback : Galralia.NotifyIcon
	{
		public void Send(int mouseMessage)
		{
			// The shell posts WM_USER (0x400) with the mouse message in lParam, and Send calls
			// WndProc with the same message.
			Message m = Message.Create(Handle, 0x400, IntPtr.Zero, (IntPtr)mouseMessage);
			WndProc(ref m);
		}
	}

	[Fact]
	public void TrayCallbackRaisesClickAndDoubleClick()
	{
		ShellCallback icon = new ShellCallback();
		int clicks = 0, doubleClicks = 0;
		icon.Click += (sender, e) => clicks++;
		icon.DoubleClick += (sender, e) => doubleClicks++;

		icon.Send(0x201);
		Assert.Equal(1, clicks);
		Assert.Equal(0, doubleClicks);
		// A double-click message (0x203) raises DoubleClick without raising a second Click.
		icon.Send(0x203);
		Assert.Equal(1, clicks);
		Assert.Equal(1, doubleClicks);
		icon.Dispose();
	}
}
