/*
 * Shows attendance reward progress by marking collected days and highlighting the current day.
 * BUTTON_RewardView shows the loading window and waits a frame. It then refreshes server data
 * through BackendSignUp.GetTable_data and calls CheckAgain, which turns the stored count into a
 * table index for SetData. SetData stores that index in attendCnt, which is then handed to
 * AttendRewardView. SetCheckAttend is used for a day the player has just checked in: it hides the
 * close button and leaves that day unmarked.
 */
using LitJson;
using System.Collections;
using System.Collections.Generic;
using PelreLin;
using UnityEngine;
using UnityEngine.UI;

namespace PelreLin
{
    public class AttendRewardMng : MonoBehaviour
    {
        UIMain uiMain;

        [SerializeField] int attendCnt;
        [SerializeField] bool bFirst;
        [SerializeField] AttendRewardView attendRewardView;

        [SerializeField] GameObject BTN_close;

        [SerializeField] Image[] IMG_rewardIcon;
        [SerializeField] Text[] TXT_rewardName;

        [SerializeField] GameObject[] OBJ_rewardSuccess;
        [SerializeField] GameObject[] OBJ_dayEffect;
        void Awake()
        {
            uiMain = FindObjectOfType<UIMain>();
        }

        /// <summary>
        /// Stored attendCnt "3" becomes day 2 here; negatives clamp to 0, days past the table to its last day.
        /// </summary>
        public void CheckAgain()//보상창 열때마다 체크 일수 체크하고 보여주고 받았던 보상 체크
        {
            // The close button comes back here because SetCheckAttend hides it.
            BTN_close.SetActive(true);
            var attendance = GameInfoTable.GetInstance().Get_AttendanceReward();
            var attend = GameInfoDataBase.GetInstance().GetData_data();
            int nextDay = int.Parse(attend["attendCnt"]["S"].str);
            nextDay -= 1;//다음날 받게 하기위해 보낼때는 1일 앞당기기 때문에 하루전으로 오도록

            if (nextDay < 0)
            {
                SetData(0, false);
            }
            else if (nextDay >= attendance.Length)
            {
                SetData(attendance.Length - 1, false);
            }
            else
            {
                SetData(nextDay, false);
            }
        }

        public void SetCheckAttend(int day)//오늘 출첵했을시 
        {
            BTN_close.SetActive(false);
            SetData(day, true);
        }

        /// <summary>
        /// The loop runs over OBJ_rewardSuccess, so OBJ_dayEffect must be at least as long, and day
        /// is not range-checked. With day 2, toDay true marks days 0 and 1 as collected, toDay
        /// false marks 0, 1 and 2, and in both cases only index 2 gets the effect.
        /// </summary>
        public void SetData(int day, bool toDay)
        {
            attendCnt = day;
            for (int i = 0; i < OBJ_rewardSuccess.Length; i++)
            {
                OBJ_dayEffect[i].SetActive(i == day);
                if (toDay)
                {
                    OBJ_rewardSuccess[i].SetActive(i < day);
                }
                else
                {
                    OBJ_rewardSuccess[i].SetActive(i <= day);
                }
            }
        }

        public void BUTTON_RewardView()
        {
            StartCoroutine(cBUTTON_RewardView());
        }
        IEnumerator cBUTTON_RewardView()
        {
            uiMain.loadingWindow.SetActive(true);
            // Yields one frame after the loading window is enabled, so it can render before the
            // data call runs.
            yield return YieldInstructionCache.WaitForEndOfFrame;
            BackendSignUp.instance.GetTable_data();


            CheckAgain();

            attendRewardView.gameObject.SetActive(true);
            // attendCnt was just set by CheckAgain through SetData, so the view receives the
            // clamped index.
            attendRewardView.SetData(attendCnt);
            uiMain.TapCashView();
            uiMain.loadingWindow.SetActive(false);
        }

    }
}
