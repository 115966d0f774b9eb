/*
 * Window showing one special offer: the bought good plus its bonus items, old and new price, the
 * discount and a live countdown. SpecialOffers passes the offer in through Show. Listeners are
 * added on show and removed on close, so reopening does not stack them.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UISuperOfferInterface : WindowBase
{
  [SerializeField]
  private Button closeButton;
  [SerializeField]
  private Button buyNowButton;
  [SerializeField]
  private Text timeCountText;
  [SerializeField]
  private Text oldPrice;
  [SerializeField]
  private Text newPrice;
  [SerializeField]
  private Text salePercent;
  [SerializeField]
  private GUIList itemList;

  private OfferType myOffer;
  private float _tm = -1f;

  public UISuperOfferInterface()
  {
  }

  /// <summary>
  /// Starts the purchase by the good's tag and closes the window, whether or not the offer was
  /// present.
  /// </summary>
  private void BuyDiamondsNow()
  {
    if (myOffer != null && myOffer.myGood != null)
    {
      IAPWrapper.Purchase(myOffer.myGood.tag);
    }
    else
      Debug.LogError("offer is null");

    Close();
  }

  public void Show(OfferType pOffer)
  {
    myOffer = pOffer;
    Open();
  }

  public override void OnShow()
  {
    buyNowButton.onClick.AddListener(BuyDiamondsNow);
    closeButton.onClick.AddListener(() => { Close(); });

    // The first row is the offered good with its amount, followed by its bonus items.
    List<Item> items = new List<Item>();
    items.Add(new Item(myOffer.myGood.id, myOffer.myGood.amount));

    items.AddRange(myOffer.myGood.bonusItems);

    itemList.Clear();
    for (int i = 0; i < items.Count; i++)
    {
      ItemPrefab item = (ItemPrefab)itemList.getElement(i);
      item.Init(items[i].id, items[i].Count.ToString());
    }

    oldPrice.text = myOffer.baseGood.price;
    newPrice.text = myOffer.myGood.price;
    // A sale of 30 shows as "-30%".
    salePercent.text = string.Format("-{0}%", myOffer.sale);
    timeCountText.text = Clocks.SecToTime(SpecialOffers.offertime - Clocks.time);
    
    base.OnShow();
  }

  /// <summary>
  /// Clears listeners and pumps the main offer button to point back to it.
  /// </summary>
  protected override void BeforeClose()
  {
    myOffer = null;
    buyNowButton.onClick.RemoveAllListeners();
    closeButton.onClick.RemoveAllListeners();
    UIMainInterface.MainInterface.SpecialOfferButton.GetComponent<EnhancedButton>().Pump();
    base.BeforeClose();
  }

  /// <summary>
  /// Every 0.5s recomputes the seconds left from SpecialOffers.offertime and closes once it reaches
  /// zero.
  /// </summary>
  void Update()
  {
    if (_tm > 0f)
    {
      _tm -= Time.deltaTime;
      return;
    }

    _tm = 0.5f;

    long sec = SpecialOffers.offertime - Clocks.time;
    if (sec <= 0)
    {
      sec = 0;
      Close();
      Debug.Log("<color=white>Offer</color> close window");
    }
    else
      timeCountText.text = Clocks.SecToTime(sec);
  }
}
