using UnityEngine;

namespace PelreLin
{
    /// <summary>
    /// 게임 음악과 효과음. 씬이 바뀌어도 하나만 남는다.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        private static AudioManager instance;

        [SerializeField] AudioSource musicSource;
        [SerializeField] AudioSource effectSource;
        [SerializeField] AudioSource source3D;

        [SerializeField] AudioClip[] gameMusic;      // 1 : 춤출 때 음악
        [SerializeField] AudioClip[] studentDamage;  // 캐릭터(AIdx)별 맞는 소리
        [SerializeField] AudioClip[] studentDead;    // 캐릭터(AIdx)별 쓰러지는 소리

        public static AudioManager GetInstance()
        {
            if (instance == null)
                instance = FindObjectOfType<AudioManager>();
            return instance;
        }

        void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
            DontDestroyOnLoad(gameObject);
            musicSource.loop = true;

            SettingMusicVolume();
            SettingEffectVolume();
        }

        public void SettingMusicVolume()
        {
            musicSource.volume = PlayerPrefs.GetFloat("musicSound");
        }

        public void SettingEffectVolume()
        {
            effectSource.volume = PlayerPrefs.GetFloat("effectSound");
            source3D.volume = effectSource.volume;
        }

        /// <summary>
        /// idx 음악을 틀거나(bPlay) 그 음악이 나오고 있으면 끈다.
        /// </summary>
        public void PlayGameMusic(int idx, bool bPlay)
        {
            AudioClip clip = (idx >= 0 && idx < gameMusic.Length) ? gameMusic[idx] : null;
            if (bPlay)
            {
                if (clip == null) return;
                musicSource.clip = clip;
                musicSource.Play();
            }
            else if (musicSource.clip == clip)
            {
                musicSource.Stop();
            }
        }

        /// <summary>
        /// 학생 캐릭터 소리: type "damage" 또는 "dead"
        /// </summary>
        public void EffectStudent(int aIdx, string type)
        {
            AudioClip[] clips = type == "dead" ? studentDead : studentDamage;
            if (aIdx < 0 || aIdx >= clips.Length || clips[aIdx] == null) return;
            effectSource.PlayOneShot(clips[aIdx]);
        }

        /// <summary>
        /// position 에서 clip 을 한 번 재생. 피치를 ±pitchRange 만큼 흔들어 같은 소리가 반복돼도 덜 단조롭게.
        /// </summary>
        public void Play3D(AudioClip clip, Vector3 position, float pitchRange)
        {
            if (clip == null) return;
            source3D.transform.position = position;
            source3D.pitch = 1f + Random.Range(-pitchRange, pitchRange);
            source3D.PlayOneShot(clip);
        }
    }
}
