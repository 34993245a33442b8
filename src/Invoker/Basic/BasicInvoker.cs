/*
 * Holds the service type, method name and parameter for one call, and gives helpers for it:
 * mapping enums to and from their Description text, cutting a DataTable into pages, making random
 * digit codes, and saving base64 images to disk. Saving an image runs through several helpers in
 * order. The one-argument Base64StrToImage decodes the data. CreateDir makes sure the PhotoData
 * folder exists. CreateMoreDir picks a numbered subfolder. GetPath turns the relative path into a
 * physical one before the file is written. The Logger is resolved from the IoC container once,
 * when the object is built.
 */
using Carpa.Dependency;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using System.Data;

namespace TelriDor.MiniAppService.Invoker.Basic
{
    public class BasicInvoker
    {
        public ILogger Logger { get; set; }

        protected Type ServiceType { get; set; }

        protected string MethodName { get; set; }

        protected object Param { get; set; }

        /// <summary>
        /// A field initializer runs before the constructor body, so GetLog already sees the
        /// container instance when the constructor calls it.
        /// </summary>
        protected IIocManager Manger = IocManager.Instance;
        public const int DefPageSize = 50;//一页展示数量
        public const string DefSplit = "я";//默认用于分割的字符串

        public BasicInvoker(Type serviceType, string methodName, object param)
        {
            Logger = GetLog();
            ServiceType = serviceType;
            MethodName = methodName;
            Param = param;
        }

        /// <summary>
        /// Falls back to NullLogger when no ILogger is registered, so the Logger.Error call in
        /// Base64StrToImage never needs a null check.
        /// </summary>
        private ILogger GetLog()
        {
            if (Manger.IsRegistered<ILogger>())
            {
                return Manger.Resolve<ILogger>();
            }
            else
            {
                return new NullLogger();
            }

        }

        public string GetDescriptionByEnum(global::System.Enum enumValue)
        {
            // Looks up the enum field named by ToString() and returns its Description. A member
            // without the attribute returns its own name.
            string str = enumValue.ToString();
            object[] customAttributes = enumValue.GetType().GetField(str).GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (customAttributes.Length == 0)
            {
                return str;
            }
            return ((DescriptionAttribute)customAttributes[0]).Description;
        }

        /// <summary>
        /// Returns the first public field of T whose first DescriptionAttribute equals the text
        /// exactly, using ordinal and case-sensitive comparison. Fields without the attribute, such
        /// as an enum's instance value field, are skipped. If nothing matches, an ArgumentException
        /// is thrown.
        /// </summary>
        public T GetEnumByDescription<T>(string description)
        {
            foreach (global::System.Reflection.FieldInfo field in typeof(T).GetFields())
            {
                object[] attrs = field.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attrs.Length == 0)
                {
                    continue;
                }
                if ((attrs[0] as DescriptionAttribute).Description == description)
                {
                    // Enum members are static fields, so GetValue takes null as the instance.
                    return (T)field.GetValue(null);
                }
            }
            throw new ArgumentException(string.Format("{0} 未能找到对应的枚举.", description), "Description");
        }

        /// <summary>
        /// 取分页数据
        /// </summary>
        /// <param name="dt">原始table</param>
        /// <param name="beginSize">从第几条开始取值</param>
        /// <param name="pageSize">总数量  </param>
        /// <returns></returns>
        private DataTable GetPageTables(DataTable dt, int beginSize, int pageSize)
        {

            // Clone copies the columns but no rows, so an empty page still has the source schema.
            DataTable dtPage = dt.Clone();
            // Any start index at or past the row count gives an empty page. Example: 120 rows and
            // beginSize 100 with pageSize 50 gives end 150, clamped to 120, so 20 rows come back.
            if (dt.Rows.Count <= beginSize)
            {
                return dtPage;
            }

            // A negative start is clamped to zero only after the row-count check.
            if (beginSize < 0)
            {
                beginSize = 0;
            }
            int end = beginSize + pageSize;
            end = end > dt.Rows.Count ? dt.Rows.Count : end;
            for (int i = beginSize; i < end; i++)
            {
                dtPage.ImportRow(dt.Rows[i]);
            }
            return dtPage;
        }

        /// <summary>
        /// This is a static, writable value, so changing it changes the page size for every
        /// instance.
        /// </summary>
        public static int NewPageSize = 50;


        /// <summary>
        /// 取当前页数据
        /// </summary>
        /// <param name="dt">原始table</param>
        /// <param name="page">页数</param>
        /// <returns></returns>
        public DataTable GetPageTable(DataTable dt, int page)
        {
            // Pages count from zero: page 0 gives rows 0 to 49 and page 1 gives rows 50 to 99 at
            // the default size.
            return GetPageTables(dt, page * NewPageSize, NewPageSize);
        }
        /// <summary>
        /// 生成随机码
        /// 帮助写入_UserWorked时的ID
        /// </summary>
        public static string GenerateRandomCode(int length)
        {
            // Builds a string of exactly length decimal digits. A length of zero or less gives an
            // empty string.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < length; i++)
            {
                // Each digit comes from a new Random seeded with the hash of a fresh Guid.
                Random random = new Random(Guid.NewGuid().GetHashCode());
                sb.Append(random.Next(0, 10));
            }
            return sb.ToString();
        }


        #region 转化base64 为图片
        /// <summary>
        /// 转化base64 为图片 
        /// 失败时返回null
        /// </summary>
        /// <param name="base64Str">要转化的base64</param>
        public global::System.Drawing.Bitmap Base64StrToImage(string base64Str)
        {
            global::System.Drawing.Bitmap ret = null;
            try
            {
                // Text that is not valid base64 throws here. The catch logs it and returns null.
                var bmpdata = Convert.FromBase64String(base64Str);
                var ms = new global::System.IO.MemoryStream(bmpdata);
                global::System.Drawing.Bitmap bmp = new global::System.Drawing.Bitmap(ms);
                if (ms != null) ms.Close();
                ret = bmp;
            }
            catch (Exception ex)
            {
                Logger.Error("wlt方法：Base64StrToImage ,错误内容:" + ex.ToString());
            }
            return ret;
        }

        /// <summary>
        /// 转化base64 为图片  
        /// </summary>
        /// <param name="base64Str">要转化的base64</param>
        /// <param name="FileName">要保存的文件名</param>
        /// <param name="savePath">保存的文件路径</param>
        public bool Base64StrToImage(string base64Str, string FileName, ref string savePath)
        {
            // Returns false when decoding fails or the file would land outside the chosen folder.
            // Exceptions raised while saving are rethrown to the caller.
            bool result = true;
            string ParentPath = "PhotoData";
            try
            {
                var bmpdata = Base64StrToImage(base64Str);
                if (bmpdata != null)
                {
                    string ImgPovPath = ParentPath;
                    CreateDir(ImgPovPath);
                    int ret = CreateMoreDir(ImgPovPath);
                    string dirPath = ImgPovPath + "\\" + ret;
                    // savePath is assigned before the folder check, so the caller's variable
                    // changes even when the method then returns false.
                    savePath = dirPath + "\\" + FileName;
                    // The trailing backslash stops a folder such as PhotoData\3 from matching a
                    // file under PhotoData\30. A FileName that resolves elsewhere, for example
                    // through "..", fails the StartsWith test.
                    string fullDir = global::System.IO.Path.GetFullPath(GetPath(dirPath)).TrimEnd('\\') + "\\";
                    string fullFile = global::System.IO.Path.GetFullPath(GetPath(savePath));
                    if (!fullFile.StartsWith(fullDir, StringComparison.OrdinalIgnoreCase))
                    {
                        bmpdata.Dispose();
                        return false;
                    }
                    // Takes the text after the last dot, in lower case. If there is no dot,
                    // LastIndexOf gives -1 and the whole path is taken, which falls through to
                    // Jpeg.
                    var fileExt = savePath.Substring(savePath.LastIndexOf('.') + 1, savePath.Length - savePath.LastIndexOf('.') - 1).ToLower();
                    var imgFormat = fileExt == "png" ? global::System.Drawing.Imaging.ImageFormat.Png
                        : fileExt == "jpg" || fileExt == "jpeg" ? global::System.Drawing.Imaging.ImageFormat.Jpeg
                        : fileExt == "bmp" ? global::System.Drawing.Imaging.ImageFormat.Bmp
                        : fileExt == "gif" ? global::System.Drawing.Imaging.ImageFormat.Gif
                        : global::System.Drawing.Imaging.ImageFormat.Jpeg;

                    // The decoded bitmap is copied and the copy is saved in the format chosen from
                    // the extension. Both bitmaps are then disposed.
                    global::System.Drawing.Bitmap m = new global::System.Drawing.Bitmap(bmpdata);
                    m.Save(fullFile, imgFormat);
                    m.Dispose();
                    bmpdata.Dispose();
                }
                else result = false;

            }
            catch (Exception)
            {
                throw;
            }
            return result;

        }
        #endregion 转化base64 为图片

        /// <summary>
        /// 获取虚拟路径的实际路径
        /// </summary>
        /// <param name="virtualPath"></param>
        /// <returns></returns>
        public string GetPath(string virtualPath)
        {
            // Outside a web request, the path is joined to the application base directory with
            // slashes turned into backslashes. Inside a request, Server.MapPath resolves it.
            if (global::System.Web.HttpContext.Current == null)
                return global::System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, virtualPath.Replace("/", "\\"));
            return global::System.Web.HttpContext.Current.Server.MapPath(virtualPath);
        }


        /// <summary>
        /// 创建文件夹夹
        /// </summary>
        /// <param name="dir">虚拟路径</param>
        /// <param name="isPhyPath">是否物理路径</param>
        public void CreateDir(string dir, bool isPhyPath = false)
        {
            // An empty path returns without doing anything.
            if (dir.Length == 0) return;
            dir = isPhyPath ? dir : GetPath(dir);
            if (!global::System.IO.Directory.Exists(dir))
            {
                global::System.IO.Directory.CreateDirectory(dir);
            }

        }

        #region  创建多级目录（Length每有3000个，会创建一个新的目录）
        /// <summary>
        /// 创建多级目录,每满3000个文件,创建新的目录 ,防止存太多的文件，读取文件效率问题
        /// </summary>
        /// <param name="dir">路径（虚拟）</param>
        /// <param name="isPhyPath">是否物理路径</param>
        /// <returns>当前要使用的子目录序号</returns>
        public int CreateMoreDir(string dir, bool isPhyPath = false)
        {
            // Picks the subfolder index to write into. It assumes the subfolders are named 0, 1, 2
            // and so on up to count-1.
            int dbcount = 0;
            dir = isPhyPath ? dir : GetPath(dir);
            global::System.IO.DirectoryInfo dirInfo = new global::System.IO.DirectoryInfo(dir);
            global::System.IO.DirectoryInfo[] Dirs = dirInfo.GetDirectories();
            SortAsFolderName(ref Dirs);
            int count = Dirs.Length;//目录下的文件夹

            // With no subfolders yet, folder "0" is created and index 0 is returned.
            if (count == 0) //如果目录未创建子目录,就关建最小文件夹
            {
                global::System.IO.Directory.CreateDirectory(dir + "\\" + dbcount);
            }
            else
            {

                // Directory.CreateDirectory on an existing folder just returns its info. Example:
                // with folders 0, 1 and 2, folder "2" is checked. If it holds 3000 or more
                // entries, "3" is created and 3 is returned; otherwise 2 is returned.
                global::System.IO.DirectoryInfo newdirInfo = global::System.IO.Directory.CreateDirectory(dir + "\\" + (count - 1));
                // GetFileSystemInfos counts both files and subfolders toward the 3000 limit.
                if (newdirInfo.GetFileSystemInfos().Length >= 3000) //如果文件夹超过3000个，创建新的文件夹
                {
                    global::System.IO.Directory.CreateDirectory(dir + "\\" + count);
                    dbcount = count;
                }
                else
                {
                    dbcount = count - 1;
                }

            }

            return dbcount;
        }

        /// <summary>
        /// 按目录名称排序
        /// </summary>
        /// <param name="dirs"></param>
        private void SortAsFolderName(ref global::System.IO.DirectoryInfo[] dirs)
        {
            // Orders the folders by Name using string.CompareTo.
            Array.Sort<global::System.IO.DirectoryInfo>(dirs, (x, y) => x.Name.CompareTo(y.Name));
        }
        #endregion
    }
}
