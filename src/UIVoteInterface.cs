/*
 * A rating prompt that closes only by hand. Show goes through LoadData, which opens the window and
 * wires the vote button to run the caller's action, open the app link, log the follow and close.
 * OnShow wires close and report and logs the request; OnHide clears all three buttons.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Config;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class UIVoteInterface : WindowBase
{
    [SerializeField] private Button closeButton;
    [SerializeField] private Button voteButton;
    [SerializeField] private Button reportButton;

    protected override void Awake()
    {
        Settings = WindowSettings.ManualCloseOnly;
        base.Awake();
    }

    public override void OnShow()
    {
        // Listeners are added on every show and removed in OnHide, which keeps repeated showings
        // from stacking duplicate handlers.
        closeButton.onClick.AddListener(Close);

        reportButton.onClick.AddListener(delegate
        {
            UISettingsInterface.Help();
            Close();
        });
        Statistics.VoteRequest();
    }

    public override void OnHide()
    {
        closeButton.onClick.RemoveAllListeners();
        voteButton.onClick.RemoveAllListeners();
        reportButton.onClick.RemoveAllListeners();
    }

    public void LoadData(Action Vote)
    {
        Open();
        voteButton.onClick.AddListener(delegate
        {
            Vote?.Invoke();
            // The vote action runs before the store link opens and the window closes.
            NativeTools.OpenURL(BundleManager.AppLink());
            Statistics.VoteFollow();
            Close();
        });
    }

    public static void Show(Action Vote)
    {
        GUIManager.Instance.GetWindow<UIVoteInterface>().LoadData(Vote);
    }
}
