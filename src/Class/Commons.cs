/*
 * Shared static helpers for invoice and contract data. An in-memory cache maps an MD5 key, built
 * from five invoice fields, to a check result, and a lock lets Get and Set run from several
 * threads. ValidateData runs private field checks over each contract-invoice row, collects
 * messages per row and writes normalized dates and amounts back onto the row. The rest are
 * standalone utilities: a SqlSugar column probe, list paging, JSON string escaping, dotted version
 * comparison, number-ordered name lists and mapping duplicate-upload errors to one message.
 */
using CloudBiddingFileTool.Class.HttpEntitys;
using My;
using My.General;
using My.Protocol;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CloudBiddingFileTool.Class
{
    public class Commons
    {
        /// <summary>
        /// Lives for the whole process and is never pruned here; every access locks on the
        /// dictionary itself.
        /// </summary>
        static readonly Dictionary<string, object> __s_fp_check_result_dic = new Dictionary<string, object>();
        /// <summary>
        /// 查询缓存
        /// </summary>
        /// <param name="faPCShMD5"></param>
        /// <returns>
        /// 返回 null 表示缓存未找到
        /// </returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static object GetFPCheckResult(string faPCShMD5)
        {
            // A null key returns null without locking. A cached null cannot occur, because Set
            // refuses null results, so null always means a miss.
            if (faPCShMD5 != null)
                lock (__s_fp_check_result_dic)
                    if (__s_fp_check_result_dic.TryGetValue(faPCShMD5, out var fp_check_result))
                        return fp_check_result;
            return null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetFPCheckResult(string faPCShMD5, object result)
        {
            // Null keys or null results are ignored; an existing key is overwritten.
            if (faPCShMD5 != null && result != null)
                lock (__s_fp_check_result_dic)
                    __s_fp_check_result_dic[faPCShMD5] = result;
        }

        /// <summary>
        /// 生成faPCSh的MD5字符串
        /// </summary>
        /// <param name="faPCSh"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string MakeFaPCShMD5(FaPCSh faPCSh)
        {
            if (faPCSh == null)
                return string.Empty;

            // The fields are joined with no separator in this order, and the HeTFaPXX overload
            // joins its five fields in the same positions. Both overloads give equal keys when the
            // five values print the same.
            string faPCShStr = $"{faPCSh.fpdm}{faPCSh.fphm}{faPCSh.je}{faPCSh.kprq}{faPCSh.jym}";

            return CCalc.ByteToAsciiString(CPublic.Hash(CPublic.EHashMethod.MD5, faPCShStr), false);
        }

        /// <summary>
        /// 生成faPCSh的MD5字符串
        /// </summary>
        /// <param name="faPCSh"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string MakeFaPCShMD5(HeTFaPXX faPCSh)
        {
            if (faPCSh == null)
                return string.Empty;

            string faPCShStr = $"{faPCSh.FaPDM}{faPCSh.FaPHM}{faPCSh.FaPJE}{faPCSh.KaiPRQ}{faPCSh.XiaoYM}";

            return CCalc.ByteToAsciiString(CPublic.Hash(CPublic.EHashMethod.MD5, faPCShStr), false);
        }

        /// <summary>
        /// 检查列是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool CheckColumnExists(SqlSugarClient db, string tableName, string columnName)
        {
            // && skips the column query when the table is missing; ToLower on both sides makes the
            // column name match ignore case.
            return db.DbMaintenance.IsAnyTable(tableName, true)
              && db.DbMaintenance.GetColumnInfosByTableName(tableName, false).Select(x => new
              {
                  字段名 = x.DbColumnName
              }).Where(x => x.字段名.ToLower() == columnName.ToLower()).Any();
        }

        /// <summary>
        /// 分页获取
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sourceList">数据集合</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页显示的条数</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<T> GetPage<T>(List<T> sourceList, int pageIndex, int pageSize)
        {
            // Pages start at 1: a pageIndex below 1 becomes 1 and a pageSize below 1 becomes 10.
            // Example: with 25 items, page 3 of size 10 gives startIndex 20 and takes Math.Min(10,
            // 5) = 5 items, while page 4 starts at 30 and returns an empty list. GetRange returns
            // a new list holding the same elements.
            if (sourceList == null)
            {
                throw new ArgumentNullException("集合不能为null");
            }

            // 验证参数有效性
            if (pageIndex < 1)
                pageIndex = 1;
            if (pageSize < 1)
                pageSize = 10; // 设置一个默认的页面大小

            // 计算开始索引
            int startIndex = (pageIndex - 1) * pageSize;
            // 页码超过最后一页时返回空页
            if (startIndex >= sourceList.Count)
                return new List<T>();

            // 获取需要返回的记录数（处理最后一页可能不满一页的情况）
            int recordsToTake = Math.Min(pageSize, sourceList.Count - startIndex);

            // 返回指定范围的记录
            return sourceList.GetRange(startIndex, recordsToTake);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string String2Json(String s)
        {

            // Escapes s for use inside a JSON string literal without adding surrounding quotes; s
            // must not be null.
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < s.Length; i++)
            {
                char c = s.ToCharArray()[i];
                switch (c)
                {
                    case '\"':
                        sb.Append("\\\""); break;//"
                    case '\\':
                        sb.Append("\\\\"); break;//\
                    // '/' is escaped as well, which JSON allows but does not require.
                    case '/':
                        sb.Append("\\/"); break;
                    case '\b':
                        sb.Append("\\b"); break;//退格 
                    case '\f':
                        sb.Append("\\f"); break;//换页
                    case '\n':
                        sb.Append("\\n"); break;//换行
                    case '\r':
                        sb.Append("\\r"); break;//回车 
                    case '\t':
                        sb.Append("\\t"); break;//横向跳表
                    default:
                        {
                            // 过滤掉控制字符
                            if ((c >= 0) && (c <= 0x1F) || (c == 0x7F))
                            {
                                break;
                            }

                            sb.Append(c); break;
                        }
                }
            }
            return sb.ToString();
        }

        // 校验发票和合同数据
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<string> ValidateData(List<HeTFaPXX> heTList)
        {
            // Returns one line per failing row, written as XuH号数据: followed by that row's messages
            // joined with commas; an empty list means every row passed. heTList must not be null.
            List<string> resultList = new List<string>();
            foreach (var entity in heTList)
            {
                // 存储当前实体的错误信息
                List<string> errorMessages = new List<string>();

                // 合同信息校验
                CheckField(entity.HetName, "HetName", errorMessages,200);
                CheckField(entity.GongYSh, "GongYSh", errorMessages, 200);
					 CheckField(entity.JiaF, "JiaF", errorMessages, 200);
					 CheckField(entity.YiF, "YiF", errorMessages, 200);
                // HetQdrq, FaPJE and KaiPRQ are assigned back, so validating also normalizes the
                // rows in place.
                entity.HetQdrq = CheckDate(entity.HetQdrq, "HetQdrq", errorMessages);

                // 发票信息校验
                // 数电票可以为空
                CheckFaP(entity.FaPDM, "FaPDM", errorMessages,50);
                CheckFaP(entity.FaPHM, "FaPHM", errorMessages, 50);
                entity.FaPJE = CheckFaPJE(entity.FaPJE, errorMessages);
                entity.KaiPRQ = CheckDate(entity.KaiPRQ, "KaiPRQ", errorMessages);
                CheckXiaoYM(entity.XiaoYM, errorMessages);
                // Runs after both dates have been checked and uses the values assigned back above.
                CheckDateHetFap(entity.HetQdrq, entity.KaiPRQ, errorMessages);

                // 如果有错误，添加到总错误列表，包含 XuH 信息
                if (errorMessages.Any())
                {
                    resultList.Add($"{entity.XuH}号数据: " + string.Join(", ", errorMessages));
                }
            }

            return resultList;
        }

        private static void CheckField(string value, string fieldName, List<string> errorMessages,int maxLength)
        {
            // Null or empty gives only the empty message; a maxLength of 0 or less turns the
            // length check off.
            if (string.IsNullOrEmpty(value))
            {
                errorMessages.Add($"{fieldName}不能为空");
                return;
            }
            if (maxLength>0) {
                if (value.Length > maxLength)
                {
                    errorMessages.Add($"{fieldName}长度不能超过{maxLength}个字符");
                }
            };
           
        }

        private static void CheckFaP(string value, string fieldName, List<string> errorMessages, int maxLength)
        {
            // Only FaPDM may be empty; FaPHM gets an error when empty. Any other field name with a
            // null value would reach value.All and throw, so only these two names are passed in.
            if (fieldName == "FaPDM" && string.IsNullOrEmpty(value))
                return;// 可以为空
            if (fieldName == "FaPHM")
            {
                if (string.IsNullOrEmpty(value))
                {
                    errorMessages.Add($"{fieldName}不能为空");
                    return;
                }
            }
            // The digit and length errors are independent, so one value can add both. char.IsDigit
            // accepts any Unicode decimal digit, not just 0-9.
            if (!value.All(char.IsDigit))
            {
                errorMessages.Add($"{fieldName}必须为数字");
            }
            if (value.Length > maxLength)
            {
                errorMessages.Add($"{fieldName}长度不能超过{maxLength}个字符");
            }
        }

        private static void CheckXiaoYM(string value, List<string> errorMessages)
        {
            // Empty is allowed; otherwise the value must be exactly 6 characters long, whatever
            // the characters are.
            if (string.IsNullOrEmpty(value))
                return;
            if (value.Length != 6)
            {
                errorMessages.Add($"XiaoYM长度必须为6");
            }

        }

        private static string CheckFaPJE(string value, List<string> errorMessages)
        {
            try
            {
                if (string.IsNullOrEmpty(value))
                    return value;
                else
                {
                    // Counts the characters after the first dot. Up to two decimals are padded
                    // with F2, so 12.5 becomes 12.50 and 12 becomes 12.00; 12.345 has three
                    // decimals and comes back unchanged, not rounded.
                    int decimalPlacesFaPJE = value.Contains(".") ? value.Split('.')[1].Length : 0;// 获取发票金额的小数长度
                    double fPje = double.Parse(value);
                    if (decimalPlacesFaPJE <= 2)
                        value = fPje.ToString("F2"); // .00
                }
                return value;
            }
            catch
            {
                // Reached when double.Parse fails, for example on 1.2.3 or abc; the original
                // string is kept.
                errorMessages.Add($"发票金额格式错误");
                return value;
            }
        }
        /// <summary>
        /// 格式化发票金额
        /// </summary>
        /// <param name="amount">四舍五入后的发票金额</param>
        /// <returns></returns>
        public static string FormatInvoiceAmount(string amount)
        {
            // Uses the same padding rule as CheckFaPJE but records no errors; an amount that does
            // not parse comes back unchanged.
            if (double.TryParse(amount, out var jinE))
            {
                int decimalPlacesFaPJE = amount.Contains(".") ? amount.Split('.')[1].Length : 0;// 获取发票金额的小数长度
                if (decimalPlacesFaPJE <= 2)
                    return jinE.ToString("F2"); // .00
            }
            return amount;
        }

        /// <summary>
        /// Null passes with no error and is left as it is. A length other than 8 is reported and
        /// returned unchanged. An 8-character value that is not a real yyyyMMdd date, such as
        /// 20231340, gets the second message.
        /// </summary>
        private static string CheckDate(string value, string fieldName, List<string> errorMessages)
        {
            // 20230104 
            if (value!=null&&value.Length != 8)
            {
                errorMessages.Add($"{fieldName}长度必须为8");
                return value;
            }
            else if(value != null && value.Length == 8)
            {
                try
                {
                    value=DateTime.ParseExact(value, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture).ToString("yyyyMMdd");
                }
                catch
                {
                    errorMessages.Add($"{fieldName}必须为数字");
                    return value;
                }
            }
            return value;
        }

        private static void CheckDateHetFap(string HetQdrq, string KaiPRQ, List<string> errorMessages)
        {
            // If either date is null or does not parse, the exception is swallowed and this check
            // adds nothing; the earlier date checks report such values. Equal dates pass.
            try
            {
                DateTime dateHetQdrq = DateTime.ParseExact(HetQdrq, "yyyyMMdd", null);
                DateTime dateKaiPRQ = DateTime.ParseExact(KaiPRQ, "yyyyMMdd", null);

                // 比较日期：如果 HetQdrq 比 KaiPRQ 晚，则报错
                if (dateHetQdrq > dateKaiPRQ)
                {
                    errorMessages.Add("合同签订日期不能晚于开票日期，合同结束日期为发票开票日期！");
                }
            }
            catch (Exception)
            {
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int CompareVersion(string v1, string v2)
        {
            // Compares segment by segment as integers and pads the shorter version with zeros: 1.2
            // against 1.2.0 gives 0, and 1.10 against 1.9 gives 1 because 10 > 9. A non-numeric
            // segment makes int.Parse throw.
            string[] parts1 = v1.Split('.');
            string[] parts2 = v2.Split('.');
            int length = Math.Max(parts1.Length, parts2.Length);

            for (int i = 0; i < length; i++)
            {
                int part1 = i < parts1.Length ? int.Parse(parts1[i]) : 0;
                int part2 = i < parts2.Length ? int.Parse(parts2[i]) : 0;

                if (part1 != part2)
                {
                    if (part1 > part2)
                        return 1; // "大于"
                    else
                        return -1; // "小于"
                }
            }

            return 0; // "等于"
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string ProcessAndSortNamesByNumber(string names)
        {
            // Trims and removes duplicates, then sorts by the first number in each name; OrderBy
            // is stable, so ties keep the order in which they first appeared. Example: "B2,
            // A10,B2,C" gives C (0), B2, A10.
            if (string.IsNullOrEmpty(names))
                return "";
            //用于存储结果
            List<string> results = names
                                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                    .Select(name => name.Trim()) // 去重并去除空格
                                    .Distinct()
                                    .OrderBy(name => ExtractNumber(name)) // 按名称中的数字排序
                                    .ToList();
            return string.Join(",", results);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static int ExtractNumber(string name)
        {
            // Only the first run of digits counts, so item12v3 sorts as 12. A run too large for
            // int makes int.Parse throw OverflowException.
            var match = System.Text.RegularExpressions.Regex.Match(name, @"\d+"); // 提取名称中的数字
            if (!match.Success) return 0; // 如果没有数字，默认返回 0
            return int.Parse(match.Value); // 转为整数
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string HandleErrorMessage(string err_msg)
        {
            if (string.IsNullOrEmpty(err_msg))
                return err_msg;

            // Any message containing one of these substrings is replaced by a single
            // duplicate-invoice message; null, empty and all other messages pass through
            // unchanged.
            List<string> messages = new List<string> { "exist-Fp", "查验发票表数据已存在！" };

            foreach (var message in messages)
            {
                if (err_msg.Contains(message))
                {
                    return "发票已存在，请勿重复上传！";
                }
            }
            return err_msg;
        }
    }
}
