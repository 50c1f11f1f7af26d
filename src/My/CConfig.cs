/*
 * Reads and edits an INI-style text file kept as a list of lines, so comments and line order
 * survive a save. Keys are "section.name", and a key without a dot lives above the first section
 * header. Lookups ignore case and return the text after the first '='. Each SetValue changes one
 * line in place, inserts it after the last value of its section, or appends a new section. The
 * file is written on each change when AutoSave is set, otherwise once at Dispose, and read or
 * write failures are ignored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace My.General
{
    /// <summary>
    /// .ini 配置文件：键 "节.名" 存在 [节] 下的 名=值，不带 "." 的键存在第一个节之前；
    /// AutoSave 为 true 时每次 SetValue 后立即保存，否则在 Dispose 时保存
    /// </summary>
    public class CConfig : IDisposable
    {
        /// <summary>文件的各行（保留原有注释和顺序）</summary>
        private readonly List<string> _lines = new List<string>();
        /// <summary>
        /// Save writes back to the same path.
        /// </summary>
        private readonly string _fileName;
        /// <summary>
        /// Set by any real change and cleared only by a write that succeeds.
        /// </summary>
        private bool _changed;
        private bool _disposed;

        /// <summary>
        /// 是否每次修改后自动保存
        /// </summary>
        public bool AutoSave { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CConfig(string fileName)
        {
            _fileName = fileName;
            try
            {
                // A missing or unreadable file starts an empty list, and the first save creates
                // the file.
                if (File.Exists(fileName))
                    _lines.AddRange(File.ReadAllLines(fileName, Encoding.UTF8));
            }
            catch { }
        }

        /// <summary>
        /// 拆分键为节与名
        /// </summary>
        private static void SplitKey(string key, out string section, out string name)
        {
            // Splits at the first dot, so "a.b.c" gives section "a" and name "b.c", and "port"
            // gives section "" and name "port".
            int i = key.IndexOf('.');
            section = i < 0 ? string.Empty : key.Substring(0, i);
            name = i < 0 ? key : key.Substring(i + 1);
        }

        /// <summary>
        /// 查找键所在行；没有时 insertAt 为该节最后一个值之后的位置（节不存在时为 -1）
        /// </summary>
        private int FindLine(string key, out int insertAt)
        {
            SplitKey(key, out string section, out string name);
            string current = string.Empty;
            // Keys without a section can be inserted at the top; for a named section, -1 means its
            // header has not been found.
            insertAt = section.Length == 0 ? 0 : -1;
            for (int i = 0; i < _lines.Count; i++)
            {
                string line = _lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // The lines before the first header count as section "".
                    current = line.Substring(1, line.Length - 2).Trim();
                    // A repeated header moves insertAt to the later copy of the section.
                    if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                        insertAt = i + 1;
                    continue;
                }
                // Lines outside the wanted section are skipped.
                if (!string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                    continue;
                // Blank lines and ';' or '#' comments are never matched and never move insertAt.
                if (line.Length > 0 && !line.StartsWith(";") && !line.StartsWith("#"))
                {
                    insertAt = i + 1;
                    int eq = line.IndexOf('=');
                    // eq > 0 ignores lines that start with '='. The first matching name wins, so
                    // later duplicates are never read or changed.
                    if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), name, StringComparison.OrdinalIgnoreCase))
                        return i;
                }
            }
            return -1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetValue(string key, string defaultValue)
        {
            lock (_lines)
            {
                int i = FindLine(key, out _);
                if (i < 0)
                    return defaultValue;
                string line = _lines[i];
                // Only the text after the first '=' is kept, trimmed: "Port = 8080" gives "8080",
                // and "Url=a=b" gives "a=b".
                return line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetIntValue(string key, int defaultValue)
        {
            // A missing key or a value that is not an integer gives defaultValue.
            return int.TryParse(GetValue(key, null), out int value) ? value : defaultValue;
        }

        /// <summary>
        /// 布尔值：true/false 或 1/0
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetBoolValue(string key, bool defaultValue)
        {
            string value = GetValue(key, null);
            if (bool.TryParse(value, out bool result))
                return result;
            // "1" or "5" give true, "0" gives false, and text such as "yes" gives defaultValue.
            if (int.TryParse(value, out int number))
                return number != 0;
            return defaultValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetValue(string key, string value)
        {
            lock (_lines)
            {
                SplitKey(key, out string section, out string name);
                // Line breaks are removed so the value stays on one line; null is written as
                // "name=".
                string text = $"{name}={value?.Replace("\r", "").Replace("\n", "")}";
                int i = FindLine(key, out int insertAt);
                if (i >= 0)
                {
                    // Writing the same line again marks nothing, so no save follows.
                    if (_lines[i] == text)
                        return;
                    _lines[i] = text;
                }
                else if (insertAt >= 0)
                {
                    // The new line goes after the section's last value line, ahead of any trailing
                    // comments or blanks.
                    _lines.Insert(insertAt, text);
                }
                else
                {
                    // The section is missing, so its header and the line are added at the end of
                    // the file.
                    _lines.Add($"[{section}]");
                    _lines.Add(text);
                }
                _changed = true;
                if (AutoSave)
                    Save();
            }
        }

        /// <summary>
        /// 保存到文件（失败时保留修改标记，下次再保存）
        /// </summary>
        private void Save()
        {
            lock (_lines)
            {
                // With no unsaved change the file is not touched.
                if (!_changed)
                    return;
                try
                {
                    File.WriteAllLines(_fileName, _lines, Encoding.UTF8);
                    // Stays true when the write throws, so the next SetValue with AutoSave or
                    // Dispose tries again.
                    _changed = false;
                }
                catch { }
            }
        }

        public void Dispose()
        {
            // Later Dispose calls do not save again.
            if (!_disposed)
            {
                Save();
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }
    }
}
