/*
 * Completes the board's first active quest and triggers the transport arrival, logging an error
 * when there is no quest; the step completes in either case.
 */
using Mimenia.SDK;
using Mimenia.SDK.Quests;

public class TutorialActionBoardMakeComplete : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Board/MakeComplete";

    protected override void Begin() {
        var quest = Player.Current.BoardQuests.ActiveQuests.First();

        if (quest != null) {
            Player.Current.BoardQuests.complete(quest);
            Player.Current.BoardQuests.OnTransportArrive();
        } else {
            UnityEngine.Debug.LogError("Board doesn't have any active quests");
        }

        Complete();
    }
}
