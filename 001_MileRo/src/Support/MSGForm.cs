/*
 * MSGForm is a UIForm with one added method, SetTop, which sends this form's window a
 * WM_WINDOWPOSCHANGED message through DefWndProc. SetTop packs a WINDOWPOS record with the given
 * window and insert-after handle into unmanaged memory, passes its address as LParam, frees the
 * memory once the call returns, and hands back the message result.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using UIConfig.Forms;

namespace MileRo.Support
{
	public class MSGForm : UIForm
	{
		/// <summary>
		/// Fields keep the native WINDOWPOS order, because StructureToPtr copies them in
		/// declaration order.
		/// </summary>
		private struct WINDOWPOS
		{
			public IntPtr hWnd;
			public IntPtr hWndInsertAfter;
			public int x, y, cx, cy;
			public uint flags;
		};
		private const int WM_WINDOWPOSCHANGED	= 0x0047;

		private const int HWND_TOP				= 0;
		private const int HWND_BOTTOM			= 0x0001;
		private const int HWND_TOPMOST			= -1;
		private const int HWND_NOTOPMOST		= -2;

		private const int SWP_NOSIZE			= 0x0001;
		private const int SWP_NOMOVE			= 0x0002;
		private const int SWP_NOZORDER			= 0x0004;
		private const int SWP_NOREDRAW			= 0x0008;
		private const int SWP_NOACTIVATE		= 0x0010;
		private const int SWP_FRAMECHANGED		= 0x0020;
		private const int SWP_SHOWWINDOW		= 0x0040;
		private const int SWP_HIDEWINDOW		= 0x0080;
		private const int SWP_NOCOPYBITS		= 0x0100;
		private const int SWP_NOOWNERZORDER		= 0x0200;
		private const int SWP_NOSENDCHANGING	= 0x0400;
		private const int SWP_DRAWFRAME			= SWP_FRAMECHANGED;
		private const int SWP_NOREPOSITION		= SWP_NOOWNERZORDER;
		private const int SWP_DEFERERASE		= 0x2000;
		private const int SWP_ASYNCWINDOWPOS	= 0x4000;

		public IntPtr SetTop(IntPtr hWnd, IntPtr hWndAfter) 
		{
			WINDOWPOS wp = new WINDOWPOS();

			wp.hWnd = hWnd;
			wp.hWndInsertAfter = hWndAfter;
			wp.x = wp.y = wp.cx = wp.cy = 0;
			// Position and size are zero but ignored, since SWP_NOSIZE and SWP_NOMOVE are set.
			wp.flags = SWP_NOSIZE|SWP_NOMOVE|SWP_NOACTIVATE|SWP_SHOWWINDOW;

			IntPtr pWp = Marshal.AllocHGlobal(Marshal.SizeOf(wp));
			Marshal.StructureToPtr(wp, pWp, false);

			Message msg = new Message();

			// The message targets this form's handle, while the hWnd argument travels only inside
			// the record.
			msg.HWnd=this.Handle;
			msg.WParam = new IntPtr(0);
			msg.LParam = pWp;
			msg.Msg = WM_WINDOWPOSCHANGED;
			DefWndProc(ref msg);
			// Freed only after DefWndProc returns, so the pointer stays valid for the whole call.
			Marshal.FreeHGlobal(pWp);
			return msg.Result;
		}
	}
}
