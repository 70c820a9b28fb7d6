using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Input;

namespace Bookshelf.Shell.Browser
{
	/// <summary>
	/// A low-level keyboard hook of this thread's desktop: every key pressed is raised as KeyDown before the browser
	/// control gets it; a handler that sets Handled swallows the key. Off Windows there is no hook and no key.
	/// </summary>
	public class KeyboardHook
	{
		private const int WH_KEYBOARD_LL = 13;
		private const int WM_KEYDOWN = 0x0100;
		private const int WM_SYSKEYDOWN = 0x0104;

		private delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

		private readonly LowLevelKeyboardProc fProc;
		private IntPtr fHook = IntPtr.Zero;

		public event EventHandler<KeyboardHookEventArgs> KeyDown;

		public KeyboardHook()
		{
			fProc = HookCallback;
		}

		public void SetHook()
		{
			if (fHook != IntPtr.Zero || Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				return;
			}
			using (Process process = Process.GetCurrentProcess())
			using (ProcessModule module = process.MainModule)
			{
				fHook = SetWindowsHookEx(WH_KEYBOARD_LL, fProc, GetModuleHandle(module.ModuleName), 0);
			}
		}

		public void Unhook()
		{
			if (fHook != IntPtr.Zero)
			{
				UnhookWindowsHookEx(fHook);
				fHook = IntPtr.Zero;
			}
		}

		private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
		{
			if (nCode >= 0 && (wParam == (IntPtr)WM_KEYDOWN || wParam == (IntPtr)WM_SYSKEYDOWN) && KeyDown != null)
			{
				var e = new KeyboardHookEventArgs(KeyInterop.KeyFromVirtualKey(Marshal.ReadInt32(lParam)));
				KeyDown(this, e);
				if (e.Handled)
				{
					return (IntPtr)1;
				}
			}
			return CallNextHookEx(fHook, nCode, wParam, lParam);
		}

		[DllImport("user32.dll", SetLastError = true)]
		private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

		[DllImport("user32.dll", SetLastError = true)]
		private static extern bool UnhookWindowsHookEx(IntPtr hhk);

		[DllImport("user32.dll")]
		private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr GetModuleHandle(string lpModuleName);
	}
}
