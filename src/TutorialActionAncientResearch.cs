using Mimenia.SDK;

/// <summary>
/// Waits until an ancient building is researched.
/// </summary>
public class TutorialActionAncientResearch : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Ancient/AncientResearch";

    [DatabaseEntryFilter("Ancient")] 
    public EntityData Ancient;

    protected override void Begin()
    {
        // The cast fails if the entity found for Ancient is not an EntityAncient.
        var ancient = ((EntityAncient)Player.Current.Entities.GetEntity(Ancient));
        
        //Если строение не имеет наград, то ждать бессмысленно
        if (!ancient.HaveRewards)
        {
            Complete();
            return;            
        }
        
        // Static event, so the handler checks that the researched entity is this step's ancient.
        EntityAncient.OnEntityResearched += EntityAncientOnOnEntityResearched;
    }

    /// <summary>
    /// Unsubscribes after Complete so the static event keeps no reference to this step.
    /// </summary>
    private void EntityAncientOnOnEntityResearched(Mimenia.SDK.Entities.EntityBase entityBase) {
        if (entityBase.EntityData != Ancient) return;
        Complete();
        EntityAncient.OnEntityResearched -= EntityAncientOnOnEntityResearched;
    }
}
