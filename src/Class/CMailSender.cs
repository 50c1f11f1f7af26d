/*
 * Sends mail through one SMTP client that is set up once with the sender address, credentials,
 * host, port and SSL flag. Send builds a new message for each call, attaches files by path and
 * sends under a lock it shares with Dispose, so sends run one at a time and disposal waits for a
 * send in progress. SendAsync runs Send on a thread-pool task and reports failures only to trace
 * output, so callers get neither a result nor an error.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// 邮件发送（SMTP）
    /// </summary>
    internal class CMailSender : IDisposable
    {
        /// <summary>
        /// One client is reused for every send, so the timeout and credentials set here apply to
        /// all messages.
        /// </summary>
        private readonly SmtpClient _smtp;
        private readonly MailAddress _from;
        /// <summary>
        /// Shared by Send and Dispose so the client is never disposed in the middle of a send.
        /// </summary>
        private readonly object _lock = new object();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CMailSender(string smtpHost, string fromAddress, string fromPassword, string displayName, int smtpPort, bool enableSsl)
        {
            // fromAddress is both the visible sender and the SMTP login name, with fromPassword as
            // its password.
            _from = new MailAddress(fromAddress, displayName);
            _smtp = new SmtpClient(smtpHost, smtpPort)
            {
                EnableSsl = enableSsl,
                DeliveryMethod = SmtpDeliveryMethod.Network,
                Credentials = new NetworkCredential(fromAddress, fromPassword)
            };
        }

        /// <summary>
        /// 发送超时（秒）
        /// </summary>
        public int SendTimeout
        {
            // The client stores milliseconds, and integer division truncates them, so 1500 ms
            // reads back as 1.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _smtp.Timeout / 1000; }
            // Seconds become milliseconds, so 30 sets 30000.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _smtp.Timeout = value * 1000; }
        }

        /// <summary>
        /// 同步发送
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Send(string to, string subject, string body, bool isBodyHtml, string[] attachments)
        {
            // Disposing the message also disposes its attachments, which releases the attached
            // files after the send.
            using (MailMessage message = new MailMessage(_from, new MailAddress(to)) { Subject = subject, Body = body, IsBodyHtml = isBodyHtml })
            {
                // attachments must not be null; pass an empty array for a message without files.
                foreach (string file in attachments)
                {
                    message.Attachments.Add(new Attachment(file));
                }
                // SmtpClient allows one send at a time.
                lock (_lock)
                {
                    _smtp.Send(message);
                }
            }
        }

        /// <summary>
        /// 后台发送，失败只记录到跟踪输出
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendAsync(string to, string subject, string body, bool isBodyHtml, string[] attachments)
        {
            // Fire and forget: the task is not returned, so callers cannot wait for it or learn
            // whether it worked.
            Task.Run(() =>
            {
                try
                {
                    Send(to, subject, body, isBodyHtml, attachments);
                }
                catch (Exception ex)
                {
                    // Exceptions stop here, so nothing reaches the UI or the program log.
                    Trace.WriteLine("邮件发送失败：" + ex.Message);
                }
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Waits for any send that holds the lock before the client is released.
            lock (_lock)
            {
                _smtp.Dispose();
            }
        }
    }
}
