/*
 * Reads one worksheet of an .xls or .xlsx file into a DataTable whose columns are all strings. It
 * takes the column names from a chosen header row and the data from every row below it. Each cell
 * holds the text Excel would display, and formulas are evaluated first.
 */
using System;
using System.Data;
using System.IO;
using NPOI.SS.UserModel;

namespace CloudBiddingFileTool.Class
{
    /// <summary>
    /// Excel 读取（NPOI，支持 .xls 与 .xlsx）
    /// </summary>
    internal static class ExcelHelper
    {
        /// <summary>
        /// 读取工作表为 DataTable：第 headerRow 行（与 Excel 行号一致，从 1 开始）为列名，其上各行忽略，其下各行为数据；
        /// 单元格按 Excel 显示的文本读取。
        /// </summary>
        /// <param name="fileName">Excel 文件</param>
        /// <param name="sheetName">工作表名称</param>
        /// <param name="headerRow">列名所在行号</param>
        public static DataTable ToDataTable(string fileName, string sheetName, int headerRow)
        {
            // FileShare.ReadWrite lets the file be read while another program still has it open
            // for writing.
            using var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using IWorkbook workbook = WorkbookFactory.Create(stream);
            // A missing sheet is an error, not an empty table.
            ISheet sheet = workbook.GetSheet(sheetName) ?? throw new Exception($"文件中没有工作表{sheetName}");
            var formatter = new DataFormatter();
            var evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();
            Func<ICell, string> text = cell => cell == null ? string.Empty : formatter.FormatCellValue(cell, evaluator);

            var table = new DataTable(sheetName);
            // headerRow is 1-based, so headerRow 3 reads row index 2.
            IRow header = sheet.GetRow(headerRow - 1);
            // A missing header row gives a table with no columns and no rows.
            if (header == null)
                return table;
            // LastCellNum is one past the last cell index, so the columns are 0..LastCellNum−1.
            // Cells to the right of the header's last cell are never read.
            int columnCount = header.LastCellNum;
            for (int c = 0; c < columnCount; c++)
            {
                string name = text(header.GetCell(c)).Trim();
                // Blank or repeated names get the 1-based column number: a blank third header
                // becomes "Column3", and a second "Name" in column 4 becomes "NameColumn4".
                if (name.Length == 0 || table.Columns.Contains(name))
                    name = $"{name}Column{c + 1}";
                table.Columns.Add(name, typeof(string));
            }
            // Index headerRow is the Excel row just after the header, and LastRowNum is inclusive.
            for (int r = headerRow; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                DataRow dataRow = table.NewRow();
                for (int c = 0; c < columnCount; c++)
                    dataRow[c] = row == null ? string.Empty : text(row.GetCell(c));
                table.Rows.Add(dataRow);
            }
            return table;
        }
    }
}
