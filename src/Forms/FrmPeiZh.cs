/*
 * Provides a dialog that lets the server addresses be edited as an XML-like list of Parameter
 * Name/Value pairs, prefilled from the current gPublic addresses. On OK it reads ServerUri,
 * ServerTYCUri and ServerFPUri back from the text and refuses to close when ServerUri is blank. It
 * then stores them as JSON in a new gPublic.gConfig and updates the global server addresses.
 * Cancel closes without changing anything.
 */
using System;
using System.Drawing;
using System.Security;
using System.Windows.Forms;
using CloudBiddingFileTool.Class;

namespace CloudBiddingFileTool.Forms
{
    /// <summary>
    /// 配置窗口（测试版本）：编辑服务器配置参数（/Parameters/Parameter 的 Name、Value），
    /// 确定后以其创建 gPublic.gConfig，并使用所选的服务器
    /// </summary>
    public class FrmPeiZh : Form
    {
        #region 字段/属性

        private Label labInfo;
        private TextBox txtPeiZh;
        private Button btnOK;
        private Button btnCancel;

        #endregion

        #region 构造函数

        /// <summary>
        /// Each parameter's Name is the matching ServerConfig property name, so btnOK_Click can
        /// read it back by the same nameof.
        /// </summary>
        public FrmPeiZh()
        {
            InitializeComponent();

            // 初始为当前资源中的服务器
            txtPeiZh.Text = string.Join(Environment.NewLine,
                "<Parameters>",
                MakeParameter(nameof(ServerConfig.ServerUri), gPublic.gHttpServerUri),
                MakeParameter(nameof(ServerConfig.ServerTYCUri), gPublic.gHttpServerTYCUri),
                MakeParameter(nameof(ServerConfig.ServerFPUri), gPublic.gHttpServerJGHFPUri),
                "</Parameters>");
        }

        #endregion

        #region 窗体事件

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The whole text box is parsed each time; fields are taken by Name with
            // ConfigPeiZh.GetValue.
            var peiZh = new ConfigPeiZh(txtPeiZh.Text);
            var serverConfig = new ServerConfig()
            {
                ServerUri = peiZh.GetValue(nameof(ServerConfig.ServerUri)),
                ServerTYCUri = peiZh.GetValue(nameof(ServerConfig.ServerTYCUri)),
                ServerFPUri = peiZh.GetValue(nameof(ServerConfig.ServerFPUri))
            };
            // Only ServerUri is required; the dialog stays open so the user can correct the text.
            if (string.IsNullOrWhiteSpace(serverConfig.ServerUri))
            {
                My.General.CPublic.ShowError("服务器配置不正确：缺少 ServerUri", gPublic.gAppTitle);
                return;
            }
            // gConfig is replaced only after validation, so a rejected entry leaves the old
            // configuration in place.
            gPublic.gConfig = new CConfig(Newtonsoft.Json.JsonConvert.SerializeObject(serverConfig));
            gPublic.gHttpServerUri = serverConfig.ServerUri;
            // When GetValue gives null for the optional addresses, the current ones are kept.
            gPublic.gHttpServerTYCUri = serverConfig.ServerTYCUri ?? gPublic.gHttpServerTYCUri;
            gPublic.gHttpServerJGHFPUri = serverConfig.ServerFPUri ?? gPublic.gHttpServerJGHFPUri;
            // The caller of ShowDialog sees OK only on this path.
            DialogResult = DialogResult.OK;
            Close();
        }

        #endregion

        /// <summary>
        /// Escapes XML special characters so values such as "a&amp;b" are written as "a&amp;amp;b";
        /// null becomes an empty Value.
        /// </summary>
        private static string MakeParameter(string name, string value)
        {
            return $"  <Parameter><Name>{name}</Name><Value>{SecurityElement.Escape(value ?? string.Empty)}</Value></Parameter>";
        }

        /// <summary>
        /// btnCancel has DialogResult Cancel and is the CancelButton, so Esc or a click closes the
        /// dialog without any handler.
        /// </summary>
        private void InitializeComponent()
        {
            labInfo = new Label();
            txtPeiZh = new TextBox();
            btnOK = new Button();
            btnCancel = new Button();
            SuspendLayout();
            // 
            // labInfo
            // 
            labInfo.AutoSize = true;
            labInfo.Location = new Point(12, 12);
            labInfo.Name = "labInfo";
            labInfo.Text = "服务器配置：";
            // 
            // txtPeiZh
            // 
            txtPeiZh.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            txtPeiZh.Location = new Point(12, 36);
            txtPeiZh.AcceptsReturn = true;
            txtPeiZh.Multiline = true;
            txtPeiZh.Name = "txtPeiZh";
            txtPeiZh.ScrollBars = ScrollBars.Both;
            txtPeiZh.Size = new Size(600, 180);
            txtPeiZh.TabIndex = 0;
            txtPeiZh.WordWrap = false;
            // 
            // btnOK
            // 
            btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOK.Location = new Point(436, 228);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(85, 30);
            btnOK.TabIndex = 1;
            btnOK.Text = "确定";
            btnOK.Click += btnOK_Click;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(527, 228);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(85, 30);
            btnCancel.TabIndex = 2;
            btnCancel.Text = "取消";
            // 
            // FrmPeiZh
            // 
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(624, 270);
            Controls.Add(labInfo);
            Controls.Add(txtPeiZh);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = gPublic.gAppIcon;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmPeiZh";
            StartPosition = FormStartPosition.CenterScreen;
            Text = gPublic.gAppTitle;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
