/*
 * Replaces the boat's bonus list with the configured Bonuses and completes immediately. The list
 * is cleared first, so earlier bonuses are dropped, and an empty Bonuses list leaves no bonus.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;

public class TutorialActionResetBoatRewards : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Ancient/ResetBoatRewards";
    public const string Description = "Задать определенную награду для корабля";

    public List<Item> Bonuses = new List<Item>();

    protected override void Begin()
    {
        var boatQuests = Player.Current.BoatQuests;

        boatQuests.BonusList.Clear();
        boatQuests.BonusList.AddRange(this.Bonuses);

        this.Complete();
    }
}
