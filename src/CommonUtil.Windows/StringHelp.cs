/*
 * Turns each GB2312 double-byte character into the initial letter of its pinyin by finding where
 * its code falls among the ascending start codes. Any other character is copied unchanged.
 */
using System.Text;

namespace CommonUtil
{
    public class StringHelp
    {
        // GB2312一级汉字按拼音排序, 各声母的起始区位码
        private static readonly int[] pinyinStarts = { 45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119, 49062, 49324, 49896, 50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698, 52980, 53689, 54481, 55290 };
        private const string pinyinLetters = "ABCDEFGHJKLMNOPQRSTWXYZ";

        /// <summary>
        /// 汉字的拼音首字母("中国人"得到"ZGR"), 其他字符不变
        /// </summary>
        public static string GetShortPinyin(string str)
        {
            Encoding gb2312 = Encoding.GetEncoding("GB2312");
            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                byte[] bytes = gb2312.GetBytes(c.ToString());
                char letter = c;
                // Characters that encode to one byte, such as ASCII letters and digits, skip the
                // lookup.
                if (bytes.Length == 2)
                {
                    // Builds the code from the two bytes. For example, bytes 176 and 161 give
                    // 176*256+161 = 45217, the first start code, which maps to 'A'.
                    int code = bytes[0] * 256 + bytes[1];
                    for (int i = 0; i < pinyinLetters.Length; i++)
                    {
                        // The table has one entry more than there are letters, so pinyinStarts[i +
                        // 1] stays in range and closes the last letter's span. Codes below the
                        // first start, or at or above the last, keep the original character.
                        if (code >= pinyinStarts[i] && code < pinyinStarts[i + 1])
                        {
                            letter = pinyinLetters[i];
                            break;
                        }
                    }
                }
                sb.Append(letter);
            }
            return sb.ToString();
        }
    }
}
