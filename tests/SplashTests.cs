/*
 * Checks that Splash shows its Message in its first control's first child, and that it hides
 * itself after between 2.5 and 10 seconds.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Galralia;
using Xunit;

public class SplashTests
{
	[Fact]
	public void ShowsItsMessageAndHidesItselfAfterItsTimer()
	{
		Splash splash = new Splash();
		splash.Message = "Loading";
		Assert.Equal("Loading", splash.Controls[0].Controls[0].Text);

		splash.Show();
		Stopwatch watch = Stopwatch.StartNew();
		while (splash.Visible && watch.Elapsed.TotalSeconds < 10)
		{
			// DoEvents pumps this thread's messages so that the splash's timer can fire.
			Application.DoEvents();
			Thread.Sleep(50);
		}
		Assert.False(splash.Visible);
		Assert.InRange(watch.Elapsed.TotalSeconds, 2.5, 10);
		splash.Dispose();
	}
}
