/*
 * Holds AI nicknames loaded from a CSV as idx/nickname rows and serves them by random pick,
 * position or exact match. Load must run first; it replaces any earlier rows and then sets the
 * loaded flag, and every getter reads the same list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PelreLin
{
    public class TextTableAiNickName : Singleton<TextTableAiNickName>
    {
        bool isLoaded = false;
        List<Row> rowList = new List<Row>();

        public bool IsLoaded()
        {
            return isLoaded;
        }

        public List<Row> GetRowList()
        {
            return rowList;
        }

        /// <summary>
        /// Row 0 of the parsed grid is skipped as the header, and each later row needs at least two
        /// columns.
        /// </summary>
        public void Load(TextAsset csv)
        {
            rowList.Clear();

            string[][] grid = CsvParser2.Parse(csv.text);
            for (int i = 1; i < grid.Length; i++)
            {
                Row row = new Row();
                row.idx = grid[i][0];
                row.nickname = grid[i][1];
                rowList.Add(row);
            }

            isLoaded = true;
        }

        /// <summary>
        /// Random.Range with int bounds excludes the upper bound, so with 5 rows the index is 0 to
        /// 4.
        /// </summary>
        public string GetAINickName()
        {
            return rowList[Random.Range(0, rowList.Count)].nickname;
        }

        public int NumRows()
        {
            return rowList.Count;
        }

        /// <summary>
        /// Returns null for indexes at or past the end.
        /// </summary>
        public Row GetAt(int i)
        {
            if (rowList.Count <= i)
                return null;

            return rowList[i];
        }

        public Row Find_idx(string find)
        {
            return rowList.Find(x => x.idx == find);
        }

        public List<Row> FindAll_idx(string find)
        {
            return rowList.FindAll(x => x.idx == find);
        }

        public Row Find_nickname(string find)
        {
            return rowList.Find(x => x.nickname == find);
        }

        public List<Row> FindAll_nickname(string find)
        {
            return rowList.FindAll(x => x.nickname == find);
        }

        public class Row
        {
            public string idx;
            public string nickname;
        }
    }
}
