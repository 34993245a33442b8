/*
 * Writes a list of objects to an .xlsx workbook, with one header row and one row per item. An
 * ExpandoObject item supplies its values in key order. Any other item supplies its public property
 * values through reflection. Cells are filled by position, so headers and values must line up by
 * hand. The file is saved under the application base directory in a folder for the extension and
 * the month, and the method returns the path relative to that directory.
 */
namespace TelriDor.MiniAppService.Common
{
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.IO;
    using System.Reflection;

    using NPOI.HPSF;
    using NPOI.HSSF.UserModel;
    using NPOI.POIFS.FileSystem;
    using NPOI.SS.UserModel;
    using NPOI.SS.Util;
    using NPOI.XSSF.UserModel;

    public class NpoiHelper
    {
        /// <summary>
        /// 导出excel
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="headerList">传入表头</param>
        /// <param name="dataList">数据</param>
        /// <param name="fileName">文件名</param>
        /// <returns>相对路径</returns>
        public static string ExportExcel<T>(List<string> headerList, List<T> dataList, string fileName)
        {
            XSSFWorkbook xssfworkbook = new XSSFWorkbook();
            //创建sheet
            ISheet sheet1 = xssfworkbook.CreateSheet("sheet1");
            //创建表头
            IRow row = sheet1.CreateRow(0);
            int hearcellIndex = 0;
            foreach (var item in headerList)
            {
                // The width unit is 1/256 of a character, so 5 * 1024 = 5120 makes each header
                // column 20 characters wide.
                sheet1.SetColumnWidth(hearcellIndex, (int)(5 * 1024));
                row.CreateCell(hearcellIndex).SetCellValue(item);
                hearcellIndex++;
            }

            for (int i = 0; i < dataList.Count; i++)
            {
                T t = dataList[i];
                // Data rows start at index 1, directly under the header row at index 0.
                var row1 = sheet1.CreateRow(i + 1);
                int cellIndex = 0;
                if (t.GetType() == typeof(ExpandoObject))
                {
                    foreach (KeyValuePair<string, object> item in t as IDictionary<string, object>)
                    {
                        ICell cell = row1.CreateCell(cellIndex);
                        var cellValue = item.Value;
                        if (cellValue != null)
                        {
                            // Null values leave the cell blank but still use up a column index, so
                            // the columns that follow keep their positions.
                            cell.SetCellValue(cellValue == null ? "" : cellValue.ToString());
                        }

                        cellIndex++;
                    }
                }
                else
                {
                    foreach (var item in t.GetType().GetProperties())
                    {
                        ICell cell = row1.CreateCell(cellIndex);
                        var cellValue = (t.GetType().GetProperty(item.Name).GetValue(t));
                        // Null values and List<string> values are skipped and leave the cell
                        // blank, but cellIndex still advances so later columns do not shift.
                        if (cellValue != null && cellValue.GetType() != typeof(List<string>))
                        {
                            cell.SetCellValue(cellValue == null ? "" : cellValue.ToString());
                        }
                        cellIndex++;
                    }
                }
            }
            //创建文件
            string extension = Path.GetExtension(fileName).ToLower().Replace(".", "");//文件类型
            // Only the folder name comes from the extension; the workbook is always written in
            // XSSF (.xlsx) format. For example, "a.xlsx" goes to \MinAppUserData\Download\xlsx\
            // followed by the current yyyyMM.
            string actualPath = "\\MinAppUserData\\Download\\" + extension + "\\" + DateTime.Now.ToString("yyyyMM");
            var basePath = AppDomain.CurrentDomain.BaseDirectory;
            // basePath is absolute, so Path.Combine returns basePath itself, and the target folder
            // is the base directory with actualPath appended.
            string basepath = System.IO.Path.Combine(basePath, "..", basePath) + actualPath;
            if (!System.IO.Directory.Exists(basepath))
            {
                System.IO.Directory.CreateDirectory(basepath);
            }
            // FileMode.Create overwrites any existing file with the same name in the same month
            // folder.
            using (var fileStream = new FileStream(System.IO.Path.Combine(basepath, fileName), FileMode.Create, FileAccess.Write))
            {
                xssfworkbook.Write(fileStream);
            };

            // 返回文件路径
            return System.IO.Path.Combine(actualPath, fileName);
        }
    }
}
