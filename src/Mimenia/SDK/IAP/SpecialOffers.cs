/*
 * Runs one timed special offer at a time. Player load or level-up starts a coroutine that waits,
 * then picks an offer; Update counts it down and ends it, which begins a cooldown. Ending also
 * happens when the offer's good is bought. The static timeout and offertime hold the cooldown end
 * and offer end in Clocks.time units and are saved per player under the "offers" key.
 * UISuperOfferInterface reads offertime to show the remaining time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK.IAP
{
  public class SpecialOffers : MonoBehaviour
  {
    public static OfferType Offer { get; private set; }

    void Start()
    {
      Player.OnLoaded += OnPlayerLoad;
      Player.OnLevelUp += LevelUp;

      PlayerItems.OnGlobalPurchased += OnGlobalPurchased;

      PlayerData.SerializationSubscribe<JsonObject>("offers", Save, Load);

      UIMainInterface.MainInterface.SpecialOfferButton.onClick.AddListener(ShowOffer);
      ReFreshUI();
    }

    void OnDestroy()
    {
      Player.OnLevelUp -= LevelUp;
      Player.OnLoaded -= OnPlayerLoad;
      PlayerItems.OnGlobalPurchased -= OnGlobalPurchased;
      UIMainInterface.MainInterface.SpecialOfferButton.onClick.RemoveAllListeners();
    }

    void OnGlobalPurchased(VirtualGood pGood)
    {
      if (active && pGood.Equals(Offer.myGood))
      {
        StopOffer();
      }
    }
        
    void OnPlayerLoad(Player pPlayer, bool pIsNew)
    {
      StartCoroutine(DelayedCheck(pPlayer, 15f));
    }

    public void LevelUp(Player pPlayer)
    {
      StopAllCoroutines();
      StartCoroutine(DelayedCheck(pPlayer, 25f));
    }

    /// <summary>
    /// Waits the initial delay, then until no windows are open; the 1.5s pause and recheck mean a
    /// window opened right after another closes delays the check again.
    /// </summary>
    IEnumerator DelayedCheck(Player pPlayer, float initialDelay)
    {
      yield return new WaitForSeconds(initialDelay);

      while (GUIManager.Instance.AnyWindowsOpened(false, true, true))
      {
        while (GUIManager.Instance.AnyWindowsOpened(false, true, true))
        {
          yield return null;
        }
        yield return new WaitForSeconds(1.5f);
      }

      RefreshOffers(pPlayer.IsCurrent());
    }

    /// <summary>
    /// Opens the offer window only while the offer is live; otherwise it just resets the button.
    /// </summary>
    void ShowOffer()
    {
      if (active)
      {
        GUIManager.Instance.GetWindow<UISuperOfferInterface>().Show(Offer);
      }
      else
        ReFreshUI();
    }

    float _tm = -1f;
    /// <summary>
    /// _tm throttles the checks. A live offer is checked every 0.5s, and a cooldown in progress
    /// retries selection every 2s.
    /// </summary>
    void Update()
    {
      if (_tm > 0f)
      {
        _tm -= Time.deltaTime;
        return;
      }

      if (active)
      {
        _tm = 0.5f;
        if (offertime <= Clocks.time)
          StopOffer();
        else
        {
          UIMainInterface.MainInterface.UpdateOfferTime(offertime - Clocks.time);
        }
      }
      else if (timeout > 0)
      {
        _tm = 2f;
        RefreshOffers(Player.Current.IsCurrent());
      }
      else if (timeout > Clocks.time)
      {
        _tm = Clocks.time - timeout;
      }
      else
      {
        _tm = 1000;
      }
    }

    /// <summary>
    /// Starts the cooldown from the stopped offer's Cooldown, for example time 1000 and Cooldown
    /// 300 give timeout 1300.
    /// </summary>
    private void StopOffer()
    {
      if (Offer != null)
      {
        offertime = -1;
        timeout = Clocks.time + Offer.Cooldown;
        Offer = null;
      }

      ReFreshUI();
      UIMainInterface.MainInterface.RefreshOfferButton(false, 1);
      _tm = 0.5f;
    }

    /// <summary>
    /// Picks the first offer in list order that fits the player's BuySum range when CheckPays is
    /// set, their level, and its own cooldown.
    /// </summary>
    void RefreshOffers(bool pIsOn)
    {
      if (timeout < Clocks.time && !active && pIsOn)
      {
        int s = BankBundles.BuySum;
        int l = Player.Current.level;

        Offer = null;
        for (int i = 0; i < offers.Count; i++)
        {
          Offer = offers[i];
          if (Offer != null && Offer.CheckPays)
          {
            if (s < Offer.minPays)
            {
              Offer = null;
              continue;
            }

            if (s > Offer.maxPays)
            {
              Offer = null;
              continue;
            }
          }
          if (Offer != null && Offer.LevelStart > l)
          {
            Offer = null;
            continue;
          }
          // This skips an offer while fewer than its Cooldown seconds have passed since timeout.
          // For example, timeout 1000, Cooldown 300 and time 1200 give 900 < 1000, so the offer is
          // skipped.
          if (Offer != null && timeout > 0 && Clocks.time - Offer.Cooldown < timeout)
          {
            Offer = null;
            continue;
          }
          if (Offer != null)
            break;
        }

        if (Offer != null)
        {
          StartOffer(Offer);
        }
      }
      ReFreshUI();
      _tm = 0.5f;
    }

    void StartOffer(OfferType pOffer)
    {
      // Keeps an unexpired end time, such as one restored by Load, instead of restarting the
      // countdown.
      if(offertime < Clocks.time)
        offertime = Clocks.time + pOffer.offerTime;
      timeout = -1;

      GUIManager.Instance.CallInQueue(ShowOffer, false, false, false);

      ReFreshUI();
    }

    void ReFreshUI()
    {
      if (active)
        UIMainInterface.MainInterface.RefreshOfferButton(active && Player.Current.IsCurrent(), Offer.sale);
      else
        UIMainInterface.MainInterface.RefreshOfferButton(false, 0);
    }

    /// <summary>
    /// An offer counts as live only if it is set, has not expired and no cooldown is running.
    /// </summary>
    bool active
    {
      get
      {
        if (Offer == null)
          return false;
        if (offertime < Clocks.time)
          return false;
        if (timeout > Clocks.time)
          return false;

        return true;
      }
    }

    public List<OfferType> offers = new List<OfferType>();
    public static long timeout = -1;
    public static long offertime = -1;

    /// <summary>
    /// Writes only positive values, so -1 ("unset") is stored as an absent key.
    /// </summary>
    private JsonObject Save(Player pPlayer)
    {
      JsonObject result = null;
      if (pPlayer.IsCurrent())
      {
        result = new JsonObject();
        if (timeout > 0)
          result.Add("to", timeout);
        if (offertime > 0)
          result.Add("ot", offertime);

      }

      return result;
    }

    void Load(Player pPlayer, JsonObject _data)
    {
      if (pPlayer.IsCurrent())
      {
        if (_data == null)
        {
          offertime = -1;
          timeout = -1;
        }
        else
        {
          // A missing key restores the unset value -1, mirroring Save.
          if (_data.ContainsKey("ot"))
            offertime = _data.Get<long>("ot", 0);
          else
            offertime = -1;

          if (_data.ContainsKey("to"))
            timeout = _data.Get<long>("to", 0);
          else
            timeout = -1;
        }

        // Reselects immediately so a saved unexpired offer resumes.
        RefreshOffers(true);
      }
    }
  }
}
