// 服务端替身：邮件服务器。一个最小的 SMTP 接收端（127.0.0.1:smtpPort），把收到的每封信存成数据文件夹 mail/ 下的 .eml 文件（另有解码后的同名 .txt）。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace CloudBiddingServer
{
    /// <summary>
    /// SMTP 接收：HELO/EHLO、AUTH（任何凭据都接受）、MAIL、RCPT、DATA、RSET、NOOP、QUIT
    /// </summary>
    internal sealed class SmtpReceiver
    {
        private readonly TcpListener _listener;
        private readonly string _dir;
        private volatile bool _running = true;

        private SmtpReceiver(string dir, int port)
        {
            _dir = dir;
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public static SmtpReceiver Start(string dir, int port)
        {
            var r = new SmtpReceiver(dir, port);
            r._listener.Start();
            Task.Run(r.AcceptLoop);
            return r;
        }

        public void Stop()
        {
            _running = false;
            try { _listener.Stop(); } catch { }
        }

        private async Task AcceptLoop()
        {
            while (_running)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch { if (_running) continue; return; }
                _ = Task.Run(() => Session(client));
            }
        }

        private void Session(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, new UTF8Encoding(false));
                var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
                string from = null;
                var to = new StringBuilder();
                writer.WriteLine("220 127.0.0.1 CloudBiddingServer SMTP ready");
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string cmd = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                        if (cmd == "EHLO")
                        {
                            writer.WriteLine("250-127.0.0.1");
                            writer.WriteLine("250-AUTH LOGIN PLAIN");
                            writer.WriteLine("250 8BITMIME");
                        }
                        else if (cmd == "HELO") writer.WriteLine("250 127.0.0.1");
                        else if (cmd == "AUTH")
                        {
                            // AUTH LOGIN 问用户名和密码；AUTH PLAIN 可能带着凭据或另起一行
                            string[] parts = line.Split(' ');
                            string mech = parts.Length > 1 ? parts[1].ToUpperInvariant() : string.Empty;
                            if (mech == "LOGIN")
                            {
                                if (parts.Length < 3) { writer.WriteLine("334 VXNlcm5hbWU6"); reader.ReadLine(); }
                                writer.WriteLine("334 UGFzc3dvcmQ6");
                                reader.ReadLine();
                            }
                            else if (mech == "PLAIN" && parts.Length < 3) { writer.WriteLine("334 "); reader.ReadLine(); }
                            writer.WriteLine("235 2.7.0 Authentication successful");
                        }
                        else if (cmd == "MAIL") { from = After(line); to.Clear(); writer.WriteLine("250 OK"); }
                        else if (cmd == "RCPT")
                        {
                            if (from == null) { writer.WriteLine("503 need MAIL first"); continue; }
                            to.Append(to.Length == 0 ? "" : ", ").Append(After(line));
                            writer.WriteLine("250 OK");
                        }
                        else if (cmd == "DATA")
                        {
                            if (to.Length == 0) { writer.WriteLine("503 need RCPT first"); continue; }
                            writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                            var body = new StringBuilder();
                            while ((line = reader.ReadLine()) != null && line != ".")
                                body.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                            string file = Path.Combine(_dir, $"{DateTime.Now:yyyyMMdd_HHmmss_fff}_{Guid.NewGuid():N}.eml");
                            Directory.CreateDirectory(_dir);
                            File.WriteAllText(file, $"X-Envelope-From: {from}\r\nX-Envelope-To: {to}\r\n{body}", new UTF8Encoding(false));
                            // 同名 .txt：解码后的可读文本（主题、正文和文本附件）
                            File.WriteAllText(Path.ChangeExtension(file, ".txt"), $"From: {from}\r\nTo: {to}\r\n{DecodePart(body.ToString())}", new UTF8Encoding(false));
                            ServerHost.Log("mail stored: " + file);
                            from = null;
                            to.Clear();
                            writer.WriteLine("250 OK stored");
                        }
                        else if (cmd == "RSET") { from = null; to.Clear(); writer.WriteLine("250 OK"); }
                        else if (cmd == "NOOP") writer.WriteLine("250 OK");
                        else if (cmd == "QUIT") { writer.WriteLine("221 Bye"); break; }
                        else writer.WriteLine("502 Command not implemented");
                    }
                }
                catch (IOException) { }
            }
        }

        /// <summary>
        /// 一个 MIME 部分的可读文本：头部的编码字（=?utf-8?B/Q?…?=）、base64 / quoted-printable 正文，多部分逐个展开
        /// </summary>
        private static string DecodePart(string part)
        {
            int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            string head = split < 0 ? part : part.Substring(0, split), body = split < 0 ? string.Empty : part.Substring(split + 4);
            head = Regex.Replace(head, "\r\n[ \t]+", " ");
            string Header(string name) => Regex.Match(head, "^" + name + ":[ \t]*(.*)$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Groups[1].Value.Trim();
            string type = Header("Content-Type"), cte = Header("Content-Transfer-Encoding").ToLowerInvariant();
            var sb = new StringBuilder();
            string subject = Header("Subject");
            if (subject.Length > 0) sb.Append("Subject: ").Append(DecodeWords(subject)).Append("\r\n");
            var boundary = Regex.Match(type, "boundary=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
            if (boundary.Success)
            {
                foreach (var sub in body.Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None).Skip(1))
                    if (!sub.StartsWith("--")) sb.Append(DecodePart(sub.TrimStart('\r', '\n'))).Append("\r\n");
                return sb.ToString();
            }
            var enc = Charset(type);
            string name = Regex.Match(Header("Content-Disposition") + ";" + type, "name=\"?([^\";]+)\"?", RegexOptions.IgnoreCase).Groups[1].Value;
            if (name.Length > 0) sb.Append("[").Append(DecodeWords(name)).Append("]\r\n");
            if (type.Length > 0 && !type.StartsWith("text/", StringComparison.OrdinalIgnoreCase)) return sb.ToString();
            try
            {
                if (cte == "base64") body = enc.GetString(Convert.FromBase64String(Regex.Replace(body, "\\s", "")));
                else if (cte == "quoted-printable") body = enc.GetString(QuotedPrintable(body.Replace("=\r\n", "")));
            }
            catch (FormatException) { }
            return sb.Append(body).ToString();
        }

        private static Encoding Charset(string type)
        {
            var m = Regex.Match(type, "charset=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
            try { return m.Success ? Encoding.GetEncoding(m.Groups[1].Value) : Encoding.UTF8; } catch { return Encoding.UTF8; }
        }

        private static string DecodeWords(string text) =>
            Regex.Replace(text, "=\\?([^?]+)\\?([BbQq])\\?([^?]*)\\?=", m =>
            {
                var enc = Charset("charset=" + m.Groups[1].Value);
                try
                {
                    return m.Groups[2].Value.ToUpperInvariant() == "B"
                        ? enc.GetString(Convert.FromBase64String(m.Groups[3].Value))
                        : enc.GetString(QuotedPrintable(m.Groups[3].Value.Replace('_', ' ')));
                }
                catch (FormatException) { return m.Value; }
            });

        private static byte[] QuotedPrintable(string text)
        {
            var bytes = new List<byte>();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '=' && i + 2 < text.Length && Uri.IsHexDigit(text[i + 1]) && Uri.IsHexDigit(text[i + 2]))
                {
                    bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else bytes.AddRange(Encoding.UTF8.GetBytes(text[i].ToString()));
            }
            return bytes.ToArray();
        }

        private static string After(string line)
        {
            int i = line.IndexOf(':');
            return (i < 0 ? string.Empty : line.Substring(i + 1)).Trim().Trim('<', '>');
        }
    }
}
