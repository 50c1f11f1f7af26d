/*
 * Provides a small modeless wait window that is shown over an owner form, centred on it, with a
 * prompt line and a progress bar. It starts in marquee mode with a default prompt, and every
 * ShowLoading call brings that default back before showing. Callers can then change the text or
 * switch to block mode and drive the bar through the Min/Max/Value properties. HideLoading only
 * hides the window, so the same instance can be shown again.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace CloudBiddingFileTool
{
    /// <summary>
    /// 进度条样式
    /// </summary>
    public enum EProgressbarStyle
    {
        /// <summary>
        /// 分块显示进度
        /// </summary>
        Blocks,
        /// <summary>
        /// 循环滚动（无具体进度）
        /// </summary>
        Marquee
    }

    /// <summary>
    /// 加载中窗口（长时间任务时盖在主窗口上，显示提示文字和进度）
    /// </summary>
    public class FrmLoading : Form
    {
        /// <summary>
        /// May be null; then the window is neither centred nor owned.
        /// </summary>
        private readonly Form _owner;
        private Label lblText;
        private ProgressBar prgBar;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FrmLoading(Form owner)
        {
            this._owner = owner;
            this.lblText = new Label();
            this.prgBar = new ProgressBar();
            this.SuspendLayout();
            // The label fills the top and the bar the bottom of the 360×72 client area set below.
            this.lblText.Dock = DockStyle.Top;
            this.lblText.Height = 40;
            this.lblText.TextAlign = ContentAlignment.MiddleCenter;
            this.prgBar.Dock = DockStyle.Bottom;
            this.prgBar.Height = 24;
            this.ClientSize = new Size(360, 72);
            this.Controls.Add(this.lblText);
            this.Controls.Add(this.prgBar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            // With no control box the user cannot close the window, so only HideLoading takes it
            // away.
            this.ControlBox = false;
            this.ShowInTaskbar = false;
            // Manual placement lets the Location worked out in ShowLoading take effect.
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "请稍候";
            this.ResumeLayout(false);
            // The window starts with the default prompt and a marquee bar even before its first
            // ShowLoading.
            this.ShowLoadingDefault();
        }

        /// <summary>
        /// 提示文字
        /// </summary>
        public string LblText
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.lblText.Text;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.lblText.Text = value;
        }

        /// <summary>
        /// 进度条样式
        /// </summary>
        public EProgressbarStyle BelProgressbarStyle
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.prgBar.Style == ProgressBarStyle.Marquee ? EProgressbarStyle.Marquee : EProgressbarStyle.Blocks;
            // Anything other than Marquee maps to Blocks.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.prgBar.Style = value == EProgressbarStyle.Marquee ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks;
        }

        public int PrgBarMin
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.prgBar.Minimum;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.prgBar.Minimum = value;
        }

        public int PrgBarMax
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.prgBar.Maximum;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.prgBar.Maximum = value;
        }

        public int PrgBarValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this.prgBar.Value;
            // Passed straight to the ProgressBar, which throws if the value is outside
            // Minimum..Maximum, so set the range first.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.prgBar.Value = value;
        }

        /// <summary>
        /// 显示加载窗口（居中于主窗口，恢复默认文字和循环进度条）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowLoading()
        {
            // Resets the text and style, so set LblText or Blocks mode after calling this, not
            // before.
            this.ShowLoadingDefault();
            if (this._owner != null)
            {
                // Centres on the owner: an owner at Left 100 with Width 800 and a window 360 wide
                // gives Left 100 + (800 − 360) / 2 = 320.
                this.Location = new Point(this._owner.Left + (this._owner.Width - this.Width) / 2, this._owner.Top + (this._owner.Height - this.Height) / 2);
            }
            // Repeated calls while the window is visible only move and repaint it.
            if (!this.Visible)
            {
                // Modeless: returns at once, and the owner stays on screen under the window.
                this.Show(this._owner);
            }
            // Paints now, so the prompt shows even while the caller keeps the UI thread busy with
            // its work.
            this.Refresh();
        }

        /// <summary>
        /// 隐藏加载窗口
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HideLoading()
        {
            // Hidden, not closed, so the instance can be reused.
            this.Hide();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowLoadingDefault()
        {
            this.LblText = "正在处理，请稍候……";
            this.BelProgressbarStyle = EProgressbarStyle.Marquee;
        }
    }
}
