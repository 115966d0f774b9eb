/*
 * A single shared confirm/cancel window for road edits that shows a payment amount. Init hands
 * both buttons straight to the caller's callbacks, so closing is up to them, and UpdateText writes
 * the amount as plain digits.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Mimenia.SDK.GUI;

public class UIRoadEditInterface : WindowBase
{
    public static UIRoadEditInterface Instance;

    public Button CancelButton;
    public Button ConfirmButton;
    public Text PaymentText;


    protected override void Awake()
    {
        Instance = this;
        base.Awake();
    }

    public void Init(UnityAction onConfirm, UnityAction onCancel)
    {
        // Old listeners are cleared so repeated Init calls don't stack callbacks.
        ConfirmButton.onClick.RemoveAllListeners();
        ConfirmButton.onClick.AddListener(onConfirm);
        CancelButton.onClick.RemoveAllListeners();
        CancelButton.onClick.AddListener(onCancel);
    }

    public override void OnShow()
    {
        Instance.gameObject.SetActive(true);
    }

    public void UpdateText(int payment)
    {
        PaymentText.text = payment.ToString();
    }

    public override void ShowShadow()
    {
        WindowBackground.ShowTransparent(this);
    }
}
