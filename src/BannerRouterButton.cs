/*
 * Rotates a promoted-app icon on this button, driven by BannerRouter. UpdateIcon picks a weighted
 * random icon and starts WaitAndReset. That coroutine hides the children, waits, shows the icon,
 * reports the impression and then calls UpdateIcon again, so the cycle repeats while the object is
 * active. Router updates, player load and level-up, focus and pause all restart the cycle, and
 * nothing happens while the player is below showLevel.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using Mimenia.SDK;
using Mimenia.SDK.BannerRouter;

public class BannerRouterButton:BannerButton {
    /// <summary>
    /// Values are in seconds: rotationPeriod is how long an icon stays visible and delayPeriod is
    /// the hidden gap before it. When no icon was found, the gap is five times delayPeriod, which
    /// is 150 by default.
    /// </summary>
    [SerializeField]
    protected int rotationPeriod = 8, delayPeriod = 30, showLevel = 5;

    bool isShown {
        get {
            foreach(Transform trans in transform) {
                if(trans.gameObject.activeInHierarchy) return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Children start hidden and are shown only by WaitAndReset once an icon is ready.
    /// </summary>
    private void Awake() {
        foreach(Transform trans in transform)
            trans.gameObject.SetActive(false);
        BannerRouter.Updated += UpdateIcon;
        Player.OnLoaded+=OnPlayerUpdate;
        Player.OnLevelUp+=OnPlayerUpdate;
    }

    private void OnDestroy() {
        BannerRouter.Updated -= UpdateIcon;
        Player.OnLoaded-=OnPlayerUpdate;
        Player.OnLevelUp-=OnPlayerUpdate;
    }

    void OnEnable() {
        UpdateIcon(true);
    }

    void OnDisable() {
        StopAllCoroutines();
        foreach(Transform trans in transform)
            trans.gameObject.SetActive(false);
    }

    void OnApplicationFocus(bool focus) {
        if(focus) UpdateIcon(true);
    }

    void OnApplicationPause(bool pause) {
        if(pause) UpdateIcon(true);
    }

    /// <summary>
    /// Matches the two-argument signature of the load and level-up events and ignores the flag.
    /// </summary>
    void OnPlayerUpdate(Player _player,bool isNew) { OnPlayerUpdate(_player); }

    void OnPlayerUpdate(Player _player) {
        if(_player.level >= showLevel&&Application.internetReachability
           != NetworkReachability.NotReachable) UpdateIcon(true);
    }

    void UpdateIcon(bool hasNew = false) {
        if(Player.Current.level < showLevel) return;
        if(myFile == null||hasNew) {
            StopAllCoroutines();
            // Excluding the current checksum avoids an immediate repeat. GetRandom ignores the
            // exclusion when only one icon is left.
            myFile=BannerRouter.GetRandomIcon(myFile == null ? string.Empty : myFile.check);
            // A coroutine cannot be started on an inactive object, so OnEnable calls UpdateIcon
            // again to start the cycle.
            if(gameObject.activeInHierarchy)
                StartCoroutine(WaitAndReset(myFile == null ? delayPeriod*5 : delayPeriod));
        }
    }

    IEnumerator WaitAndReset(float delay) {
        foreach(Transform trans in transform)
            trans.gameObject.SetActive(false);
        yield return new WaitForSeconds(delay);
        // Polls once a second until the device is online, so the icon is not shown while offline.
        while(Application.internetReachability == NetworkReachability.NotReachable)
            yield return new WaitForSeconds(1);

        if(myFile != null) {
            init(myFile);
            foreach(Transform trans in transform)
                trans.gameObject.SetActive(true);
            BannerRouter.SetEvent(RouterEvent.SHOWI,myFile.check);
            yield return new WaitForSeconds(rotationPeriod);
        }
        // Starts the next round: UpdateIcon stops this coroutine and launches a fresh one.
        UpdateIcon(true);
    }

    public override void OnPointerClick(PointerEventData eventData) {
        BannerRouter.ClickIcon(myFile);
    }
}
