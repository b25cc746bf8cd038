using AddinExpress.MSO;
using Mitero.Helpers;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Reflection;
using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Exception = System.Exception;

namespace Mitero.Utility
{
	/// <summary>
	/// From https://learn.microsoft.com/en-us/dotnet/framework/winforms/advanced/how-to-make-windows-forms-controls-owned-by-outlook
	/// Provides an IWin32Window wrapper for Microsoft Outlook objects, 
	/// allowing Windows Forms to be properly parented to Outlook windows.
	/// </summary>
	public class OutlookWin32Window : IWin32Window
	{
		/// <summary>
		/// Gets the handle (HWND) of the Outlook window.
		/// </summary>
		public IntPtr Handle { get; private set; } = IntPtr.Zero;

		/// <summary>
		/// Creates a new Win32 window wrapper for the specified window object.
		/// </summary>
		/// <param name="windowObject">The Outlook window object (Explorer or Inspector)</param>
		public OutlookWin32Window(object windowObject)
		{
			// If the handle cannot be found, Handle stays IntPtr.Zero and the failure is only
			// logged.
			SetHandle(windowObject);
		}

		/// <summary>
		/// Creates a new Win32 window wrapper for the active Outlook explorer or inspector.
		/// </summary>
		public OutlookWin32Window(OutlookWindowType activeWindow)
		{
			// Declared outside try so finally can release whichever COM object was obtained.
			Explorer explorer = null;
			Inspector inspector = null;
            var application = ServiceLocator.Current.GetInstance<Application>();

            try
			{
				if (activeWindow == OutlookWindowType.Explorer)
				{
					explorer = application.ActiveExplorer();
					SetHandle(explorer);
				}
				else
				{
					inspector = application.ActiveInspector();
					SetHandle(inspector);
				}
			}
			catch (Exception ex)
			{
				LoggingHelper.LoggingService.Error(ex, "OutlookWin32Window Unable to get active " + activeWindow);
			}
			finally
			{
				// The handle is already copied, so releasing the COM window objects here does not
				// invalidate it.
				ComObjectHelper.Release(explorer, inspector);
			}
		}

		/// <summary>
		/// Sets the handle based on the type of Outlook object.
		/// </summary>
		private void SetHandle(object windowObject)
		{
			try
			{
				if (windowObject == null)
				{
					LoggingHelper.LoggingService.Error("OutlookWin32Window Window object is null");
					return;
				}

				// First try to use IOLEWindow interface which AddinExpress implements
				try
				{
					// The IOLEWindow path is preferred; a zero hwnd falls through to the caption
					// lookup rather than being used.
					if (windowObject is IOLEWindow oleWindow)
					{
						oleWindow.GetWindow(out var hwnd);
						if (hwnd != IntPtr.Zero)
						{
							Handle = hwnd;
							return;
						}
					}
				}
				catch (Exception ex)
				{
					LoggingHelper.LoggingService.Error(ex, "OutlookWin32Window Unable to set handle using IOLEWindow, trying fallback method");
				}

				// Fall back to legacy method using window caption
				string windowCaption = windowObject.GetType()
					.InvokeMember("Caption",
						BindingFlags.GetProperty,
						null, windowObject, null).ToString();

				// Look for the window by caption
				Handle = NativeMethods.FindWindow("rctrl_renwnd32\0", windowCaption);

				// If not found, try the new Outlook window class
				if (Handle == IntPtr.Zero)
				{
					// Second window class tried only when the first finds nothing; both failing
					// leaves Handle zero.
					Handle = NativeMethods.FindWindow("OpusApp\0", windowCaption);
				}
			}
			catch (Exception ex)
			{
				LoggingHelper.LoggingService.Error(ex, "OutlookWin32Window Unable to set handle");
			}
		}
	}
}
