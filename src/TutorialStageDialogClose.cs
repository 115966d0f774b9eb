/// <summary>
/// Hides the bubble for Root, or passes null when Forced, hides the tutorial window passing Weak
/// &amp;&amp; !Forced, then completes.
/// </summary>
public class TutorialStageDialogClose : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Windows/DialogClose";
    public const string Description = "Скрывает окно диалогов.";

    public bool Weak;

    public bool Forced;

    protected override void Begin() {
        BubbleDialog.Hide(Forced ? null : Root);
        UITutorialInterface.Hide(Weak && !Forced);

        Complete();
    }
}
