/*
 * Plays a CinemaDirector cutscene and completes the step when its CutsceneFinished event fires.
 * With IsAsset, Begin plays a fresh instance of Target placed at the origin; otherwise it plays
 * Target itself. End unsubscribes and stops whichever one was played, and destroys the instance.
 */
using CinemaDirector;
using UnityEngine;

public class TutorialActionPlayCutscene : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Cutscene/Play (CinemaDirector)";

    public Cutscene Target;

    public bool IsAsset;

    private Cutscene sceneInstance;

    protected override void Begin() {
        if(IsAsset)
        {
            sceneInstance = Instantiate(Target.gameObject).GetComponent<Cutscene>();
            sceneInstance.transform.localPosition = Vector3.zero;
            sceneInstance.CutsceneFinished += OnFinished;

            sceneInstance.Play();
        }
        else
        {
            sceneInstance = null;
            Target.CutsceneFinished += OnFinished;

            Target.Play();
        }
    }

    protected override void End()
    {
        // A null sceneInstance means Target itself was played, as Begin sets it.
        if(sceneInstance == null)
        {
            Target.CutsceneFinished -= OnFinished;
            Target.Stop();
        }
        else
        {
            sceneInstance.CutsceneFinished -= OnFinished;
            sceneInstance.Stop();
            Destroy(sceneInstance.gameObject);
            sceneInstance = null;
        }
    }

    private void OnFinished(object _sender, CutsceneEventArgs _cutsceneEventArgs)
    {
        Complete();
    }
}
