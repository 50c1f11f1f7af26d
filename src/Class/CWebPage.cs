/*
 * Manages the local dist folder and its upgrade packages: it finds a verified package beside the
 * program, swaps it in behind a backup, and names downloaded packages so they pass that check. A
 * package is named dist_upgrade_{version}_{check code}.zip, where the check code is
 * MakeDistCheckCode over the version and the zip's MD5, so IsHaveUpgrade can recompute it and
 * compare. RenameUpgradeFilename produces such names, IsHaveUpgrade returns the first valid one it
 * finds, and UpgradeDist then replaces dist from it. The dist path is computed once and cached.
 */
using My;
using My.General;
using Newtonsoft.Json.Linq;
using System;
using System.Dynamic;
using System.IO.Compression;

namespace CloudBiddingFileTool.Class
{
    internal partial class CWebPage
    {
        /// <summary>
        /// Defaults to true; this class only stores and returns it.
        /// </summary>
        private static bool _s_is_can_download_upgrade = true;
        public static bool IsCanDownloadUpgrade { get => _s_is_can_download_upgrade; set => _s_is_can_download_upgrade = value; }

        private static string _s_dist_path = null;

        // 升级包文件名：{前缀}_{版本}_{校验码}{后缀}，按 '_' 拆分为 4 段
        private static readonly string _s_dist_prefix = "dist_upgrade";
        private static readonly string _s_dist_suffix = ".zip";

        // 获取Dist目录
        public static string GetDistPath()
        {
            // Built on the first call and reused after that, so the path is fixed for the rest of
            // the process.
            if (_s_dist_path == null)
                _s_dist_path = $@"{My.General.CPublic.GetAppPath()}{System.IO.Path.DirectorySeparatorChar}dist";

            return _s_dist_path;
        }

        // 是否有新版本的 dist_x.x.x.zip 压缩包（原始升级包）
        public static bool IsHaveUpgrade(out string upgrade_file_name, out int version)
        {
            upgrade_file_name = null;
            version = 0;
            try
            {
                string find_pattern = string.Format("{0}*{1}", _s_dist_prefix, _s_dist_suffix);
                string[] file_names = System.IO.Directory.GetFiles(CPublic.GetAppPath(), find_pattern);
                if (file_names != null && file_names.Length > 0)
                {
                    foreach (string upgrade_name in file_names)
                    {
                        // The prefix itself holds an underscore, so dist_upgrade_3_{code} splits
                        // into dist, upgrade, 3 and the code: the version sits at index 2 and the
                        // code at index 3.
                        string[] name_parts = System.IO.Path.GetFileNameWithoutExtension(upgrade_name).Split('_');
                        if (name_parts.Length == 4)
                            if (int.TryParse(name_parts[2], out int ver))
                            {
                                if (name_parts[3].Length == 32)
                                {
                                    // The code must equal the hash of the version and this file's
                                    // MD5, so a renamed or altered file fails; the loop then tries
                                    // the next match and returns the first that passes.
                                    string file_md5 = CPublic.HashFileMD5String(upgrade_name);
                                    if (name_parts[3] == MakeDistCheckCode(ver, file_md5))
                                    {
                                        upgrade_file_name = upgrade_name;
                                        version = ver;
                                        return true;
                                    }
                                }
                            }
                    }
                }
            }
            catch { }
            // Reached when nothing matches or when an exception above is swallowed; both outs then
            // stay null and 0.
            return false;
        }

        public static bool UpgradeDist(string upgrade_file_name, out string err)
        {
            err = string.Empty;

            if (!System.IO.File.Exists(upgrade_file_name))
            {
                err = $"{upgrade_file_name}不存在";
                return false;
            }

            string app_path = CPublic.GetAppPath();
            string dist_path = GetDistPath();
            string keep_backup = null;

            // backup old ver dist 
            bool old_ver_dist_backup = false;
            try
            {
                if (System.IO.Directory.Exists(dist_path))
                {
                    string backup_name = $@"{app_path}\dist_backup_{DateTime.Now:yyyyMMddHHmmss}.zip";
                    // includeBaseDirectory is true, so the archive holds a dist folder, and
                    // extracting it into app_path during a restore recreates dist.
                    ZipFile.CreateFromDirectory(dist_path, backup_name, CompressionLevel.Fastest, true);
                    keep_backup = backup_name;
                    old_ver_dist_backup = true;

                    // 设置目录为正常属性
                    System.IO.File.SetAttributes(dist_path, System.IO.FileAttributes.Normal);
                    //删除旧目录
                    System.IO.Directory.Delete(dist_path, true);
                }

                // 解压归档到当前目录
                ZipFile.ExtractToDirectory(upgrade_file_name, app_path);
            }
            catch (Exception ex)
            {
                err = ex.Message;
            }
            // Restores only if a backup was made: it deletes whatever partial dist the failed
            // extract left, unpacks the backup and removes it. Errors during restore are ignored
            // and err keeps the first failure. On success the backup zip stays in place.
            if (err.Length > 0 & old_ver_dist_backup)
            {
                // 升级失败恢复
                try
                {
                    if (System.IO.Directory.Exists(dist_path))
                    {
                        // 设置目录为正常属性
                        System.IO.File.SetAttributes(dist_path, System.IO.FileAttributes.Normal);
                        //删除升级目录
                        System.IO.Directory.Delete(dist_path, true);
                    }
                    // 归档到当前目录
                    ZipFile.ExtractToDirectory(keep_backup, app_path);
                    // 删除本次归档
                    System.IO.File.Delete(keep_backup);
                }
                catch { }
            }
            return err.Length == 0;
        }

        public static string RenameUpgradeFilename(string temp_filename, int version, string md5)
        {
            // Pass the MD5 in the form HashFileMD5String gives for this file, or IsHaveUpgrade
            // will reject the renamed package.
            string new_name = $@"{CPublic.GetAppPath()}{_s_dist_prefix}_{version}_{MakeDistCheckCode(version, md5)}{_s_dist_suffix}";
            System.IO.File.Move(temp_filename, new_name);
            return new_name;
        }

        private static string MakeDistCheckCode(int version, string dist_zip_md5)
        {
            // For example, version 3 hashes "3:" followed by the zip's MD5 string.
            return CPublic.HashMD5String($"{version}:{dist_zip_md5}");
        }
    }
}
