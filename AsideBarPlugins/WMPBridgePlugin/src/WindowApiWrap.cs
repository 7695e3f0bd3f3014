/*
 * Declares two user32.dll imports for platform invoke: FindWindow finds a window by class or
 * title, and SendMessage sends that window a message.
 */
using System;
using System.Runtime.InteropServices;

namespace taltetix.APIWrap
{
	public static class WindowApiWrap
	{
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr FindWindow(string className, string windowName);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);
	}
}
