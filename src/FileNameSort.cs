using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace OfficePlugIns
{
    /// <summary>
    /// 文件读取排序类
    /// </summary>
    public class FileNameSort : IComparer
    {
        /// <summary>
        /// 参考：https://learn.microsoft.com/en-us/windows/win32/api/shlwapi/nf-shlwapi-strcmplogicalw
        /// </summary>
        /// <param name="param1"></param>
        /// <param name="param2"></param>
        /// <returns>
        /// -1: param1 is less than param2.
        /// 0: param1 is equal to param2.
        /// 1: param1 is greater than param2.
        /// </returns>
        [DllImport("Shlwapi.dll", CharSet = CharSet.Unicode)]
        static extern int StrCmpLogicalW(string param1, string param2);
        public int Compare(object name1, object name2)
        {
            // Null sorts before any non-null name, and two nulls compare equal, so the result
            // stays consistent for Array.Sort.
            if (null == name1 && null == name2)
            {
                return 0;
            }
            if (name1 == null)
            {
                return -1;
            }
            if (name2 == null)
            {
                return 1;
            }

            // Compares the strings with embedded digits taken as numbers, so "2.jpg" sorts before
            // "10.jpg" and photos keep their numbered order.
            return StrCmpLogicalW(name1.ToString(), name2.ToString());
        }
    }
}
