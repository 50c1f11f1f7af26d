/*
 * Starts the desktop application. It installs handlers that log and show any unhandled exception
 * and then exit, checks what the machine needs, and refuses a second instance by flashing the
 * window already open. It then loads six embedded resources into shared gPublic fields and creates
 * the log and configuration. A splash screen does background work that may apply an upgrade, and
 * it also builds the login and main forms. The main form runs only after login returns OK. On exit
 * the shared objects are disposed in order, and a login result of Abort starts the executable
 * again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
namespace CloudBiddingFileTool
{
	/// <summary>
	/// Entry point plus helpers that only read and write the shared state on gPublic.
	/// </summary>
	internal static class Program
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[STAThread]
		private static void Main()
		{
			// CatchException sends exceptions on UI threads to ThreadException instead of the
			// default dialog; this mode must be set before any window is created.
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
			Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
			// Covers exceptions raised on non-UI threads, which ThreadException does not see.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			cH8IXcwQY4Peh2qpAn.xrUtBVoaXtCT6B0w6a.JhivYiozG0x7w();
			gPublic.gAppTitle = My.General.CPublic.GetAppTitle();
			// When the runtime is missing, the user is told and two targets are opened; failures
			// to open them are ignored so startup still stops at the return.
			if (gPublic.IsWebView2RuntimeNotFound())
			{
				My.General.CPublic.ShowInformation(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(7280), gPublic.gAppTitle);
				try
				{
					System.Diagnostics.Process.Start(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(7332));
					System.Diagnostics.Process.Start(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(7394));
				}
				catch
				{
				}
				return;
			}
			// The && means the registry is only checked when no matching process is running;
			// unlike the runtime check above, startup continues after the message.
			if (IsNotRunUTCKey() && IsNotInstallUTCKey())
			{
				My.General.CPublic.ShowInformation(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(7484), gPublic.gAppTitle);
				try
				{
					System.Diagnostics.Process.Start(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(7332));
				}
				catch
				{
				}
			}
			gPublic.gAppCompany = My.General.CPublic.GetAppCompany();
			gPublic.gAppVersion = My.General.CPublic.GetAppVersion();
			gPublic.gAppIcon = Properties.Resources.ICO_App;
			gPublic.gAppSplashTitle = gPublic.gAppTitle;
			gPublic.gAppSplashImage = Properties.Resources.JPG_Splash2;
			// Must run after gAppVersion is read and before the version is shown on the splash or
			// checked for markers.
			ResetAppVersion();
			// The lambda matches by prefix, so any open window whose title starts with the
			// formatted title counts; if one is found it is flashed and this instance exits.
			IntPtr appMainWindowHandle = My.General.CPublic.GetAppMainWindowHandle(string.Format(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(7578), gPublic.gAppTitle), (string otherTitle, string appTitle) => otherTitle.StartsWith(appTitle));
			if (appMainWindowHandle != IntPtr.Zero)
			{
				My.General.CPublic.FlashWindow(appMainWindowHandle, 1);
				return;
			}
			// Entries are read back by index after MakeResources succeeds, so this order decides
			// which gPublic field each value lands in.
			List<string> resources = new List<string>
			{
				Properties.Resources.FileKey,
				Properties.Resources.HttpRequestRSAPublicKey,
				Properties.Resources.HttpServerUri,
				Properties.Resources.HttpServerTYCUri,
				Properties.Resources.MailConfig,
				Properties.Resources.HttpServerJGHFPUri
			};
			if (!gPublic.MakeResources(resources))
			{
				My.General.CPublic.ShowError(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(7594), gPublic.gAppTitle);
				return;
			}
			gPublic.gFileKey = resources[0];
			gPublic.gHttpRequestRSAPublicKey = resources[1];
			gPublic.gHttpServerUri = resources[2];
			gPublic.gHttpServerTYCUri = resources[3];
			gPublic.gMailConfig = resources[4];
			gPublic.gHttpServerJGHFPUri = resources[5];
			// Drops the list's references once the six values are copied out.
			resources.Clear();
			resources = null;
			// The log exists only from here on, which is why Application_Exception checks gLog for
			// null.
			gPublic.gLog = new Class.CLog();
			gPublic.gLog.WriteLog(Class.ELogType.Start, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(7616), null);
			// Versions containing either marker go through the FrmPeiZh dialog, and closing it
			// with anything but OK ends startup. Only the else branch assigns gConfig here, but
			// the lines below read it either way.
			if (gPublic.gAppVersion.Contains(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(6516)) || gPublic.gAppVersion.Contains(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(7624)))
			{
				Forms.FrmPeiZh frmPeiZh = new Forms.FrmPeiZh();
				if (frmPeiZh.ShowDialog() != DialogResult.OK)
				{
					return;
				}
			}
			else
			{
				gPublic.gConfig = new Class.CConfig(null);
			}
			gPublic.gUriLocalConfig = new Class.CUriLocalConfig();
			gPublic.gAgent = gPublic.gConfig.GetAgent();
			gPublic.gCompany = gPublic.gConfig.GetCompany();
			// Runs for 5000 ms; its DoWorkMain creates gFormLogin and gFormMain, so it must come
			// before the next line uses them.
			ShowSplashScreen(5000);
			gPublic.gFormLogin.IsCheckAppVersion = true;
			DialogResult dialogResult = gPublic.gFormLogin.ShowDialog();
			if (dialogResult == DialogResult.OK)
			{
				Application.Run(gPublic.gFormMain);
			}
			// Runs whether or not the main form was shown; the stop entry is written before the
			// log is disposed.
			gPublic.gUKey.Dispose();
			gPublic.gTask.Dispose();
			gPublic.gConfig.Dispose();
			gPublic.gLog.WriteLog(Class.ELogType.Stop, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(7632), null);
			gPublic.gLog.Dispose();
			// The restart thread is a foreground thread by default, so the process stays alive
			// through the 1 s sleep until the new copy is started.
			if (dialogResult == DialogResult.Abort)
			{
				string apppath = Application.ExecutablePath;
				Thread thread = new Thread(delegate(object o)
				{
					Thread.Sleep(1000);
					System.Diagnostics.Process.Start(o.ToString());
				});
				thread.Start(apppath);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// ExceptionObject is not always an Exception; then the cast yields null and the app
			// just exits.
			Application_Exception(e.ExceptionObject as Exception);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			Application_Exception(e.Exception);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void Application_Exception(Exception ex)
		{
			if (ex != null)
			{
				// Builds the message from the type name, message and stack trace; the log is
				// disposed right after writing because the app is about to exit.
				string message = string.Format(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(7640), ex.GetType().Name, ex.Message, ex.StackTrace);
				if (gPublic.gLog != null)
				{
					gPublic.gLog.WriteLog(Class.ELogType.Error, message, null);
					gPublic.gLog.Dispose();
				}
				My.General.CPublic.ShowError(message, gPublic.gAppTitle);
			}
			// Exits even when ex is null.
			Application.Exit();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void ResetAppVersion()
		{
			string[] versionParts = gPublic.gAppVersion.Split('.');
			if (versionParts.Length >= 3 && int.TryParse(versionParts[0], out int major) && int.TryParse(versionParts[1], out int minor) && int.TryParse(versionParts[2], out int build))
			{
				gPublic.app_version_code = major * 100 + minor * 10 + build;
			}
			if (versionParts.Length >= 3)
			{
				gPublic.gAppVersion = string.Format(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(7734), versionParts[0], versionParts[1], versionParts[2]);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void ShowSplashScreen(int showTime = 0)
		{
			// Walks backwards because disposing a form removes it from OpenForms and would shift
			// later indexes.
			for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
			{
				if (Application.OpenForms[i] is My.General.Forms.SplashScreen)
				{
					Application.OpenForms[i].Dispose();
				}
			}
			// IsCanClickClose is true only for showTime <= 0, so with the 5000 passed from Main
			// the splash cannot be closed by clicking.
			using (My.General.Forms.SplashScreen splashScreen = new My.General.Forms.SplashScreen(new My.General.Forms.SplashScreen.SSplashConfig
			{
				IsDrawInfo = true,
				AppCompany = gPublic.gAppCompany,
				AppIcon = Properties.Resources.ICO_App48,
				AppTitle = gPublic.gAppTitle,
				AppTitleSplitStr = "",
				AppVersion = gPublic.gAppVersion,
				DrawInfoRect = new System.Drawing.Rectangle(30, 60, 590, 310),
				ShowTime = showTime,
				IsCanClickClose = (showTime <= 0),
				SplashImage = gPublic.gAppSplashImage,
				FontColor = System.Drawing.Color.Honeydew,
				DoWork = delegate(object o)
				{
					// Builds that contain the marker skip the upgrade check. When an upgrade is
					// found, downloading is switched off, the package is applied, and the result
					// is logged as an error or a success.
					if (!gPublic.gAppVersion.Contains(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(6516)) && Class.CWebPage.IsHaveUpgrade(out string upgradeFile, out int upgradeVersion))
					{
						Class.CWebPage.IsCanDownloadUpgrade = false;
						if (Class.CWebPage.UpgradeDist(upgradeFile, out string upgradeError))
						{
							gPublic.gLog.WriteLog(Class.ELogType.Log, string.Format(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(19756), upgradeVersion), null);
						}
						else
						{
							string message = string.Format(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(19788), upgradeVersion, upgradeError);
							gPublic.gLog.WriteLog(Class.ELogType.Error, message, null);
							My.General.CPublic.ShowError(message, gPublic.gAppTitle);
						}
						// The downloaded file is deleted whether or not the upgrade succeeded, and
						// deletion errors are ignored.
						try
						{
							System.IO.File.Delete(upgradeFile);
						}
						catch
						{
						}
					}
					return null;
				},
				DoWorkMain = delegate(object o)
				{
					gPublic.gFormLogin = new Forms.frmLogin();
					gPublic.gFormMain = new frmMain();
					return null;
				}
			})
			{
				TopMost = false
			})
			{
				// Blocks until the splash closes, after both work delegates have been given to it.
				splashScreen.ShowDialog();
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static bool IsNotRunUTCKey()
		{
			try
			{
				// Returns false as soon as one process with this name has the expected description
				// and a version at or above the threshold. Any exception ends the whole check with
				// true, even if a later process would match.
				System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(7760));
				if (processes != null && processes.Length > 0)
				{
					for (int i = 0; i < processes.Length; i++)
					{
						// MainModule can throw for processes this one may not inspect, which falls
						// into the catch below.
						System.Diagnostics.FileVersionInfo fileVersionInfo = processes[i].MainModule.FileVersionInfo;
						int versionCompare = Class.Commons.CompareVersion(fileVersionInfo.FileVersion, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(7782));
						if (fileVersionInfo.FileDescription == vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(7808) && versionCompare >= 0)
						{
							return false;
						}
					}
				}
			}
			catch
			{
			}
			return true;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static bool IsNotInstallUTCKey()
		{
			// Current-user settings are checked before machine-wide ones; the first hive that
			// passes every check returns false.
			My.General.CPublic.EHKEY[] hives = new My.General.CPublic.EHKEY[2]
			{
				My.General.CPublic.EHKEY.HKEY_CURRENT_USER,
				My.General.CPublic.EHKEY.HKEY_LOCAL_MACHINE
			};
			string subkey = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(7842);
			string markerValueName = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(7902);
			string folderValueName = vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(7920);
			for (int i = 0; i < hives.Length; i++)
			{
				// A hive counts only if its marker value is exactly the expected string; a missing
				// or non-string value skips it.
				if (!(My.General.CPublic.RegistryGetValue(hives[i], subkey, markerValueName) as string == vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(7946)))
				{
					continue;
				}
				string exePath = My.General.CPublic.RegistryGetValue(hives[i], subkey, folderValueName) as string;
				if (string.IsNullOrWhiteSpace(exePath))
				{
					continue;
				}
				// For a folder value "D:\Tools" the separator is added, giving "D:\Tools\"
				// followed by the file name.
				exePath = exePath.Trim();
				if (!exePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
				{
					exePath += System.IO.Path.DirectorySeparatorChar;
				}
				exePath += vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(7968);
				if (!System.IO.File.Exists(exePath))
				{
					continue;
				}
				try
				{
					// Same description and version rule as IsNotRunUTCKey, but read from the file
					// on disk; a read failure just moves on to the next hive.
					System.Diagnostics.FileVersionInfo versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(exePath);
					int versionCompare = Class.Commons.CompareVersion(versionInfo.FileVersion, vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(7782));
					if (versionInfo.FileDescription == vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il.KX0HrYNeb(7808) && versionCompare >= 0)
					{
						return false;
					}
				}
				catch
				{
				}
			}
			return true;
		}
	}
}
