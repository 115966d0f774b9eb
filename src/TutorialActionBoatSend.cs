/*
 * Completes at once when more than one boat quest is active or any bonus exists. Otherwise it
 * completes on the first onFullLoad event and then unsubscribes.
 */
using Mimenia.SDK;

public class TutorialActionBoatSend : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Ancient/LoadBoatPath";
    public const string Description = "Выполнить квест корабля";

    protected override void Begin() {
        if (Player.Current.BoatQuests.ActiveQuests.Count > 1 || Player.Current.BoatQuests.BonusList.Count > 0) {
            Complete();
        } else {
            Player.Current.BoatQuests.onFullLoad += this.OnFullLoad;
        }
    }
    
    private void OnFullLoad() {
        Complete();
        Player.Current.BoatQuests.onFullLoad -= OnFullLoad;
    }
}
