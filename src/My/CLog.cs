using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace My.General
{
    /// <summary>
    /// 日志文件：每天一个文件（目录 + 基本名 + yyyyMMdd + 扩展名），超过 ExceedSize 时换到 _1、_2… 的文件，
    /// 超过 LogHoldDay 天的日志文件被删除
    /// </summary>
    public class CLog : IDisposable
    {
        /// <summary>
        /// 日志输出方式
        /// </summary>
        [Flags]
        public enum ELogMode
        {
            /// <summary>写入日志文件</summary>
            FILE = 1,
            /// <summary>同时写到跟踪输出</summary>
            WRITE = 2
        }

        private readonly string _path;
        private StreamWriter _writer;
        private string _fileName;
        private DateTime _date;
        private bool _disposed;

        public ELogMode LogMode { get; set; } = ELogMode.FILE;
        /// <summary>文件基本名</summary>
        public string LogFileBaseName { get; set; } = "log";
        /// <summary>扩展名（含 "."）</summary>
        public string LogFileExt { get; set; } = ".log";
        /// <summary>保留天数（0 表示不删除）</summary>
        public int LogHoldDay { get; set; }
        /// <summary>单个文件的大小上限（0 表示不限）</summary>
        public long ExceedSize { get; set; }

        /// <param name="path">日志目录</param>
        /// <param name="isCreatePath">目录不存在时是否创建</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CLog(string path, bool isCreatePath)
        {
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()) && !path.EndsWith("/"))
                path += Path.DirectorySeparatorChar;
            _path = path;
            if (isCreatePath && !Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// 写一行日志
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteLine(string line)
        {
            if ((LogMode & ELogMode.WRITE) != 0)
                System.Diagnostics.Trace.WriteLine(line);
            if ((LogMode & ELogMode.FILE) == 0)
                return;
            lock (this)
            {
                if (_disposed)
                    return;
                try
                {
                    OpenWriter();
                    _writer.WriteLine(line);
                    _writer.Flush();
                }
                catch
                {
                    CloseWriter();
                }
            }
        }

        /// <summary>
        /// 打开当天的文件；日期变化或文件超过大小上限时换文件
        /// </summary>
        private void OpenWriter()
        {
            DateTime today = DateTime.Today;
            if (_writer != null && _date == today && (ExceedSize <= 0 || _writer.BaseStream.Length < ExceedSize))
                return;
            CloseWriter();
            if (_date != today)
            {
                _date = today;
                DeleteOldFiles();
            }
            string baseName = $"{_path}{LogFileBaseName}{today:yyyyMMdd}";
            _fileName = baseName + LogFileExt;
            for (int i = 1; ExceedSize > 0 && File.Exists(_fileName) && new FileInfo(_fileName).Length >= ExceedSize; i++)
            {
                _fileName = $"{baseName}_{i}{LogFileExt}";
            }
            _writer = new StreamWriter(new FileStream(_fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), new UTF8Encoding(false));
        }

        /// <summary>
        /// 删除超过保留天数的日志文件
        /// </summary>
        private void DeleteOldFiles()
        {
            if (LogHoldDay <= 0)
                return;
            try
            {
                DateTime limit = DateTime.Today.AddDays(-LogHoldDay);
                foreach (string file in Directory.GetFiles(_path, $"{LogFileBaseName}*{LogFileExt}"))
                {
                    if (File.GetLastWriteTime(file) < limit)
                        File.Delete(file);
                }
            }
            catch { }
        }

        private void CloseWriter()
        {
            try
            {
                _writer?.Dispose();
            }
            catch { }
            _writer = null;
        }

        public void Dispose()
        {
            lock (this)
            {
                CloseWriter();
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }
    }
}
