/*
 * Tests tutorial controllers built from stages of actions. It covers dialog steps that show a
 * bubble over a speaking entity or fall back to the tutorial window, steps that close dialogs, the
 * window itself and its pointing tail, and the stage runner's begin, complete and end order. It
 * also covers cutscene, timeline and ancient-research steps. Scene.Tutorial builds a controller
 * whose first stage holds the given action types in order. Most tests add a trailing pause, so the
 * stage's Current index shows whether the step before it completed, and 1 means the first step
 * finished.
 */
using System.Collections.Generic;
using CinemaDirector;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;
using P = UITutorialInterface.TutorialPosition;

public class TutorialTests : GameTest
{
	/// The storage and the desk as speakers, and the dialog prefabs.
	EntityBase[] Speakers()
	{
		var e = World();
		Scene.Dialogs();
		return e;
	}

	static (TutorialController t, TutorialStageDialog d) Dialog(params EntityBase[] targets)
	{
		// The pause after the dialog keeps the stage running, so Current stays at 1 once the
		// dialog completes.
		var t = Scene.Tutorial(typeof(TutorialStageDialog), typeof(TutorialActionPause));
		var d = (TutorialStageDialog)t.Stages[0].Actions[0];
		d.Text = "Hi";
		t.Stages[0].Targets.AddRange(targets);
		return (t, d);
	}

	/// <summary>
	/// Null when Bubbles has nothing under dlg for the entity's bubble node.
	/// </summary>
	static BubbleDialog Bubble(EntityBase e) => (BubbleDialog)Bubbles.Get(e.BubbleNode, "dlg")?.bubbles[0];

	static UITutorialInterface Window => GUIManager.Instance.GetWindow<UITutorialInterface>();

	static string WindowText => Window.transform.Find("text").GetComponent<Text>().text;

	[Fact]
	public void DialogBubbleOverTheSpeakerCompletesOnNext()
	{
		var e = Speakers();
		var (t, d) = Dialog(e[0]);
		t.Play();
		var b = Bubble(e[0]);
		Assert.Equal("Hi", b.Text.text);
		Assert.True(b.NextButton.gameObject.activeSelf);
		Assert.False(Window.IsOpened);
		Frames(1);
		// The dialog waits for its next button; a frame passing doesn't complete it.
		Assert.Equal(0, t.Stages[0].Current);
		Tap(b.NextButton.transform.position);
		Assert.Equal(1, t.Stages[0].Current);
		Frames(1);
		// The bubble is gone the frame after the dialog completes.
		Assert.Null(Bubble(e[0]));
		Assert.Empty(Errors);
	}

	[Fact]
	public void DialogClosesOnAnyClickOrCompletesAtOnce()
	{
		var e = Speakers();
		var (t, d) = Dialog(e[0]);
		// With the next button hidden and close on any click, a tap anywhere, here on the desk,
		// completes the dialog.
		d.CloseOnAnyClick = d.HideNextButton = true;
		t.Play();
		Assert.False(Bubble(e[0]).NextButton.gameObject.activeSelf);
		Tap(e[1].ViewObjectTransform.position);
		Assert.Equal(1, t.Stages[0].Current);
		// The tap on the desk opened the orders window, which is closed before the next dialog.
		GUIManager.Instance.GetWindow<UIOrdersInterface>().Close();
		(t, d) = Dialog(e[0]);
		d.DoNotWait = true;
		// DoNotWait completes the step inside Play, and SpeakerObject moves the bubble to the
		// entity built from that prefab, the desk, instead of the target.
		d.SpeakerObject = e[1].EntityData.prefab;
		t.Play();
		Assert.Equal(1, t.Stages[0].Current);
		Assert.True(Bubble(e[1]).NextButton.gameObject.activeSelf);
		Assert.Empty(Errors);
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	public void DialogFallsBackToTheTutorialWindow(int why)
	{
		var e = Speakers();
		// why 0 opens a storage window, why 1 gives no targets and why 2 sets ForceUISpeaker; each
		// case puts the text into the tutorial window at TopLeft with no bubble.
		var (t, d) = Dialog(why == 1 ? new EntityBase[0] : e);
		if (why == 0) UIStorageInterface.Show();
		d.ForceUISpeaker = why == 2;
		t.Play();
		Assert.True(Window.IsOpened);
		Assert.Equal("Hi", WindowText);
		Assert.Equal(P.TopLeft, Window.Position);
		Assert.Null(Bubble(e[0]));
		Assert.Empty(Errors);
	}

	[Fact]
	public void DialogTakesTheCameraAllowanceAndGivesItBack()
	{
		Speakers();
		int blocked = 0;
		GameCamera.Allow(this, GameCamera.Restrictions.Clicks, () => blocked++, null);
		var (t, d) = Dialog();
		t.Play();
		// While the dialog runs, the tap completes it without reaching this callback; once a plain
		// window is shown, the same tap reaches the callback.
		Input.Tap(10, 10);
		Frames(0.2f);
		Assert.Equal(0, blocked);
		Assert.Equal(1, t.Stages[0].Current);
		Assert.False(Window.IsOpened);
		UITutorialInterface.Show("x", null);
		Input.Tap(10, 10);
		Frames(0.2f);
		Assert.Equal(1, blocked);
		Assert.True(Window.IsOpened);
		Assert.Empty(Errors);
	}

	[Theory]
	[InlineData(false, false, 1)]
	[InlineData(true, false, 0)]
	[InlineData(false, true, 0)]
	public void ClickThroughDialogCostsOne(bool hide, bool noWait, int cost)
	{
		var d = Scene.Obj("d").AddComponent<TutorialStageDialog>();
		d.HideNextButton = hide;
		d.DoNotWait = noWait;
		// A dialog costs one only when the player must click through it; hiding the next button or
		// not waiting brings it to zero.
		Assert.Equal(cost, d.GetCost());
	}

	[Theory]
	[InlineData(false, false)]
	[InlineData(true, false)]
	[InlineData(false, true)]
	public void DialogCloseClosesTheRootsBubblesAndTheWindow(bool forced, bool weak)
	{
		var e = Speakers();
		// A first dialog over the desk keeps running in another controller, so the close step
		// shows whether it reaches bubbles outside its own root.
		Dialog(e[1]).t.Play();
		var t = Scene.Tutorial(typeof(TutorialStageDialog), typeof(TutorialStageDialogClose), typeof(TutorialActionPause));
		t.Stages[0].Targets.Add(e[0]);
		((TutorialStageDialog)t.Stages[0].Actions[0]).DoNotWait = true;
		((TutorialStageDialogClose)t.Stages[0].Actions[1]).Forced = forced;
		((TutorialStageDialogClose)t.Stages[0].Actions[1]).Weak = weak;
		// A copy, as the steps are loaded from their saved data: a weak hide keeps the window shown in this frame.
		t = Object.Instantiate(t.gameObject).GetComponent<TutorialController>();
		UITutorialInterface.Show("x", null);
		t.Play();
		Frames(1);
		Assert.Null(Bubble(e[0]));
		// The close step always removes its own bubble, while only Forced also removes the other
		// controller's desk bubble.
		Assert.Equal(forced, Bubble(e[1]) == null);
		Assert.Equal(weak, Window.IsOpened);
		// Dialog and close both complete at once, leaving the pause running at index 2.
		Assert.Equal(2, t.Stages[0].Current);
		Assert.Empty(Errors);
	}

	[Fact]
	public void TutorialWindowShowsAndCloses()
	{
		var e = Speakers();
		var mob = Scene.Obj("Mob");
		int next = 0;
		// TriLogic.No hides the next button, BottomRight mirrors the text horizontally, and the
		// mob object is placed under the window.
		UITutorialInterface.Show("a", () => next++, P.BottomRight, TriLogic.No, mob);
		Assert.Equal("a", WindowText);
		Assert.False(UITutorialInterface.NextButton.gameObject.activeSelf);
		Assert.Equal(new Vector3(-1, 1, 1), Window.transform.Find("text").localScale);
		UITutorialInterface.Hide(true);
		Frames(0.2f);
		Assert.True(Window.IsOpened);
		UITutorialInterface.Show("b", () => next++, P.TopLeft, TriLogic.Any, mob);
		// Showing b calls a's callback once; TriLogic.Any shows the next button, and only one Mob
		// sits under the mob parent.
		Assert.Equal(1, next);
		Assert.True(UITutorialInterface.NextButton.gameObject.activeSelf);
		Assert.Single(Window.mobParent.GetComponentsInChildren<Transform>(true), m => m.name == "Mob");
		UITutorialInterface.Show("c", null, P.Top, TriLogic.Yes, e[1]);
		Assert.True(UITutorialInterface.NextButton.gameObject.activeSelf);
		Frames(0.1f);
		// With an entity as the speaker instead of a mob object, the mob panel hides.
		Assert.False(Window.transform.Find("mobPanel").gameObject.activeSelf);
		UITutorialInterface.Show("d", () => next++);
		UITutorialInterface.NextButton.onClick.Invoke();
		// Counted so far: a's callback when b showed, b's when c showed, none for c, and d's on
		// the click, making 3; closing calls nothing more.
		Assert.Equal(3, next);
		Frames(0.1f);
		Assert.False(Window.IsOpened);
		Assert.Equal(3, next);
		Assert.Empty(Errors);
	}

	[Fact]
	public void TheTailPointsAtATargetLeftOfTheMiddle()
	{
		var e = Speakers();
		e[1].ViewObjectCreate();
		var v = e[1].ViewObjectTransform;
		// Moves the desk to screen x 70 at mid height, keeping its depth from the camera.
		v.position = Camera.main.ScreenToWorldPoint(new Vector3(70, Screen.height / 2f, Camera.main.WorldToScreenPoint(v.position).z));
		UITutorialInterface.Show("c", null, P.Top, TriLogic.Yes, e[1]);
		Frames(0.1f);
		var tail = (RectTransform)Window.transform.Find("tail");
		// The tail's x lands on the target, and its width is positive to reach it.
		Assert.Equal(70, tail.position.x, 1);
		Assert.True(tail.sizeDelta.x > 0);
		// Its target gone, the tail hides, and the next step's target has it again.
		Object.Destroy(e[1].ViewGameObject);
		Frames(0.1f);
		Assert.False(tail.gameObject.activeSelf);
		UITutorialInterface.Show("d", null, P.Top, TriLogic.Yes, e[0]);
		Frames(0.1f);
		Assert.True(tail.gameObject.activeSelf);
	}

	/// <summary>
	/// A logging action whose Instant case completes twice inside Begin, checking that the runner
	/// advances only once.
	/// </summary>
	class Step : TutorialAction
	{
		public static readonly List<string> Log = new List<string>();
		public int Id;
		public bool Instant;

		protected override void Begin()
		{
			Log.Add("B" + Id);
			if (Instant)
			{
				Complete();
				Complete();
			}
		}

		protected override void End() => Log.Add("E" + Id);

		public void Done() => Complete();
	}

	[Fact]
	public void RunnerGoesBeginCompleteEndNextBeginAndStops()
	{
		Step.Log.Clear();
		var t = Scene.Tutorial(typeof(Step), typeof(Step));
		// Adds a second stage with a third Step on the same object; GetComponents returns the
		// three in the order they were added.
		t.Stages.Add(new TutorialStage { Actions = { Scene.Add<Step>(t.gameObject) } });
		var s = t.GetComponents<Step>();
		for (int i = 0; i < 3; i++) s[i].Id = i;
		s[0].Instant = true;
		var stops = new List<ITutorialStageController>();
		t.OnStopEvent += stops.Add;
		t.Play();
		s[1].Done();
		s[1].Done();
		// Step 0's double complete and step 1's double Done each advance only once, and stage two
		// begins step 2.
		Assert.Equal("B0 E0 B1 E1 B2", string.Join(" ", Step.Log));
		t.Stop();
		Assert.Equal(new ITutorialStageController[] { t }, stops);
		Assert.Null(t.currentStage);
		// Stop raises OnStopEvent once with the controller, clears the current stage and ends the
		// running step.
		Assert.Equal("E2", Step.Log[^1]);
		// Play(1) starts at the second stage, and completing its only step raises the second stop;
		// log entries 6 and 7 follow the six written before.
		t.Play(1);
		s[2].Done();
		s[2].Done();
		Assert.Equal(2, stops.Count);
		Assert.Equal("B2 E2", string.Join(" ", Step.Log.GetRange(6, 2)));
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void CutscenePlaysCompletesAndEndStopsIt(bool asset)
	{
		var t = Scene.Tutorial(typeof(TutorialActionPlayCutscene), typeof(TutorialActionPause));
		var step = (TutorialActionPlayCutscene)t.Stages[0].Actions[0];
		var go = Scene.Obj("Cut");
		step.Target = go.AddComponent<Cutscene>();
		step.Target.Duration = 1;
		go.SetActive(true);
		// IsAsset plays a clone and leaves the target's RunningTime at 0; otherwise the target
		// itself runs.
		step.IsAsset = asset;
		t.Play();
		Frames(0.5f);
		var copy = GameObject.Find("Cut(Clone)");
		Assert.Equal(asset, copy != null);
		Assert.Equal(asset ? 0 : 0.5f, step.Target.RunningTime, 1);
		Frames(0.6f);
		// By 1.1 the one-unit duration has passed and the step has completed; the clone is
		// destroyed afterwards.
		Assert.Equal(1, t.Stages[0].Current);
		Frames(5);
		Assert.Equal(1, t.Stages[0].Current);
		Assert.Null(GameObject.Find("Cut(Clone)"));
		t.Play();
		Frames(0.5f);
		// Stopping mid-play destroys the clone and resets the target's running time, while the
		// target object remains.
		t.Stop();
		Frames(0.1f);
		Assert.Null(GameObject.Find("Cut(Clone)"));
		Assert.True(step.Target);
		Assert.Equal(0, step.Target.RunningTime);
		Assert.Empty(Errors);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void TimelineMovesTargetsOntoMarkersAndBack(bool wait)
	{
		var e = Speakers()[0];
		var t = Scene.Tutorial(typeof(TutorialActionPlayTimeline), typeof(TutorialActionPause));
		t.Stages[0].Targets.Add(e);
		var step = (TutorialActionPlayTimeline)t.Stages[0].Actions[0];
		var cutscenes = Scene.Obj("Cutscenes");
		var go = Scene.Obj("Director", cutscenes);
		var marker = Scene.Obj("Hero", Scene.Obj("Actors", go), new Vector3(3, 0, 3));
		var dir = go.AddComponent<PlayableDirector>();
		dir.playOnAwake = false;
		dir.playableAsset = ScriptableObject.CreateInstance<PlayableAsset>();
		dir.playableAsset.duration = 2;
		var track = ScriptableObject.CreateInstance<PlayableAsset>();
		var own = ScriptableObject.CreateInstance<PlayableAsset>();
		dir.playableAsset.bindings.Add(new PlayableBinding { sourceObject = track });
		dir.playableAsset.bindings.Add(new PlayableBinding { sourceObject = own });
		// track is bound to the Hero marker that EndTargetPositions names; own is bound to the
		// director itself.
		dir.SetGenericBinding(track, marker);
		dir.SetGenericBinding(own, dir);
		cutscenes.SetActive(true);
		step.Target = dir;
		step.WaitForComplete = wait;
		step.EndTargetPositions = new[] { "Actors/Hero" };
		t.Play();
		Frames(1.5f);
		var view = e.ViewObjectTransform;
		// At 1.5 of 2 a waiting step still runs. The target's view has taken the marker's place
		// under Actors, its position and its track binding, and the marker is destroyed.
		Assert.Equal(wait ? 0 : 1, t.Stages[0].Current);
		Assert.Equal("Actors", view.parent.name);
		Assert.Equal(view.gameObject, dir.GetGenericBinding(track));
		Assert.Equal(new Vector3(3, 0, 3), view.position);
		Assert.False(marker);
		Frames(0.6f);
		// After the duration the step is done: the view is back at the root under its own name,
		// and the director has stopped.
		Assert.Equal(1, t.Stages[0].Current);
		Assert.Null(view.parent);
		Assert.Equal("Storage", view.name);
		Assert.False(dir.playing);
		Assert.Empty(Errors);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void AncientResearchStepWaitsForResearchWhenItHasRewards(bool rewards)
	{
		// Uses a copy of entity data 7, so clearing its rewards leaves the database entry as it
		// was.
		var data = Object.Instantiate(EntityDatabase.instance[7]);
		if (!rewards) data.rewards.Clear();
		EntityAncient a = null;
		Start(null, () => a = (EntityAncient)Player.Current.Entities.Create(data, Vector3.zero, true));
		var t = Scene.Tutorial(typeof(TutorialActionAncientResearch), typeof(TutorialActionPause));
		((TutorialActionAncientResearch)t.Stages[0].Actions[0]).Ancient = data;
		t.Play();
		// With rewards the step waits for the research; without them it completes inside Play, and
		// running 301 finishes the research either way.
		Assert.Equal(rewards ? 0 : 1, t.Stages[0].Current);
		a.StartResearch(EntityDatabase.instance[1]);
		Host.Run(301, 1);
		Assert.Equal(1, t.Stages[0].Current);
		Assert.Empty(Errors);
	}
}
