/// <summary>
/// Waits for the boat to come back: completes at once if it is already available, otherwise on the
/// first onReturn event, after which the handler unsubscribes.
/// </summary>
public class TutorialActionBoatReturn : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Ancient/WaitBoatReturn";
    public const string Description = "Дождаться возвращение кораблика";

    protected override void Begin() {
        if (Boat.instance.available) {
            Complete();
        } else {
            Boat.instance.onReturn += InstanceOnOnReturn;
        }
    }

    private void InstanceOnOnReturn() {
        Complete();
        Boat.instance.onReturn -= InstanceOnOnReturn;
    }
}
