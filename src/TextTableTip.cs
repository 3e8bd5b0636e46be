/*
 * Turns CSV text into rows that each hold an index key and four language strings, and looks up
 * rows by any of those columns. Load clears and refills the shared row list and sets the loaded
 * flag, so lookups see nothing until it runs. Find_IdxRegion chooses which language column to
 * return using the language number from BackendSignUp.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace PelreLin
{
	/// <summary>
	/// 텍스트 테이블
	/// </summary>
	public class TextTableTip : Singleton<TextTableTip>
	{
		public class Row
		{
			public System.String idx;
			public System.String Korean;
			public System.String English;
			public System.String Japanese;
			public System.String Chinese;
		}

		/// <summary>
		/// Set only by Load and never reset here.
		/// </summary>
		private bool isLoaded = false;
		private List<Row> rowList = new List<Row> ();


		public bool IsLoaded() { 
			return isLoaded; }

		public List<Row> GetRowList() {
			return rowList;
		}

		//=======================================================
		// csv파일
		//=======================================================
		public void Load(TextAsset csv)
		{
			// Clearing first makes a repeat Load replace the rows instead of appending to them.
			rowList.Clear ();
			string[][] grid = CsvParser2.Parse (csv.text);
			// Starting at 1 skips the first CSV row as a header; each later row needs at least
			// five cells, in the order idx, Korean, English, Japanese, Chinese.
			for(int i=1; i<grid.Length; i++)
			{
				Row row = new Row ();
				Int32 column = 0;
				row.idx = grid[i][column++];
				row.Korean = grid[i][column++];
				row.English = grid[i][column++];
				row.Japanese = grid[i][column++];
				row.Chinese = grid[i][column++];

				rowList.Add (row);
			}
			isLoaded = true;
		}

		public int NumRows()
		{
			return rowList.Count;
		}

		public Row GetAt(int i)
		{
			// An index at or past the end gives null, so with 3 rows GetAt(3) returns null.
			if (rowList.Count <= i)
				return null;
			return rowList[i];
		}

		public string Find_IdxRegion(String find)
		{
			// 0 to 3 select Korean, English, Japanese or Chinese; any other number falls back to
			// English.
			switch (BackendSignUp.instance.GetLanguageNumber()) {
			case 0:
				return Find_idx (find).Korean;
			case 1:
				return Find_idx (find).English;
			case 2:
				return Find_idx (find).Japanese;
			case 3:
				return Find_idx (find).Chinese;
			default:
				return Find_idx (find).English;
			}
		}

		public Row Find_idx(String find)
		{
			// Gives the first row with a matching idx, or null if none; FindAll_idx returns every
			// duplicate.
			return rowList.Find(x => (x.idx == find));
		}
		public List<Row> FindAll_idx(String find)
		{
			return rowList.FindAll(x => (x.idx == find));
		}

		public Row Find_Korean(String find)
		{
			return rowList.Find(x => (x.Korean == find));
		}
		public List<Row> FindAll_Korean(String find)
		{
			return rowList.FindAll(x => (x.Korean == find));
		}

		public Row Find_English(String find)
		{
			return rowList.Find(x => (x.English == find));
		}
		public List<Row> FindAll_English(String find)
		{
			return rowList.FindAll(x => (x.English == find));
		}

		public Row Find_Japanese(String find)
		{
			return rowList.Find(x => (x.Japanese == find));
		}
		public List<Row> FindAll_Japanese(String find)
		{
			return rowList.FindAll(x => (x.Japanese == find));
		}

		public Row Find_Chinese(String find)
		{
			return rowList.Find(x => (x.Chinese == find));
		}
		public List<Row> FindAll_Chinese(String find)
		{
			return rowList.FindAll(x => (x.Chinese == find));
		}
	}
}
