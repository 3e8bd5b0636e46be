/*
 * Runs a gacha screen that gives a character draw, animated and priced in gold, plus instant draws
 * for head, body and right-weapon accessories, dances and faces. Every draw fetches the backend's
 * probability card list and finds the card whose name matches a key from the gacha table. It then
 * asks that card for a draw, splits the returned comma-separated idx string, and picks one entry
 * with Random.Range. The character draw chains coroutines: GachaCharacter checks gold and waits on
 * the animator, NewCharacter stores the character and updates gold, and GachaResult spawns the
 * model. The accessory, dance and face draws store an unowned id directly and touch no gold.
 */
using System.Collections;
using BackEnd;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace PelreLin
{
	public class CachaObjectShake : MonoBehaviour
	{
		[SerializeField] private UIMain uiMain;
		[SerializeField] private Animator animator;
		[SerializeField] private GameObject BTNStart;
		[SerializeField] private GameObject BTNClose;
		/// <summary>
		/// Price checked against the player's gold in GachaCharacter and then passed to UpdateGold
		/// in NewCharacter.
		/// </summary>
		private const int gacha_character_price = 1000;
		/// <summary>
		/// Model spawned by GachaResult; destroyed on enable and before each new draw so at most
		/// one result model exists at a time.
		/// </summary>
		private GameObject instPlayerObject;
		[SerializeField] GameObject result;
		[SerializeField] Transform myCharParent;


		/// <summary>
		/// Resets the screen whenever it is enabled: it drops the previous result model, shows both
		/// buttons and clears gacha_ready.
		/// </summary>
		private void OnEnable()
		{
			if (instPlayerObject != null)
			{
				Destroy(instPlayerObject);
			}

			BTNStart.SetActive(true);
			BTNClose.SetActive(true);
			animator.SetBool("gacha_ready", false);
		}

		/// <summary>
		/// Hides both buttons before starting the coroutine so they cannot be pressed again until a
		/// path in GachaCharacter or NewCharacter shows them again.
		/// </summary>
		public void BTNGachaCharacter()
		{
			if (instPlayerObject != null)
			{
				Destroy(instPlayerObject);
			}

			BTNStart.SetActive(false);
			BTNClose.SetActive(false);
			StartCoroutine(GachaCharacter());
		}


		/// <summary>
		/// Returns the "rows" array of the card list, or an empty JSONObject when it is absent, so
		/// the callers' search loops run zero times.
		/// </summary>
		JSONObject GetProbabilityCardRows()
		{
			BackEnd.BackendReturnObject bro = Backend.Probability.GetProbabilityCardList();
			if (BackendSignUp.instance.BackendIsDevelop()) {Debug.LogFormat("Backend.Probability.GetProbabilityCardList bro {0}", bro);}
			return JSONObject.Create(bro.GetReturnValue(), -2, false, false)["rows"] ?? new JSONObject();
		}

		System.Collections.IEnumerator GachaCharacter()
		{
			yield return YieldInstructionCache.WaitForEndOfFrame;
			JSONObject json = GameInfoDataBase.GetInstance().GetData_data();
			// Gold is stored as a string under ["gold"]["S"]; int.Parse throws if it is not a
			// valid integer.
			int gold = int.Parse(json["gold"]["S"].str);

			// Example: with 800 gold, 1000 > 800, so a notification shows and the buttons return
			// before any backend draw or gold change.
			if (gacha_character_price > gold)
			{
				uiMain.notificationContentWindow.WindowText(1006);
				animator.SetBool("gacha_ready", false);
				BTNStart.SetActive(true);
				BTNClose.SetActive(true);
				yield break;
			}
			yield return YieldInstructionCache.WaitForEndOfFrame;
			// Starts the draw animation, then polls once per frame until the animator is
			// transitioning into "idle"; GetNextAnimatorStateInfo only reports a named state
			// during a transition.
			animator.SetBool("gacha_ready", true);

			while (!animator.GetNextAnimatorStateInfo(0).IsName("idle"))
			{
				yield return null;
			}

			animator.SetBool("gacha_ready", false);


			JSONObject jsonProbablityCard = GetProbabilityCardRows();
			GachaData table = GameInfoTable.GetInstance().GetTable_Gacha();
			// Only the first card named gacha_key_character is used; the draw hands off to
			// NewCharacter and this coroutine ends.
			for (int i = 0; i < jsonProbablityCard.Count; i++)
			{
				if (jsonProbablityCard[i]["probabilityCardName"]["S"].str == table.gacha_key_character)
				{
					BackEnd.BackendReturnObject bro = Backend.Probability.GetProbability(jsonProbablityCard[i]["selectedProbabilityCardFile"]["M"]["uuid"]["S"].str);
					if (BackendSignUp.instance.BackendIsDevelop()) {Debug.LogFormat("GetProbability bro {0}", bro);}
					JsonData json_pro = bro.GetReturnValuetoJSON();
					// Example: an idx of "3,7,12" gives three entries; the int overload of
					// Random.Range(0, 3) excludes 3 and returns 0, 1 or 2, so each id has equal
					// odds and a repeated id counts more.
					string[] array = json_pro["element"]["idx"]["S"].ToString().Split(',');
					int resultIdx = int.Parse(array[UnityEngine.Random.Range(0, array.Length)]);
					if (BackendSignUp.instance.BackendIsDevelop()) {Debug.LogFormat("resultIdx {0}", resultIdx);}
					StartCoroutine(NewCharacter(resultIdx, true));
					yield break;
				}
			}

			// Reached only when no card matched; the buttons come back and no gold is charged.
			if (BackendSignUp.instance.BackendIsDevelop()) {Debug.Log("<color=red>ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR ERROR</color>");}
			animator.SetBool("gacha_ready", false);
			BTNStart.SetActive(true);
			BTNClose.SetActive(true);
		}

		/// <summary>
		/// With bGacha true, inserts a row only for a character the player lacks, then updates gold
		/// even for a duplicate. With false, it skips the backend and only shows the result after
		/// the delay.
		/// </summary>
		System.Collections.IEnumerator NewCharacter(int n_c_idx, bool bGacha)
		{
			BackEnd.BackendReturnObject BRO = null;

			if (bGacha)
			{
				if (BackendSignUp.instance.BackendIsDevelop()) {Debug.Log("뽑힌 캐릭터 번호 : " + n_c_idx);}

				if (GameInfoDataBase.GetInstance().GetMyCharacterCheck(n_c_idx) == false)
				{
					Param param_player = GameInfoDataBase.GetInstance().NewCharacterInsertInfo(n_c_idx);
					BRO = BackendSignUp.instance.InsertTableData("character", param_player);

					if (BRO.IsSuccess())
					{
					}
					else
					{
						// A failed insert ends the draw here, before any gold update or result
						// model.
						BTNStart.SetActive(true);
						BTNClose.SetActive(true);
						yield break;
					}

					// The reload's result is not acted on, so the flow continues to the gold
					// update either way.
					BRO = BackendSignUp.instance.GetTable_character();

					if (BRO.IsSuccess())
					{
					}
				}

				BackendSignUp.instance.UpdateGold(gacha_character_price, false);
				BackendSignUp.instance.GetTable_data();
				uiMain.TapCashView();

			}
			// The result model appears half a second after the backend calls return.
			yield return YieldInstructionCache.WaitForSeconds(0.5f);

			GachaResult(n_c_idx);
			animator.SetBool("gacha_ready", false);
			BTNStart.SetActive(true);
			BTNClose.SetActive(true);
			yield break;
		}


		/// <summary>
		/// Spawns the drawn character under myCharParent. Only the first of six info slots carries
		/// the index and the rest are zero. The prefab comes from playerCharStatus at the index
		/// given by GetLoadCharIdx for the index as a string.
		/// </summary>
		void GachaResult(int c_idx)
		{
			result.SetActive(true);
			// The cast narrows c_idx to short, so values outside -32768..32767 wrap.
			short[] n_info = new short[6]
			{(short) c_idx, 0, 0, 0, 0, 0};

			int loadCharIdx = GameInfoTable.GetInstance().GetLoadCharIdx(c_idx.ToString());
			GameObject instRes = Instantiate(
				NetworkManagerCustom.GetInstance().playerCharStatus[loadCharIdx],
				Vector3.zero, Quaternion.identity);

			instPlayerObject = instRes;
			// Assigning transform.parent keeps the world pose, so the local position, rotation and
			// scale are set afterwards to place the model at the parent's origin.
			instRes.transform.parent = myCharParent;
			instRes.transform.localPosition = Vector3.zero;
			instRes.transform.localEulerAngles = Vector3.zero;
			instRes.transform.localScale = Vector3.one * 120;			//캐릭터 크기 키우기
			CharacterStatus playerRes = instRes.GetComponent<CharacterStatus>();
			playerRes.SetData(n_info, true);
			// Formats to "bDance_0", switching on the first dance at normal speed.
			instRes.GetComponent<Animator>().SetBool(string.Format("bDance_{0}", 0), true);
			instRes.GetComponent<Animator>().SetFloat("dance_spd", 1f);

			return;
		}


		/// <summary>
		/// Draws a head accessory with no price and no animation. resultIdx starts at -1, so
		/// nothing is stored when no card matches or when the drawn id is 0 or less.
		/// </summary>
		public void BTNGacha_AccessorieHead()
		{
			int resultIdx = -1;
			JSONObject jsonProbablityCard = GetProbabilityCardRows();
			GachaData table = GameInfoTable.GetInstance().GetTable_Gacha();
			for (int i = 0; i < jsonProbablityCard.Count; i++)
			{
				if (jsonProbablityCard[i]["probabilityCardName"]["S"].str == table.gacha_key_accesHead)
				{
					BackEnd.BackendReturnObject bro = Backend.Probability.GetProbability(jsonProbablityCard[i]["selectedProbabilityCardFile"]["M"]["uuid"]["S"].str);
					if (BackendSignUp.instance.BackendIsDevelop()) {Debug.LogFormat("GetProbability bro {0}", bro);}
					JsonData json = bro.GetReturnValuetoJSON();
					string[] array = json["element"]["idx"]["S"].ToString().Split(',');
					resultIdx = int.Parse(array[UnityEngine.Random.Range(0, array.Length)]);
					if (BackendSignUp.instance.BackendIsDevelop()) {Debug.LogFormat("resultIdx {0}", resultIdx);}
					break;
				}
			}

			if (resultIdx > 0)
			{
				AccessorieHead table_accessorie = GameInfoTable.GetInstance().GetTable_AccessorieHead();
				var check = GameInfoDataBase.GetInstance().GetData_AccessorieHead(resultIdx);
				// An owned id is only logged, so a duplicate draw changes nothing.
				if (check != null)
				{
					if (BackendSignUp.instance.BackendIsDevelop()) {Debug.Log("이미 소지중인 아이템입니다");}
				}
				else
				{
					// Stores the id as a string under the table's idx property, then reloads that
					// table on success. The returns in the failure branches end the method just as
					// falling through would.
					Param param = new Param();
					param.Add(table_accessorie.idx_property_key, resultIdx.ToString());
					BackEnd.BackendReturnObject bro = BackendSignUp.instance.InsertTableData(table_accessorie.table_key, param);
					if (BackendSignUp.instance.BackendIsDevelop()) {Debug.Log(bro);}

					if (bro.IsSuccess())
					{
						bro.Clear();
						bro = BackendSignUp.instance.GetTableData(table_accessorie.table_key);
						if (BackendSignUp.instance.BackendIsDevelop()) {Debug.Log(bro);}

						if (!bro.IsSuccess())
						{
							return;
						}
					}
					else
					{
						return;
					}
				}
			}
		}

		/// <summary>
		/// Same flow as BTNGacha_AccessorieHead, using gacha_key_accesBody, the AccessorieBody
		/// table and GetData_AccessorieBody for the ownership check.
		/// </summary>
		public void BTNGacha_AccessorieBody()
		{
			int resultIdx = -1;
			JSONObject jsonProbablityCard = GetProbabilityCardRows();
			GachaData table = GameInfoTable.GetInstance().GetTable_Gacha();
			for (int i = 0; i < jsonProbablityCard.Count; i++)
			{
				if (jsonProbablityCard[i]["probabilityCardName"]["S"].str == table.gacha_key_accesBody)
				{
					BackEnd.BackendReturnObject bro = Backend.Probability.GetProbability(jsonProbablityCard[i]["selectedProbabilityCardFile"]["M"]["uuid"]["S"].str);
					if (BackendSignUp.instance.BackendIsDevelop()) {Debug.LogFormat("GetProbability bro {0}", bro);}
					JsonData json = bro.GetReturnValuetoJSON();
					string[] array = json["element"]["idx"]["S"].ToString().Split(',');
					resultIdx = int.Parse(array[UnityEngine.Random.Range(0, array.Length)]);
					if (BackendSignUp.instance.BackendIsDevelop()) {Debug.LogFormat("resultIdx {0}", resultIdx);}
					break;
				}
			}

			if (resultIdx > 0)
			{
				AccessorieBody table_accessorie = GameInfoTable.GetInstance().GetTable_AccessorieBody();
				var check = GameInfoDataBase.GetInstance().GetData_AccessorieBody(resultIdx);
				if (check != null)
				{
					if (BackendSignUp.instance.BackendIsDevelop()) {Debug.Log("이미 소지중인 아이템입니다");}
				}
				else
				{
					Param param = new Param();
					param.Add(table_accessorie.idx_property_key, resultIdx.ToString());
					BackEnd.BackendReturnObject bro = BackendSignUp.instance.InsertTableData(table_accessorie.table_key, param);
					if (BackendSignUp.instance.BackendIsDevelop()) {Debug.Log(bro);}

					if (bro.IsSuccess())
					{
						bro.Clear();
						bro = BackendSignUp.instance.GetTableData(table_accessorie.table_key);
						if (BackendSignUp.instance.BackendIsDevelop()) {Debug.Log(bro);}

						if (!bro.IsSuccess())
						{
							return;
						}
					}
					else
					{
						return;
					}
				}
			}
		}

		/// <summary>
		/// Same flow as BTNGacha_AccessorieHead, using gacha_key_accesWeaponR and the
		/// AccessorieWeaponR table and lookup.
		/// </summary>
		public void BTNGacha_AccessorieWeaponR()
		{
			int resultIdx = -1;
			JSONObject jsonProbablityCard = GetProbabilityCardRows();
			GachaData table = GameInfoTable.GetInstance().GetTable_Gacha();
			for (int i = 0; i < jsonProbablityCard.Count; i++)
			{
				if (jsonProbablityCard[i]["probabilityCardName"]["S"].str == table.gacha_key_accesWeaponR)
				{
					BackEnd.BackendReturnObject bro = Backend.Probability.GetProbability(jsonProbablityCard[i]["selectedProbabilityCardFile"]["M"]["uuid"]["S"].str);
					if (BackendSignUp.instance.BackendIsDevelop()) {Debug.LogFormat("GetProbability bro {0}", bro);}
					JsonData json = bro.GetReturnValuetoJSON();
					string[] array = json["element"]["idx"]["S"].ToString().Split(',');
					resultIdx = int.Parse(array[UnityEngine.Random.Range(0, array.Length)]);
					if (BackendSignUp.instance.BackendIsDevelop()) {Debug.LogFormat("resultIdx {0}", resultIdx);}
					break;
				}
			}

			if (resultIdx > 0)
			{
				AccessorieWeaponR table_accessorie = GameInfoTable.GetInstance().GetTable_AccessorieWeaponR();
				var check = GameInfoDataBase.GetInstance().GetData_AccessorieWeaponR(resultIdx);
				if (check != null)
				{
					if (BackendSignUp.instance.BackendIsDevelop()) {Debug.Log("이미 소지중인 아이템입니다");}
				}
				else
				{
					Param param = new Param();
					param.Add(table_accessorie.idx_property_key, resultIdx.ToString());
					BackEnd.BackendReturnObject bro = BackendSignUp.instance.InsertTableData(table_accessorie.table_key, param);
					if (BackendSignUp.instance.BackendIsDevelop()) {Debug.Log(bro);}

					if (bro.IsSuccess())
					{
						bro.Clear();
						bro = BackendSignUp.instance.GetTableData(table_accessorie.table_key);
						if (BackendSignUp.instance.BackendIsDevelop()) {Debug.Log(bro);}

						if (!bro.IsSuccess())
						{
							return;
						}
					}
					else
					{
						return;
					}
				}
			}
		}

		/// <summary>
		/// Same flow as BTNGacha_AccessorieHead, using gacha_key_dance, the Dance table and
		/// GetData_Dance.
		/// </summary>
		public void BTNGacha_Dance()
		{
			int resultIdx = -1;
			JSONObject jsonProbablityCard = GetProbabilityCardRows();
			GachaData table = GameInfoTable.GetInstance().GetTable_Gacha();
			for (int i = 0; i < jsonProbablityCard.Count; i++)
			{
				if (jsonProbablityCard[i]["probabilityCardName"]["S"].str == table.gacha_key_dance)
				{
					BackEnd.BackendReturnObject bro = Backend.Probability.GetProbability(jsonProbablityCard[i]["selectedProbabilityCardFile"]["M"]["uuid"]["S"].str);
					if (BackendSignUp.instance.BackendIsDevelop()) {Debug.LogFormat("GetProbability bro {0}", bro);}
					JsonData json = bro.GetReturnValuetoJSON();
					string[] array = json["element"]["idx"]["S"].ToString().Split(',');
					resultIdx = int.Parse(array[UnityEngine.Random.Range(0, array.Length)]);
					if (BackendSignUp.instance.BackendIsDevelop()) {Debug.LogFormat("resultIdx {0}", resultIdx);}
					break;
				}
			}

			if (resultIdx > 0)
			{
				Dance table_dance = GameInfoTable.GetInstance().GetTable_Dance();
				var check = GameInfoDataBase.GetInstance().GetData_Dance(resultIdx);
				if (check != null)
				{
					if (BackendSignUp.instance.BackendIsDevelop()) {Debug.Log("이미 소지중인 아이템입니다");}
				}
				else
				{
					Param param = new Param();
					param.Add(table_dance.idx_property_key, resultIdx.ToString());
					BackEnd.BackendReturnObject bro = BackendSignUp.instance.InsertTableData(table_dance.table_key, param);
					if (BackendSignUp.instance.BackendIsDevelop()) {Debug.Log(bro);}

					if (bro.IsSuccess())
					{
						bro.Clear();
						bro = BackendSignUp.instance.GetTableData(table_dance.table_key);
						if (BackendSignUp.instance.BackendIsDevelop()) {Debug.Log(bro);}

						if (!bro.IsSuccess())
						{
							return;
						}
					}
					else
					{
						return;
					}
				}
			}
		}

		/// <summary>
		/// Same flow as BTNGacha_AccessorieHead, using gacha_key_face, the Face table and
		/// GetData_Face.
		/// </summary>
		public void BTNGacha_Face()
		{
			int resultIdx = -1;
			JSONObject jsonProbablityCard = GetProbabilityCardRows();
			GachaData table = GameInfoTable.GetInstance().GetTable_Gacha();
			for (int i = 0; i < jsonProbablityCard.Count; i++)
			{
				if (jsonProbablityCard[i]["probabilityCardName"]["S"].str == table.gacha_key_face)
				{
					BackEnd.BackendReturnObject bro = Backend.Probability.GetProbability(jsonProbablityCard[i]["selectedProbabilityCardFile"]["M"]["uuid"]["S"].str);
					if (BackendSignUp.instance.BackendIsDevelop()) {Debug.LogFormat("GetProbability bro {0}", bro);}
					JsonData json = bro.GetReturnValuetoJSON();
					string[] array = json["element"]["idx"]["S"].ToString().Split(',');
					resultIdx = int.Parse(array[UnityEngine.Random.Range(0, array.Length)]);
					if (BackendSignUp.instance.BackendIsDevelop()) {Debug.LogFormat("resultIdx {0}", resultIdx);}
					break;
				}
			}

			if (resultIdx > 0)
			{
				Face table_face = GameInfoTable.GetInstance().GetTable_Face();
				var check = GameInfoDataBase.GetInstance().GetData_Face(resultIdx);
				if (check != null)
				{
					if (BackendSignUp.instance.BackendIsDevelop()) {Debug.Log("이미 소지중인 아이템입니다");}
				}
				else
				{
					Param param = new Param();
					param.Add(table_face.idx_property_key, resultIdx.ToString());
					BackEnd.BackendReturnObject bro = BackendSignUp.instance.InsertTableData(table_face.table_key, param);
					if (BackendSignUp.instance.BackendIsDevelop()) {Debug.Log(bro);}

					if (bro.IsSuccess())
					{
						bro.Clear();
						bro = BackendSignUp.instance.GetTableData(table_face.table_key);
						if (BackendSignUp.instance.BackendIsDevelop()) {Debug.Log(bro);}

						if (!bro.IsSuccess())
						{
							return;
						}
					}
					else
					{
						return;
					}
				}
			}
		}
	}
}
