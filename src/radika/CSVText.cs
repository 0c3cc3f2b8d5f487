using System;
using System.Collections.Generic;
using System.Text;

namespace radika
{
    /// <summary>
    /// 1行のCSVテキストと文字列配列の変換(RFC 4180の引用符の規則)
    /// </summary>
    public static class CSVText
    {
        /// <summary>
        /// 配列を1行のCSVにする。カンマ、引用符、改行を含む項目は引用符で囲み、中の引用符は2つ重ねる。
        /// quoteがtrueならすべての項目を引用符で囲む。nullの項目は空の項目になる。
        /// 例: {"a", "b,c", "d\"e"} は a,"b,c","d""e" になる
        /// </summary>
        public static string ArrayToCSVText(string[] items, bool quote)
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < items.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(',');
                }
                string item = items[i] ?? "";
                if (quote || item.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
                {
                    sb.Append('"');
                    sb.Append(item.Replace("\"", "\"\""));
                    sb.Append('"');
                }
                else
                {
                    sb.Append(item);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 1行のCSVを配列に戻す。引用符で囲まれた項目の中のカンマ・改行はそのまま、""は"になる。
        /// RemoveEmptyEntriesなら空の項目を除く。例: a,"b,c","d""e" は {"a", "b,c", "d\"e"} になる
        /// </summary>
        public static string[] CSVToArray(string text, StringSplitOptions options)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
            List<string> items = new List<string>();
            StringBuilder item = new StringBuilder();
            bool quoted = false;
            int i = 0;
            while (true)
            {
                if (i >= text.Length)
                {
                    items.Add(item.ToString());
                    break;
                }
                char c = text[i];
                if (quoted)
                {
                    if (c == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            item.Append('"');
                            i += 2;
                            continue;
                        }
                        quoted = false;
                    }
                    else
                    {
                        item.Append(c);
                    }
                    i++;
                    continue;
                }
                if (c == ',')
                {
                    items.Add(item.ToString());
                    item.Length = 0;
                }
                else if (c == '"' && item.ToString().Trim().Length == 0)
                {
                    // 項目の先頭の引用符(前の空白は捨てる)
                    item.Length = 0;
                    quoted = true;
                }
                else
                {
                    item.Append(c);
                }
                i++;
            }
            if (options == StringSplitOptions.RemoveEmptyEntries)
            {
                items.RemoveAll(x => x.Length == 0);
            }
            return items.ToArray();
        }
    }
}
