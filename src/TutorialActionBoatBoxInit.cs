/*
 * Initialises the boat boxes through DeskShipController and finishes the step in the same call.
 */
using UnityEngine;
public class TutorialActionBoatBoxInit : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Ancient/InitBoxes";
    public const string Description = "Показать ящики";

    protected override void Begin() {
        DeskShipController.Instance.BoatBoxInit();
        Complete();
    }
}
