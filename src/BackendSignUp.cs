/*
 * Runs the game's start-up against the backend SDK and holds the server-facing helpers that
 * gameplay code calls later. A persistent singleton initializes the SDK and checks server time,
 * server status and app version. It then signs the player in through Google Play Games and walks a
 * fixed chain of table loads: data, character, accessories, face, dance, public info and friends.
 * Each step calls the next only while the active scene has build index 0, and the chain ends by
 * loading scene 1 asynchronously. Loaded rows go to GameInfoDataBase, and the update, social and
 * rank methods read them back for inDate values and current counts. Synchronous calls block the
 * frame, while the coroutine variants start an SDK call with a callback and yield until that
 * callback has stored its result.
 */
using System;
using System.Collections;
using System.IO;
using System.Security;
using System.Text;
using BackEnd;
using UnityEngine;
using BackEnd.Tcp;
using UnityEngine.Networking;
using BackEnd.Util;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Nearby;
using LitJson;
using UnityEngine.SceneManagement;

namespace PelreLin
{
    /// <summary>
    /// Persistent singleton. The first instance goes into instance and survives scene loads, and
    /// any later copy destroys itself in Awake, so other code reaches this object through
    /// BackendSignUp.instance.
    /// </summary>
    public class BackendSignUp : MonoBehaviour {
        public delegate void bannerFuntion();
        /// <summary>
        /// Set only by the first Awake, so it is null for any caller that runs before an Awake has
        /// happened.
        /// </summary>
        public static BackendSignUp instance;
        public TheBackendSettings theBackendSettings;
        public StoreType storeType;
        /// <summary>
        /// ID token that GPGSLogin stores just before BackendGoogleSign reads it; it is null when
        /// GetTokens found no authenticated user.
        /// </summary>
        string GPGSToken = string.Empty;
        string Indate = string.Empty;
        /// <summary>
        /// Looked up once in Start. Every popup and lock screen of the start-up flow goes through
        /// it, so an InitBackentScene must exist in the scene when Start runs, or those calls hit a
        /// null reference.
        /// </summary>
        InitBackentScene initBackentScene;
        /// <summary>
        /// Fixed credential constants; BackendEditorWinSign passes the first two as id and password
        /// to custom login and custom sign-up.
        /// </summary>
        const string TESTID = "TESTID_23";
        const string TESTPW = "TESTID_23";
        const string TESTNK = "TESTID_23";
        public static bannerFuntion bnerFuntion;
        /// <summary>
        /// Set to true by ErrorWhile when that coroutine starts; nothing in this class sets it back
        /// to false.
        /// </summary>
        public bool bErrorWhile;
        /// <summary>
        /// Returns false unconditionally, so every block guarded by this check is skipped,
        /// including the develop-only logging throughout the class.
        /// </summary>
        public bool BackendIsDevelop()
        {
           
            return false;
        }
        
        /// <summary>
        /// Blocking wrapper that writes the fields in param into the row of table_name identified
        /// by inDate and returns the SDK result unchanged. GetTable_data checks IsSuccess on it;
        /// UpdateGold and the TBC2 methods discard it.
        /// </summary>
        public BackendReturnObject UpdateTableData(string table_name, Param param, string inDate)
        {

			return Backend.GameInfo.Update(table_name, inDate, param);
				
        }

        /// <summary>
        /// Reads the cached data row, where gold sits under the key of the first Data entry as a
        /// string in the "S" field, and writes gold plus or minus iValue. Example: cached "500",
        /// iValue 30 and bPlus false give "470". With playCount true, the counter under the tenth
        /// entry's key goes up by one in the same update. int.Parse throws if a cached value is not
        /// a plain integer.
        /// </summary>
        public IEnumerator AUpdate_data_gold(int iValue, bool bPlus, bool playCount)
        {
            Data[] dataTable = GameInfoTable.GetInstance().GetTable_Data();
            string data_key = dataTable[0].key;
            JSONObject table_data = GameInfoDataBase.GetInstance().GetData_data();

            // The row is addressed by the inDate of the cached row, so GetTable_data must have
            // cached the "data" table before this runs.
            string inDate = table_data["inDate"]["S"].str;
            Param param = new Param();

            int data_gold = int.Parse(table_data[data_key]["S"].str);

            int valGold = (bPlus ? data_gold + iValue : data_gold - iValue);

            param.Add(data_key, valGold.ToString());

            if (playCount)
            {
                int playCountTemp = int.Parse(table_data[dataTable[9].key]["S"].str);
                ++playCountTemp;
                param.Add(dataTable[9].key, playCountTemp.ToString());
            }
            
            
            // BRO starts null so the loop below can tell when the asynchronous update's callback
            // has delivered a result; the coroutine resumes once per frame until then.
            BackendReturnObject BRO = null;
            Backend.GameInfo.Update("data", inDate, param, (callback) => {  BRO = callback; });

            while (BRO == null)
            {
                yield return null;
            }

            // The outcome is only logged, and only on failure in develop mode; this coroutine does
            // not modify the JSONObject returned by GetData_data.
            if(BRO.IsSuccess())
            {
            }
            else
            {
                if (BackendIsDevelop())
                    Debug.LogFormat("<color=red> Error {0}</color>", BRO.GetMessage());
            }
        }

        /// <summary>
        /// Blocking insert of a new row that returns the SDK result. GetTable_data uses it for a
        /// first data row, and the face and dance loaders use it for their default rows.
        /// </summary>
        public BackendReturnObject InsertTableData(string table_name, Param param)
        {
            return Backend.GameInfo.Insert(table_name, param);
        }

        /// <summary>
        /// Blocking fetch of the player's rows in table_name. On success only the "rows" array is
        /// cached under the table name; the result is returned either way so the caller can inspect
        /// the status code.
        /// </summary>
        public BackendReturnObject GetTableData(string table_name)
        {
            BackendReturnObject bro = Backend.GameInfo.GetPrivateContents(table_name);

            if (BackendIsDevelop())
                Debug.LogFormat("GetTableData GetPrivateContents {0} {1}", table_name , bro);
            if (bro.IsSuccess())
            {
                var jsonData = JSONObject.Create(bro.GetReturnValue(), -2, false, false)["rows"];
                GameInfoDataBase.GetInstance().AddGameData(table_name, jsonData);
            }
            return bro;
        }

        /// <summary>
        /// The saved index takes precedence over the system language in GetLanguageNumber on every
        /// later run.
        /// </summary>
        public void SetChangeLanguage(int lngIdx)
        {
            PlayerPrefs.SetInt("activeLanguage", lngIdx);
        }

        /// <summary>
        /// Without a saved choice, maps the device language to an index, for example Japanese to 2
        /// and Russian to 9; any unlisted language gets 1, the same as English. PlayerPrefs.GetInt
        /// returns 0 for a missing key, so the value read first is used only after HasKey confirms
        /// the key exists.
        /// </summary>
        public int GetLanguageNumber()
        {
            int activeLanguage = PlayerPrefs.GetInt("activeLanguage");
            if (PlayerPrefs.HasKey("activeLanguage") == false)
            {
                SystemLanguage systemLanguage = Application.systemLanguage;
                switch (systemLanguage)
                {
                    case SystemLanguage.Korean:
                        return 0;
                    case SystemLanguage.English:
                        return 1;
                    case SystemLanguage.Japanese:
                        return 2;
                    case SystemLanguage.ChineseSimplified:
                        return 3;
                    case SystemLanguage.ChineseTraditional:
                        return 4;
                    case SystemLanguage.Vietnamese:
                        return 5;
                    case SystemLanguage.Portuguese:
                        return 6;
                    case SystemLanguage.French:
                        return 7;
                    case SystemLanguage.Russian:
                        return 9;
                    default:
                        return 1;
                }
            }
            else
            {
                return activeLanguage;
            }
        }

        /// <summary>
        /// Sets bErrorWhile and then yields every frame in an endless loop. The coroutine never
        /// finishes on its own and ends only when it is stopped or its MonoBehaviour is destroyed
        /// or disabled.
        /// </summary>
        public IEnumerator ErrorWhile()
        {
            bErrorWhile = true;
            while (true)
            {
                if (BackendIsDevelop())
                    Debug.LogFormat("ErrorWhile {0}", bErrorWhile);
                yield return null;
            }
        }

        /// <summary>
        /// True only when the active scene has build index 0. Each loader checks this before
        /// calling the next one, so running a loader from another scene refreshes just its own
        /// table instead of replaying the whole chain.
        /// </summary>
        bool IsLoadDataScene()
        {
            var nowScene = SceneManager.GetActiveScene();
            if (nowScene.buildIndex == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Builds "player" followed by the digits of the local time of day. TimeSpan's default text
        /// "hh:mm:ss.fffffff" is split on ':' and '.', so 13:05:42.1234567 gives
        /// "player1305421234567". A zero fraction is omitted from that text and gives a shorter id,
        /// and two calls within the same tick return the same string.
        /// </summary>
        public string GetUniqueID()
        {
            System.DateTime currentTime = DateTime.Now;
            TimeSpan t = currentTime.TimeOfDay;
            string[] fields = (t.ToString()).Split(':', '.');
            string newDateFormatPlusText = "player";
            for (var i = 0; i < fields.Length; ++i)
            {
                newDateFormatPlusText += fields[i];
            }
            return newDateFormatPlusText;
        }

        /// <summary>
        /// Keeps the first instance across scene loads. A duplicate destroys its own GameObject and
        /// returns before the settings below are applied again.
        /// </summary>
        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (instance != this)
            {
                Destroy(gameObject);
                return;
            }

            // Forces the settings asset into non-develop mode on every start; Start logs this
            // value.
            theBackendSettings.isDevelop = false;

            //해상도 맞춤화
            QualitySettings.SetQualityLevel(2);
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            // The game runs capped at 40 frames per second, keeps the screen awake and keeps
            // running while in the background.
            Application.targetFrameRate = 40;
            Application.runInBackground = true;
            Screen.SetResolution(1280, 720, true);

            // The network service is set to pick the best region for connections.
            PhotonNetwork.PhotonServerSettings.HostType = ServerSettings.HostingOption.BestRegion;

            // GetString returns an empty string for a missing key, so this branch runs while no
            // nickname has been saved. It sets music and effect volume to 1 and turns push and
            // vibration on; the push value of 1 makes PushSetting register the device token later.
            if (PlayerPrefs.GetString("TM_playerName") == string.Empty)
            {
                PlayerPrefs.SetFloat("musicSound", 1.0f);
                PlayerPrefs.SetFloat("effectSound", 1.0f);
                PlayerPrefs.SetInt("push", 1);
                PlayerPrefs.SetInt("vibration", 1);
            }             
        }

        /// <summary>
        /// Configures Google Play Games to request an ID token, which GetTokens relies on, and
        /// activates it before the backend SDK starts. If the SDK is already initialized, the
        /// callback is called directly, so the start-up chain runs either way.
        /// </summary>
        public void Start()
        {
            PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
                .RequestServerAuthCode(false)
                .RequestIdToken().Build();

            PlayGamesPlatform.InitializeInstance(config);
            PlayGamesPlatform.DebugLogEnabled = true;
            PlayGamesPlatform.Activate();

            initBackentScene = FindObjectOfType<InitBackentScene>();

            if (Backend.IsInitialized == false)
            {
                Backend.Initialize(backendCallback);
            }
            else
            {
                backendCallback();
            }

            Debug.LogFormat("<color=yellow>IsDevelop : {0}</color>", theBackendSettings.isDevelop);

            if(BackendIsDevelop())
                Debug.Log("PlayerPrefs.GetString (PrefsKeys.playerName) : " + PlayerPrefs.GetString("TM_playerName"));
        }

        /// <summary>
        /// First step of the start-up chain. After a successful initialization, a server-time
        /// request serves as a connectivity check. Failure of either the initialization or the time
        /// request shows the network error popup; success moves on to the server status check.
        /// </summary>
        void backendCallback()
        {
            if (Backend.IsInitialized)
            {
                if (BackendIsDevelop())
                    Debug.Log("뒤끝 초기화 성공");
                BackendReturnObject bro = Backend.Utils.GetServerTime();
                if (bro.IsSuccess())
                {
                    if (BackendIsDevelop())
                    {
                        Debug.LogFormat("GetServerTime {0}", bro.GetReturnValue());
                        Debug.Log(Backend.Utils.GetGoogleHash());
                    }
                        
                    BackendGetServerStatus();
                }
                else
                {
                    initBackentScene.POPNetworkError();
                }

            }
            else
            {
                if (BackendIsDevelop())
                    Debug.Log("뒤끝 초기화 실패");
                initBackentScene.POPNetworkError();
            }
        }


        /// <summary>
        /// Reads the numeric serverStatus. A value of 0 continues to the version check, while 1 and
        /// 2 show the lock screen. Any other value, or a failed request, ends start-up here without
        /// a popup.
        /// </summary>
        void BackendGetServerStatus()
        {
            var bro = Backend.Utils.GetServerStatus();
            if (bro.IsSuccess())
            {
                JSONObject json = JSONObject.Create(bro.GetReturnValue(), -2, false, false);
                int serverStatus = (int)json["serverStatus"].n;
                switch (serverStatus)
                {
                    case 0: //정상상태
                        BackendGetLatestVersion();
                        break;

                    case 1: //오프라인 상태
                        if (BackendIsDevelop())
                            Debug.Log("서버 오프라인 상태");
                        initBackentScene.ServerLock();

                        break;


                    case 2: //점검중
                        if (BackendIsDevelop())
                            Debug.Log("서버 점검중");
                        initBackentScene.ServerLock();

                        break;

                    default:
                        break;
                }
            }
        }
        
        /// <summary>
        /// Compares the server's version string with Application.version by plain inequality. Any
        /// difference, including a server version lower than the app's, sends the player to
        /// UpdateStore with the server's type value; an exact match continues to sign-in. A failed
        /// request does neither.
        /// </summary>
        void BackendGetLatestVersion()
        {
            var bro = Backend.Utils.GetLatestVersion();
            if (bro.IsSuccess())
            {
                JSONObject json = JSONObject.Create(bro.GetReturnValue(), -2, false, false);
                string version      = json["version"].str;
                int type         = (int)json["type"].n;

                if (version != Application.version)
                {
                    initBackentScene.UpdateStore(type);
                }
                else
                {
                    LoginReady();
                }
            }
        }

        /// <summary>
        /// Public entry to sign-in, so other code can restart it without repeating the server and
        /// version checks.
        /// </summary>
        public void LoginReady()
        {
            GPGSLogin();
        }

        /// <summary>
        /// Returns the Google Play Games ID token when the local user is authenticated, otherwise
        /// null. The token exists only because Start configured RequestIdToken.
        /// </summary>
        public string GetTokens()
        {
            if (PlayGamesPlatform.Instance.localUser.authenticated)
            {
                string _IDtoken = PlayGamesPlatform.Instance.GetIdToken();
                if (BackendIsDevelop())
                    Debug.LogFormat("_IDtoken : {0}", _IDtoken);
                return _IDtoken;
            }
            else
            {
                if (BackendIsDevelop())
                    Debug.Log("접속되어있지 않습니다. PlayGamesPlatform.Instance.localUser.authenticated :  fail");
                return null;
            }
        }
        
        /// <summary>
        /// Reuses an existing Google Play Games session or starts authentication. Both success
        /// paths store the token first and then sign into the backend with it.
        /// </summary>
        public void GPGSLogin()
        {
            if (Social.localUser.authenticated)
            {
                if (BackendIsDevelop())
                    Debug.Log("GPGS 로그인 되어있음");
                GPGSToken = GetTokens();
                BackendGoogleSign();
            }
            else
            {
                Social.localUser.Authenticate((bool success) =>
                    {
                        if (success)
                        {
                            if (BackendIsDevelop())
                                Debug.Log("GPGS 로그인 성공");
                            GPGSToken = GetTokens();
                            BackendGoogleSign();
                        }
                        else
                        {
                            if (BackendIsDevelop())
                                Debug.Log("GPGS 로그인 실패");
                            // A failed authentication schedules this method again after one
                            // second, so sign-in keeps retrying until it succeeds. Invoke finds
                            // the method by its string name, so renaming GPGSLogin breaks the
                            // retry.
                            Invoke("GPGSLogin", 1.0f);
                        }
                    });
                    
            }

        }

        /// <summary>
        /// Signs into the backend with the Google token and a store word chosen from storeType; any
        /// other store type sends an empty string. Status 200 is an existing member and continues
        /// to user info. Status 201 is a newly created member and opens the nickname popup, whose
        /// input ends in CreateNickname. Statuses 401 and 403 are only logged, and any other code
        /// is ignored.
        /// </summary>
        void BackendGoogleSign()
        {
            string storeWord = string.Empty;
            if (storeType == StoreType.GOOGLE)
                storeWord = "google_store";
            else if (storeType == StoreType.ONE_STORE)
                storeWord = "one_store";

          BackendReturnObject bro = Backend.BMember.AuthorizeFederation(GPGSToken, FederationType.Google, storeWord);

            if (BackendIsDevelop())
                Debug.LogFormat("BackendGoogleSign bro {0}", bro);

            string strStatusCode = bro.GetStatusCode();

            switch (strStatusCode)
            {
                case "200": GetUserInfo(); break;

                case "201":
                    initBackentScene.NickCreatePopUp();
                    if (BackendIsDevelop())
                        Debug.Log("신규 회원이다. 닉네임을 설정하도록 팝업띄운다.");
                    break;

                case "401":
                    if (BackendIsDevelop())
                        Debug.Log("잘못된 google 해시키");
                    break;

                case "403":
                    if (BackendIsDevelop())
                        Debug.Log("차단된 유저입니다.팝업띄운다.");
                    break;
            }
        }

        /// <summary>
        /// Custom-id login with the fixed constants. On 200 it continues to user info. On 401 it
        /// signs up with the same credentials and opens the nickname popup if that succeeds. If the
        /// sign-up fails, it calls itself and starts over with a new login, repeating until a login
        /// or a sign-up succeeds.
        /// </summary>
        void BackendEditorWinSign()
        {
            BackendReturnObject bro = Backend.BMember.CustomLogin(TESTID, TESTPW, string.Empty);
            string strStatusCode = bro.GetStatusCode();

            switch (strStatusCode)
            {
                case "200": GetUserInfo(); break;

                case "201": break;

                case "401":

                    bro.Clear();
                    bro = Backend.BMember.CustomSignUp(TESTID, TESTPW, string.Empty);
                    if (BackendIsDevelop())
                        Debug.LogFormat("CustomSignUp bro {0}", bro);
                    if (bro.IsSuccess())
                    {
                        initBackentScene.NickCreatePopUp();
                        if (BackendIsDevelop())
                            Debug.Log("신규 회원이다.");
                    }
                    else
                    {
                        BackendEditorWinSign();
                    }

                    break;

                case "403":
                    if (BackendIsDevelop())
                        Debug.Log("차단된 유저입니다.팝업띄운다.");
                    break;
            }
        }
        /// <summary>
        /// Commas are removed before submission, so "a,b" is sent as "ab". Success continues to
        /// GetUserInfo. Status 409 reopens the nickname popup so another name can be tried, and 400
        /// is only logged.
        /// </summary>
        public void CreateNickname(string crt_nickName)
        {
            crt_nickName = crt_nickName.Replace(",", string.Empty);
            BackendReturnObject bro = Backend.BMember.CreateNickname(false, crt_nickName);

            if (BackendIsDevelop())
                Debug.LogFormat("CreateNickname bro {0}", bro);
            if (bro.IsSuccess())
            {
                GetUserInfo();
            }
            else
            {
                string strStatusCode = bro.GetStatusCode();

                switch (strStatusCode)
                {
                    case "409":
                        if (BackendIsDevelop())
                            Debug.Log("닉네임 중복, 다른닉네임 설정하도록 팝업띄운다.");
                        initBackentScene.NickCreatePopUp();
                        break;

                    case "400":
                        if (BackendIsDevelop())
                            Debug.Log("access_token을 확인할 수 없다");
                        break;
                }
            }
        }

        // 유저 정보
        void GetUserInfo()
        {
            //유져 주문 목록 조회
            BackendReturnObject bro = BackendTBC.instance.GetProducts();

            // The purchase product query must succeed before user info is read; if it fails, the
            // method returns and start-up goes no further.
            if (bro.IsSuccess())
            {
            }
            else
            {
                return;
            }



            // The previous result is cleared before the variable is reused for the user-info
            // request.
            bro.Clear();

            bro = Backend.BMember.GetUserInfo();

            if (BackendIsDevelop())
                Debug.LogFormat("GetUserInfo bro {0}", bro);

            if (bro.IsSuccess())
            {
                var jsonRow = JSONObject.Create(bro.GetReturnValue(), -2, false, false)["row"];

                // ToString gives the node's JSON text, and a JSON null prints as "null", which
                // marks a member without a nickname yet. The else branch reads .str to store the
                // nickname without quotes.
                string strNick = jsonRow["nickname"].ToString();

                if (strNick == "null")
                {
                    initBackentScene.NickCreatePopUp();

                }
                else
                {
                    // The saved nickname is what GetTable_publicContents looks up later and what
                    // Awake checks to detect a first run.
                    PlayerPrefs.SetString("TM_playerName", jsonRow["nickname"].str);
                    if (BackendIsDevelop())
                        Debug.Log(PlayerPrefs.GetString("TM_playerName"));

                    GetChartAndSave();
                }
            }
            else
            {
                string strStatusCode = bro.GetStatusCode();

                switch (strStatusCode)
                {
                    case "400":
                        if (BackendIsDevelop())
                            Debug.Log("access_token을 확인할 수 없다");
                        break;
                }

                if (BackendIsDevelop())
                    Debug.Log("유저 기본 정보 로드실패2");
            }
        }

        /// <summary>
        /// Downloads and stores the charts. Only when the chart list has at least one row does it
        /// connect the in-app purchase service and load the data table; an empty list or a failed
        /// request ends start-up here.
        /// </summary>
        void GetChartAndSave()
        {
            var chartAllBro = Backend.Chart.GetChartAndSave();

            if (BackendIsDevelop())
                Debug.LogFormat("<color=yellow> GetChartAndSave bro {0} </color>", chartAllBro);

            if (chartAllBro.IsSuccess())
            {
                JsonData json = chartAllBro.GetReturnValuetoJSON()["rows"];

                if (json.Count == 0)
                {
                    if (BackendIsDevelop())
                    {
                        Debug.Log("차트 목록이 0개다.");
                    }
                }
                else
                {
                    if (BackendIsDevelop())
                    {
                        Debug.Log("유저 게임 데이터를 받아온다.");
                    }


                    Onestore_IapUi.instance.connectService();
                    
                    GetTable_data();
                }
            }
            else
            {
                if (BackendIsDevelop())
                    Debug.Log("차트 데이터 오류");
            }
        }

        /// <summary>
        /// Loads the player's "data" row. If no row exists, defaults from GameInfoDataBase are
        /// inserted and the method calls itself to read them back. If a row exists,
        /// GetParamNewUpdateData lists the fields to write; when that list is non-empty the row is
        /// updated and read again. Only a pass with nothing left to write caches the row, applies
        /// the push setting and continues to the character table.
        /// </summary>
        public void GetTable_data()
        {
            var tableData = Backend.GameInfo.GetPrivateContents("data");

            if (tableData.IsSuccess())
            {
                // Only the first row is used; an empty rows array produces the null handled below.
                var jsonData = JSONObject.Create(tableData.GetReturnValue(), -2, false, false)["rows"][0];

                if (jsonData == null)
                {
                    BackendReturnObject bro;
                    var param = GameInfoDataBase.GetInstance().GetParamInsertData();

                    if (BackendIsDevelop())
                        Debug.Log("null" + param.GetJson());

                    // The first read result is cleared before the insert result takes over.
                    tableData.Clear();
                    bro = InsertTableData("data", param);

                    if (bro.IsSuccess())
                    {
                        GetTable_data();
                    }
                }
                else
                {
                    var param = GameInfoDataBase.GetInstance().GetParamNewUpdateData(jsonData);

                    // A non-empty parameter list means the stored row lacks some fields or needs
                    // changes, so caching waits for a pass where the list is empty.
                    if (param.GetValue().Count > 0)
                    {
                        tableData.Clear();

                        var bro = UpdateTableData("data", param, jsonData["inDate"]["S"].str);


                        if (bro.IsSuccess())
                        {
                            GetTable_data();
                            return;
                        }
                        // A failed update returns without caching the row, so the remaining load
                        // steps do not run.
                        return;
                    }

                    // This cached row is what GetData_data returns to AUpdate_data_gold,
                    // UpdateGold and the TBC2 methods.
                    GameInfoDataBase.GetInstance().AddGameData("data", jsonData);

                    //동의 요구
                    PushSetting();

                    if (IsLoadDataScene())
                        GetTable_character();
                }
            }
            else
            {

            }
        }

        /// <summary>
        /// 앱에서 푸쉬 수신이 체크되어있으면 토큰 등록, 해제되어있다면 토큰 제거 
        /// </summary>
        public void PushSetting()
        {
            // A stored value of 1 registers the device token for push; any other value, including
            // 0, removes it. Awake writes 1 on a first run.
            bool _bSwichStates = PlayerPrefs.GetInt("push") == 1;
            if (_bSwichStates == true)//앱 수신 체크
            {          
                Backend.Android.PutDeviceToken();
            }
            else//앱 수신 체크를 풀었을때 토큰을 제거해준
            {
                Backend.Android.DeleteDeviceToken();
            }
        }


        /// <summary>
        /// Strips commas the same way CreateNickname does and returns the SDK result, so the caller
        /// can react to status codes such as a duplicate name.
        /// </summary>
        public BackendReturnObject NickNameChange(string cNick)
        {
            cNick = cNick.Replace(",", string.Empty);
            return Backend.BMember.UpdateNickname(false, cNick);
        }


        /// <summary>
        /// Blocking update of the "data" table with the same effect as UpdateTableData("data",
        /// ...).
        /// </summary>
        public BackendReturnObject UpdateGameInfo_data(string inDate, Param param)
        {
            return Backend.GameInfo.Update("data", inDate, param);
        }
        /// <summary>
        /// Blocking counterpart of the gold part of AUpdate_data_gold. It waits for the server,
        /// discards the result and leaves the play counter alone. Example: cached "200", iValue 50
        /// and bPlus true write "250".
        /// </summary>
        public void UpdateGold(int iValue, bool bPlus)
        {
            Data[] dataTable = GameInfoTable.GetInstance().GetTable_Data();
            string data_key = dataTable[0].key;
            JSONObject table_data = GameInfoDataBase.GetInstance().GetData_data();
            string inDate = table_data["inDate"]["S"].str;
            Param param = new Param();

            int data_gold = int.Parse(table_data[data_key]["S"].str);

            int valGold = (bPlus ? data_gold + iValue : data_gold - iValue); 

            param.Add(data_key, valGold.ToString());
            

            UpdateTableData("data", param, inDate);

        }
        /// <summary>
        /// Raises the value under the second Data entry's key by one and stores, under the seventh
        /// entry's key, the server time plus five minutes. Example: a stored "2" becomes "3", and a
        /// server time of 10:00 is written as 10:05.
        /// </summary>
        public void UpdateTBC2Increase()
        {
            Data[] dataTable = GameInfoTable.GetInstance().GetTable_Data();
            string data_key = dataTable[1].key;
            JSONObject table_data = GameInfoDataBase.GetInstance().GetData_data();
            Param param = new Param();

            int data_tbc2 = int.Parse(table_data[data_key]["S"].str);

            data_tbc2++;

            param.Add(data_key, data_tbc2.ToString());

            //데이터 시간
            string serverTime = GameInfoDataBase.GetServerTime();
            // Any double quotes around the server time are stripped before parsing. DateTime.Parse
            // and ToString both use the current culture, so the stored time text follows the
            // device's culture.
            DateTime dateTime = DateTime.Parse(serverTime.Replace("\"", string.Empty));
            DateTime tbc2ChargeTime = dateTime.AddMinutes(5);


            param.Add(dataTable[6].key, tbc2ChargeTime.ToString());

            string inDate = table_data["inDate"]["S"].str;
            UpdateTableData("data", param, inDate);
        }
        /// <summary>
        /// Writes the value under the second Data entry's key minus dedValue. A stored 3 with
        /// dedValue 5 writes "-2", and a negative dedValue raises the value.
        /// </summary>
        public void UpdateTBC2Deduction(int dedValue)
        {
            Data[] dataTable = GameInfoTable.GetInstance().GetTable_Data();
            string data_key = dataTable[1].key;

            JSONObject table_data = GameInfoDataBase.GetInstance().GetData_data();

            string inDate = table_data["inDate"]["S"].str;
            Param param = new Param();

            int data_tbc2 = int.Parse(table_data[data_key]["S"].str);

            int data_tbc2_tt = data_tbc2 - dedValue;

            param.Add(data_key, data_tbc2_tt.ToString());            

            UpdateTableData("data", param, inDate);
        }

        /// <summary>
        /// Loads the character table. An empty table gets one row from NewCharacterInsertInfo(0);
        /// otherwise each row goes through ParamUpdate_Character and is updated when that returns
        /// fields. Any write triggers a single re-read, so the cache holds the server's rows. The
        /// rows are then cached and the chain continues to the head accessories. The last SDK
        /// result is returned.
        /// </summary>
        public BackendReturnObject GetTable_character()
        {
            Character characterInfo = GameInfoTable.GetInstance().GetTable_Character();

            bool bUpdate = false;
            BackendReturnObject bro = Backend.GameInfo.GetPrivateContents(characterInfo.table_key);

            if (BackendIsDevelop())
                Debug.LogFormat("GetTable_character bro {0}", bro);
            if (bro.IsSuccess())
            {
                JSONObject tableData = JSONObject.Create(bro.GetReturnValue(), -2, false, false)["rows"];

                if (tableData.Count == 0)
                {

                    Param param = GameInfoDataBase.GetInstance().NewCharacterInsertInfo(0);
                    
                    bro.Clear();
                    bro = Backend.GameInfo.Insert(characterInfo.table_key, param);


                    if (BackendIsDevelop())
                        Debug.LogFormat(" Backend.GameInfo.Insert character bro {0}", bro);

                    if (bro.IsSuccess()) 
                    {
                    }

                    // Set even when the insert failed, so the re-read below happens either way.
                    bUpdate = true;
                }
                else
                {
                    //데이터 차트updata관리
                    for (int i = 0; i < tableData.Count; ++i)
                    {
                        Param param = GameInfoDataBase.GetInstance().ParamUpdate_Character(tableData[i]);

                        if (param.GetValue().Count > 0)
                        {
                            string inDate = tableData[i]["inDate"]["S"].str;

                            bro.Clear();
                            bro = Backend.GameInfo.Update(characterInfo.table_key, inDate, param);

                            if (BackendIsDevelop())
                                Debug.LogFormat(" Backend.GameInfo.Update character bro {0}", bro);

                            if (bro.IsSuccess())
                            {
                            }

                            bUpdate = true;
                        }

                        
                    }
                }

                // A single re-read follows all the writes rather than one per row.
                if(bUpdate)
                {
                    bro.Clear();
                    tableData.Clear();
                    bro = Backend.GameInfo.GetPrivateContents(characterInfo.table_key);
                    tableData = JSONObject.Create(bro.GetReturnValue(), -2, false, false)["rows"];


                    if (BackendIsDevelop())
                        Debug.LogFormat(" Backend.GameInfo.GetPrivateContents character bro {0}", bro);

                    if (bro.IsSuccess())
                    {
                    }
                }




                GameInfoDataBase.GetInstance().AddGameData(characterInfo.table_key, tableData);
                if (IsLoadDataScene())
                    LoadTableData_accessorieHead();
            }

            return bro;
        }

        /// <summary>
        /// Fetches and caches the head accessory rows. Unlike face and dance, no default row is
        /// created when the table is empty. Continues to body accessories while in scene 0.
        /// </summary>
        BackendReturnObject LoadTableData_accessorieHead()
        {
            AccessorieHead accessorieHeadInfo = GameInfoTable.GetInstance().GetTable_AccessorieHead();
            BackendReturnObject bro = Backend.GameInfo.GetPrivateContents(accessorieHeadInfo.table_key);

            if (BackendIsDevelop())
                Debug.Log("GetPrivateContents accessorieHead bro : " + bro);

            JSONObject tableData = JSONObject.Create(bro.GetReturnValue(), -2, false, false)["rows"];
            if (bro.IsSuccess())
            {
            }


            GameInfoDataBase.GetInstance().AddGameData(accessorieHeadInfo.table_key, tableData);
            if (IsLoadDataScene())
                LoadTableData_accessorieBody();
            return bro;
        }

        /// <summary>
        /// Same pattern as the head accessories: fetch, cache under the table key, then continue to
        /// the right-hand weapon while in scene 0.
        /// </summary>
        BackendReturnObject LoadTableData_accessorieBody()
        {
            AccessorieBody accessorieBodyInfo = GameInfoTable.GetInstance().GetTable_AccessorieBody();
            BackendReturnObject bro = Backend.GameInfo.GetPrivateContents(accessorieBodyInfo.table_key);

            if (BackendIsDevelop())
                Debug.Log("GetPrivateContents accessorieBody bro : " + bro);

            JSONObject tableData = JSONObject.Create(bro.GetReturnValue(), -2, false, false)["rows"];
            if (bro.IsSuccess())
            {
            }
            GameInfoDataBase.GetInstance().AddGameData(accessorieBodyInfo.table_key, tableData);
            if (IsLoadDataScene())
                LoadTableData_accessorieWeaponR();
            return bro;
        }

        /// <summary>
        /// Same pattern again; continues to the face table while in scene 0.
        /// </summary>
        BackendReturnObject LoadTableData_accessorieWeaponR()
        {
            AccessorieWeaponR accessorieWeaponRInfo = GameInfoTable.GetInstance().GetTable_AccessorieWeaponR();
            BackendReturnObject bro = Backend.GameInfo.GetPrivateContents(accessorieWeaponRInfo.table_key);

            if (BackendIsDevelop())
                Debug.Log("GetPrivateContents accessorieWeaponR bro : " + bro);

            JSONObject tableData = JSONObject.Create(bro.GetReturnValue(), -2, false, false)["rows"];
            if (bro.IsSuccess())
            {
            }
            GameInfoDataBase.GetInstance().AddGameData(accessorieWeaponRInfo.table_key, tableData);
            if (IsLoadDataScene())
                LoadTableData_face();
            return bro;
        }

        /// <summary>
        /// Fetches the face rows and, when there are none, inserts one with the index property set
        /// to "0". The cached rows are replaced by the re-read only if both the insert and the
        /// re-read succeed; otherwise the empty array is cached. Continues to dance while in scene
        /// 0.
        /// </summary>
        BackendReturnObject LoadTableData_face()
        {
            Face faceInfo = GameInfoTable.GetInstance().GetTable_Face();
            BackendReturnObject bro = Backend.GameInfo.GetPrivateContents(faceInfo.table_key);

            if (BackendIsDevelop())
                Debug.Log("GetPrivateContents face bro : " + bro);

            JSONObject tableData = JSONObject.Create(bro.GetReturnValue(), -2, false, false)["rows"];
            if (bro.IsSuccess())
            {
                //없으면 생성
                if (tableData.Count <= 0)
                {
                    Param param = new Param();
                    param.Add(faceInfo.idx_property_key, "0");
                    bro.Clear();
                    // Goes through the static instance, which is this object once Awake has kept
                    // it.
                    bro = instance.InsertTableData(faceInfo.table_key, param);
                    if (bro.IsSuccess())
                    {
                        bro.Clear();
                        bro = Backend.GameInfo.GetPrivateContents(faceInfo.table_key);

                        if (bro.IsSuccess())
                        {
                            tableData.Clear();
                            tableData = JSONObject.Create(bro.GetReturnValue(), -2, false, false)["rows"];
                        }
                    }
                }
            }
            GameInfoDataBase.GetInstance().AddGameData(faceInfo.table_key, tableData);
            if (IsLoadDataScene())
                LoadTableData_dance();
            return bro;
        }

        /// <summary>
        /// Same pattern as the face loader, with a default dance index of "0"; continues to the
        /// public contents step while in scene 0.
        /// </summary>
        BackendReturnObject LoadTableData_dance()
        {
            Dance danceInfo = GameInfoTable.GetInstance().GetTable_Dance();
            BackendReturnObject bro = Backend.GameInfo.GetPrivateContents(danceInfo.table_key);

            if (BackendIsDevelop())
                Debug.Log("GetPrivateContents dance bro : " + bro);

            JSONObject tableData = JSONObject.Create(bro.GetReturnValue(), -2, false, false)["rows"];
            if (bro.IsSuccess())
            {
                //없으면 생성
                if (tableData.Count <= 0)
                {
                    Param param = new Param();
                    param.Add(danceInfo.idx_property_key, "0");
                    bro.Clear();
                    bro = instance.InsertTableData(danceInfo.table_key, param);
                    if (bro.IsSuccess())
                    {
                        bro.Clear();
                        bro = Backend.GameInfo.GetPrivateContents(danceInfo.table_key);

                        if (bro.IsSuccess())
                        {
                            tableData.Clear();
                            tableData = JSONObject.Create(bro.GetReturnValue(), -2, false, false)["rows"];
                        }
                    }
                }
            }
            GameInfoDataBase.GetInstance().AddGameData(danceInfo.table_key, tableData);
            if (IsLoadDataScene())
                GetTable_publicContents();

            return bro;
        }

        /// <summary>
        /// Looks up the player's own gamer inDate from the saved nickname and reads that player's
        /// public userFreedomInfo row. With no row, it inserts the initial values and calls itself
        /// to read them back. With a row, it caches it and continues to the friend list. A failed
        /// lookup, read or insert ends the chain.
        /// </summary>
        public void GetTable_publicContents()
        {            
            var nickName = PlayerPrefs.GetString("TM_playerName");
            var bro = Backend.Social.GetGamerIndateByNickname(nickName);
            if (BackendIsDevelop())
                Debug.LogFormat("GetGamerIndateByNickname userFreedomInfo bro {0}", bro);
            if (bro.IsSuccess())
            {
                // The LitJson result is indexed straight to the first row's inDate string.
                string gamerIndate = bro.GetReturnValuetoJSON()["rows"][0]["inDate"]["S"].ToString();

                bro.Clear();
                bro = Backend.GameInfo.GetPublicContentsByGamerIndate("userFreedomInfo", gamerIndate);

                if (BackendIsDevelop())
                    Debug.LogFormat("GetPublicContentsByGamerIndate userFreedomInfo bro {0}", bro);
                if (bro.IsSuccess())
                {
                    var jsonData = JSONObject.Create(bro.GetReturnValue(), -2, false, false)["rows"];
                    if (jsonData.Count == 0)
                    {
                        bro.Clear();
                        bro = Backend.GameInfo.Insert("userFreedomInfo", GameInfoDataBase.GetInstance().ParamInit_UserFreeInfo());

                        if (BackendIsDevelop())
                            Debug.LogFormat("Backend.GameInfo.Insert userFreedomInfo {0}", bro);

                        if (bro.IsSuccess())
                        {
                            GetTable_publicContents();
                        }                        
                    }
                    else
                    {
                        GameInfoDataBase.GetInstance().AddGameData("userFreedomInfo", jsonData);
                        if (IsLoadDataScene())
                            Social_GetFriends();
                    }                  
                }
            }
        }

        /// <summary>
        /// Blocking lookup that returns the first public userFreedomInfo row of the player with the
        /// given nickname. It returns null when the lookup fails, no player matches, the read fails
        /// or that player has no row.
        /// </summary>
        public JSONObject GetPublicContentsByGamerIndate(string nickname)
        {
            DataTable_userFreeInfo userFreeInfo = GameInfoTable.GetInstance().GetTable_userFreeInfo();

            var bro = Backend.Social.GetGamerIndateByNickname(nickname);
            if (BackendIsDevelop())
                Debug.LogFormat("Social.GetGamerIndateByNickname bro {0}", bro);

            if (bro.IsSuccess())
            {
                JSONObject json = JSONObject.Create(bro.GetReturnValue(), -2, false, false)["rows"];
                if (json.Count > 0)
                {
                    var indate = json[0]["inDate"]["S"].str;

                    bro = Backend.GameInfo.GetPublicContentsByGamerIndate(userFreeInfo.table_key, indate);
                    
                    if (BackendIsDevelop())
                        Debug.LogFormat("GameInfo.GetPublicContentsByGamerIndate bro {0}", bro);
                    if (bro.IsSuccess() == false)
                        return null;

                    // The LitJson rows are turned back into JSON text and reparsed, so the caller
                    // gets a JSONObject like the cached data.
                    json = JSONObject.Create(bro.GetReturnValuetoJSON()["rows"].ToJson(), -2, false, false);

                    if(json.Count > 0)
                        return json[0];
                }
            }

            return null;
        }

        /// <summary>
        /// Builds update fields from the cached userFreedomInfo row and the two rank flags, and
        /// writes them to that row's inDate. The row must have been cached by
        /// GetTable_publicContents first, and the result is discarded.
        /// </summary>
        public void UserFreeInfoSend(bool rank1 = false, bool rank2 = false)
        {
            JSONObject json = GameInfoDataBase.GetInstance().GetTableJSON_userFreedomInfo();
            Param param = GameInfoDataBase.GetInstance().ParamUpdate_UserFreeInfo(json, rank1 ,rank2);

            BackendSignUp.instance.UpdateTableData("userFreedomInfo", param, json["inDate"]["S"].str);
        }

        /// <summary>
        /// Caches the friend list under "GetFriends". This is the last load step before the main
        /// scene, and a failed request stops the chain.
        /// </summary>
        public void Social_GetFriends()
        {
            var bro = Backend.Social.Friend.GetFriendList();

            if (BackendIsDevelop())
                Debug.LogFormat("Backend.Social.Friend.GetFriendList {0}", bro);

            if (bro.IsSuccess())
            {
                var jsonData = JSONObject.Create(bro.GetReturnValue(), -2, false, false)["rows"];

                GameInfoDataBase.GetInstance().AddSocialData("GetFriends", jsonData);

                if (IsLoadDataScene())
                    GetItemTableData();
            }
        }
        /// <summary>
        /// Asynchronous read of received friend requests, cached under "GetReceivedRequestList". It
        /// yields WaitForEndOfFrame until the callback has filled bro.
        /// </summary>
        public IEnumerator Social_GetFriendsRequest()
        {
           
            BackendReturnObject bro = null;
            Backend.Social.Friend.GetReceivedRequestList((callback) =>
            {
                bro = callback;
            });

            while(bro == null)
            {
                yield return YieldInstructionCache.WaitForEndOfFrame;
            }

            if (bro.IsSuccess())
            {
                var jsonData = JSONObject.Create(bro.GetReturnValue(), -2, false, false)["rows"];

                GameInfoDataBase.GetInstance().AddSocialData("GetReceivedRequestList", jsonData);
            }
        }                    
        
        /// <summary>
        /// Asynchronous read of sent friend requests, cached under "GetSentRequestList"; nothing is
        /// cached on failure.
        /// </summary>
        public IEnumerator Social_SendFriendRequest()
        {
            
            BackendReturnObject bro = null;
            Backend.Social.Friend.GetSentRequestList((callback) =>
            {
                bro = callback;
            });

            while (bro == null)
            {
                yield return YieldInstructionCache.WaitForEndOfFrame;
            }

            if (bro.IsSuccess())
            {
                var jsonData = JSONObject.Create(bro.GetReturnValue(), -2, false, false)["rows"];

                GameInfoDataBase.GetInstance().AddSocialData("GetSentRequestList", jsonData);
            }
        }

        /// <summary>
        /// Revokes a sent request and waits for the callback, so a caller yielding on this
        /// coroutine resumes only after the server has answered. The outcome is not stored.
        /// </summary>
        public IEnumerator Social_RevokeSentRequest(string gamerInDate)
        {
            BackendReturnObject bro = null;
           
            Backend.Social.Friend.RevokeSentRequest(gamerInDate, 
                (callback) =>
                {
                    bro = callback;
                });

            while (bro == null)
            {
                yield return YieldInstructionCache.WaitForEndOfFrame;
            }

            if (bro.IsSuccess())
            {
            }
        }
        


        /// <summary>
        /// Rejects a received request and waits until the server has answered; the result is not
        /// inspected.
        /// </summary>
        public IEnumerator Social_RejectFriend(string gamerInDate)
        {
            BackendReturnObject bro = null;
            Backend.Social.Friend.RejectFriend(gamerInDate,
                (callback) =>
                {
                    bro = callback;
                });
            
            while (bro == null)
            {
                yield return YieldInstructionCache.WaitForEndOfFrame;
            }
        }

        /// <summary>
        /// Accepts a received request and waits until the server has answered; the result is not
        /// inspected.
        /// </summary>
        public IEnumerator Social_AcceptRequest(string gamerInDate)
        {
            BackendReturnObject bro = null;
            Backend.Social.Friend.AcceptFriend(gamerInDate,
                (callback) =>
                {
                    bro = callback;
                });


            while (bro == null)
            {
                yield return YieldInstructionCache.WaitForEndOfFrame;
            }
        }

        /// <summary>
        /// Blocking friend removal that returns the SDK result for the caller to check.
        /// </summary>
        public BackendReturnObject Social_BreakFriend(string gamerInDate)
        {
            return Backend.Social.Friend.BreakFriend(gamerInDate);
        }

        /// <summary>
        /// Looks up the gamer inDate for a nickname and sends a friend request to it. The string
        /// "null" marks a lookup with no rows; in that case notification 1016 is shown through the
        /// scene's UIMain and the coroutine ends, so a UIMain must exist in the scene.
        /// </summary>
        public IEnumerator Social_RegisterFindFriends(string find_nickname)
        {
            BackendReturnObject bro = null;
            Backend.Social.GetGamerIndateByNickname(find_nickname, (callback) =>
            {
                bro = callback;
            });

            while (bro == null)
            {
                yield return YieldInstructionCache.WaitForEndOfFrame;
            }

            if (bro.IsSuccess())
            {
                string gamerInDate = "null";

                LitJson.JsonData call_data = bro.GetReturnValuetoJSON()["rows"];

                if (call_data.Count > 0)
                    gamerInDate = call_data[0]["inDate"]["S"].ToString();

                if (gamerInDate == "null")
                {
                    if (BackendIsDevelop())
                    {
                        Debug.Log("친구 inDate정보가 없음");
                        Debug.Log("유저데이터가 존재하지 않습니다.");
                    }
                    FindObjectOfType<UIMain>().notificationContentWindow.WindowText(1016);

                    yield break;
                }

                if (BackendIsDevelop())
                    Debug.Log("친구 inDate정보를 가지고 친구 요청보냄");

                // Reset so the wait loop below waits for the request's own callback instead of
                // exiting at once on the lookup result.
                bro = null;
                Backend.Social.Friend.RequestFriend(gamerInDate,
                    (callback) =>
                    {
                        bro = callback;
                    });

                while (bro == null)
                {
                    yield return YieldInstructionCache.WaitForEndOfFrame;
                }



                if (bro.IsSuccess())
                {                    
                }//받는사람의 request 가 꽉 찬 경우
                else if (bro.GetStatusCode() == "412")
                {
                    if (BackendIsDevelop())
                        Debug.Log("받는사람의 request 가 꽉 찬 경우");
                }//이미 친구요청한 사람에게 다시 요청한 경우
                else if (bro.GetStatusCode() == "409")
                {
                    if (BackendIsDevelop())
                        Debug.Log("이미 친구요청한 사람에게 다시 요청한 경우");
                }
            }
        }



        /// <summary>
        /// Sends roomName as the message text to the given gamer and waits for the reply, which is
        /// only logged.
        /// </summary>
        public IEnumerator Social_SendMessage(string gamerInDate, string roomName)
        {
            BackendReturnObject bro = null;
            Backend.Social.Message.SendMessage(gamerInDate, roomName, (callback) =>
            {
                bro = callback;
            });

            while (bro == null)
            {
                yield return YieldInstructionCache.WaitForEndOfFrame;
            }

            if (BackendIsDevelop())
                Debug.LogFormat("Backend.Social.Message.SendMessage {0}", bro);
            yield break;
           
        }

        /// <summary>
        /// Caches received messages under "GetReceivedMessageList" after the callback arrives;
        /// nothing is cached on failure.
        /// </summary>
        public IEnumerator Social_GetReceivedMessageList()
        {
            BackendReturnObject bro = null;
            Backend.Social.Message.GetReceivedMessageList((callback) =>
            {
                bro = callback;
            });

            while (bro == null)
            {
                yield return YieldInstructionCache.WaitForEndOfFrame;
            }

            if (bro.IsSuccess())
            {
                var jsonData = JSONObject.Create(bro.GetReturnValue(), -2, false, false)["rows"];

                GameInfoDataBase.GetInstance().AddSocialData("GetReceivedMessageList", jsonData);
            }
            yield break;
                     
        }

        /// <summary>
        /// Deletes one received message by its inDate and waits for the reply, which is only
        /// logged.
        /// </summary>
        public IEnumerator Social_InviteDeleteReceivedMessage(string messageIndate)
        {
            BackendReturnObject bro = null;
            Backend.Social.Message.DeleteReceivedMessage(messageIndate, (callback) =>
            {
                bro = callback;
            });

            while (bro == null)
            {
                yield return YieldInstructionCache.WaitForEndOfFrame;
            }

            if (BackendIsDevelop())
                Debug.LogFormat("Backend.Social.Message.DeleteReceivedMessage {0}", bro);
            yield break;
        }

        /// <summary>
        /// Finds the uuid of the rank whose "range" equals the mode 1 score column and asks for the
        /// player's position in it. If the rank list is not cached, it is fetched with a blocking
        /// request first. With no match the literal "null" is passed, and with several matches the
        /// last one wins.
        /// </summary>
        public BackendReturnObject GetMode1MyRank()
        {
            DataTable_rank rankInfo = GameInfoTable.GetInstance().GetTable_rank();

            string myScore = rankInfo.mode1_unlimit_hScore;

            JSONObject jobj = GameInfoDataBase.GetInstance().GetRanksList();

            if(jobj == null)
            {
                instance.Rank_RankList();
                jobj = GameInfoDataBase.GetInstance().GetRanksList();
            }


            string uuid ="null";
            for (int i = 0; jobj != null && i < jobj.Count; ++i)
            {
                if (jobj[i]["range"]["S"].str == myScore)
                {
                    uuid = jobj[i]["uuid"]["S"].str;
                }
            }

            
            return Backend.Rank.GetMyRank(uuid,1);
            
        }

        /// <summary>
        /// Same lookup as GetMode1MyRank for the mode 2 score column, with a different second
        /// argument to GetMyRank.
        /// </summary>
        public BackendReturnObject GetMode2MyRank()
        {
            DataTable_rank rankInfo = GameInfoTable.GetInstance().GetTable_rank();

            string myScore = rankInfo.mode2_unlimit_hScore;

            JSONObject jobj = GameInfoDataBase.GetInstance().GetRanksList();

            if (jobj == null)
            {
                instance.Rank_RankList();
                jobj = GameInfoDataBase.GetInstance().GetRanksList();
            }

            string uuid = "null";
            for (int i = 0; jobj != null && i < jobj.Count; ++i)
            {
                if (jobj[i]["range"]["S"].str.ToString() == myScore)
                    uuid = jobj[i]["uuid"]["S"].str;
            }

            return Backend.Rank.GetMyRank(uuid, 0);
        }

        /// <summary>
        /// Asynchronous fetch of the rank list, cached under "RankList" on success;
        /// Rank_GetRankColumn waits on it when the cache is empty.
        /// </summary>
        public IEnumerator ARank_RankList()
        {
            BackendReturnObject bro = null;
            Backend.Rank.RankList((callback) =>
            {
                bro = callback;
            });
            while (bro == null)
            {
                yield return YieldInstructionCache.WaitForEndOfFrame;
            }

            if (bro.IsSuccess())
            {
                var jsonData = JSONObject.Create(bro.GetReturnValue(), -2, false, false)["rows"];
                GameInfoDataBase.GetInstance().AddRankData("RankList", jsonData);
            }
        }

        /// <summary>
        /// Blocking fetch of the rank list into the same "RankList" cache; used by the GetMode
        /// methods.
        /// </summary>
        public void Rank_RankList()
        {
            var bro = Backend.Rank.RankList();

            if (bro.IsSuccess())
            {
                var jsonData = JSONObject.Create(bro.GetReturnValue(), -2, false, false)["rows"];
                GameInfoDataBase.GetInstance().AddRankData("RankList", jsonData);
            }

        }

        /// <summary>
        /// Makes sure the rank list is cached, waiting on ARank_RankList if it is not. It then
        /// fetches the ranking of the first entry whose "range" equals rank_column and caches it
        /// under rank_column. If no entry matches, nothing is fetched or cached.
        /// </summary>
        public IEnumerator Rank_GetRankColumn(string rank_column) 
        {            
            JSONObject jobj = GameInfoDataBase.GetInstance().GetRanksList();
            
            if (jobj == null)
            {
                yield return StartCoroutine(ARank_RankList());
                jobj = GameInfoDataBase.GetInstance().GetRanksList();
            }

            if (BackendIsDevelop())
                Debug.LogFormat("Rank_GetRankColumn : [{0}], GetRanksList jobj : {1}", rank_column , jobj);
            
            BackendReturnObject bro = null;
            for (int i = 0; jobj != null && i < jobj.Count; ++i)
            {
                if (jobj[i]["range"]["S"].str == rank_column)
                {
                    bro = null;
                    Backend.Rank.GetRankByUuid(jobj[i]["uuid"]["S"].str, 50, callback =>
                    {
                        bro = callback;
                    });

                    while(bro == null)
                    {
                        yield return YieldInstructionCache.WaitForEndOfFrame;
                    }

                    if (BackendIsDevelop())
                        Debug.LogFormat("GetRankByUuid bro {0}", bro);

                    if (bro.IsSuccess())
                    {
                        var jsonData = JSONObject.Create(bro.GetReturnValue(), -2, false, false)["rows"];
                        GameInfoDataBase.GetInstance().AddRankData(rank_column, jsonData);                        
                    }
                    break;
                }
            }            
        }

        /// <summary>
        /// Reads the player's rank table and writes newScore only when that read succeeded and
        /// newScore is strictly greater than the stored one. A missing row or column counts as 0.
        /// Example: stored 120 and new 150 update the row, while stored 150 and new 150 write
        /// nothing. The table is then read again and cached whether or not anything was written.
        /// </summary>
        public IEnumerator Rank_SendRank(string rank_column , int newScore)
        {
            DataTable_rank infoTable = GameInfoTable.GetInstance().GetTable_rank();
            JSONObject json = new JSONObject();

            //1. 유저 데이터 확인
            BackendReturnObject bro = null;
            Backend.GameInfo.GetPrivateContents(infoTable.table_key, callback =>
            {
                bro = callback;
            });

            while (bro == null)
            {
                yield return YieldInstructionCache.WaitForEndOfFrame;
            }

            if (BackendIsDevelop())
                Debug.LogFormat("Backend.GameInfo.GetPrivateContents infoTable.table_key {0} bro {1}", infoTable.table_key, bro);

            // The 100 stays only when the read fails, and the write below is skipped in that case
            // anyway.
            int myOldScore = 100;

            string inDate = "null";
            if (bro.IsSuccess())
            {
                json = JSONObject.Create(bro.GetReturnValue(), -2, false, false)["rows"];
                //1.1 유저 데이터가 없다면 유저 데이터 새로 생성 후 갱신
                //최초 생성
                if (json.Count == 0)
                {
                    inDate = "null";
                    myOldScore = 0;
                }
                else
                {
                    inDate = json[0]["inDate"]["S"].str;
                    if (json[0].HasField(rank_column))
                    {
                        myOldScore = int.Parse(json[0][rank_column]["N"].str);

                        if (BackendIsDevelop())
                            Debug.Log("테이블의 [" + rank_column + "] 존재 myOldScore : " + myOldScore);
                    }  
                    else
                    {
                        myOldScore = 0;
                    }

                }
            }

            if (BackendIsDevelop())
            {
                Debug.LogFormat("GetPrivateContents data {0}", json);
                Debug.LogFormat("myOldScore : {0}, newScore : {1}", myOldScore, newScore);
            }

            //2. 유저 데이터 갱신
            if (bro.IsSuccess() && myOldScore < newScore)
            {
                Param param = new Param();

                // Added as an int, so it is stored as a number, which is why the old score is read
                // from the "N" field.
                param.Add(rank_column, newScore);

                // "null" here means no row was found, so the row is created; otherwise the
                // existing row is updated by its inDate.
                if (inDate == "null")
                {
                    bro = null;
                    Backend.GameInfo.Insert(infoTable.table_key, param, callback =>
                    {
                        bro = callback;
                    });

                    while (bro == null)
                    {
                        yield return YieldInstructionCache.WaitForEndOfFrame;
                    }

                    if (BackendIsDevelop())
                        Debug.LogFormat("Backend.GameInfo.Insert infoTable.table_key {0} bro {1}", infoTable.table_key, bro);

                }
                else
                {
                    bro = null;
                    Backend.GameInfo.Update(infoTable.table_key, inDate, param, callback =>             {                bro = callback;            });

                    while (bro == null)
                    {
                        yield return YieldInstructionCache.WaitForEndOfFrame;
                    }

                    if (BackendIsDevelop())
                        Debug.LogFormat("Backend.GameInfo.Update infoTable.table_key {0} bro {1}", infoTable.table_key, bro);
                }
            }

            //3. 유저 데이터 최신화
            json.Clear();
            // Reset so the wait loop waits for the re-read's callback; the cached rows then
            // reflect the server after any write.
            bro = null;
            Backend.GameInfo.GetPrivateContents(infoTable.table_key, callback =>             {                bro = callback;            });

            while (bro == null)
            {
                yield return YieldInstructionCache.WaitForEndOfFrame;
            }

            if (BackendIsDevelop())
                Debug.LogFormat("Backend.GameInfo.GetPrivateContents infoTable.table_key {0} bro {1}", infoTable.table_key, bro);

            json = JSONObject.Create(bro.GetReturnValue(), -2, false, false)["rows"];

            
            GameInfoDataBase.GetInstance().AddGameData(infoTable.table_key, json);
        }


        /// <summary>
        /// End of the load chain; starts the scene-loading coroutine on this persistent object.
        /// </summary>
        void GetItemTableData()
        {
            if (BackendIsDevelop())
                Debug.Log("GetItemTableData");
            StartCoroutine(MainSceneLoad());
        }

        /// <summary>
        /// Loads the scene with build index 1 asynchronously and yields once per frame until it is
        /// done.
        /// </summary>
        public IEnumerator MainSceneLoad()
        {
            AsyncOperation async = SceneManager.LoadSceneAsync(1);

            while (!async.isDone)
            {
                float p = async.progress * 100;

                // Progress is shifted up by 15 and capped at 100: a progress of 0.5 gives 65, and
                // 0.9 gives 105, which becomes 100.
                int pRounded = Mathf.RoundToInt(p+15);

                if (pRounded >= 100)
                    pRounded = 100;

                yield return true;
            }
        }
    }
}
