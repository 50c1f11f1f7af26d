/*
 * Shows a borderless, screen-centred form that paints an image and optional app info, runs the
 * configured work, and closes itself once that work has finished and at least ShowTime
 * milliseconds have passed since it was shown. OnShown stamps the show time and starts a 100 ms
 * Windows Forms timer whose ticks run on the UI thread. The first tick forces a paint and starts
 * RunWork, and every later tick calls CloseIfDone. RunWork runs DoWork on the thread pool and
 * resumes on the UI thread to call DoWorkMain with its result. A click closes the form only after
 * the work is done and IsCanClickClose is set.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace My.General.Forms
{
    /// <summary>
    /// 启动画面：显示图片和绘制的应用信息，后台运行 DoWork，再在界面线程运行 DoWorkMain，
    /// 两者完成且显示满 ShowTime 毫秒后关闭
    /// </summary>
    public class SplashScreen : Form
    {
        /// <summary>
        /// 启动画面配置
        /// </summary>
        public struct SSplashConfig
        {
            /// <summary>是否在图片上绘制应用信息</summary>
            public bool IsDrawInfo { get; set; }
            public string AppCompany { get; set; }
            public Icon AppIcon { get; set; }
            public string AppTitle { get; set; }
            /// <summary>标题的分行字符串（空为不分行）</summary>
            public string AppTitleSplitStr { get; set; }
            public string AppVersion { get; set; }
            /// <summary>绘制应用信息的区域</summary>
            public Rectangle DrawInfoRect { get; set; }
            /// <summary>最短显示时间（毫秒）</summary>
            public int ShowTime { get; set; }
            /// <summary>工作完成后是否可点击关闭</summary>
            public bool IsCanClickClose { get; set; }
            public Image SplashImage { get; set; }
            public Color FontColor { get; set; }
            /// <summary>后台线程运行，参数为 null，返回值传给 DoWorkMain</summary>
            public Func<object, object> DoWork { get; set; }
            /// <summary>界面线程运行</summary>
            public Func<object, object> DoWorkMain { get; set; }
        }

        /// <summary>
        /// A copy of the caller's struct taken once in the constructor, so later changes to the
        /// caller's value do not reach the form.
        /// </summary>
        private readonly SSplashConfig _config;
        private readonly Timer _timer = new Timer();
        /// <summary>
        /// Set in OnShown, so ShowTime is counted from when the form first appears, not from
        /// construction.
        /// </summary>
        private DateTime _shownTime;
        private bool _workStarted;
        private bool _workDone;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SplashScreen(SSplashConfig config)
        {
            _config = config;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            Text = config.AppTitle;
            if (config.AppIcon != null)
                Icon = config.AppIcon;
            // Without an image the form is 640x400. With one, the image is drawn stretched to the
            // client area, so this keeps it at its own size.
            ClientSize = config.SplashImage?.Size ?? new Size(640, 400);
            _timer.Interval = 100;
            _timer.Tick += (s, e) =>
            {
                if (_workStarted)
                {
                    CloseIfDone();
                    return;
                }
                _workStarted = true;
                // Paints synchronously before the work starts, so the splash is visible even if
                // DoWorkMain later blocks the UI thread for a long time.
                Refresh();
                RunWork();
            };
            Click += (s, e) =>
            {
                if (_workDone && _config.IsCanClickClose)
                    Close();
            };
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            if (_config.SplashImage != null)
                g.DrawImage(_config.SplashImage, ClientRectangle);
            if (!_config.IsDrawInfo)
                return;
            Rectangle rect = _config.DrawInfoRect;
            int x = rect.Left;
            if (_config.AppIcon != null)
            {
                // The icon is drawn at its own size in the rectangle's top-left corner, and the
                // title starts 10 pixels to its right. For example, Left 20 and a 32-pixel icon
                // put the title at x = 62.
                g.DrawIcon(_config.AppIcon, new Rectangle(rect.Left, rect.Top, _config.AppIcon.Width, _config.AppIcon.Height));
                x += _config.AppIcon.Width + 10;
            }
            string title = _config.AppTitle ?? string.Empty;
            // For example, title "A|B" with split string "|" is drawn as two lines.
            if (!string.IsNullOrEmpty(_config.AppTitleSplitStr))
                title = title.Replace(_config.AppTitleSplitStr, Environment.NewLine);
            // Fonts take the form's font family at fixed sizes (22 bold, 10) and are created and
            // disposed on every paint.
            using (var brush = new SolidBrush(_config.FontColor))
            using (var titleFont = new Font(Font.FontFamily, 22, FontStyle.Bold))
            using (var infoFont = new Font(Font.FontFamily, 10))
            {
                // The title uses the upper half of the info rectangle, from x to the rectangle's
                // right edge.
                g.DrawString(title, titleFont, brush, new RectangleF(x, rect.Top, rect.Right - x, rect.Height / 2));
                // Version and company are drawn over the whole rectangle but pushed to its bottom
                // edge.
                var format = new StringFormat { LineAlignment = StringAlignment.Far };
                g.DrawString($"{_config.AppVersion}{Environment.NewLine}{_config.AppCompany}", infoFont, brush, rect, format);
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            _shownTime = DateTime.Now;
            _timer.Start();
        }

        /// <summary>
        /// 在第一次计时（窗口已显示并绘制）后开始工作
        /// </summary>
        private async void RunWork()
        {
            // Stays null when DoWork is not set, so DoWorkMain then receives null.
            object result = null;
            try
            {
                if (_config.DoWork != null)
                    result = await Task.Run(() => _config.DoWork(null));
                _config.DoWorkMain?.Invoke(result);
            }
            finally
            {
                // Runs even when DoWork or DoWorkMain throws, so the timer can still close the
                // form; the exception itself still leaves the async void method.
                _workDone = true;
            }
        }

        /// <summary>
        /// 工作已完成且显示满 ShowTime 时关闭
        /// </summary>
        private void CloseIfDone()
        {
            // With ShowTime 2000 and work done at 800 ms, the form closes on the first tick at or
            // after 2000 ms. With ShowTime 0 it closes on the first tick after the work ends, up
            // to about 100 ms later.
            if (_workDone && (DateTime.Now - _shownTime).TotalMilliseconds >= _config.ShowTime)
            {
                // Stopping first keeps further ticks from calling Close again while the form is
                // closing.
                _timer.Stop();
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
