/*
 * A step whose Begin and End do nothing and that never calls Complete.
 */
using Mimenia.SDK.Tutorial;

using JetBrains.Annotations;

[UsedImplicitly]
public class TutorialActionPause : TutorialAction
{
    protected override void Begin()
    {
    }

    protected override void End()
    {
    }
}
