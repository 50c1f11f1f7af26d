// Stand-in for Windows toast notifications (Microsoft.Toolkit.Uwp.Notifications), which need the Windows shell.
// Show() writes the toast's title and text to System.Diagnostics.Trace; nothing activates a toast here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.Toolkit.Uwp.Notifications
{
	public delegate void OnActivated(ToastNotificationActivatedEventArgsCompat e);

	public class ToastNotificationActivatedEventArgsCompat
	{
		public string Argument { get; set; } = "";
	}

	public static class ToastNotificationManagerCompat
	{
		/// <summary>
		/// 用户点击通知时触发（替身中不会触发）
		/// </summary>
		public static event OnActivated OnActivated;
	}

	/// <summary>
	/// 通知参数：key=value;key=value
	/// </summary>
	public class ToastArguments
	{
		private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

		public ToastArguments Add(string key, string value)
		{
			_values[key] = value;
			return this;
		}

		public string Get(string key)
		{
			if (_values.TryGetValue(key, out var value)) return value;
			throw new KeyNotFoundException(key);
		}

		public static ToastArguments Parse(string toastArgumentsStr)
		{
			var args = new ToastArguments();
			if (string.IsNullOrEmpty(toastArgumentsStr)) return args;
			foreach (var pair in toastArgumentsStr.Split(';'))
			{
				if (pair.Length == 0) continue;
				int i = pair.IndexOf('=');
				if (i < 0) args._values[Unescape(pair)] = null;
				else args._values[Unescape(pair.Substring(0, i))] = Unescape(pair.Substring(i + 1));
			}
			return args;
		}

		public override string ToString()
		{
			return string.Join(";", _values.Select(kv => kv.Value == null ? Escape(kv.Key) : Escape(kv.Key) + "=" + Escape(kv.Value)));
		}

		private static string Escape(string s) => s.Replace("%", "%25").Replace(";", "%3B").Replace("=", "%3D");

		private static string Unescape(string s) => s.Replace("%3D", "=").Replace("%3B", ";").Replace("%25", "%");
	}

	public class ToastContentBuilder
	{
		private readonly ToastArguments _arguments = new ToastArguments();
		private readonly List<string> _texts = new List<string>();

		public ToastContentBuilder AddArgument(string key, string value)
		{
			_arguments.Add(key, value);
			return this;
		}

		public ToastContentBuilder AddText(string text)
		{
			_texts.Add(text);
			return this;
		}

		/// <summary>
		/// 把标题和正文写到跟踪输出
		/// </summary>
		public void Show()
		{
			// Arguments added through AddArgument are dropped here; the real builder carries them
			// into the toast's launch string, which comes back through OnActivated when the user
			// clicks.
			Trace.WriteLine("[toast] " + string.Join(" | ", _texts));
		}
	}
}
