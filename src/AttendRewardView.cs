/*
 * Fills a reward popup for a day index and adds a preview of the player's equipped character
 * dancing. SetData reads the icon and amount from the attendance table, then calls Character. On
 * its first call, Character creates one instance of each prefab in
 * NetworkManagerCustom.playerCharStatus under myMainCharParent and keeps them for later calls.
 * Each call hides every instance and shows only the one matching the stored character data.
 */
using LitJson;
using System.Collections.Generic;
using PelreLin;
using UnityEngine;
using UnityEngine.UI;

namespace PelreLin
{
    public class AttendRewardView : MonoBehaviour
    {
        [SerializeField] Image IMG_icon;
        [SerializeField] Text TXT_value;

        [SerializeField] Transform myMainCharParent;
        List<CharacterStatus> myMainCharacter = new List<CharacterStatus>();

        public void SetData(int attendCnt)
        {
            AttendanceReward[] attendance = GameInfoTable.GetInstance().Get_AttendanceReward();

            // attendCnt must be a valid index into the table; AttendRewardMng clamps it before
            // calling.
            string rewardKey = attendance[attendCnt].rKey;
            int rewardVal = attendance[attendCnt].rVal;

            IMG_icon.sprite = attendance[attendCnt].sprite;
            IMG_icon.SetNativeSize();
            // With the "##,##" pattern, 1500 prints as "x1,500", while 0 prints as just "x"
            // because the # placeholders output nothing for zero.
            TXT_value.text = string.Format("x{0:##,##}", rewardVal);
            Debug.LogFormat("rewardKey {0}, rewardVal {1}", rewardKey, rewardVal);

            Character();
        }


        #region Character
        void Character()//플레이어 캐릭터 악세사리 
        {
            // List order follows playerCharStatus, so the index from GetLoadCharIdx selects the
            // matching instance.
            if (myMainCharacter.Count == 0)
            {
                for (int i = 0; i < NetworkManagerCustom.GetInstance().playerCharStatus.Length; i++)
                {
                    var instantChar = Instantiate(NetworkManagerCustom.GetInstance().playerCharStatus[i], Vector3.zero, Quaternion.identity);
                    myMainCharacter.Add(instantChar.GetComponent<CharacterStatus>());
                    // Setting parent keeps the world transform, so the local position and rotation
                    // are reset afterwards to place the model at the parent's origin.
                    instantChar.transform.parent = myMainCharParent;
                    instantChar.transform.localPosition = Vector3.zero;
                    instantChar.transform.localEulerAngles = Vector3.zero;
                    instantChar.transform.localScale = Vector3.one * 450f;
                }
            }
            // Hides all instances first so that only one is visible after this call.
            for (int i = 0; i < myMainCharacter.Count; i++)
            {
                myMainCharacter[i].gameObject.SetActive(false);
            }

            JSONObject character = GameInfoDataBase.GetInstance().GetData_UseCharacter();
            // Without stored character data, every instance stays hidden.
            if (character != null)
            {

                // Each value is stored as a string under "S"; int.Parse throws if one is missing
                // its digits.
                int _IdxCharacter = int.Parse(character["_IdxCharacter"]["S"].str);
                int _IdxAccessorieHead = int.Parse(character["_IdxAccessorieHead"]["S"].str);
                int _IdxAccessorieBody = int.Parse(character["_IdxAccessorieBody"]["S"].str);
                int _IdxAccessorieWeaponR = int.Parse(character["_IdxAccessorieWeaponR"]["S"].str);
                int _IdxDance = int.Parse(character["_IdxDance"]["S"].str);
                int _IdxFace = int.Parse(character["_IdxFace"]["S"].str);

                // The order is character, head, body, right weapon, dance, face, which is the
                // layout CharacterStatus.SetData receives.
                short[] runningInfo = { (short)_IdxCharacter, (short)_IdxAccessorieHead, (short)_IdxAccessorieBody, (short)_IdxAccessorieWeaponR, (short)_IdxDance, (short)_IdxFace };

                int loadCharIdx = GameInfoTable.GetInstance().GetLoadCharIdx(_IdxCharacter.ToString());
                myMainCharacter[loadCharIdx].gameObject.SetActive(true);
                myMainCharacter[loadCharIdx].SetData(runningInfo, true);
                // The dance index picks the animator flag, for example 3 gives "bDance_3".
                myMainCharacter[loadCharIdx].animator.SetBool(string.Format("bDance_{0}", _IdxDance), true);
                myMainCharacter[loadCharIdx].animator.SetFloat("dance_spd", 1);
            }
        }
        #endregion
    }
}
