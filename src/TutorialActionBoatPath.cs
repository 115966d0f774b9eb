/// <summary>
/// Sets the boat's path through SetTraningPath and completes the step immediately.
/// </summary>
public class TutorialActionBoatPath : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Ancient/SetBoatPath";
    public const string Description = "Отправить кораблик по короткому пути";

    protected override void Begin() {
        Boat.instance.SetTraningPath();
        Complete();
    }
}
