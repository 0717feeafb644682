/*
 * Loads a native branding library once per process, binds two of its exports to delegates, and
 * uses them to brand WinForms forms and WPF windows. Both ApplyBranding overloads fetch the shared
 * instance and call Init to load the library and bind GetImage and UpdatePinProperty. They then
 * set the caption from BrandingHelper.BrandName, send icons with WM_SETICON and can set the pin
 * property. Until Init has bound the delegates, GetImage returns null and UpdatePinProperty
 * returns -1.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Drawing;
using BrandingHelperUI;

namespace BrandingHelperUI
{
public sealed class BrandingHelperUI
{
	#region Members
	/// <summary>
	/// Module handle from BrandingHelper, which stays IntPtr.Zero until a load succeeds.
	/// </summary>
	private IntPtr						_hObrotroBrandHelper = IntPtr.Zero;
    /// <summary>
    /// Image type passed to every GetImage call in both ApplyBranding overloads; no shown code
    /// assigns it, so it is 0 unless a caller sets it.
    /// </summary>
    public static int                   CWA_CoreBrandingIcon;
    [DllImport("user32.dll", CharSet=CharSet.Auto)]
    static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, IntPtr lParam);

    #endregion

		#region Constructors

		/// <summary>
		/// Private, so instances come only from GetBrandingHelperUI.
		/// </summary>
		private BrandingHelperUI()
		{
			_hObrotroBrandHelper = IntPtr.Zero;
		}

		#endregion
		
		#region Public,Private Methods
		private bool InitializeBrandingUILibrary(string path)
		{
			// Once the GetImage delegate is bound, later calls return true without loading the
			// library again.
			if (_hObrotroBrandHelper != null && _PtrGetImageHandler != null)
				return true;
			bool bRet = false;
			try
			{
				_hObrotroBrandHelper = BrandingHelper.BrandingHelper.GetBrandingDLLHandle(path);
				if (_hObrotroBrandHelper != IntPtr.Zero)
				{
					IntPtr ptrGetImage = BrandingHelper.BrandingHelper.GetProcAddress(_hObrotroBrandHelper, "GetImage");
					IntPtr ptrUpdatePinProperty = BrandingHelper.BrandingHelper.GetProcAddress(_hObrotroBrandHelper, "UpdatePinProperty");
					// Both exports must be found; if either is missing, neither delegate is bound
					// and false is returned.
					if (ptrGetImage != IntPtr.Zero && ptrUpdatePinProperty != IntPtr.Zero)
					{
						_PtrGetImageHandler = (GetImageHandler)Marshal.GetDelegateForFunctionPointer(ptrGetImage, typeof(GetImageHandler));
						_PtrUpdatePinProperty = (UpdatePinPropertyHandler)Marshal.GetDelegateForFunctionPointer(ptrUpdatePinProperty, typeof(UpdatePinPropertyHandler));
						bRet = true;
					}
				}
			}
			catch { }
			// Any exception while loading or binding is swallowed and reported as false.
			return bRet;
		}

	#endregion
		
	#region Singleton pattern
	private static BrandingHelperUI _ClassInstance = null;

	public static BrandingHelperUI GetBrandingHelperUI()
	{   
		// Created lazily on first call; later calls return the same instance, so the loaded
		// library and delegates are shared.
		if(_ClassInstance == null)
		{
			_ClassInstance = new BrandingHelperUI();
		}

		return _ClassInstance;
	}
	#endregion
			
	#region Public Methods
	public bool Init(string path = "")
	{
		return InitializeBrandingUILibrary(path);
	}
		
	public System.Drawing.Icon GetImage(int imageType, int cx = 0, int cy = 0)
	{
		System.Drawing.Icon img = null;
		if (_PtrGetImageHandler != null)
		{
			// cx and cy go to the native call as given, so with the defaults both are 0.
			IntPtr hImg = _PtrGetImageHandler(imageType, cx, cy);
			if (hImg != IntPtr.Zero)
				img = Icon.FromHandle(hImg);
		}
		return img;
	}

	public int UpdatePinProperty(IntPtr hWnd, string strAppUserModelID)
	{
		// -1 means the export was never bound.
		int result = -1;
		if (_PtrUpdatePinProperty != null)
		{
			result = _PtrUpdatePinProperty(hWnd, strAppUserModelID);
		}
		return result;
	}

	public static void ApplyBranding(System.Windows.Forms.Form DialogObj, Boolean bUpdateBrandName = true, Boolean bUpdatePinProerty = false)
	{
		// Any exception ends branding at that point, leaving the form partly or wholly unbranded
		// with no error surfaced.
		try
		{
			if (DialogObj != null)
			{
				BrandingHelperUI brandLib = BrandingHelperUI.GetBrandingHelperUI();
				if (brandLib.Init())
				{
					if (bUpdateBrandName)
						DialogObj.Text = BrandingHelper.BrandingHelper.BrandName;

					System.Drawing.Icon pindialogImg = brandLib.GetImage(CWA_CoreBrandingIcon, 128, 128);
					System.Drawing.Icon pinlistImg = brandLib.GetImage(CWA_CoreBrandingIcon, 16, 16);
					// Icons are sent only when both sizes loaded, so the form never gets just one
					// of them.
					if (pindialogImg != null && pinlistImg != null)
					{
						SendMessage(DialogObj.Handle, WM_SETICON, ICON_BIG, pindialogImg.Handle);
						SendMessage(DialogObj.Handle, WM_SETICON, ICON_SMALL, pinlistImg.Handle);
					}
					// The current process name is passed as the app user model ID.
					if (bUpdatePinProerty)
						brandLib.UpdatePinProperty(DialogObj.Handle, System.Diagnostics.Process.GetCurrentProcess().ProcessName);
				}
			}
		}
		catch (Exception e)
		{
		}

	}

    public static string BrandName
    {
				get { return BrandingHelper.BrandingHelper.BrandName; }
    }

	/// <summary>
	/// WM_SETICON uses wParam to pick the small (0) or big (1) icon slot.
	/// </summary>
	private const uint WM_SETICON = 0x0080;
	private const int ICON_SMALL = 0;
	private const int ICON_BIG = 1;
		
	/// <summary>
	/// StdCall with Unicode, so string arguments are marshaled as UTF-16.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private delegate IntPtr GetImageHandler(int imageType, int cx, int cy);
		GetImageHandler		_PtrGetImageHandler;

	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
	private delegate int UpdatePinPropertyHandler(IntPtr hWnd, string strAppUserModelID);
		UpdatePinPropertyHandler _PtrUpdatePinProperty;
    #endregion
    #region WPF methods
    public static void ApplyBranding(System.Windows.Window WindowObj, Boolean bUpdateText = true, Boolean bUpdatePinProerty = false)
    {
        try
        {
                if (WindowObj != null)
                {
                    BrandingHelperUI brandLib = BrandingHelperUI.GetBrandingHelperUI();

                    if (brandLib.Init())
                    {
                        if (bUpdateText)
                            WindowObj.Title = BrandingHelper.BrandingHelper.BrandName;

                        // The small slot gets a 32 pixel icon here, where the form overload uses
                        // 16.
                        System.Drawing.Icon smallImg = brandLib.GetImage(CWA_CoreBrandingIcon, 32, 32);
                        System.Drawing.Icon bigImg = brandLib.GetImage(CWA_CoreBrandingIcon, 128, 128);

                        // EnsureHandle creates the HWND even if the window has not been shown yet,
                        // so WM_SETICON and the pin update have a target.
                        IntPtr hWnd = (new WindowInteropHelper(WindowObj)).EnsureHandle();
                        if (smallImg != null && bigImg != null)
                        {
                            SendMessage(hWnd, WM_SETICON, ICON_SMALL, smallImg.Handle);
                            SendMessage(hWnd, WM_SETICON, ICON_BIG, bigImg.Handle);
                        }
                        if (bUpdatePinProerty)
                            brandLib.UpdatePinProperty(hWnd, System.Diagnostics.Process.GetCurrentProcess().ProcessName);
                    }
                }
        }
        catch (Exception e)
        {
        }

    }
    #endregion
}//class
} //namespace
