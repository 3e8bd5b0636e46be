/*
 * Drives one networked student character in a Photon room. On the owning client, a single held
 * touch makes the character dance at its desk. Dance time is measured with PhotonNetwork.time and
 * added into a shared score, and a stun during the teacher's perfect turn cuts the dance short.
 * Start applies the appearance indices: remote copies read them from the view, while the owner
 * loads them from its saved character and broadcasts them. State changes go through PunRPC methods
 * so every client updates the animator, position and effects together. A raycast shooting, damage
 * and respawn path that uses view health and camera follow sits alongside the dance loop.
 */
namespace PelreLin
{
	using System.Collections;

	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.Serialization;

	public class Player :  Photon.PunBehaviour
	{
		/// <summary>
		/// Filled from the PhotonView in Start; myViewID is sent as the attacker id when a shot
		/// hits another Player.
		/// </summary>
		public int myViewID = 0;
		public int myOwnerId = 0;
		public string nickName = "";
		/// <summary>
		/// Copied from photonView.isMine at the top of Start, so it reads false until Start has
		/// run; Update and most RPC handlers branch on it.
		/// </summary>
		public bool bIsMine = false;
		/// <summary>
		/// Set to the view's value minus one when that value is above zero, otherwise it stays 0;
		/// it is passed to the student sound effects.
		/// </summary>
		public int AIdx = 0;

		public CharacterStatus characterStatus;
		public bool AttackChecking = false;
		/// <summary>
		/// Idle becomes Dance in RpcDoDanceStart and Dance becomes StunStopAni in StunHit. Half a
		/// second later cStun turns it into Die or Stun, depending on the game mode. RpcIdle,
		/// RpcDoDanceEnd and RpcGameMode1_Continue return it to Idle.
		/// </summary>
		public PlayerAniState playerAniState = PlayerAniState.Idle;
		public Transform trnsMy;
		/// <summary>
		/// Fetched only on the owning client in Start; ShootBullet starts its beam coroutine.
		/// </summary>
		private Shoot csShoot;
		public Transform GIZMO;
		public LineRenderer BEAM;
		public GameObject hitFX;
		public AudioClip hitClip;

		[SerializeField] private bool bRot;
		/// <summary>
		/// maxRange is the raycast distance, and rebound scales shot spread. With 30, the random
		/// offset radius is 30 * 0.033 = 0.99 units against a forward distance of 15.
		/// </summary>
		[SerializeField] private float maxRange = 8.0f;
		[SerializeField] private float rebound = 30.0f;
		/// <summary>
		/// Minimum seconds between shots in Shoot; power is the damage passed to TakeDamage.
		/// </summary>
		[SerializeField] private float fireRate = 0.15f;
		[SerializeField] private int power = 5;
		/// <summary>
		/// PhotonNetwork.time at which the Mode2 stun countdown in cStun ends.
		/// </summary>
		[SerializeField] private double dMyStunTime = 0.0f;

		/// <summary>
		/// Health restored on death and the divisor that turns health into a 0–1 slider value.
		/// </summary>
		public int maxHealth = 10;

		private float nextFire = 0f;

		private float move_speed = 6.0f;
		public int mPower
		{
			set { power = value; }
			get { return power; }
		}
		public float moveSpeed
		{
			set { move_speed = value; }
			get { return move_speed; }
		}

		public Animator aniController;
		public Text label;
		/// <summary>
		/// Yaw in degrees that OnTurretRotation applies to the turret.
		/// </summary>
		[HideInInspector] public short turretRotation = 0;
        public Slider healthSlider;
        public Slider shieldSlider;
        public AudioClip shotClip;
        public AudioClip explosionClip;
        public GameObject shotFX;
        public GameObject explosionFX;
        public Transform turret;
        public Transform shotPos;
        public GameObject[] bullets;
        public MeshRenderer[] renderers;

        [HideInInspector]
        public GameObject killedBy;
        public FollowTarget camFollow;
        private Rigidbody rBody;
        private Team team;
		int option_vibration = 0;
		float option_musicSound = 1f;
		float option_effectSound = 1f;

		private bool bExquisite = false;
		private int weaponIndex = 1;
        /// <summary>
        /// Time.time deadlines that limit SetUpdateScore and ScoreSort to one call per 0.25 s.
        /// </summary>
        private float setUpdateScoreTime;
        private float getUpdateScoreTime;
        /// <summary>
        /// Guards that stop a second dance start or end RPC from being sent while one is pending.
        /// The matching RPC handler clears them, or Invok_stCall / Invok_enCall clears them after
        /// 0.5 s.
        /// </summary>
        [SerializeField] private bool bRpcDance_stCall = false;
		[SerializeField] private bool bRpcDance_enCall = false;

		private Vector2 vTouchedPos;
		/// <summary>
		/// Start of the current dance in network time; 0 means no dance has started, and MySetScore
		/// skips timing in that case.
		/// </summary>
		private double fDanceStartTime = 0.0f;
		/// <summary>
		/// dMyDancePlayTime is the current dance's length, capped at 5 s. dMyDanceTotalTime is the
		/// sum of earlier dances, folded in by LastPlayDanceTime.
		/// </summary>
		[SerializeField] private double dMyDancePlayTime = 0.0f;
		[SerializeField] private double dMyDanceTotalTime = 0.0f;

		/// <summary>
		/// Same pair of counters, but counting only dancing done while the teacher's warning state
		/// is Steam.
		/// </summary>
		private double fSteamDanceStartTime = 0.0f;
		[SerializeField] private double dSteamMyDancePlayTime = 0.0f;
		[SerializeField] private double dSteamMyDanceTotalTime = 0.0f;
		/// <summary>
		/// Highest score published so far; SetUpdateScore sends only sums above it.
		/// </summary>
		[SerializeField] private double lastTotalScore = 0.0f;
		private Vector3 leftJoystickInput;

        public PhotonView GetView()
        {
            return photonView;
        }
        
		/// <summary>
		/// Caches the transform that every positioning call uses; skipped when the game is already
		/// over.
		/// </summary>
		private void Awake()
		{
			if (GameManager.GetInstance().gameState == GameManager.GameState.GameOver)
				return;

			trnsMy = this.transform;
			if (PhotonNetwork.isMasterClient == false)
				return;
		}

		/// <summary>
		/// For remote copies, it applies appearance from the view's stored indices and returns
		/// early. That means localPlayer, rBody, camFollow and csShoot are set only on the owning
		/// client. The owner instead resets its shared score, loads the saved character, broadcasts
		/// it and stores it on the view.
		/// </summary>
		private void Start()
		{
			bIsMine = GetView().isMine;

			if (GameManager.GetInstance().gameState == GameManager.GameState.GameOver)
				return;

			// The team supplies the material, the spawn and desk points, and the steam effect that
			// the rest of the class uses.
			this.team = GameManager.GetInstance().teams[GetView().GetTeam()];
			for (int i = 0; i < this.renderers.Length; ++i)
			{
				this.renderers[i].material = this.team.material;
			}

			// Cache game values
			myViewID = GetView().viewID;
			myOwnerId = GetView().ownerId;

			nickName = PhotonNetwork.player.Get(GetView().ownerId).NickName;

            // Sync data
            label.text = GetView().GetName();
			if (BackendSignUp.instance.BackendIsDevelop() == true)
			{
				Debug.Log("aniController.layerCount:" + aniController.layerCount);
			}

			// Layer index 1 exists only when the controller has at least two layers, so the weight
			// is set only in that case.
			if (aniController.layerCount >= 2)
			{
				aniController.SetLayerWeight(1, 1);
			}

			healthSlider.gameObject.SetActive(false);

			short[] data;

			// Example: a stored value of 3 gives AIdx 2; a value of 0 leaves AIdx at 0.
			if (GetView().GetAIdx() > 0)
			{
				AIdx = GetView().GetAIdx() - 1;
			}

			if (bIsMine == false)
			{
				data = new short[]{
					(short)GetView().GetCharIdx(),
					(short)GetView().GetAccessorieHeadIdx(),
					(short)GetView().GetAccessorieBodyIdx(),
					(short)GetView().GetAccessorieWeaponRIdx(),
					(short)GetView().GetDanceIdx(),
					(short)GetView().GetFaceIdx()
				};

                characterStatus.SetData(data, false);
                return;
			}

			// Zeroes the shared score and dance time for a fresh round. LastPlayDanceTime then
			// finds nothing to fold and only clears the current-dance fields.
			GetView().SetScore(0);
			GetView().SetPlayDanceTime(0);
            LastPlayDanceTime();

			JSONObject yourChracter_Item;
			yourChracter_Item = GameInfoDataBase.GetInstance().GetData_UseCharacter();


			if (yourChracter_Item != null)
			{
                // Each field is read from its "S" entry as a string and parsed with int.Parse, so
                // a non-numeric value throws and stops Start before the player is registered.
                int idxCharacter = int.Parse(yourChracter_Item["_IdxCharacter"]["S"].str);
                int idxAccessorieHead = int.Parse(yourChracter_Item["_IdxAccessorieHead"]["S"].str);
                int idxAccessorieBody = int.Parse(yourChracter_Item["_IdxAccessorieBody"]["S"].str);
                int idxAccessorieWeaponR = int.Parse(yourChracter_Item["_IdxAccessorieWeaponR"]["S"].str);
                int idxDance = int.Parse(yourChracter_Item["_IdxDance"]["S"].str);
                int idxFace = int.Parse(yourChracter_Item["_IdxFace"]["S"].str);


                data = new short[]{
                    (short)idxCharacter,
                    (short)idxAccessorieHead,
                    (short)idxAccessorieBody,
                    (short)idxAccessorieWeaponR,
                    (short)idxDance,
                    (short)idxFace
                };

                // Sent to All so this client applies the look as well.
                GetView().RPC("RPCCharacterStatusSetData", PhotonTargets.All, data);

                // Storing the indices on the view lets clients that start later rebuild this look
                // in their remote branch.
                GetView().SetCharIdx(idxCharacter);
                GetView().SetAccessorieHeadIdx(idxAccessorieHead);
                GetView().SetAccessorieBodyIdx(idxAccessorieBody);
                GetView().SetAccessorieWeaponRIdx(idxAccessorieWeaponR);
                GetView().SetDanceIdx(idxDance);
                GetView().SetFaceIdx(idxFace);
			}
			else
			{
                // With no saved character, a null array is sent (SetData then shows the default
                // parts) and the stored indices are all set to 0.
                GetView().RPC("RPCCharacterStatusSetData", PhotonTargets.All, (short[])null);
                GetView().SetCharIdx(0);
                GetView().SetAccessorieHeadIdx(0);
                GetView().SetAccessorieBodyIdx(0);
                GetView().SetAccessorieWeaponRIdx(0);
                GetView().SetDanceIdx(0);
                GetView().SetFaceIdx(0);
            }

            // Registers this instance as the local player before the score list is initialised and
            // sorted; the camera then follows the turret.
            GameManager.GetInstance().localPlayer = this;
			GameManager.GetInstance().InitScore();

			GameManager.GetInstance().ScoreSort();
			rBody = this.GetComponent<Rigidbody>();
			camFollow = Camera.main.transform.parent.GetComponent<FollowTarget>();
			camFollow.target = turret;
			csShoot = this.GetComponent<Shoot>();
		}

        [PunRPC]
        protected virtual void RPCCharacterStatusSetData(short[] data)
        {
            if (BackendSignUp.instance.BackendIsDevelop() == true)
            {
                Debug.Log("<color=magenta>Player.cs RPCCharacterStatusSetData</color>");
            }
            characterStatus.SetData(data, false);
        }

        /// <summary>
        /// Property changes for every player arrive here; only changes for this view's owner update
        /// the health slider.
        /// </summary>
        public override void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
        {
            PhotonPlayer player = playerAndUpdatedProps[0] as PhotonPlayer;
            if (player != GetView().owner)
                return;

            OnHealthChange(player.GetHealth());
        }

        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
            }
        }

		/// <summary>
		/// True while the character sits at the desk, which is during Dance and the first half
		/// second of a stun.
		/// </summary>
		private bool BGetDeskPlay()
		{
			if (this.playerAniState == PlayerAniState.Dance || this.playerAniState == PlayerAniState.StunStopAni)
				return true;

			return false;
		}

		/// <summary>
		/// True in the GameOver, PlayCountDown and None states; Update and StunHit do nothing then.
		/// </summary>
		private bool BGetPlayStop()
		{
			if (GameManager.GetInstance().gameState == GameManager.GameState.GameOver)
				return true;

			if (GameManager.GetInstance().gameState == GameManager.GameState.PlayCountDown)
				return true;

			if (GameManager.GetInstance().gameState == GameManager.GameState.None)
				return true;

			return false;
		}

		public void ExquisiteTrue()
		{
			bExquisite = true;
		}

		public void ExquisiteFalse()
		{
			bExquisite = false;
		}
		
		/// <summary>
		/// Called every frame while the owner dances. It acts only when the teacher is in
		/// TurnPerfect. The time danced so far is folded first so it still counts. The local state
		/// becomes StunStopAni so the check fails on the next frame, and then every client is told
		/// to play the stun.
		/// </summary>
		public void StunHit()
		{
			if (BGetPlayStop())
				return;

            if (bIsMine == true && GameManager.GetInstance().teacherMng.teacherState == TeacherState.TurnPerfect && this.playerAniState == PlayerAniState.Dance )
            {
				LastPlayDanceTime();
				playerAniState = PlayerAniState.StunStopAni;

				var data = new short[]
				{ 
					characterStatus.dance,
					characterStatus.Vdance_spd
				};
                GetView().RPC("RpcStun", PhotonTargets.All, data);

			}
		}


		/// <summary>
		/// Runs on every client: plays the teacher's hit animation and the stun sequence.
		/// </summary>
		[PunRPC]
		protected virtual void RpcStun(short[] data)
		{
			if (BackendSignUp.instance.BackendIsDevelop() == true)
			{
				Debug.Log("<color=magenta>Player.cs StunHit</color>");
			}

			GameManager.GetInstance().teacherMng.StudentHitAnimation();

            StartCoroutine(cStun());
		}

        /// <summary>
        /// Freezes the dance (speed 0) and plays the effects, waits 0.5 s, then sets Die in Mode1
        /// or Stun in Mode2. After that it moves back to the spawn point and swaps dance bools for
        /// the stun bool. The owner then leaves the round in Mode1, or runs a 3 s revive countdown
        /// in Mode2.
        /// </summary>
        public IEnumerator cStun()
        {
            playerAniState = PlayerAniState.StunStopAni;
            if (bIsMine)
            {
                AudioManager.GetInstance().PlayGameMusic(1, false);
                GameManager.GetInstance().shakeCamera.ShakeShake();
                GameManager.GetInstance().Vibrate();
            }

            TeacherSteamStudentDeskEffect(false);

            var killEffect = GameManager.GetInstance().teams[PhotonNetwork.player.GetTeam()].killEffect;
            killEffect.gameObject.SetActive(true);
            killEffect.Play();
            aniController.SetFloat("dance_spd", 0f);

			AudioManager.GetInstance().EffectStudent(this.AIdx, "damage");

            yield return new WaitForSeconds(0.5f);

            if (GameManager.GetInstance().gm_gameMode == PlayGameMode.Mode1)
                playerAniState = PlayerAniState.Die;
            else if (GameManager.GetInstance().gm_gameMode == PlayGameMode.Mode2)
                playerAniState = PlayerAniState.Stun;

            trnsMy.position = team.spawn.position;
            trnsMy.rotation = Quaternion.identity;
			aniController.SetBool("bStun_" + 0, true);

            // Clears bDance_0 to bDance_20; a dance index outside that range would not be cleared
            // here.
            for (int i = 0; i < 21; ++i)
                aniController.SetBool("bDance_" + i, false);

			AudioManager.GetInstance().EffectStudent(this.AIdx, "dead");

			if (bIsMine)
            {
                if (GameManager.GetInstance().gm_gameMode == PlayGameMode.Mode1)
                {
                    StartCoroutine(GameManager.GetInstance().GameMode1_PlayerOut());
                }
                else if (GameManager.GetInstance().gm_gameMode == PlayGameMode.Mode2)
                {

                    GameManager.GetInstance().localPlayer.healthSlider.gameObject.SetActive(true);

                    // 부활
                    this.bRpcDance_enCall = false;
                    // A pending dance-end guard is dropped so a dance end is not blocked after the
                    // revive.
                    CancelInvoke("Invok_enCall");
                    dMyStunTime = PhotonNetwork.time + 3.0f;
                    // Example: stunned at network time 100 gives a deadline of 103; at 101.5 the
                    // slider shows 1.5 / 3 = 0.5. The loop yields once per frame.
                    while (dMyStunTime > PhotonNetwork.time)
                    {
                        float fTimelimit = (float)(dMyStunTime - PhotonNetwork.time);
                        GameManager.GetInstance().localPlayer.healthSlider.value = fTimelimit / 3.0f;
                        yield return null;
                    }
                    // AllViaServer so every client, this one included, returns to Idle in the
                    // server's order.
                    GetView().RPC("RpcIdle", PhotonTargets.AllViaServer);
                }
            }
        }

		/// <summary>
		/// With true, it shows and plays the desk steam effect only while the teacher's warning
		/// state is Steam. With false, it always stops and hides it.
		/// </summary>
		private void TeacherSteamStudentDeskEffect(bool bState)
        {
			if (bState)
			{
				// 선생님이 증기일때 자리에 앉고있을때 효과처리 
				if (GameManager.GetInstance().teacherMng.teacherWarningState == TeacherWarningState.Steam)
				{
					team.tchSteamSdtEffect.gameObject.SetActive(true);
					team.tchSteamSdtEffect.Play();
				}
			}
			else
            {
				team.tchSteamSdtEffect.Stop();
				team.tchSteamSdtEffect.gameObject.SetActive(false);
			}

		}

		/// <summary>
		/// Full reset to standing: it clears both send guards and all dance and stun bools, moves
		/// to spawn, and hides the owner's countdown slider.
		/// </summary>
		[PunRPC]
        public virtual void RpcIdle()
		{
			if (BackendSignUp.instance.BackendIsDevelop() == true)
			{
				Debug.Log("<color=magenta>[PunRPC]Player.cs RpcIdle</color>");
			}


			this.bRpcDance_stCall = false;
			this.bRpcDance_enCall = false;

			this.playerAniState = PlayerAniState.Idle;
            trnsMy.position = team.spawn.position;
            trnsMy.rotation = Quaternion.identity;
            for (int i = 0; i < 21; ++i)
                aniController.SetBool("bDance_" + i, false);

            aniController.SetBool("bStun_" + 0, false);

			if (bIsMine)
			{
				GameManager.GetInstance().localPlayer.healthSlider.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Broadcast via the server so every copy leaves the Mode1 out state; the owner also hides
		/// its result panel.
		/// </summary>
		public void GameMode1_Continue()
		{
			GetView().RPC("RpcGameMode1_Continue", PhotonTargets.AllViaServer);
		}


		[PunRPC]
		protected virtual void RpcGameMode1_Continue()
		{
			if (BackendSignUp.instance.BackendIsDevelop() == true)
			{
				Debug.Log("<color=magenta>Player.cs RpcGameMode1_Continue</color>");
			}

			this.playerAniState = PlayerAniState.Idle;
            trnsMy.position = team.spawn.position;
            trnsMy.rotation = Quaternion.identity;
            aniController.SetBool("bStun_" + 0, false);

			if (bIsMine)
			{
				GameManager.GetInstance().localPlayer.healthSlider.gameObject.SetActive(false);
				GameManager.GetInstance().gmaeMode_gameOverResult.gameObject.SetActive(false);
			}
		}

		// Update is called once per frame
		private void Update()
		{
            // remote player의경우 아무것도 실시하지 않음.
            if (bIsMine == false)
                return;
            

            // If the game ends mid-dance, the state is set to Idle before DanceStopCall, so this
            // branch runs once and the dance time is folded and broadcast.
            if (BGetPlayStop() == true)
            {
	            if (GameManager.GetInstance().gameState == GameManager.GameState.GameOver 
	            && this.playerAniState == PlayerAniState.Dance)
                {
		            this.playerAniState = PlayerAniState.Idle;
                    DanceStopCall();
                }
                
				return;				
			}

			// Re-sorts the scoreboard at most every 0.25 s.
			if (getUpdateScoreTime < Time.time)
			{
				GameManager.GetInstance().ScoreSort();
				getUpdateScoreTime = Time.time + 0.25f;
			}

			TouchDance();
		}

		private void Invok_stCall()
		{
			this.bRpcDance_stCall = false;
		}
		private void Invok_enCall()
		{
			this.bRpcDance_enCall = false;
		}

		/// <summary>
		/// Each frame it first snaps the transform to the desk or spawn pose that matches the
		/// state. With exactly one touch that is not over UI, an Idle character starts dancing on a
		/// new touch, and a dancing one records time, publishes the score on the throttle and
		/// checks for a stun. Any other touch count ends a dance.
		/// </summary>
		private void TouchDance()
		{
			if (GameManager.GetInstance().gameState == GameManager.GameState.Tutorial)
				return;

			if (BGetDeskPlay())
			{
                this.trnsMy.position = team.deskSpwn.position;
				this.trnsMy.rotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
			}
			else
			{
				this.trnsMy.position = team.spawn.position;
				this.trnsMy.rotation = Quaternion.identity;
			}

			if (GameManager.GetInstance().IsGameOver())
				return;

			if (this.playerAniState == PlayerAniState.Stun || this.playerAniState == PlayerAniState.Die)
				return;

			if (Input.touchCount == 1)
			{
				if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(0) == false)
				{
					// Idle, not animating nor stuning
					// Dance Start
					if (this.playerAniState == PlayerAniState.Idle &&
					    this.playerAniState != PlayerAniState.StunStopAni && 
					    this.playerAniState != PlayerAniState.Die)
					{
						Touch touch = Input.GetTouch(0);
						// Only a touch in its Began phase starts a dance; a finger already held
						// from before does nothing.
						if (touch.phase == TouchPhase.Began)
						{
							vTouchedPos = Camera.main.ScreenToWorldPoint(touch.position);
							if (this.bRpcDance_stCall == false)
							{
								DanceStartCall();
								this.bRpcDance_stCall = true;
								this.Invoke("Invok_stCall", 0.5f);
							}
						}
					}
					else if (this.playerAniState == PlayerAniState.Dance && this.playerAniState != PlayerAniState.StunStopAni && this.playerAniState != PlayerAniState.Die)
					{
						// 춤 추는 동안은 시간 기록
						this.MySetScore();

						if (setUpdateScoreTime < Time.time)
						{
							SetUpdateScore();
							setUpdateScoreTime = Time.time + 0.25f;
						}

						// Checked after the score update so the time just recorded is folded by
						// StunHit.
						this.StunHit();
					}
				}
			}
			else
			{
				// Dance End
				if (this.playerAniState == PlayerAniState.Dance && this.playerAniState != PlayerAniState.Stun &&
				    this.playerAniState != PlayerAniState.StunStopAni && this.bRpcDance_enCall == false)
				{
					DanceStopCall();
					this.bRpcDance_enCall = true;
					this.Invoke("Invok_enCall", 0.5f);
				}

			}
		}

		/// <summary>
		/// Example: a dance that started at 200.0, read at 203.2, gives 3.2; read at 207.0 it gives
		/// the 5 s cap. The steam counter works the same way from fSteamDanceStartTime.
		/// </summary>
		public void MySetScore()
		{
			// 춤 추는 동안은 시간 기록
			double fCurTime = PhotonNetwork.time;

			if (fDanceStartTime < fCurTime && fDanceStartTime > 0.0f)
			{
				this.dMyDancePlayTime = ((fCurTime - fDanceStartTime) > 5.0f) ? 5.0f : (fCurTime - fDanceStartTime);
			}

			// 선생님이 증기일때 자리에 앉고있을때 효과처리 
			if (GameManager.GetInstance().teacherMng.teacherWarningState == TeacherWarningState.Steam)
			{
				// The effect's active flag marks that steam timing has already started for this
				// dance, so the start time is taken only once.
				if (team.tchSteamSdtEffect.gameObject.activeSelf == false)
				{
					fSteamDanceStartTime = PhotonNetwork.time;
					TeacherSteamStudentDeskEffect(true);
				}

				if (fSteamDanceStartTime < fCurTime && fSteamDanceStartTime > 0.0f)
				{
					this.dSteamMyDancePlayTime = ((fCurTime - fSteamDanceStartTime) > 5.0f) ? 5.0f : (fCurTime - fSteamDanceStartTime);

				}
			}

		}

		/// <summary>
		/// Example: a total of 4 plus a current 3.2 gives a total of 7.2. The shared PlayDanceTime
		/// is raised to that only if it is smaller. The steam total stays local. The current values
		/// are then zeroed so no dance is counted twice.
		/// </summary>
		private void LastPlayDanceTime()
		{
			if (dMyDancePlayTime > 0)
			{
				this.dMyDanceTotalTime += dMyDancePlayTime;

				double dSharedPlayTime = GetView().GetPlayDanceTime();
				if (dSharedPlayTime < this.dMyDanceTotalTime)
				{
					GetView().SetPlayDanceTime(this.dMyDanceTotalTime);
				}

			}

			if (dSteamMyDancePlayTime > 0)
			{
				this.dSteamMyDanceTotalTime += dSteamMyDancePlayTime;
			}

			dMyDancePlayTime = 0f;
			dSteamMyDancePlayTime = 0f;

		}

		/// <summary>
		/// Example: 3.2 + 4 + 0 + 1.5 = 8.7, which rounds to 9 and is sent if above lastTotalScore.
		/// A sum at or beyond the current network time is sent as 0, and lastTotalScore becomes 0
		/// along with it.
		/// </summary>
		public void SetUpdateScore()
		{
			double dScore = System.Math.Round(this.dMyDancePlayTime + this.dMyDanceTotalTime + this.dSteamMyDancePlayTime + this.dSteamMyDanceTotalTime);
			if (dScore > lastTotalScore)
			{
				// 이상한 점수 처리 
				if (dScore >= PhotonNetwork.time)
				{
					dScore = 0.0f;
				}

				GetView().SetScore(dScore);

				lastTotalScore = dScore;
			}
		}

		/// <summary>
		/// Folds pending time, then sends the dance index and speed via the server so all copies,
		/// including this one, start in the same order.
		/// </summary>
		private void DanceStartCall()
		{
			LastPlayDanceTime();

			var data = new short[]
			{ 
				characterStatus.dance,
				characterStatus.Vdance_spd
			};
            GetView().RPC("RpcDoDanceStart", PhotonTargets.AllViaServer, data);
		}

		private void DanceStopCall()
		{
			LastPlayDanceTime();
            
			var data = new short[]
			{ 
				characterStatus.dance,
				characterStatus.Vdance_spd
			};
            GetView().RPC("RpcDoDanceEnd", PhotonTargets.AllViaServer, data);
		}

		/// <summary>
		/// data[0] picks the bDance_ bool and data[1] is the animator speed. On the owner, it
		/// starts timing, delays the first score publish by 0.25 s and clears the start guard.
		/// </summary>
		[PunRPC]
		public void RpcDoDanceStart(short[] data)
		{
			if (BackendSignUp.instance.BackendIsDevelop() == true)
			{
				Debug.Log("<color=magenta>Player.cs RpcDoDanceStart</color>");
			}

            if (bIsMine)
            {
                setUpdateScoreTime = Time.time + 0.25f;
            }

            this.playerAniState = PlayerAniState.Dance;
            trnsMy.position = team.deskSpwn.position;
            trnsMy.rotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);

            TeacherSteamStudentDeskEffect(true);

            aniController.SetBool("bDance_" + data[0], true);
            aniController.SetFloat("dance_spd", data[1]);

            if (bIsMine)
            {
                AudioManager.GetInstance().PlayGameMusic(1, true);
                fDanceStartTime = PhotonNetwork.time;
                this.bRpcDance_stCall = false;
                if (GameManager.GetInstance().teacherMng.teacherWarningState == TeacherWarningState.Steam)
                    fSteamDanceStartTime = PhotonNetwork.time;

                CancelInvoke("Invok_stCall");
            }
        }

		/// <summary>
		/// Moves back to the spawn pose, hides the steam effect and clears every dance bool; the
		/// owner stops the dance music and clears the end guard.
		/// </summary>
		[PunRPC]
		public void RpcDoDanceEnd(short[] data)
		{
			if (BackendSignUp.instance.BackendIsDevelop() == true)
			{
				Debug.Log("<color=magenta>Player.cs RpcDoDanceEnd</color>");
			}

            if (GameManager.GetInstance().teacherMng.teacherState == TeacherState.TurnWaiting && BackendSignUp.instance.BackendIsDevelop() == true)
            {
                Debug.LogFormat("<color=yellow>Player 선생님이 돌아보는 애니일때 책상에 앉았다</color>");
            }

            this.playerAniState = PlayerAniState.Idle;
            trnsMy.position = team.spawn.position;
            trnsMy.rotation = Quaternion.identity;

			TeacherSteamStudentDeskEffect(false);

            for (int i = 0; i < 21; ++i)
                aniController.SetBool("bDance_" + i, false);

            if (bIsMine)
            {
                AudioManager.GetInstance().PlayGameMusic(1, false);
                this.bRpcDance_enCall = false;
                CancelInvoke("Invok_enCall");
            }
        }

        /// <summary>
        /// A zero direction is ignored. Otherwise 2D x/y map to world x/z, and the rotation moves
        /// 15 * deltaTime of the way toward it on each call.
        /// </summary>
        void RotateTurret(Vector2 direction = new Vector2())
        {
            if (direction == Vector2.zero) return;
            bRot = true;
            trnsMy.rotation = Quaternion.Slerp(trnsMy.rotation,
                Quaternion.LookRotation(new Vector3(direction.x, 0, direction.y)), Time.deltaTime * 15.0f);
        }

        void RotateEnd()
        {
            bRot = false;
        }

        /// <summary>
        /// Delays the first Shoot of a press by 0.25 s.
        /// </summary>
        void ShootBegin()
        {
            nextFire = Time.time + 0.25f;
        }

        public void OneShoot()
        {
            ShootBullet();
        }

        /// <summary>
        /// Fires only when fireRate has passed; with 0.15, shots at most about every 0.15 s.
        /// </summary>
        protected void Shoot(Vector2 direction = new Vector2())
        {
            if (Time.time > nextFire)
            {
                ShootBullet();
                nextFire = Time.time + fireRate;
            }
        }

        /// <summary>
        /// Aims along local (rx, ry, 15) with random spread and raycasts from GIZMO up to maxRange.
        /// The hit point is sent as shorts, dropping fractions (2.7 becomes 2). A miss sends
        /// (0,0,0), which receivers treat as no hit. Damage is applied directly by the shooting
        /// client.
        /// </summary>
        void ShootBullet()
        {
            this.aniController.SetTrigger("Shoot");
            RaycastHit hit;
            Vector2 vRandomPoint = (UnityEngine.Random.insideUnitCircle * rebound * 0.033f);
            Vector3 vTargetDir = trnsMy.TransformDirection(new Vector3(vRandomPoint.x, vRandomPoint.y, 15.0f));
            if (Physics.Raycast(this.GIZMO.position, vTargetDir, out hit, maxRange))
            {
                BEAM.SetPosition(1, hit.point);

                short[] data = new short[]
                {
                    (short)hit.point.x,
                    (short)hit.point.y,
                    (short)hit.point.z
                };

                PoolManager.Spawn(hitFX, hit.point, Quaternion.identity);
                GetView().RPC("ShootHitFx", PhotonTargets.All, data);

                if (hit.collider.CompareTag("Player"))
                {
                    Player p = hit.collider.GetComponent<Player>();
                    if (p)
                    {
                        p.TakeDamage(mPower, myViewID);
                    }
                }
            }
            else
            {
                BEAM.SetPosition(1, GIZMO.position + trnsMy.TransformDirection(new Vector3(vRandomPoint.x, vRandomPoint.y, maxRange)));

                // Sync point
                short[] data = new short[3];

                GetView().RPC("ShootHitFx", PhotonTargets.All, data);
            }

            if (shotFX || shotClip)
            {
                RpcOnShot();
            }

            StartCoroutine(csShoot.ShootBeam());
        }

        /// <summary>
        /// Only remote copies act here, since the shooter already played the trigger, impact and
        /// muzzle effects locally.
        /// </summary>
        [PunRPC]
        protected void ShootHitFx(short[] position)
        {
            if (BackendSignUp.instance.BackendIsDevelop() == true)
            {
                Debug.Log("<color=magenta>Player.cs ShootHitFx</color>");
            }

            if (bIsMine == false)
            {
                this.aniController.SetTrigger("Shoot");
                Vector3 vHitPoint = new Vector3(position[0], position[1], position[2]);
                if (vHitPoint != Vector3.zero)
                {
                    PoolManager.Spawn(hitFX, vHitPoint, Quaternion.identity);
                }

                // Sync other client over RPC
                if (shotFX || shotClip)
                {
                    RpcOnShot();
                }
            }
        }

        /// <summary>
        /// Plays the muzzle effect and sound; it has no PunRPC attribute and is called directly.
        /// </summary>
        protected void RpcOnShot()
        {
            if (shotFX)
            {
                PoolManager.Spawn(shotFX, shotPos.position, Quaternion.identity);
            }
            if (shotClip)
            {
                AudioManager.GetInstance().Play3D(shotClip, shotPos.position, 0.1f);
            }

        }

        void OnTurretRotation()
        {
            turret.rotation = Quaternion.Euler(0.0f, turretRotation, 0.0f);
        }

        /// <summary>
        /// Example: 7 health with a maximum of 10 gives 0.7; the float cast avoids integer
        /// division.
        /// </summary>
        protected void OnHealthChange(int value)
        {
            healthSlider.value = (float)value / maxHealth;
        }

        protected void OnShieldChange(int value)
        {
            shieldSlider.value = value;
        }

        /// <summary>
        /// Example: health 3 minus 5 damage is -2. The view's health is reset to maxHealth, bullets
        /// go to 0 and RpcRespawn is broadcast with the attacker. Otherwise the reduced health is
        /// stored.
        /// </summary>
        public void TakeDamage(int damage, int attackerViewId)
        {
            int health = GetView().GetHealth();
            health -= damage;
            if (health <= 0)
            {
                GetView().SetHealth(maxHealth);
                GetView().SetBullet(0);
                // Update all remote by RPC
                GetView().RPC("RpcRespawn", PhotonTargets.All, attackerViewId);

            }
            else
            {
                GetView().SetHealth(health);
            }
        }

        // RPC's 
        [PunRPC]
        protected virtual void RpcRespawn(int killerViewId = -1)
        {
            if (BackendSignUp.instance.BackendIsDevelop() == true)
            {
                Debug.Log("<color=magenta>Player.cs RpcRespawn</color>");
            }

            // Hide model
            gameObject.SetActive(!gameObject.activeInHierarchy);
            var isActive = gameObject.activeInHierarchy;

            if (!isActive)
            {
                // Adds one to the kill counter text when this client's player is the killer; the
                // label must hold an integer for int.Parse.
                if (killerViewId == GameManager.GetInstance().localPlayer.GetView().viewID)
                {
                    GameManager.GetInstance().uiGame.killCounter[0].text = (int.Parse(GameManager.GetInstance().uiGame.killCounter[0].text) + 1).ToString();
                    GameManager.GetInstance().uiGame.killCounter[0].GetComponent<Animator>().Play("Animation");

                    UnityEveryplayManager.TakeThumbnail();
                }

                if (explosionFX)
                {
                    var ex = PoolManager.Spawn(explosionFX, trnsMy.position, trnsMy.rotation);

                    var particle = ex.GetComponent<ParticleColor>();
                    if (particle)
                    {
                        particle.SetColor(GameManager.GetInstance().teams[GetView().GetTeam()].material.color);
                    }
                }

                if (explosionClip)
                {
                    AudioManager.GetInstance().Play3D(explosionClip, trnsMy.position, 0.0f);
                }
            }



            // Camera and position handling below applies only to the owning client.
            if (bIsMine == false)
                return;

            if (isActive == true)
            {
                ResetPosition();
            }
            else
            {
                // -1 means no killer; otherwise the Player-tagged object whose view id matches
                // becomes killedBy.
                if (killerViewId != -1)
                {
                    if (BackendSignUp.instance.BackendIsDevelop() == true)
                    {
                        Debug.Log("killOwnerId : " + killerViewId);
                    }
                    var objs = GameObject.FindGameObjectsWithTag("Player");
                    for (int i = 0; i < objs.Length; ++i)
                    {
                        var pv = objs[i].GetComponent<PhotonView>();
                        if (pv)
                        {
                            if (BackendSignUp.instance.BackendIsDevelop() == true)
                            {
                                Debug.Log("pv.viewID[" + i + "] : " + pv.viewID);
                            }

                            if (pv.viewID == killerViewId)
                            {
                                killedBy = pv.gameObject;
                                break;
                            }
                        }
                    }
                }
                camFollow.target = killedBy.transform;
                camFollow.HideMask(true);
                GameManager.GetInstance().DisplayDeath(false);
            }


        }

        /// <summary>
        /// Passes -1 so no kill is credited.
        /// </summary>
        public void CmdRespawn()
        {
            GetView().RPC("RpcRespawn", PhotonTargets.All, -1);
        }

        /// <summary>
        /// Uses GameManager's spawn for the team, clears the rigidbody's motion and ends any drag
        /// on both on-screen controls.
        /// </summary>
        public void ResetPosition()
        {
            camFollow.target = turret;
            camFollow.HideMask(false);
            trnsMy.position = GameManager.GetInstance().GetSpawnPosition(GetView().GetTeam());
            rBody.velocity = Vector3.zero;
            rBody.angularVelocity = Vector3.zero;
            trnsMy.rotation = Quaternion.identity;
            GameManager.GetInstance().uiGame.controls[0].OnEndDrag(null);
            GameManager.GetInstance().uiGame.controls[1].OnEndDrag(null);
        }
		/// <summary>
		/// Clears all four dance counters and the shared score. lastTotalScore keeps its value, so
		/// SetUpdateScore sends only sums above it.
		/// </summary>
		public void TutorialScoreReset()
		{
			this.dMyDancePlayTime = 0.0f;
			this.dMyDanceTotalTime = 0.0f;
			this.dSteamMyDancePlayTime = 0.0f;
			this.dSteamMyDanceTotalTime = 0.0f;
			GameManager.GetInstance().localPlayer.GetView().SetScore(0.0f);

		}

		/// <summary>
		/// The same desk pose used while dancing.
		/// </summary>
		public void TutorialTopDestPosition()
		{
			this.trnsMy.position = team.deskSpwn.position;
			this.trnsMy.rotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);

		}

		/// <summary>
		/// The same standing pose used at spawn.
		/// </summary>
		public void TutorialBottomDestPosition()
		{
			this.trnsMy.position = team.spawn.position;
			this.trnsMy.rotation = Quaternion.identity;
		}


    }
}
