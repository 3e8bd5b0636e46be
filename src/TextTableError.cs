/*
 * Holds localized error strings loaded from a CSV, one row per idx with a column per language, and
 * returns the string for the player's current language. Load clears and refills the shared row
 * list, then sets the loaded flag; Find_IdxRegion picks a column from BackendSignUp's language
 * number and reads it from the first row whose idx matches. The other Find and FindAll methods run
 * exact, case-sensitive string matches over one column each.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PelreLin
{
    public class TextTableError : Singleton<TextTableError>
    {
        /// <summary>
        /// Becomes true at the end of the first Load and stays true afterward.
        /// </summary>
        bool isLoaded = false;
        List<Row> rowList = new List<Row>();

        /// <summary>
        /// Maps language numbers 0 to 9 to the ten language columns in CSV order; any other number,
        /// such as -1 or 10, falls back to English. Example: number 2 reads the Japanese field,
        /// which Load took from column 3.
        /// </summary>
        public string Find_IdxRegion(string find)
        {
            switch (BackendSignUp.instance.GetLanguageNumber())
            {
                case 0:
                    return Find_idx(find).Korean;
                case 1:
                    return Find_idx(find).English;
                case 2:
                    return Find_idx(find).Japanese;
                case 3:
                    return Find_idx(find).ChineseSimplified;
                case 4:
                    return Find_idx(find).ChineseTraditional;
                case 5:
                    return Find_idx(find).Vietnam;
                case 6:
                    return Find_idx(find).Brazil;
                case 7:
                    return Find_idx(find).France;
                case 8:
                    return Find_idx(find).Philippines;
                case 9:
                    return Find_idx(find).Russia;

                default:
                    return Find_idx(find).English;
            }
        }

        public bool IsLoaded()
        {
            return isLoaded;
        }

        /// <summary>
        /// Returns the live list, so changes made by callers show up in every later lookup.
        /// </summary>
        public List<Row> GetRowList()
        {
            return rowList;
        }

        /// <summary>
        /// Grid row 0 is skipped as the header; every later row must have at least eleven columns,
        /// idx followed by the ten languages in the same order as the switch in Find_IdxRegion.
        /// </summary>
        public void Load(TextAsset csv)
        {
            // Clearing first makes a second Load replace the table rather than append duplicates.
            rowList.Clear();

            string[][] grid = CsvParser2.Parse(csv.text);
            for (int i = 1; i < grid.Length; i++)
            {
                Row row = new Row();
                row.idx = grid[i][0];
                row.Korean = grid[i][1];
                row.English = grid[i][2];
                row.Japanese = grid[i][3];
                row.ChineseSimplified = grid[i][4];
                row.ChineseTraditional = grid[i][5];
                row.Vietnam = grid[i][6];
                row.Brazil = grid[i][7];
                row.France = grid[i][8];
                row.Philippines = grid[i][9];
                row.Russia = grid[i][10];

                rowList.Add(row);
            }

            isLoaded = true;
        }

        public int NumRows()
        {
            return rowList.Count;
        }

        /// <summary>
        /// Indexes at or past the end return null instead of throwing.
        /// </summary>
        public Row GetAt(int i)
        {
            if (rowList.Count <= i)
                return null;

            return rowList[i];
        }

        /// <summary>
        /// List.Find returns the first matching row or null; rows with the same idx after it are
        /// reached only through FindAll_idx.
        /// </summary>
        public Row Find_idx(string find)
        {
            return rowList.Find(x => x.idx == find);
        }

        /// <summary>
        /// Returns a new list, empty when nothing matches.
        /// </summary>
        public List<Row> FindAll_idx(string find)
        {
            return rowList.FindAll(x => x.idx == find);
        }

        /// <summary>
        /// The per-language lookups below search in reverse, from a translated string to its row,
        /// comparing exactly, so spacing and case must match the CSV text.
        /// </summary>
        public Row Find_Korean(string find)
        {
            return rowList.Find(x => x.Korean == find);
        }

        public List<Row> FindAll_Korean(string find)
        {
            return rowList.FindAll(x => x.Korean == find);
        }

        public Row Find_English(string find)
        {
            return rowList.Find(x => x.English == find);
        }

        public List<Row> FindAll_English(string find)
        {
            return rowList.FindAll(x => x.English == find);
        }

        public Row Find_Japanese(string find)
        {
            return rowList.Find(x => x.Japanese == find);
        }

        public List<Row> FindAll_Japanese(string find)
        {
            return rowList.FindAll(x => x.Japanese == find);
        }

        public Row Find_ChineseSimplified(string find)
        {
            return rowList.Find(x => x.ChineseSimplified == find);
        }

        public List<Row> FindAll_ChineseSimplified(string find)
        {
            return rowList.FindAll(x => x.ChineseSimplified == find);
        }

        public Row Find_ChineseTraditional(string find)
        {
            return rowList.Find(x => x.ChineseTraditional == find);
        }

        public List<Row> FindAll_ChineseTraditional(string find)
        {
            return rowList.FindAll(x => x.ChineseTraditional == find);
        }

        public Row Find_Vietnam(string find)
        {
            return rowList.Find(x => x.Vietnam == find);
        }

        public List<Row> FindAll_Vietnam(string find)
        {
            return rowList.FindAll(x => x.Vietnam == find);
        }

        public Row Find_Brazil(string find)
        {
            return rowList.Find(x => x.Brazil == find);
        }

        public List<Row> FindAll_Brazil(string find)
        {
            return rowList.FindAll(x => x.Brazil == find);
        }

        public Row Find_France(string find)
        {
            return rowList.Find(x => x.France == find);
        }

        public List<Row> FindAll_France(string find)
        {
            return rowList.FindAll(x => x.France == find);
        }

        public Row Find_Philippines(string find)
        {
            return rowList.Find(x => x.Philippines == find);
        }

        public List<Row> FindAll_Philippines(string find)
        {
            return rowList.FindAll(x => x.Philippines == find);
        }

        public Row Find_Russia(string find)
        {
            return rowList.Find(x => x.Russia == find);
        }

        public List<Row> FindAll_Russia(string find)
        {
            return rowList.FindAll(x => x.Russia == find);
        }

        /// <summary>
        /// One CSV line; every field holds the raw cell text as parsed.
        /// </summary>
        public class Row
        {
            public string idx;
            public string Korean;
            public string English;
            public string Japanese;
            public string ChineseSimplified;
            public string ChineseTraditional;
            public string Vietnam;
            public string Brazil;
            public string France;
            public string Philippines;
            public string Russia;
        }
    }
}
