/*
 * Provides one shared SqlSugar client for a SQLite database file in the program's Data folder. The
 * static constructor builds it once, on first use of the class, through GetNewDb.
 */
using SqlSugar;

namespace CloudBiddingFileTool.Class
{
    public class DbHelper
    {
        /// <summary>
        /// 全局唯一DB实例（简单有效）
        /// </summary>
        public static SqlSugarClient DB;

        static DbHelper()
        {
            DB = GetNewDb();
        }

        /// <summary>
        /// 构建新的ORM实例
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static SqlSugarClient GetNewDb()
        {
            // 数据库文件在程序的 Data 目录下（与各公司的 Data\<公司>\ 数据同处）
            string folder = $"{My.General.CPublic.GetAppPath()}Data{System.IO.Path.DirectorySeparatorChar}";
            // Creating the folder first lets SQLite create the database file on first run; it does
            // nothing if the folder already exists.
            System.IO.Directory.CreateDirectory(folder);
            string conn = $"Data Source={folder}HeTFaP.db";

            // With IsAutoCloseConnection set, each query opens and closes its own connection, so
            // the shared client holds no open connection between calls.
            return new SqlSugarClient(new ConnectionConfig
            {
                IsAutoCloseConnection = true,
                DbType = DbType.Sqlite,
                ConnectionString = conn,
                LanguageType = LanguageType.Default
            },
            db =>
            {
                db.Aop.OnLogExecuting = (sql, para) =>
                {

                };
            });
        }
    }


}
