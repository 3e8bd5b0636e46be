/*
 * Settings screen that shows the player ID, version, Photon region and ping, and keeps audio,
 * vibration, push and language choices in PlayerPrefs. SettingSetData copies the stored values
 * into the widgets whenever the panel is enabled and after each toggle. Each button handler writes
 * PlayerPrefs first, then has the audio, push or language code apply the new value. Update
 * refreshes the ping text every half second while the panel is active.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelreLin
{

    public class Setting : MonoBehaviour
    {
        [SerializeField]
        UIMain uiMain;

        [SerializeField]
        Text textUserId;
        [SerializeField]
        Text textVersion;

        [SerializeField]
        Text textServer;
        [SerializeField]
        Text textServerPing;
        [SerializeField]
        Slider SLD_music_sound;
        [SerializeField]
        Slider SLD_effect_sound;

        [SerializeField]
        Image IMG_vibration;
        [SerializeField]
        Image IMG_push;

        [SerializeField]
        Image[] IMGSelectLanguage;

        /// <summary>
        /// CLR_alpha0 marks an option as off or unselected; CLR_alpha1 marks it as on or selected.
        /// </summary>
        [SerializeField]
        Color CLR_alpha0;
        [SerializeField]
        Color CLR_alpha1;

        /// <summary>
        /// Starting at 0 makes the first Update refresh the ping at once.
        /// </summary>
        float nextPingTime = 0f;
        private void OnEnable()
        {
            SettingSetData();
        }
        // 셋팅하기
        public void SettingSetData()
        {
            textUserId.text = string.Format("ID : {0}", PlayerPrefs.GetString("TM_playerName"));
            textVersion.text = string.Format("Ver : {0}", Application.version);

            textServer.text = string.Format("Server : {0}", PhotonNetwork.CloudRegion.ToString());
            textServerPing.text = string.Format("Ping : {0}ms", PhotonNetwork.GetPing());

            if (BackendSignUp.instance.BackendIsDevelop())
            {
                Debug.Log("--BTNMusicSound-" + SLD_music_sound.value);
                Debug.Log("--BTNEffectSound-" + SLD_effect_sound.value);
            }

            // GetFloat returns 0 for a missing key, so sliders start at 0 when nothing has been
            // saved.
            SLD_music_sound.value = PlayerPrefs.GetFloat("musicSound");
            SLD_effect_sound.value = PlayerPrefs.GetFloat("effectSound");

            // Only a stored 1 counts as on; a missing key reads 0 and shows off.
            IMG_vibration.color = (PlayerPrefs.GetInt("vibration") == 1) ? CLR_alpha1 : CLR_alpha0;
            IMG_push.color = (PlayerPrefs.GetInt("push") == 1) ? CLR_alpha1 : CLR_alpha0;

            // Reapplies the stored language, which also reruns UIMain.SelectGameMode every time
            // the panel refreshes.
            BTNSettingLanguage(BackendSignUp.instance.GetLanguageNumber());
        }

        private void Update()
        {
            if (nextPingTime < Time.time)
            {
                textServerPing.text = string.Format("Ping : {0}ms", PhotonNetwork.GetPing());
                // A refresh at Time.time 3.2 schedules the next one for 3.7.
                nextPingTime = Time.time + 0.5f;
            }
        }

        public void BTNRateApp()
        {
            string url = string.Empty;
            url = "http://play.google.com/store/apps/details?id=" + Application.identifier;
            // The check returns early only when the identifier ends in "XXXXXX"; otherwise the
            // store page opens.
            if (string.IsNullOrEmpty(url) || url.EndsWith("XXXXXX"))
            {
                if (BackendSignUp.instance.BackendIsDevelop()) Debug.LogWarning("UIMain: You didn't replace your app links!");
                return;
            }
            Application.OpenURL(url);
        }

        public void BTNPush()
        {
            // Flips the stored flag (1 becomes 0, anything else becomes 1) before PushSetting
            // runs, then redraws the toggle.
            PlayerPrefs.SetInt("push", (PlayerPrefs.GetInt("push") == 1) ? 0 : 1);
            BackendSignUp.instance.PushSetting();
            SettingSetData();
        }
        public void BTNVibration()
        {
            PlayerPrefs.SetInt("vibration", (PlayerPrefs.GetInt("vibration") == 1) ? 0 : 1);
            SettingSetData();
        }

        public void BTNMusicSound()
        {
            // The slider value is saved first so that AudioManager and UIMain apply the new
            // volume.
            PlayerPrefs.SetFloat("musicSound", SLD_music_sound.value);           
            if (BackendSignUp.instance.BackendIsDevelop())Debug.Log(PlayerPrefs.GetFloat("musicSound"));

            AudioManager.GetInstance().SettingMusicVolume();
            uiMain.HomeMusicAudioVolume();
        }

        public void BTNEffectSound()
        {
            PlayerPrefs.SetFloat("effectSound", SLD_effect_sound.value);
            if (BackendSignUp.instance.BackendIsDevelop()) Debug.Log(PlayerPrefs.GetFloat("effectSound"));

            AudioManager.GetInstance().SettingEffectVolume();
            uiMain.HomeEffectAudioVolume();
        }

        public void BTNFacebook()
        {
            Application.OpenURL("https://www.facebook.com/ExampleStudio/");
        }


        /// <summary>
        /// Passes l_idx to the backend, rebinds the text table and clears every highlight. An index
        /// outside the image array is clamped to 0 for the highlight only, so 7 with three images
        /// lights image 0; the backend still receives 7. The array needs at least one image.
        /// </summary>
        public void BTNSettingLanguage(int l_idx)
        {
            BackendSignUp.instance.SetChangeLanguage(l_idx);
            // 텍스트 테이블 함수 설정
            TextTableCsv.lngFuntion();
            for (int i = 0; i < IMGSelectLanguage.Length; i++)
            {
                IMGSelectLanguage[i].color = CLR_alpha0;
            }
            if (l_idx >= IMGSelectLanguage.Length || l_idx < 0)
            {
                l_idx = 0;
            }
            IMGSelectLanguage[l_idx].color = CLR_alpha1;
            FindObjectOfType<UIMain>().SelectGameMode();
        }
    }
}
