/*
 * Holds the main localized UI strings loaded from a CSV, one row per idx with ten language
 * columns, and is what SetText reads through Find_IdxRegion. Load parses the text, skips the
 * header row and refills the shared list before marking the table loaded; lookups then run linear
 * searches over that list. Find_IdxRegion turns BackendSignUp's language number into a column,
 * while the other Find and FindAll pairs match one column by exact string equality.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PelreLin
{
    public class TextTableMain : Singleton<TextTableMain>
    {
        /// <summary>
        /// Stays false until the first Load finishes, then stays true across later reloads.
        /// </summary>
        bool isLoaded = false;
        List<Row> rowList = new List<Row>();

        /// <summary>
        /// Finds the first row whose idx equals find, then returns the column for the current
        /// language: 0 Korean through 9 Russia, anything else English. Example: SetText with
        /// textIdx 12 and language 1 asks for "12" and gets that row's English cell, read from CSV
        /// column 2.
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
        /// Hands out the list itself, not a copy; edits by callers change what every lookup sees.
        /// </summary>
        public List<Row> GetRowList()
        {
            return rowList;
        }

        public void Load(TextAsset csv)
        {
            rowList.Clear();

            // Cells are read by fixed position, so the CSV column order must match the Row fields
            // and each data row needs eleven cells.
            string[][] grid = CsvParser2.Parse(csv.text);
            // Starting at 1 skips the header line of the grid.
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

            // Set after the loop, so a Load that throws partway does not raise it.
            isLoaded = true;
        }

        public int NumRows()
        {
            return rowList.Count;
        }

        /// <summary>
        /// Positions at or past Count give null rather than an exception.
        /// </summary>
        public Row GetAt(int i)
        {
            if (rowList.Count <= i)
                return null;

            return rowList[i];
        }

        /// <summary>
        /// Linear search that returns the first row with an equal idx, or null when none matches.
        /// </summary>
        public Row Find_idx(string find)
        {
            return rowList.Find(x => x.idx == find);
        }

        /// <summary>
        /// Collects every row with an equal idx into a new list, which is empty when nothing
        /// matches.
        /// </summary>
        public List<Row> FindAll_idx(string find)
        {
            return rowList.FindAll(x => x.idx == find);
        }

        /// <summary>
        /// The language pairs below search the other way, from exact translated text to its row;
        /// Find stops at the first hit and FindAll returns all of them.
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
        /// One parsed CSV line; idx stays a string, so keys compare as text, and "012" does not
        /// match "12".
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
