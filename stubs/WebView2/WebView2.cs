// Stand-in for the WebView2 WinForms control (Microsoft.Web.WebView2.WinForms), a browser that can't run here.
// Nothing renders HTML: the control shows a read-only log (addresses navigated to, JSON posted to the page) and a
// one-line input box playing the page's part; Enter sends its text to the program as a web message.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
	/// <summary>
	/// 创建属性（替身中不使用）
	/// </summary>
	public class CoreWebView2CreationProperties
	{
	}

	/// <summary>
	/// WebView2 控件替身：日志框 + 单行输入框
	/// </summary>
	public class WebView2 : Control, ISupportInitialize
	{
		private readonly TextBox _log;
		private readonly TextBox _input;

		public WebView2()
		{
			_log = new TextBox
			{
				Multiline = true,
				ReadOnly = true,
				ScrollBars = ScrollBars.Vertical,
				Dock = DockStyle.Fill,
				TabStop = false,
				Name = "log"
			};
			_input = new TextBox
			{
				Dock = DockStyle.Bottom,
				TabIndex = 0,
				Name = "input"
			};
			_input.KeyDown += Input_KeyDown;
			Controls.Add(_log);
			Controls.Add(_input);
		}

		public bool AllowExternalDrop { get; set; } = true;

		public CoreWebView2CreationProperties CreationProperties { get; set; }

		public Color DefaultBackgroundColor { get; set; } = Color.White;

		public double ZoomFactor { get; set; } = 1D;

		/// <summary>
		/// EnsureCoreWebView2Async 完成前为 null
		/// </summary>
		[Browsable(false)]
		public CoreWebView2 CoreWebView2 { get; private set; }

		public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

		/// <summary>
		/// 立即完成初始化
		/// </summary>
		public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
		{
			if (CoreWebView2 == null)
			{
				CoreWebView2 = new CoreWebView2(this, environment);
			}
			return Task.FromResult(0);
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		/// <summary>
		/// 把一行文字追加到日志框
		/// </summary>
		internal void AppendLog(string line)
		{
			_log.AppendText(line + Environment.NewLine);
		}

		/// <summary>
		/// 与真实控件一样，导航完成事件在之后的消息循环中触发
		/// </summary>
		internal void RaiseNavigationCompleted()
		{
			Action raise = () => NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(true));
			if (IsHandleCreated) BeginInvoke(raise);
			else raise();
		}

		private void Input_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode != Keys.Enter) return;
			e.SuppressKeyPress = true;
			string text = _input.Text;
			if (string.IsNullOrEmpty(text) || CoreWebView2 == null) return;
			_input.Clear();
			AppendLog("> " + text);
			CoreWebView2.RaiseWebMessageReceived(text);
		}
	}
}
