using SqlSugar;

namespace CloudBiddingFileTool.Class
{
    public class DbHelper
    {
        /// <summary>
        /// 全局唯一DB实例（简单有效）
        /// </summary>
        public static SqlSugarClient DB;

        /// <summary>
        /// The static constructor runs once, before the first access to DB, so every caller shares
        /// one client created lazily on first use.
        /// </summary>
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
            string conn = "<connection string>";

            return new SqlSugarClient(new ConnectionConfig
            {
                IsAutoCloseConnection = true,
                DbType = DbType.Sqlite,
                ConnectionString = conn,
                LanguageType = LanguageType.Default
            },
            db =>
            {
                // The hook is left empty so SQL logging can be added here without touching
                // callers.
                db.Aop.OnLogExecuting = (sql, para) =>
                {

                };
            });
        }
    }


}
