/*
 * A single shared yes/no window. Init sets a localized question and wires each button to close the
 * window before running the caller's callback. Showing and hiding only toggle the instance's
 * GameObject.
 */
using Mimenia.SDK.GUI;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIConfirmAction : WindowBase
{
    public static UIConfirmAction Instance;
    public Button CancelButton;
    public Button ConfirmButton;
    public Text Question;

    protected override void Awake()
    {
        Instance = this;
        base.Awake();
    }

    public void Init(UnityAction onConfirm, UnityAction onCancel = null, string questionTag = "")
    {
        Question.text = Language.Get(questionTag);
        // Clearing listeners first stops callbacks from earlier Init calls from firing again;
        // Close is added first so it runs before the callback.
        ConfirmButton.onClick.RemoveAllListeners();
        ConfirmButton.onClick.AddListener(Close);
        ConfirmButton.onClick.AddListener(onConfirm);
        CancelButton.onClick.RemoveAllListeners();
        CancelButton.onClick.AddListener(Close);
        if (onCancel != null)
        {
            CancelButton.onClick.AddListener(onCancel);
        }
    }

    public override void OnShow()
    {
        Instance.gameObject.SetActive(true);
    }

    public override void OnHide()
    {
        Instance.gameObject.SetActive(false);
    }

    public override void ShowShadow()
    {
        WindowBackground.ShowTransparent(this);
    }
}
