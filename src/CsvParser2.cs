/*
 * Splits CSV text into rows of cells in one pass. It tracks whether the cursor is inside quotes
 * and whether the current row has any content yet. Commas end cells and line breaks end rows only
 * outside quotes. Blank lines produce no row, and rows may differ in length.
 */
using System.Collections.Generic;
using System.Text;

namespace PelreLin
{
    /// <summary>
    /// CSV 텍스트를 행과 칸으로 나눈다. 따옴표 칸 안의 쉼표, 줄바꿈, "" 를 지원한다.
    /// </summary>
    public static class CsvParser2
    {
        public static string[][] Parse(string text)
        {
            List<string[]> rows = new List<string[]>();
            List<string> row = new List<string>();
            StringBuilder cell = new StringBuilder();
            bool quoted = false;
            bool rowStarted = false;

            // A leading byte order mark is skipped.
            for (int i = (text.Length > 0 && text[0] == '\uFEFF') ? 1 : 0; i < text.Length; i++)
            {
                char c = text[i];
                // Inside quotes every character is kept, commas and line breaks included. A
                // doubled quote gives one quote, so "a""b" reads as a"b, and a single quote closes
                // the quoted part.
                if (quoted)
                {
                    if (c != '"')
                        cell.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                        cell.Append(text[++i]);
                    else
                        quoted = false;
                    continue;
                }

                switch (c)
                {
                    // A quote outside quotes opens a quoted part anywhere in a cell, and the text
                    // around it joins: a"b,c"d is one cell, ab,cd.
                    case '"':
                        quoted = true;
                        rowStarted = true;
                        break;
                    // A trailing comma gives an empty last cell: a, yields a and an empty string.
                    case ',':
                        row.Add(cell.ToString());
                        cell.Length = 0;
                        rowStarted = true;
                        break;
                    case '\r':
                    case '\n':
                        // CR LF counts as a single break.
                        if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                            i++;
                        // 빈 줄은 건너뛴다
                        if (!rowStarted)
                            break;
                        row.Add(cell.ToString());
                        cell.Length = 0;
                        rows.Add(row.ToArray());
                        row.Clear();
                        rowStarted = false;
                        break;
                    default:
                        cell.Append(c);
                        rowStarted = true;
                        break;
                }
            }

            // 마지막 줄에 줄바꿈이 없을 때
            if (rowStarted)
            {
                // Text that does not end in a line break still gets its last row; empty text gives
                // no rows.
                row.Add(cell.ToString());
                rows.Add(row.ToArray());
            }

            return rows.ToArray();
        }
    }
}
