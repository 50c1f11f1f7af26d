/*
 * Reads and writes the application's settings, which are kept in an .ini file beside the
 * executable, plus server addresses supplied as JSON. Local values go through a My.General.CConfig
 * instance with AutoSave set, keyed by dotted names such as LoginForm.Width. The JSON is
 * deserialized once in the constructor into a ServerConfig, and only its ServerUri is read.
 * Getters supply defaults, and for window size and timeouts they reject or clamp out-of-range
 * stored values. After Dispose the ini wrapper is set to null, so any method that reads it then
 * throws.
 */
using System;
using System.Drawing;

namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// 配置文件管理类
    /// </summary>
    class CConfig: IDisposable
    {
        #region 字段/属性
        /// <summary>配置数据</summary>
        private My.General.CConfig _config;
        /// <summary>用于自动布置部分值</summary>
        private ServerConfig _configpz;
        #endregion

        #region 构造函数

        /// <summary>
        /// When json is null the server settings stay unset. Malformed JSON makes DeserializeObject
        /// throw out of the constructor.
        /// </summary>
        public CConfig(string json = null)
        {
            // 使用同路径下的与应用同名 .ini 当作配置文件
            _config = new My.General.CConfig(My.General.CPublic.GetAppCallPath() + My.General.CPublic.GetAppName() + ".ini") { AutoSave = true };
            if (json != null)
            {
                _configpz = Newtonsoft.Json.JsonConvert.DeserializeObject<ServerConfig>(json);
            }
        }

        #endregion

        #region IDispose成员
        private bool disposedValue;
        public void Dispose()
        {
            // 不要更改此代码。请将清理代码放入“Dispose(bool disposing)”方法中
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only a call with disposing true releases the ini wrapper. disposedValue stops a second
        /// Dispose from touching the already-null field.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _config.Dispose();
                    _config = null;
                }

                disposedValue = true;
            }
        }
        #endregion

        #region 特殊参数读写

        /// <summary>
        /// 读取登录窗口的宽高
        /// </summary>
        /// <returns></returns>
        public Size GetLoginFormSize()
        {
            Size defSize = new Size(980, 798);
            Size size = new Size(_config.GetIntValue("LoginForm.Width", defSize.Width),
                _config.GetIntValue("LoginForm.Height", defSize.Height));
            Size maxSize = My.General.CPublic.GetScreenSize();
            // An out-of-range width or height discards both stored values. For example, 400 x 600
            // falls below the 480 minimum width and yields the full 980 x 798 default, as does any
            // size larger than the screen.
            if (size.Width < 480 || size.Width > maxSize.Width || size.Height < 270 || size.Height > maxSize.Height)
            {
                return defSize;
            }
            return size;
        }

        /// <summary>
        /// 保存登录窗口的宽高
        /// </summary>
        /// <param name="size"></param>
        public void SetLoginFormSize(Size size)
        {
            _config.SetValue("LoginForm.Width", size.Width.ToString());
            _config.SetValue("LoginForm.Height", size.Height.ToString());
        }

        /// <summary>
        /// 获取缓存代理机构信息
        /// </summary>
        /// <returns></returns>
        public CAgent GetAgent()
        {
            return new CAgent()
            {
                ID = _config.GetValue("Agent.ID", ""),
                Name = _config.GetValue("Agent.Name", ""),
            };
        }

        /// <summary>
        /// 保存代理机构信息到缓存
        /// </summary>
        /// <param name="agent"></param>
        public void SetAgent(CAgent agent)
        {
            // A null agent is ignored, leaving the cached ID and name unchanged.
            if(agent != null)
            {
                _config.SetValue("Agent.ID", agent.ID);
                _config.SetValue("Agent.Name", agent.Name);
            }
        }

        /// <summary>
        /// 获取缓存投标单位
        /// </summary>
        /// <returns></returns>
        public CProvider GetCompany()
        {
            return new CProvider()
            {
                ID = _config.GetValue("Company.ID", ""),
                Name = _config.GetValue("Company.Name", ""),
            };
        }

        /// <summary>
        /// 保存投标单位信息到配置
        /// </summary>
        /// <param name="company"></param>
        public void SetCompany(CProvider company)
        {
            if(company != null)
            {
                _config.SetValue("Company.ID", company.ID);
                _config.SetValue("Company.Name", company.Name);
            }
        }

        /// <summary>
        /// 获取外部网址
        /// </summary>
        /// <returns></returns>
        public string GetHtmlUri()
        {
            return _config.GetValue("HeadHtmlUri", "");
        }

        /// <summary>
        /// 获取服务器域名
        /// </summary>
        /// <returns></returns>
        public string GetServerUri()
        {
            // Empty when no JSON was passed to the constructor or the JSON held no ServerUri.
            return _configpz?.ServerUri ?? "";
        }

        /// <summary>
        /// 是否使用系统原生通知方式
        /// </summary>
        /// <returns></returns>
        public bool GetUseWinToast()
        {
            return _config.GetBoolValue("UseWinToast",true);
        }

        /// <summary>
        /// 获取单次批量上传数量
        /// </summary>
        /// <returns></returns>
        public int GetUploadMaxCount()
        {
            // Defaults to 0 and has no range check, so callers decide what zero or a negative
            // count means.
            return _config.GetIntValue("Agent.UploadMaxCount", 0);
        }

        /// <summary>
        /// 获取 HTTP 超时时间
        /// </summary>
        /// <returns></returns>
        public int GetHttpTimeout()
        {
            // The stored value is clamped to 10..3600, with a default of 300. A stored 5 becomes
            // 10, and 7200 becomes 3600.
            int timeoutsec = _config.GetIntValue("HttpTimeout",300);
            if(timeoutsec < 10)
            {
                timeoutsec = 10;
            }
            else if(timeoutsec > 3600)
            {
                timeoutsec = 3600;
            }
            return timeoutsec;
        }

        /// <summary>
        /// 获取 HTTP 大文件传输超时时间
        /// </summary>
        /// <returns></returns>
        public int GetHttpFileTimeout()
        {
            // Uses the same clamping with a higher floor of 60 and a default of 900, so a stored
            // 30 yields 60.
            int timeoutsec = _config.GetIntValue("HttpFileTimeout", 900);
            if (timeoutsec < 60)
            {
                timeoutsec = 60;
            }
            else if (timeoutsec > 3600)
            {
                timeoutsec = 3600;
            }
            return timeoutsec;
        }

        #endregion

        #region 对象内统一方法

        /// <summary>
        /// 使用统一方法获取内部配置参数值
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string GetValue(string paramName, string defaultValue = "")
        {
            // Passes any key straight to the ini wrapper, for settings without a dedicated
            // accessor.
            return _config.GetValue(paramName, defaultValue);
        }

        #endregion
    }
}
