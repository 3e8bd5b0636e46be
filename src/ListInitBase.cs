using UnityEngine;
using UnityEngine.UI;

namespace PelreLin
{
    /// <summary>
    /// 같은 오브젝트의 LoopVerticalScrollRect를 데이터 개수만큼 다시 채운다.
    /// </summary>
    public abstract class ListInitBase : MonoBehaviour
    {
        // 셀이 보여줄 줄 수 (셀이 건너뛰는 줄은 뺀 값)
        protected abstract int Count();

        public void ListStart()
        {
            LoopVerticalScrollRect scroll = GetComponent<LoopVerticalScrollRect>();
            scroll.totalCount = Mathf.Max(0, Count());
            scroll.RefillCells();
        }

        // 랭킹 셀은 앞의 skip줄(1위~3위 또는 1위)을 따로 보여주므로 그만큼 뺀다. 아직 안 받아왔으면 0.
        protected static int RankCount(string rank_column, int skip)
        {
            JSONObject rows = GameInfoDataBase.GetInstance().GetRankColumn(rank_column);
            return rows == null ? 0 : rows.Count - skip;
        }
    }
}
