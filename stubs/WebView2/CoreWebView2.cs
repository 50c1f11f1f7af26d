// Stand-in for the WebView2 core types (Microsoft.Web.WebView2.Core), a browser runtime that can't run here.
// Navigate/Reload only log the address and report the navigation as completed; PostWebMessageAsJson logs the JSON;
// messages from the "page" come from the control's input box.
using System;
using System.Threading.Tasks;
using WebView2Control = Microsoft.Web.WebView2.WinForms.WebView2;

namespace Microsoft.Web.WebView2.Core
{
	public enum CoreWebView2HostResourceAccessKind
	{
		Deny,
		Allow,
		DenyCors
	}

	/// <summary>
	/// 浏览器环境选项（替身只保存参数）
	/// </summary>
	public class CoreWebView2EnvironmentOptions
	{
		public CoreWebView2EnvironmentOptions(string additionalBrowserArguments = null, string language = null,
			string targetCompatibleBrowserVersion = null, bool allowSingleSignOnUsingOSPrimaryAccount = false)
		{
			AdditionalBrowserArguments = additionalBrowserArguments;
			Language = language;
			TargetCompatibleBrowserVersion = targetCompatibleBrowserVersion;
			AllowSingleSignOnUsingOSPrimaryAccount = allowSingleSignOnUsingOSPrimaryAccount;
		}

		public string AdditionalBrowserArguments { get; set; }
		public string Language { get; set; }
		public string TargetCompatibleBrowserVersion { get; set; }
		public bool AllowSingleSignOnUsingOSPrimaryAccount { get; set; }
	}

	/// <summary>
	/// 浏览器环境替身
	/// </summary>
	public class CoreWebView2Environment
	{
		/// <summary>
		/// 替身的版本号
		/// </summary>
		public const string StandInVersion = "0.0.0.0 stand-in";

		private CoreWebView2Environment(string browserExecutableFolder, string userDataFolder, CoreWebView2EnvironmentOptions options)
		{
			BrowserExecutableFolder = browserExecutableFolder;
			UserDataFolder = userDataFolder;
			Options = options;
		}

		public string BrowserExecutableFolder { get; }
		public string UserDataFolder { get; }
		public CoreWebView2EnvironmentOptions Options { get; }
		public string BrowserVersionString => StandInVersion;

		/// <summary>
		/// Always succeeds at once and only stores its arguments; the real CreateAsync fails when
		/// no WebView2 runtime is installed.
		/// </summary>
		public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null, CoreWebView2EnvironmentOptions options = null)
		{
			return Task.FromResult(new CoreWebView2Environment(browserExecutableFolder, userDataFolder, options));
		}

		public static string GetAvailableBrowserVersionString(string browserExecutableFolder = null)
		{
			return StandInVersion;
		}
	}

	public class CoreWebView2Settings
	{
		public bool AreDevToolsEnabled { get; set; } = true;
		public bool AreBrowserAcceleratorKeysEnabled { get; set; } = true;
	}

	public class CoreWebView2NavigationCompletedEventArgs : EventArgs
	{
		internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess)
		{
			IsSuccess = isSuccess;
		}

		public bool IsSuccess { get; }
	}

	public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
	{
		private readonly string _message;

		internal CoreWebView2WebMessageReceivedEventArgs(string source, string message)
		{
			Source = source;
			_message = message;
		}

		public string Source { get; }

		/// <summary>
		/// 页面发来的 JSON 文本
		/// </summary>
		public string WebMessageAsJson => _message;

		/// <summary>
		/// Returns the raw text, just as WebMessageAsJson does; in the real pair they differ: the
		/// JSON form quotes a string message, and this method throws for a non-string one.
		/// </summary>
		public string TryGetWebMessageAsString()
		{
			return _message;
		}
	}

	/// <summary>
	/// CoreWebView2 替身：记录导航和发往页面的消息
	/// </summary>
	public class CoreWebView2
	{
		private readonly WebView2Control _owner;

		internal CoreWebView2(WebView2Control owner, CoreWebView2Environment environment)
		{
			_owner = owner;
			Environment = environment;
		}

		public CoreWebView2Environment Environment { get; }

		public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();

		public string Source { get; private set; } = "about:blank";

		public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

		/// <summary>
		/// Only logs; unlike the real method, nothing then serves the folder's files under that
		/// host name.
		/// </summary>
		public void SetVirtualHostNameToFolderMapping(string hostName, string folderPath, CoreWebView2HostResourceAccessKind accessKind)
		{
			_owner.AppendLog($"map {hostName} -> {folderPath} ({accessKind})");
		}

		public void Navigate(string uri)
		{
			Source = uri;
			_owner.AppendLog("navigate " + uri);
			_owner.RaiseNavigationCompleted();
		}

		public void Reload()
		{
			_owner.AppendLog("reload " + Source);
			_owner.RaiseNavigationCompleted();
		}

		public void PostWebMessageAsJson(string webMessageAsJson)
		{
			_owner.AppendLog("< " + webMessageAsJson);
		}

		internal void RaiseWebMessageReceived(string json)
		{
			WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(Source, json));
		}
	}
}
