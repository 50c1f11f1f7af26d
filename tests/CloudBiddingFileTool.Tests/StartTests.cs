/*
 * Checks the start-up steps one at a time against the program's static state. MakeResources
 * decrypts the six built-in strings in place, and the non-public ResetAppVersion is reached by
 * reflection. CMailConfig parsing, CConfig persistence and CLog writing while gTask is null are
 * each checked on their own. Tests that change gPublic fields save them first and restore them in
 * finally, because every test in the assembly shares those fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CloudBiddingFileTool;
using CloudBiddingFileTool.Class;
using Xunit;

namespace CloudBiddingFileTool.Tests
{
    /// <summary>
    /// The start path (Program.Main): the built-in settings decrypted by gPublic.MakeResources, the version
    /// code of ResetAppVersion, the mail setting, the .ini configuration and the log before the login window.
    /// </summary>
    public class StartTests
    {
        /// <summary>The six resource strings in the order Program.Main hands them to gPublic.MakeResources.</summary>
        internal static List<string> ResourceStrings() => new List<string>
        {
            Properties.Resources.FileKey,
            Properties.Resources.HttpRequestRSAPublicKey,
            Properties.Resources.HttpServerUri,
            Properties.Resources.HttpServerTYCUri,
            Properties.Resources.MailConfig,
            Properties.Resources.HttpServerJGHFPUri
        };

        [Fact]
        public void MakeResources_DecryptsTheSixSettingsInPlace()
        {
            var list = ResourceStrings();
            // The list is changed in place, so the assertions read the decrypted values back from
            // the same list.
            Assert.True(gPublic.MakeResources(list));
            Assert.Equal(32, list[0].Length);
            Assert.NotEmpty(Convert.FromBase64String(list[1]));
            // The decrypted server roots; ServerFixture later points gPublic at its own host
            // instead.
            Assert.Equal("http://127.0.0.1:18080", list[2]);
            Assert.Equal("http://127.0.0.1:18080/tyc", list[3]);
            Assert.Equal("127.0.0.1", new CMailConfig(list[4]).SmtpHost);
            Assert.Equal("http://127.0.0.1:18080/fp", list[5]);
        }

        [Fact]
        public void MakeResources_FailsOnAValueThatDoesNotDecrypt()
        {
            var list = ResourceStrings();
            // Replaces the fourth entry with one that does not decrypt.
            list[3] = Convert.ToBase64String(new byte[32]);
            Assert.False(gPublic.MakeResources(list));
            // The entry before the failing one is still decrypted and the failing one becomes
            // empty, so a false result can leave the list partly converted.
            Assert.Equal("http://127.0.0.1:18080", list[2]);
            Assert.Equal(string.Empty, list[3]);
        }

        /// <summary>
        /// Sets gAppVersion first, since ResetAppVersion is static and takes no arguments; it reads
        /// the version from gPublic and writes app_version_code.
        /// </summary>
        static void ResetAppVersion(string version)
        {
            gPublic.gAppVersion = version;
            typeof(gPublic).Assembly.GetType("CloudBiddingFileTool.Program")
                .GetMethod("ResetAppVersion", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, null);
        }

        [Fact]
        public void ResetAppVersion_WeighsTheFirstThreeParts()
        {
            int old = gPublic.app_version_code;
            string oldVersion = gPublic.gAppVersion;
            try
            {
                ResetAppVersion("2.3.4.5");
                Assert.Equal(234, gPublic.app_version_code);
            }
            finally
            {
                gPublic.app_version_code = old;
                gPublic.gAppVersion = oldVersion;
            }
        }

        [Fact]
        public void ResetAppVersion_KeepsCodeAndVersionWhenShortOrNotNumeric()
        {
            int old = gPublic.app_version_code;
            string oldVersion = gPublic.gAppVersion;
            try
            {
                // A known code, so finding it unchanged after the bad inputs shows the method left
                // it alone.
                gPublic.app_version_code = 100;
                // Two parts are too few: the code stays 100 and gAppVersion keeps the short
                // string.
                ResetAppVersion("1.2");
                Assert.Equal(100, gPublic.app_version_code);
                Assert.Equal("1.2", gPublic.gAppVersion);
                // A part that is not a number also leaves the code as it was.
                ResetAppVersion("1.x.3");
                Assert.Equal(100, gPublic.app_version_code);
            }
            finally
            {
                gPublic.app_version_code = old;
                gPublic.gAppVersion = oldVersion;
            }
        }

        [Fact]
        public void MailConfig_ReadsSixSlashSeparatedFields()
        {
            // Six fields in order: host, port, SSL flag, sender address, password and recipient.
            var mail = new CMailConfig("smtp.example/465/true/from@example/secret/to@example");
            Assert.Equal("smtp.example", mail.SmtpHost);
            Assert.Equal(465, mail.SmtpPort);
            Assert.True(mail.SmtpEnabledSSL);
            Assert.Equal("from@example", mail.FromAddress);
            Assert.Equal("secret", mail.FromPassword);
            Assert.Equal("to@example", mail.ToAddress);
        }

        [Fact]
        public void MailConfig_OtherFieldCountsKeepDefaultsAndABadPortThrows()
        {
            // With five fields the host stays null and the port 0; a blank string leaves ToAddress
            // null. A port that is not a number throws FormatException rather than falling back to
            // a default.
            var mail = new CMailConfig("smtp.example/465/true/from@example/to@example");
            Assert.Null(mail.SmtpHost);
            Assert.Equal(0, mail.SmtpPort);
            Assert.Null(new CMailConfig("  ").ToAddress);
            Assert.Throws<FormatException>(() => new CMailConfig("smtp.example/port/true/a/b/c"));
        }

        [Fact]
        public void Config_KeepsAValueAcrossAReopen()
        {
            // A random ID, so a value left by an earlier run cannot satisfy the assertions.
            var agent = new CAgent { ID = Guid.NewGuid().ToString("N"), Name = "代理机构" };
            using (var config = new CConfig(null))
            {
                config.SetAgent(agent);
            }
            // A second instance, made after the first is disposed, shows the agent was stored and
            // read back, not held in memory.
            using (var config = new CConfig(null))
            {
                var read = config.GetAgent();
                Assert.Equal(agent.ID, read.ID);
                Assert.Equal(agent.Name, read.Name);
            }
        }

        [Fact]
        public void Log_AnErrorBeforeTheLoginWindowDoesNotThrow()
        {
            var task = gPublic.gTask;
            // With no task set, as before the login window, writing an error must not throw; the
            // test passes when WriteLog returns.
            gPublic.gTask = null;
            try
            {
                using (var log = new CLog())
                {
                    log.WriteLog(ELogType.Error, "start error", "StartTests");
                }
            }
            finally
            {
                gPublic.gTask = task;
            }
        }
    }
}
