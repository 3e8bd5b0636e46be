/*
 * Runs the startup screen around the backend. Once the backend is initialized, Start polls the
 * server time every second. On the first failed poll it disables BackendSignUp and shows the
 * network error popup. The other public methods are UI handlers: an update popup with an optional
 * or a forced layout, a nickname popup prefilled with the social platform user name, the server
 * lock screen, and quitting.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using BackEnd;

namespace PelreLin
{
    public class InitBackentScene : MonoBehaviour
    {
        [SerializeField]
        InputField InputFieldNickName;

        [SerializeField]
        GameObject signPopUp;

        [SerializeField]
        GameObject POPUP_update, BTN_updateNo, BTN_updateOk, BTN_updateOk2;

        [SerializeField]
        GameObject NetworError;

        public GameObject GOJ_loading, GOJ_sever_lock;

        /// <summary>
        /// Yields one frame per pass until the backend is initialized, then checks once a second;
        /// the loop only ends after a failed check.
        /// </summary>
        IEnumerator Start()
        {
            while (true)
            {
                if (Backend.IsInitialized)
                {
                    var BRO = Backend.Utils.GetServerTime();
                    if (!BRO.IsSuccess())
                    {
                        POPNetworkError();
                        break;
                    }
                    yield return YieldInstructionCache.WaitForSeconds(1f);
                }
                else
                {
                    yield return null;
                }
            }

        }
        /// <summary>
        /// 네트워크 에러 팝업
        /// </summary>
        public void POPNetworkError()
        {
            // Disabling the BackendSignUp component stops its Unity updates while the error popup
            // is shown.
            BackendSignUp.instance.enabled = false;
            NetworError.SetActive(true);
        }

        public void BTNInputfield()
        {
            Debug.Log("BTNInputfield");
        }

        /// <summary>
        /// 업데이트 팝업
        /// </summary>
        /// <param name="type"></param>
        public void UpdateStore(int type)
        {
            POPUP_update.SetActive(true);
            
            // Type 1 shows No and Ok, so the update can be skipped; type 2 shows only the second
            // Ok, so it can't. Any other value shows the popup with the buttons left as they were.
            if (type == 1)
            {
                BTN_updateNo.SetActive(true);
                BTN_updateOk.SetActive(true);
                BTN_updateOk2.SetActive(false);
            }
            else if (type == 2)
            {
                BTN_updateNo.SetActive(false);
                BTN_updateOk.SetActive(false);
                BTN_updateOk2.SetActive(true);
            }
        }

        /// <summary>
        /// 업데이트 팝업창 NO
        /// </summary>
        public void NoUpdateLoginGo()
        {
            // Skipping the update goes on to login through BackendSignUp.
            BackendSignUp.instance.LoginReady();
        }

        ///<summary>
        /// 업데이트 팝업창 YES
        ///</summary>
        public void GoStore()
        {
            // Opens the store page, then quits the app.
            Application.OpenURL($"https://play.google.com/store/apps/details?id=com.mobs.smconline");
            Application.Quit();
        }

        public void NickCreatePopUp()
        {
            // This placeholder text is also the fallback nickname used by CreateAccount.
            InputFieldNickName.placeholder.GetComponent<Text>().text = Social.localUser.userName;
            signPopUp.SetActive(true);
        }

        public void CreateAccount(InputField idInputField)
        {
            // Removes only space characters, so "ab c" becomes "abc"; tabs and other whitespace
            // stay.
            var OnlyWord = System.Text.RegularExpressions.Regex.Replace(idInputField.text, @" ", string.Empty);
            
            // If nothing is left, the social name from the placeholder is used; if that is empty
            // too, the popup stays open and no nickname is sent.
            if (string.IsNullOrEmpty(OnlyWord))
            {
                string socialnickname = InputFieldNickName.placeholder.GetComponent<Text>().text;

                if (socialnickname == string.Empty)
                {
                    return;
                }
                else
                {
                    OnlyWord = socialnickname;
                }
            }
            signPopUp.SetActive(false);

            BackendSignUp.instance.CreateNickname(OnlyWord);
        }

        public void ServerLock()
        {
            GOJ_sever_lock.SetActive(true);
        }

        public void BTNApplicationQuit()
        {
            Application.Quit();
        }
    }
}
