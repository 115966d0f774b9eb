/*
 * Waits until the boat's reward is collected. It completes at once when the boat is available and
 * has no bonus, otherwise on the next OnGotReward, then unsubscribes.
 */
using Mimenia.SDK;

public class TutorialActionBoatGotReward : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Ancient/BoatGotReward";
    public const string Description = "Дождаться сбора награды с кораблика";

    protected override void Begin() {
        if (Boat.instance.available && !Player.Current.BoatQuests.HaveAvaliableBonus()) {
            Complete();
        } else {
            Player.Current.BoatQuests.OnGotReward += this.BoatQuestsOnOnGotReward;
        }
    }

    private void BoatQuestsOnOnGotReward() {
        Complete();
        Player.Current.BoatQuests.OnGotReward -= this.BoatQuestsOnOnGotReward;
    }
}
