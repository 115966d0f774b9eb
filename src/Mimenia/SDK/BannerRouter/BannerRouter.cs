/*
 * Runs a single persistent router for promoted apps. It posts queued analytics events to a server
 * and reads each non-trivial reply as a tab-separated config. Each row of the config registers a
 * banner picture and an icon in a FileLoader cache. Loaded files feed weighted random picks for
 * BannerRouterButton and BannerRouterWindow. A per-link install state drives a one-time reward
 * when a promoted app turns up installed. The file list and install states are saved in
 * PlayerPrefs under "twist" and restored at Start. A countdown in Update first fetches the config
 * and later opens a queued promotion window.
 */
namespace Mimenia.SDK.BannerRouter
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using Mimenia.SDK.Entities;
    using Mimenia.SDK.GUI;
    using Mimenia.SDK.Items;
    using Mimenia.SDK.Networking;
    using Mimenia.SDK.Plugins;
    using Mimenia.SDK.SocialPlatforms;
    using Mimenia.SDK.Tools;
    public class BannerRouter : MonoBehaviour
    {
        /// <summary>
        /// Built on first use from the configured base URL, the bundle platform and the bundle
        /// identifier, then cached in a static field.
        /// </summary>
        private static string serverAddress {
            get {
                if(string.IsNullOrEmpty(_serverAddress)) {
                    _serverAddress = BannerRouterConfig.serverURL + Config.CurrentBundle.platform.ToString() + "/" + Config.CurrentBundle.identifier + "/index4.php";
                }
                return _serverAddress;
            }
        }



        public static BannerRouter instance;
        /// <summary>
        /// Reward granted for each newly detected install. BannerRouterWindow also displays this
        /// value.
        /// </summary>
        public int InstallRewardRubies;

        /// <summary>
        /// These lists hold only files that have finished loading. CheckChangesWhenLoaded appends
        /// to them.
        /// </summary>
        List<LoadedFile> _banners = new List<LoadedFile>();
        List<LoadedFile> _icons = new List<LoadedFile>();
        FileLoader files;
        LoadedFile config;
        static string _serverAddress = null;

        /// <summary>
        /// State per app link. 0 means not installed, 1 means its banner was clicked, 2 means
        /// installed and awaiting collection, and 3 means rewarded or already installed when first
        /// seen.
        /// </summary>
        static Dictionary<string, int>
            _installState = new Dictionary<string, int>();

        bool isFirstLoad = true;

        /// <summary>
        /// Invoked with true when new banners or icons have loaded.
        /// </summary>
        public static Action<bool> Updated;

        /// <summary>
        /// The delayed send started by SetEvent. It is stopped whenever a newer event arrives.
        /// </summary>
        static Coroutine _coroutine;

        #region TIMER

        /// <summary>
        /// Seconds left on the countdown. float.MaxValue means disabled.
        /// </summary>
        static float _timer = float.MaxValue;

        /// <summary>
        /// Arms the countdown at 300 seconds only when it is disabled, so a countdown that is
        /// already running is never extended.
        /// </summary>
        public static void ResetTimer() {
            if(_timer > 1000f) _timer = 300f;
        }

        /// <summary>
        /// Retry interval of 5 seconds, used while the window cannot be shown yet.
        /// </summary>
        static void HoldTimer() { _timer = 5f; }

        static void DisableTimer() { _timer = float.MaxValue; }

        void Update() {
            _timer -= Time.deltaTime;
            if(_timer < 0) {
                HoldTimer();
                // With no loaded banners, the countdown requests the config instead; HoldTimer
                // makes it try again in 5 seconds. Reading banners can itself trigger
                // CheckChangesWhenLoaded.
                if(banners.Count < 1 && Player.Current.Loaded) StartCoroutine(send(0));
                else if(Player.Current && Player.Current.level >= 4 &&
                        Player.Active.IsCurrent()) {
                    // Disables the countdown so the window opens once, until ResetTimer arms it
                    // again.
                    DisableTimer();
                    ShowBannerQueyed();
                }
            }
        }

        #endregion

        #region SHOW BANNER

        public void ShowBannerQueyed() {
            // Opens the window only when click restrictions are off; otherwise it retries in 5
            // seconds. The window also goes through the GUI queue so it does not interrupt other
            // dialogs.
            if((GameCamera.GetRestrictions() &
               GameCamera.Restrictions.Clicks) == 0) {
                this.CallTimeout(() => {
                    GUIManager.Instance.CallInQueue(() => {
                        if(Player.FBAvailible) GUIManager.Instance.OpenWindow<UISuperFriendly>();
                        else QuitWindow.Show(false);
                    });
                },0);
            }
            else HoldTimer();
        }

        #endregion

        #region UNITY LIFECYCLE

        void Awake() {
            // The first instance survives scene loads and owns the cache. Later copies destroy
            // themselves.
            if(instance == null) {
                DontDestroyOnLoad(gameObject);
                instance = this;
                files=new FileLoader("twist",this,serverAddress);
                // The first promotion window is due about 300 seconds after launch.
                ResetTimer();
                Player.OnLoaded+=(_p,_first) =>
                    { if(Player.FBAvailible) CheckInstalledGames(true); };

            }
            else {
                Destroy(gameObject);
                return;
            }
        }

        void Start() {
            // Must run before the config file is fetched from the cache, so that it works on the
            // restored file list and sets isFirstLoad.
            Deserialize();
            config=files.getFile("config",FileType.SETTINGS);
            // Both events are queued, so they are sent about 10 seconds later.
            if(isFirstLoad) SetEvent(RouterEvent.FIRST);
            else SetEvent(RouterEvent.LOGIN);
        }

        void OnApplicationPause(bool p) {
            // Rearms the countdown on pause and on resume for low-level players, or when the date
            // has changed.
            if(Player.Current.level < 5 || Player.Current.IsDateChanged ||
               Player.Current.IsDateChangedNow) ResetTimer();
        }

        void OnDisable() {
            // Flushes any pending events immediately instead of waiting for the delayed send.
            SetEvent(RouterEvent.NONE);
        }

        #endregion

        /// <summary>
        /// Maps one config row onto fields by header name. Matching is case-insensitive and trims
        /// spaces, and unknown columns are ignored. A matching row registers two files, the art as
        /// a picture and the icon as an icon, which share the checksum, name, link, weight and show
        /// time.
        /// </summary>
        void prepareFiled(string[] columns,string[] data) {
            string name = "";
            string check = "";
            string link = "";
            string art = "";
            string icon = "";
            string perc = "";
            string time = "";
            if(columns!=null&&data!=null&&columns.Length == data.Length) {
                for(int i = 0;i < columns.Length;i++) {
                    switch(columns[i].Trim().ToLower()) {
                        case "name":
                            name = data[i].Trim();
                            break;
                        case "checksum":
                            check = data[i].Trim();
                            break;
                        case "link":
                            link = data[i].Trim();
                            break;
                        case "art":
                            art = data[i].Trim();
                            break;
                        case "icon":
                            icon = data[i].Trim();
                            break;
                        case "perc":
                            perc = data[i].Trim();
                            break;
                        case "time":
                            time = data[i].Trim();
                            break;
                        default: break;
                    }
                }
                RegisterFile(art,FileType.PICTURE,check,name,link,perc,time);
                RegisterFile(icon,FileType.ICON,check,name,link,perc,time);
            } else if(data!=null&&data.Length>0) {
                string mess = string.Empty;
                bool notEmpty = false;
                foreach(string item in data) {
                    mess+=item+"|";
                    if(!string.IsNullOrEmpty(item)) notEmpty = true;
                }
                if(notEmpty) Debug.LogError("error parcing "+mess);
            }
        }

        /// <summary>
        /// Files are found by app link and type. When the checksum changes, the URL is replaced and
        /// the cached content cleared so it loads again. A blank weight or time keeps the earlier
        /// value.
        /// </summary>
        private void RegisterFile(string _url,FileType _type,string _checksum,
                                  string _appName,string _appLink,string _percent,string _time) {
            LoadedFile lf = files.getFile(_appLink,_type);
            if(lf.check!=_checksum) {
                lf.url=_url;
                lf.Clear();
            }
            lf.link=_appLink;
            lf.check=_checksum;
            lf.SetValue(FileParam.DESCR,_appName);
            if(!string.IsNullOrEmpty(_percent))
                lf.SetValue(FileParam.WEIGHT,_percent);
            if(!string.IsNullOrEmpty(_time))
                lf.SetValue(FileParam.SHOWTIME,_time);
            // Marks the entry as present in the current config, so DelNonActual keeps it.
            lf.fileActual=true;
        }

        void WhenConfigFileLoaded() {
            // Rows set fileActual between this call and DelNonActual, so entries missing from the
            // new config are removed.
            files.Actualize(false);
            string[] lines = config.asString.Split('\n');
            //in Config first line is header
            string[] columns = null;
            foreach(string line in lines) {
                string[] items = line.Split('\t');
                if(columns == null)
                    columns = items;
                else prepareFiled(columns,items);
            }
            files.DelNonActual();
            files.UpdateFiles(CheckChangesWhenLoaded);
            // Also checks right away, so files that are already loaded are picked up without
            // waiting for the callback.
            CheckChangesWhenLoaded(false);
            CheckInstalledGames(true);
        }

        void OnApplicationFocus(bool hasFocus) {
            if(hasFocus) CheckInstalledGames(true);
        }

        static void CheckInstalledGames(bool reward) {
            int installCount = 0;
            string details = string.Empty;
            List<string> keys = new List<string>(_installState.Keys);
            foreach(var link in keys) {
                // Entries in state 3 are never rewarded again. A link in state 1 that is not
                // installed drops back to 0.
                if(_installState[link] > 2) continue;
                if(NativeTools.CheckPackageAppIsPresent(
                    NativeTools.BundleFromLink(link))) {
                    installCount++;
                    _installState[link] = 2;
                    details += "\n"+banners.Find(b => b.link == link)
                                           ?.GetValue(FileParam.DESCR);
                } else _installState[link] = 0;
            }
            // With nothing new, no dialog is shown.
            if(installCount == 0) return;
            var ent = Player.Current.Entities.GetEntity("Storage");
            // Runs on Collect. It moves every link still in state 2 to state 3 and grants the
            // reward for each one, so a repeated check before collecting gives no double reward.
            UnityEngine.Events.UnityAction action = () => {
                int collected = 0;
                foreach(string key in keys) {
                    if(_installState[key] == 2) {
                        _installState[key] = 3;
                        collected++;
                    }
                }
                Player.Current.Items.AddItem(ItemDatabase.instance.bankCurrencyId,
                    instance.InstallRewardRubies * collected,
                    ent != null ? ent.ViewGameObject : null,
                    StatisticTag.BankQuest,ProcessMethod.Override);
                GUIManager.Instance.OpenWindow<UISuperFriendly>();
            };
            UIDialog.ShowQueued(Language.Get("gift_default_title"),Language.Get("Twist_reward",
                installCount.ToString()) + details,new List<Item>() {
                    new Item( Player.Current.Items.Gems.id,
                        instance.InstallRewardRubies * installCount)
                },
                new UIDialogButton.Data[] {
                    new UIDialog.ButtonDefault( Language.Get("collect"),() => { action(); })
                });
        }

        void CheckChangesWhenLoaded(bool isFinished) {
            bool changed = false;
            foreach(LoadedFile lf in files.files) {
                if(lf.type== FileType.PICTURE&&lf.loaded&&!_banners.Contains(lf)) {
                    _banners.Add(lf);
                    changed = true;
                    // An app already installed when its banner first loads goes straight to state
                    // 3 and earns no reward.
                    if(!_installState.ContainsKey(lf.link))
                        _installState[lf.link] = NativeTools.CheckPackageAppIsPresent(
                            NativeTools.BundleFromLink(lf.link)) ? 3 : 0;
                }
                if(lf.type==FileType.ICON&&lf.loaded&&!_icons.Contains(lf)) {
                    _icons.Add(lf);
                    changed = true;
                }
            }
            if(changed&&Updated != null) Updated(true);
            // Saves on every call, including calls made from the banners and icons getters.
            Serialize();
        }

        void Serialize() {
            JsonObject data = new JsonObject();
            data["list"]=files.Serialize();
            JsonObject installs = new JsonObject();
            foreach(var kv in _installState) installs.Add(kv.Key,kv.Value);
            data["install"] = installs;
            PlayerPrefs.SetString("twist",data.ToJson());
            PlayerPrefs.Save();
        }

        void Deserialize() {
            try {
                string s = PlayerPrefs.HasKey("twist") ?
                    PlayerPrefs.GetString("twist") : string.Empty;
                // Nothing stored means a first launch, which Start reports as the FIRST event.
                isFirstLoad = string.IsNullOrEmpty(s);
                if(!string.IsNullOrEmpty(s)) {
                    JsonObject jo = JsonObject.FromJson(s);
                    // Corrupt or unreadable data is swallowed by the catch, and the defaults stay
                    // in place.
                    if(jo is null) return;
                    if(jo.ContainsKey("list")) files.Deserialize(jo["list"].ToString());
                    if(jo.ContainsKey("install")) {
                        _installState.Clear();
                        JsonObject installs = JsonObject.FromJson(jo["install"].ToString());
                        foreach(var kv in installs) _installState[kv.Key] = (int)kv.Value;
                    }
                }
            } catch { }
        }

        /// <summary>
        /// Refreshes from the cache when empty, so a caller can get loaded files before any Updated
        /// event. Returns null only before the singleton exists.
        /// </summary>
        static List<LoadedFile> banners {
            get {
                if(instance == null) return null;
                if(instance._banners == null || instance._banners.Count < 1)
                    instance.CheckChangesWhenLoaded(true);
                return instance._banners;
            }
        }

        static List<LoadedFile> icons {
            get {
                if(instance == null) return null;
                if(instance._icons == null || instance._icons.Count < 1)
                    instance.CheckChangesWhenLoaded(true);
                return instance._icons;
            }
        }

        static LoadedFile GetRandom(FileType _type,string exclude) {
            if((_type == FileType.PICTURE&&(banners == null || banners.Count == 0))||
               (_type == FileType.ICON&&(icons == null || icons.Count == 0)))
                return null;
            // Only files with a decoded texture can be picked.
            List<LoadedFile> fs = _type == FileType.PICTURE ?
            banners.FindAll(f => f.asTexture != null) : icons.FindAll(f => f.asTexture != null);
            // Banners for installed apps are shown only when there is no banner for an app that is
            // not yet installed.
            if(_type == FileType.PICTURE&&fs.Find(f => _installState[f.link] < 3) != null)
                fs.RemoveAll(f => _installState[f.link] == 3);
            // The exclusion is skipped when one candidate remains, so a lone file is still
            // returned.
            if(!string.IsNullOrEmpty(exclude)&&fs.Count > 1)
                fs.RemoveAll(lf => lf.check == exclude);
            int allWeight = 0;
            foreach(LoadedFile lf in fs) allWeight += lf.GetIntValue(FileParam.WEIGHT);
            // A weighted pick. With weights 10 and 30 the total is 40. A roll of 25 passes 10, so
            // the first file is held, then reaches 40, which is over 25, so the second is chosen.
            // If all weights are zero, the roll is 0 and the first file is kept.
            int random = UnityEngine.Random.Range(0,allWeight);
            int w = 0;
            LoadedFile picked = null;
            foreach(LoadedFile lf in fs) {
                w += lf.GetIntValue(FileParam.WEIGHT);
                if(picked == null || w > random) picked = lf;
                if(w > random) break;
            }
            return picked;
        }

        public static LoadedFile GetRandomBanner(string exclude = "") {
            return GetRandom(FileType.PICTURE,exclude);
        }

        public static LoadedFile GetRandomIcon(string exclude = "") {
            return GetRandom(FileType.ICON,exclude);
        }

        /// <summary>
        /// Falls back to a random banner when the checksum is not among the loaded banners.
        /// </summary>
        public static LoadedFile FindBanner(string _checksum) {
            LoadedFile lf = banners.Find(b => b.check == _checksum);
            if(lf != null) return lf;
            return GetRandomBanner();
        }

        public static void ClickBanner(LoadedFile pFile) {
            if(pFile == null) {
                Debug.Log("Empty file ");
                return;
            }
            SetEvent(RouterEvent.CLICK,pFile.check);
            // Records the click unless the app was already rewarded or installed.
            if(!_installState.ContainsKey(pFile.link)||
                _installState[pFile.link] < 3) _installState[pFile.link] = 1;
            NativeTools.OpenURL(pFile.link);
        }

        public static void ClickIcon(LoadedFile pFile) {
            if(pFile == null) {
                Debug.Log("Empty file");
                return;
            }
            // The event tells apart opening an installed app and sending the user to the store.
            if(NativeTools.CheckPackageAppIsPresent(NativeTools.BundleFromLink(pFile.link))) {
                SetEvent(RouterEvent.ICONGAME,pFile.check);
            }
            else SetEvent(RouterEvent.ICONSTORE,pFile.check);
            NativeTools.OpenAppLink(pFile.link);
        }

        /// <summary>
        /// CLICK and LEVEL are posted at once. NONE flushes anything pending. Every other event is
        /// queued and posted 10 seconds after the most recent call, so a burst of events goes out
        /// as one request. Only the latest value is kept for each event type.
        /// </summary>
        public static void SetEvent(RouterEvent pEvent,string pValue = "") {
            if(instance == null) return;
            if(_coroutine != null) {
                instance.StopCoroutine(_coroutine);
                _coroutine = null;
            }
            if(pEvent == RouterEvent.NONE) {
                if(_events.Count > 0) {
                    makeRequest();
                    _events.Clear();
                }
            }
            else if(pEvent == RouterEvent.CLICK||pEvent == RouterEvent.LEVEL) {
                _events.Replace(pEvent,pValue);
                makeRequest();
                _events.Clear();
            }
            else {
                _events.Replace(pEvent,pValue);
                _coroutine = instance.StartCoroutine(send(10));
            }
        }

        /// <summary>
        /// Each pending event becomes its numeric code, "|", its value and "^", joined in order.
        /// </summary>
        static string StringEvents {
            get {
                string result = string.Empty;
                foreach(var pair in _events)
                    result+=(byte)pair.Key+"|"+pair.Value+"^";
                return result;
            }
        }

        /// <summary>
        /// Sends a one-off settings report outside the event queue. Line breaks are replaced by
        /// spaces, and the caller owns and waits on the returned request.
        /// </summary>
        public static WWW SendRemoteConfigSettings(string pGroup,string pSettings) {
            WWWForm form = new WWWForm();
            form.AddField("udid",SystemInfo.deviceUniqueIdentifier);
            form.AddField("imei",NativeTools.IMEI);
            form.AddField("event",((byte)RouterEvent.PARAMS).ToString());
            form.AddField("grp",pGroup);
            form.AddField("str",pSettings.Replace("\n"," ").Replace("\r"," "));
            form.AddField("lang",Language.CurrentLanguage.ToString().ToLower());
            form.AddField("ver",Config.CurrentBundle.version.ToString());
            form.AddField("ins",NativeTools.InstallerId);
            if(!string.IsNullOrEmpty(SocialManager.id))
                form.AddField("fbid",SocialManager.id);
            return new WWW(serverAddress,form);
        }

        static WWW makeRequest() {
            WWWForm form = new WWWForm();
            form.AddField("udid",SystemInfo.deviceUniqueIdentifier);
            form.AddField("imei",NativeTools.IMEI);
            form.AddField("event",StringEvents);
            form.AddField("lang",Language.CurrentLanguage.ToString().ToLower());
            form.AddField("ver",Config.CurrentBundle.version.ToString());
            form.AddField("ins",NativeTools.InstallerId);
            if(!string.IsNullOrEmpty(SocialManager.id))
                form.AddField("fbid",SocialManager.id);
            return new WWW(serverAddress,form);
        }

        /// <summary>
        /// A snapshot of the events is taken when the request starts. After a successful reply,
        /// only events added or changed since then are kept, so nothing recorded while the request
        /// was in flight is lost. On error the queue is kept for the next send.
        /// </summary>
        static IEnumerator send(float waitTime) {
            if(waitTime > 0) yield return new WaitForSeconds(waitTime);
            WWW www = makeRequest();
            var sent = new Dictionary<RouterEvent,string>(_events);
            yield return www;
            while(!www.isDone&&string.IsNullOrEmpty(www.error)) yield return null;
            if(string.IsNullOrEmpty(www.error)) {
                var kept = new Dictionary<RouterEvent,string>();
                foreach(var pair in _events)
                    if(!sent.TryGetValue(pair.Key,out var value)||value != pair.Value) kept.Add(pair.Key,pair.Value);
                _events = kept;
                // Any reply longer than 5 characters is treated as the config text and parsed
                // right away.
                if(!string.IsNullOrEmpty(www.text)&&www.text.Length > 5) {
                    instance.config.check="config";
                    instance.config.asString=www.text;
                    instance.WhenConfigFileLoaded();
                }
            }
            _coroutine = null;
        }

        /// <summary>
        /// Pending events, keyed by type, waiting to be posted.
        /// </summary>
        static Dictionary<RouterEvent,string> _events = new Dictionary<RouterEvent,string>();
    }
}
