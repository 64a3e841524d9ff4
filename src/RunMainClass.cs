/*
 * Runs a program fetched from a configured server inside a separate application domain, and shows
 * a tray icon while the computer or the server is unreachable. Main chooses among relaunching
 * itself with re-quoted arguments, starting an uninstall, or running a named .exe. run loops
 * through connectivity checks, a splash window and the remote execution. It repeats while the
 * program asks to restart, while the user retries after a load failure, or while connectivity
 * returns before Exit is chosen. The static _quit flag, set from the tray menu, ends every wait.
 */
namespace Galralia
{
	using System;
	using System.Threading;
	using System.Configuration;
	using System.Reflection;
	using System.IO;
	using System.Diagnostics;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using System.Resources;
	using System.Text.RegularExpressions;
	using System.Windows.Forms;


	public class RunMainClass
	{
		private delegate bool Poller();
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);
        [DllImport("wininet.dll")]
        static extern bool InternetCheckConnection(string lpszUrl, int dwFlags, int dwReserved);
        static bool IsConnectedToInternet()
        {
            int Desc;
            return InternetGetConnectedState(out Desc, 0);
        }

		private static Splash _wnd;
		
		private static string _url;
		
		private static bool _quit;
		
		private static string codeUri
		{
			get
			{
				return ConfigurationSettings.AppSettings["serverUrl"];
			}
		}
		
		private static string activationCode
		{
			get
			{
				return ConfigurationSettings.AppSettings["activationCode"];
			}
		}

		/// <summary>
		/// Ends every other process that has this process's name. Failures on a single process, or
		/// while listing them, are ignored.
		/// </summary>
		private static void killOtherProcs()
		{
			try
			{
				foreach (Process proc in Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName))
				{
					if (proc.Id != Process.GetCurrentProcess().Id)
					{
						try
						{
							proc.Kill();
						}
						catch (Exception)
						{
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}
		
		[STAThread()]
		public static void Main(string[] args)
		{
			if ((args.Length == 0))
			{
				return;
			}
			
			if (args[0].ToLower() == "/detach")
			{
				string[] newArgs = new string[args.Length - 1];
				Array.Copy(args, 1, newArgs, 0, newArgs.Length);
				args = newArgs;
				for (int i = 0; i < args.Length; i++)
				{
					// Quotes each argument so the new process parses it back unchanged.
					// Backslashes before a quote or before the end are doubled, and quotes are
					// escaped. So a"b becomes "a\"b", and c:\dir\ becomes "c:\dir\\" so the
					// closing quote is not escaped.
					args[i] = "\"" + Regex.Replace(args[i], @"(\\*)(?=""|$)", "$1$1").Replace("\"", "\\\"") + "\"";
				}
		
				Process.Start(Assembly.GetExecutingAssembly().Location, String.Join(" ", args));

				return;
			}

			if ((args[0].ToLower()== "/uninstall"))
			{
				killOtherProcs();
				System.Diagnostics.Process.Start("msiexec.exe","/x {B1A0C792-C497-44AD-8030-A46A9D4A2792}");
				return;
			}
			
			// A first argument matching none of these cases does nothing.
			if ((args[0].ToLower().EndsWith(".exe")))
			{
				string program = args[0];
				string[] newArgs = new string[args.Length - 1];
				Array.Copy(args, 1, newArgs, 0, newArgs.Length);
				run(program, newArgs);
			}
		}
		
		private static void run(string program, string[] args)
		{
			ResourceManager resources = new ResourceManager("Galralia.gfx", typeof(RunMainClass).Assembly);
			ContextMenu menu = new ContextMenu();
			menu.MenuItems.Add("Exit", exit);
			NotifyIcon icon = new NotifyIcon();
			icon.Icon = (Icon)resources.GetObject("Icons.Offline");
			icon.ContextMenu = menu;
			// The remote assembly is addressed as the configured server URL plus the program name.
			_url = codeUri + "/" + program;

            bool recover = false;
			do
			{
                if (!IsConnectedToInternet())
                {
                    showError(icon, "Your computer is offline", new Poller(pollOnline));
                    // Once showError returns, the loop checks connectivity again unless Exit set
                    // _quit.
                    recover = !_quit;
                }
                else if (!InternetCheckConnection(_url, 1, 0))
                {
                    // Reached when the check with flag 1, which forces a connection attempt to the
                    // program URL, fails.
                    showError(icon, "Galralia server cannot be reached", new Poller(pollGalralia));
                    recover = !_quit;
                }
                else
                {
                    icon.Visible = false;
                    
                    _wnd = new Splash();
                    _wnd.Show();
                    _wnd.Refresh();
                    Application.DoEvents();

                    AppDomain appDomain = AppDomain.CreateDomain("Remote");
                    try
                    {
						// A positive exit code asks for a restart. The program may store
						// replacement arguments under "args" in the domain data, which are read
						// before the domain is unloaded. A result of 1 reruns; 0 ends the loop.
						int result = appDomain.ExecuteAssembly(_url, args);
						recover = (result > 0);
						if (recover)
						{
							string[] newArgs =appDomain.GetData("args") as string[];
							if (newArgs != null)
							{
								args = newArgs;
							}
						}
                    }
                    catch (FileNotFoundException e)
                    {
                        
                        DialogResult result = MessageBox.Show(e.Message + "\n" + e.FusionLog,
                            "Galralia System Error", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);
                        // Retry repeats the whole loop; Abort and Ignore end it.
                        recover = (result == DialogResult.Retry);

                    }

                    try
                    {
                        AppDomain.Unload(appDomain);
                    }
                    catch (Exception)
                    {
                        // If the domain cannot be unloaded, the loop stops instead of starting
                        // another run.
                        break;
                    }
                }
            } while (recover);
			icon.Dispose();
		}
		
		private static void showError(NotifyIcon icon, string message, Poller poller)
		{
			icon.Text = "Galralia Online Services - " + message;
			icon.Visible = true;
			icon.ShowError("Galralia Online Services", message);
			// Polling every 100 ms while pumping messages keeps the tray menu responsive, so Exit
			// can set _quit and end the wait.
			while (!_quit && !poller())
			{
				Application.DoEvents();
				Thread.Sleep(100);
			}
		}
		
		private static void exit(object sender, EventArgs args)
		{
			_quit = true;
		}
		
		private static bool pollOnline()
		{
			return IsConnectedToInternet();
		}
		
		private static bool pollGalralia()
		{
			if (!IsConnectedToInternet())
			{
				// Returning true while offline ends this wait, so the next loop pass takes the
				// offline branch instead.
				return true;
			}
			return InternetCheckConnection(_url, 1, 0);
		}
	}
}
