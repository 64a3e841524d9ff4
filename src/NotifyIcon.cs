/*
 * Wraps the shell notification area icon in a control whose window handle receives the icon's
 * mouse callbacks. The constructor registers the icon. Each later change (visibility, image,
 * tooltip, balloon, removal) sends a fresh NOTIFYICONDATA naming the same window and id 1, with
 * uFlags telling the shell which fields to read. Mouse callbacks arrive through WndProc and become
 * Click, DoubleClick or the context menu. A failed shell call throws an exception built from the
 * last Win32 error, and the icon is removed when the window handle is destroyed.
 */
namespace Galralia
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.ComponentModel;
	
	public class NotifyIcon : Control
	{
		/// <summary>
		/// Callback message id the shell posts to this window for icon mouse events; 0x400 is
		/// WM_USER, the first value free for application use.
		/// </summary>
		private const int WM_CB = 0x400;
		private const int WM_INITMENUPOPUP = 0x117;
		private const int WM_LBUTTONDOWN = 0x201;
		private const int WM_LBUTTONUP = 0x202;
		private const int WM_LBUTTONDBLCLK = 0x203;
		private const int WM_RBUTTONDOWN = 0x204;
		private const int WM_RBUTTONUP = 0x205;
		private const int WM_RBUTTONDBLCLK = 0x206;
		
		private const int TPM_LEFTBUTTON = 0x0000;
		private const int TPM_RIGHTBUTTON = 0x0002;
		

		private const int TPM_LEFTALIGN = 0x0000;
		private const int TPM_CENTERALIGN = 0x0004;
		private const int TPM_RIGHTALIGN = 0x0008;
		private const int TPM_TOPALIGN = 0x0000;
		private const int TPM_VCENTERALIGN = 0x0010;
		private const int TPM_BOTTOMALIGN = 0x0020;
		private const int TPM_HORIZONTAL = 0x0000;
		private const int TPM_VERTICAL = 0x0040;
		private const int TPM_NONOTIFY = 0x0080;
		private const int TPM_RETURNCMD = 0x0100;
		
		[DllImport("shell32", SetLastError=true)]
		private static extern bool Shell_NotifyIcon(NotifyIcon.NIM message, ref NotifyIcon.NOTIFYICONDATA data);

		[DllImport("user32", SetLastError=true)]
		private static extern int TrackPopupMenuEx(IntPtr menu, int flags, int x, int y, IntPtr wnd, IntPtr exclude);

        [DllImport ("user32")]
        private static extern bool SetForegroundWindow (IntPtr wnd);

        [DllImport("user32")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
		
		private EventHandler _click;
		
		private EventHandler _doubleClick;

		private bool _visible;

		private ContextMenu _menu;

		private Icon _icon;

		private string _toolTip;

		private TimeSpan _timeout;

		private bool _sound;
		
		/// <summary>
		/// The accessors are marked Synchronized, so adding and removing handlers lock the
		/// instance.
		/// </summary>
		public event EventHandler Click
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_click = (EventHandler)Delegate.Combine(_click, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_click = (EventHandler)Delegate.Remove(_click, value);
			}
		}
		
		public event EventHandler DoubleClick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_doubleClick = (EventHandler)Delegate.Combine(_doubleClick, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_doubleClick = (EventHandler)Delegate.Remove(_doubleClick, value);
			}
		}
		

		public NotifyIcon()
		{
			// create reads base.Handle, which forces the window to exist before the icon is
			// registered. Setting Visible then hides the icon until a caller shows it.
			create();
			Visible = false;
		}
		
		public ContextMenu ContextMenu
		{
			get
			{
				return _menu;
			}
			set
			{
				_menu = value;
			}
		}
		
		/// <summary>
		/// Declared without override, so it hides Control.Visible and changes only the tray icon's
		/// hidden state. Code holding this object as a Control reaches the base property instead.
		/// </summary>
		public bool Visible
		{
			get
			{
				return _visible;
			}
			set
			{
				_visible = value;
				updateState();
			}
		}
		
		public Icon Icon
		{
			get
			{
				return _icon;
			}
			set
			{
				_icon = value;
				updateIcon();
			}
		}
		
		/// <summary>
		/// Also hides the base Text. The tooltip is sent through szTip, whose buffer holds 128
		/// characters.
		/// </summary>
		public string Text
		{
			get
			{
				return _toolTip;
			}
			set
			{
				_toolTip = value;
				updateToolTip();
			}
		}
		
		/// <summary>
		/// Balloon timeout, sent in milliseconds. The default zero TimeSpan sends 0.
		/// </summary>
		public TimeSpan MessageTimeOut
		{
			get
			{
				return _timeout;
			}
			set
			{
				_timeout = value;
			}
		}
		
		/// <summary>
		/// While false, which is the default, show adds NOSOUND so balloons appear silently.
		/// </summary>
		public bool MessageSound
		{
			get
			{
				return _sound;
			}
			set
			{
				_sound = value;
			}
		}

		public void ShowMessage(string title, string message)
		{
			show(title, message, NotifyIcon.NIIF.NONE);
		}
		
		public void ShowInfo(string title, string message)
		{
			show(title, message, NotifyIcon.NIIF.INFO);
		}
		
		public void ShowWarning(string title, string message)
		{
			show(title, message, NotifyIcon.NIIF.WARNING);
		}
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }
		public void ShowError(string title, string message)
		{
			show(title, message, NotifyIcon.NIIF.ERROR);
		}

		/// <summary>
		/// The icon is deleted before the base handler runs, using the handle it was registered
		/// with.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			destroy();
			base.OnHandleDestroyed (e);
		}
		
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_CB)
			{
                // For this callback the shell puts the mouse message in LParam. Right button down
                // opens the menu, left button down raises Click, and a left double click raises
                // DoubleClick. Other messages only reach the base handler.
                int callbackMessage = m.LParam.ToInt32();
				switch (callbackMessage)
				{
					case WM_RBUTTONDOWN:
						showPopupMenu();
						break;
					case WM_LBUTTONDOWN:
						click();
						break;
					case WM_LBUTTONDBLCLK:
						doubleClick();
						break;
				}
			}
            
			base.WndProc(ref m);
		}
		
		/// <summary>
		/// Tells Shell_NotifyIcon which NOTIFYICONDATA fields are valid in a call.
		/// </summary>
		[Flags()]
		private enum NIF : uint
		{			
			MESSAGE = 0x00000001,
			ICON = 0x00000002,
			TIP = 0x00000004,
			STATE = 0x00000008,
			INFO = 0x00000010,
			GUID = 0x00000020,
		}

		/// <summary>
		/// The balloon icon kind sits in the low values, and NOSOUND is a separate bit that show
		/// ORs in.
		/// </summary>
		[Flags()]
		private enum NIIF : uint
		{		
			NONE = 0x00000000,	
			INFO = 0x00000001,
			WARNING = 0x00000002,
			ERROR = 0x00000003,
			NOSOUND = 0x00000010
		}
		
		[Flags()]
		private enum NIS : uint
		{			
			HIDDEN = 0x00000001,
			SHAREDICON = 0x00000002			
		}
		
		private enum NIM : uint
		{
			ADD = 0x00000000,
			MODIFY = 0x00000001,
			DELETE = 0x00000002,
			SETFOCUS = 0x00000003,
			SETVERSION = 0x00000004
		}
		
		/// <summary>
		/// Field order and fixed string sizes must match the shell structure. cbSize is filled from
		/// Marshal.SizeOf so the shell knows which layout it received.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct NOTIFYICONDATA
		{
			public uint cbSize;
			public IntPtr hWnd;
			public uint uID;
			public NIF uFlags;
			public uint uCallbackMessage;
			public IntPtr hIcon;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
			public string szTip;
			public NIS dwState;
			public NIS dwStateMask;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
			public string szInfo;
			public uint uTimeout;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
			public string szInfoTitle;
			public NIIF dwInfoFlags;
		}

		private void create()
		{
			NOTIFYICONDATA data = new NOTIFYICONDATA();
			data.cbSize = ((uint)(Marshal.SizeOf(typeof(NOTIFYICONDATA))));
			data.hWnd = base.Handle;
			data.uID = 1;
			// MESSAGE makes callbacks arrive as WM_CB. STATE with dwState 0 under the HIDDEN mask
			// registers the icon as visible until the constructor hides it.
			data.uFlags = NotifyIcon.NIF.MESSAGE | NotifyIcon.NIF.STATE;
			data.uCallbackMessage = WM_CB;
			data.dwState = 0;
			data.dwStateMask = NotifyIcon.NIS.HIDDEN;
			bool result = Shell_NotifyIcon(NotifyIcon.NIM.ADD, ref data);
			if (!result)
			{
				Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
			}
		}
		
		private void updateIcon()
		{
			NOTIFYICONDATA data = new NOTIFYICONDATA();
			data.cbSize = ((uint)(Marshal.SizeOf(typeof(NOTIFYICONDATA))));
			data.hWnd = base.Handle;
			data.uID = 1;
			data.uFlags = NotifyIcon.NIF.ICON;
			// _icon must be set; a null Icon throws here before any shell call.
			data.hIcon = _icon.Handle;
			bool result = Shell_NotifyIcon(NotifyIcon.NIM.MODIFY, ref data);
			if (!result)
			{
				Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
			}
		}
		
		private void updateToolTip()
		{
			NOTIFYICONDATA data = new NOTIFYICONDATA();
			data.cbSize = ((uint)(Marshal.SizeOf(typeof(NOTIFYICONDATA))));
			data.hWnd = base.Handle;
			data.uID = 1;
			data.uFlags = NotifyIcon.NIF.TIP;
			data.szTip = _toolTip;
			bool result = Shell_NotifyIcon(NotifyIcon.NIM.MODIFY, ref data);
			if (!result)
			{
				Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
			}
		}
		
		private void updateState()
		{
			NOTIFYICONDATA data = new NOTIFYICONDATA();
			data.cbSize = ((uint)(Marshal.SizeOf(typeof(NOTIFYICONDATA))));
			data.hWnd = base.Handle;
			data.uID = 1;
			data.uFlags = NotifyIcon.NIF.STATE;			
			// The mask limits the change to the HIDDEN bit: visible clears it and invisible sets
			// it.
			data.dwState = _visible ? 0 : NotifyIcon.NIS.HIDDEN;
			data.dwStateMask = NotifyIcon.NIS.HIDDEN;
			bool result = Shell_NotifyIcon(NotifyIcon.NIM.MODIFY, ref data);
			if (!result)
			{
				Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
			}
		}
		
		private void show(string title, string message, NotifyIcon.NIIF type)
		{
			NOTIFYICONDATA data = new NOTIFYICONDATA();
			data.cbSize = ((uint)(Marshal.SizeOf(typeof(NOTIFYICONDATA))));
			data.hWnd = base.Handle;
			data.uID = 1;
			data.uFlags = NotifyIcon.NIF.INFO;	
			data.szInfoTitle = title;
			data.szInfo = message;
			// 5 seconds becomes 5000.
			data.uTimeout = ((uint)(_timeout.TotalMilliseconds));
			// ShowWarning with sound off sends WARNING | NOSOUND, which is 0x12.
			data.dwInfoFlags = type | (_sound ? NotifyIcon.NIIF.NONE : NotifyIcon.NIIF.NOSOUND);
			bool result = Shell_NotifyIcon(NotifyIcon.NIM.MODIFY, ref data);
			if (!result)
			{
				Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
			}
		}

		private void destroy()
		{
			NOTIFYICONDATA data = new NOTIFYICONDATA();
			data.cbSize = ((uint)(Marshal.SizeOf(typeof(NOTIFYICONDATA))));
			data.hWnd = base.Handle;
			data.uID = 1;
			// For DELETE only hWnd and uID are needed to identify the icon.
			bool result = Shell_NotifyIcon(NotifyIcon.NIM.DELETE, ref data);
			if (!result)
			{
				Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
			}
		}
		
		private void click()
		{
			if ((_click != null))
			{
				_click(this, EventArgs.Empty);
			}
		}
		
		private void doubleClick()
		{
			if ((_doubleClick != null))
			{
				_doubleClick(this, EventArgs.Empty);
			}
		}
		private void showPopupMenu()
		{
            
            ContextMenu itemPopup = ContextMenu;
            if (itemPopup != null)
            {

                Point p = Cursor.Position;
                IntPtr wnd = base.Handle;
                // Bringing the window to the foreground before TrackPopupMenuEx, and posting
                // message 0 afterwards, is the usual pattern that lets the menu close when the
                // user clicks elsewhere.
                SetForegroundWindow(wnd);
                // The menu is right- and bottom-aligned at the cursor and tracks the right button.
                // Without TPM_RETURNCMD a zero result means failure, which throws.
                int trackPopupResult = TrackPopupMenuEx(itemPopup.Handle, TPM_RIGHTALIGN | TPM_BOTTOMALIGN | TPM_RIGHTBUTTON, p.X, p.Y, wnd, IntPtr.Zero);
				if (trackPopupResult == 0)
				{
					Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
				}
                PostMessage(wnd, 0, IntPtr.Zero, IntPtr.Zero);
            }
		}
	}
}
