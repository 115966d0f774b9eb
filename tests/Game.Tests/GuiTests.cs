/*
 * Checks GUI windows and camera input on a World scene. It covers how the confirm, road edit,
 * vote, tutorial and orders windows open, close and run their callbacks, and how taps reach the
 * UI, map objects or empty ground under camera restrictions. Buttons are mostly pressed by
 * invoking onClick directly, and by real taps where window order matters.
 */
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK.Config;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class GuiTests : GameTest
{
	static GUIManager Gui => GUIManager.Instance;

	static Button Button(Component w, string name) => w.transform.Find(name).GetComponent<Button>();

	/// <summary>
	/// Acts like a tap on the backdrop behind the window.
	/// </summary>
	static void Shade(WindowBase w) => w.GetComponentInChildren<WindowBackground>().Button.onClick.Invoke();

	[Fact]
	public void ConfirmActionClosesThenRunsTheAction()
	{
		World();
		var w = Gui.GetWindow<UIConfirmAction>();
		int ok = 0, no = 0;
		// ok grows by 10 if the window is still open when the action runs and by 1 if not, so (1,
		// 1) shows the window closes first.
		w.Init(() => ok += w.IsOpened ? 10 : 1, () => no++, "confirm");
		w.Open();
		Assert.Equal("Confirm", w.Question.text);
		Assert.Equal(0, w.GetComponentInChildren<WindowBackground>().Image.color.a);
		w.ConfirmButton.onClick.Invoke();
		Assert.False(w.IsOpened);
		w.Open();
		w.CancelButton.onClick.Invoke();
		Assert.Equal((1, 1), (ok, no));
		// With no cancel action given, cancelling only closes the window.
		w.Init(() => ok++);
		w.Open();
		w.CancelButton.onClick.Invoke();
		Assert.False(w.IsOpened);
		Assert.Equal((1, 1), (ok, no));
		Assert.Empty(Errors);
	}

	[Fact]
	public void RoadEditShowsPaymentAndStaysOpen()
	{
		World();
		var w = Gui.GetWindow<UIRoadEditInterface>();
		int ok = 0, no = 0;
		w.Init(() => ok++, () => no++);
		w.Open();
		w.UpdateText(250);
		w.ConfirmButton.onClick.Invoke();
		w.CancelButton.onClick.Invoke();
		Assert.Equal("250", w.PaymentText.text);
		Assert.Equal((1, 1), (ok, no));
		// Both buttons ran their actions, yet the window stays open.
		Assert.True(w.IsOpened);
		Assert.Empty(Errors);
	}

	[Fact]
	public void VoteClosesOnlyByItsButtons()
	{
		World();
		Statistics.Log.Clear();
		int votes = 0;
		UIVoteInterface.Show(() => votes++);
		var w = Gui.GetWindow<UIVoteInterface>();
		Shade(w);
		Assert.True(w.IsOpened);
		Button(w, "voteButton").onClick.Invoke();
		Assert.Equal(1, votes);
		Assert.Equal(new[] { BundleManager.AppLink() }, NativeDevice.OpenedUrls);
		Assert.Equal(new[] { "vote_request", "vote_follow" }, Statistics.Log);
		Assert.False(w.IsOpened);
		// The closed window's button runs no second vote.
		Button(w, "voteButton").onClick.Invoke();
		Assert.Equal(1, votes);
		UIVoteInterface.Show(null);
		Button(w, "reportButton").onClick.Invoke();
		Assert.IsType<UISettingsInterface>(WindowBase.Opened.Single());
		Assert.True(Gui.GetWindow<UISettingsInterface>().HelpPage.activeSelf);
		UIVoteInterface.Show(null);
		Button(w, "closeButton").onClick.Invoke();
		Assert.False(w.IsOpened);
		Assert.Empty(Errors);
	}

	[Fact]
	public void SampleTouristAndDropTarget()
	{
		World();
		var w = Gui.OpenWindow<SampleWindow>();
		Button(w, "someButton").onClick.Invoke();
		Assert.Contains("Button click!", Logs);
		Button(w, "closeButton").onClick.Invoke();
		Assert.False(w.IsOpened);
		UIToursistNeedService.Show();
		Assert.Empty(WindowBase.Opened);
		var d = Scene.Obj("d").AddComponent<DropTargetSample>();
		Assert.Equal((d.gameObject, null, null), (d.GetTarget(), d.GetAnimator(), d.GetAnimatorDropTriggerName()));
		Assert.Empty(Errors);
	}

	[Fact]
	public void WindowsOpenOnceAndClose()
	{
		World();
		var w = Gui.GetWindow<UIOrdersInterface>();
		Assert.Same(w, Gui.GetWindow<UIOrdersInterface>());
		Assert.False(w.gameObject.activeSelf);
		w.Open();
		w.Open();
		Assert.Equal(new WindowBase[] { w }, WindowBase.Opened);
		Assert.Equal("0", w.Orders.text);
		Shade(w);
		Assert.True(w.isClosing);
		Assert.False(w.gameObject.activeSelf);
		Assert.Empty(WindowBase.Opened);
		UITutorialInterface.Show("x", null);
		var t = Gui.GetWindow<UITutorialInterface>();
		// Close without true leaves the tutorial open, and Close(true) forces it shut.
		t.Close();
		Assert.True(t.IsOpened);
		t.Close(true);
		Assert.False(t.IsOpened);
		Assert.Empty(Errors);
	}

	[Fact]
	public void AWindowOpensAboveTheOpenOnesAndTakesTheTap()
	{
		World();
		Gui.GetWindow<UITutorialInterface>();
		Gui.OpenWindow<UIOrdersInterface>();
		int next = 0;
		UITutorialInterface.Show("a", () => next++);
		Frames(0.1f);
		var at = UITutorialInterface.NextButton.transform.position;
		// The tutorial sits above the orders window and takes the tap. It runs next and closes,
		// leaving orders as the only open window.
		Input.Tap(at.x, at.y);
		Frames(0.2f);
		Assert.Equal(1, next);
		Assert.Equal("UIOrdersInterface", WindowBase.Opened.Single().GetType().Name);
		Assert.Empty(Errors);
	}

	[Fact]
	public void CameraTapsUIMapGroundAndRestrictions()
	{
		var s = World()[0].ViewGameObject;
		var log = new List<string>();
		System.Action<Transform> click = t => log.Add(t.name);
		System.Action<List<RaycastResult>, PointerEventData> ui = (r, e) => log.Add("ui");
		System.Action empty = () => log.Add("empty");
		GameCamera.OnClick += click;
		GameCamera.OnClickUI += ui;
		GameCamera.OnEmptyClick += empty;
		// An image at the GUI's lower-left corner takes the tap at screen point (10, 10), which is
		// logged as ui.
		Scene.Obj("img", GameObject.Find("GUI"), new Vector3(-630, -350)).AddComponent<Image>();
		Input.Tap(10, 10);
		Frames(0.1f);
		Tap(new Vector3(8, 0, 4));
		// A press moved 30 pixels before release logs nothing.
		Input.SetButton(true);
		Frames(0.1f);
		Input.mousePosition += new Vector3(30, 0);
		Input.SetButton(false);
		Frames(0.1f);
		Tap(s.transform.position);
		WindowBase.Opened.Single().Close();
		// While only clicks are restricted, a ground tap runs the blocked action, but the listed
		// storage still gets its tap.
		GameCamera.Allow(this, GameCamera.Restrictions.Clicks, () => log.Add("blocked"), new[] { s });
		Assert.Equal(GameCamera.Restrictions.Clicks, GameCamera.GetRestrictions());
		Tap(new Vector3(8, 0, 4));
		Tap(s.transform.position);
		GameCamera.Disallow(this);
		Tap(new Vector3(8, 0, 4));
		GameCamera.OnClick -= click;
		GameCamera.OnClickUI -= ui;
		GameCamera.OnEmptyClick -= empty;
		// The entries come from the UI image, the ground, the storage, the restricted ground, the
		// restricted storage and the last ground tap, which logs ui.
		Assert.Equal("ui empty Storage blocked Storage ui", string.Join(" ", log));
		Assert.Equal(GameCamera.Restrictions.None, GameCamera.GetRestrictions());
		Assert.Empty(Errors);
	}

	[Fact]
	public void ColorChangerStepsColoursAndPlaysNow()
	{
		var go = Scene.Obj("c");
		var c = go.AddComponent<ColorChanger>();
		c.image = go.AddComponent<Image>();
		c.animation = go.AddComponent<Animation>();
		c.animation.AddClip(new AnimationClip(), "pulse");
		c.Colors = new[] { Color.white, Color.black, Color.clear };
		c.timer = 2;
		go.SetActive(true);
		Host.Frame();
		float first = Time.time;
		// The first frame already steps from white to black, and each 2 s timer then moves on to
		// the next colour, wrapping back to white.
		Assert.Equal(Color.black, c.image.color);
		Assert.True(c.animation.isPlaying);
		Frames(2.1f);
		Assert.Equal(Color.clear, c.image.color);
		Frames(2.1f);
		Assert.Equal(Color.white, c.image.color);
		while (!c.animation.isPlaying && Time.time < 40) Host.Frame();
		// The pulse plays again between 5 and 30 s after the first frame. The loop above gives up
		// at 40 s of game time.
		Assert.InRange(Time.time - first, 5, 30);
		Assert.Empty(Errors);
	}

	[Fact]
	public void LookDownStaysUnrotatedWhileTheRouletteRolls()
	{
		World();
		var l = Scene.Obj("l", GameObject.Find("GUI")).AddComponent<LookDown>().transform;
		var turn = Quaternion.Euler(0, 0, 45);
		var r = Gui.OpenWindow<UIRoulette>();
		l.rotation = turn;
		Host.Frame();
		Assert.True(l.rotation == turn);
		r.SpinButton.onClick.Invoke();
		Host.Frame();
		// While the roulette spins, LookDown holds the rotation at identity. After 3.1 s the spin
		// has ended and the rotation is left alone.
		Assert.True(l.rotation == Quaternion.identity);
		Frames(3.1f);
		l.rotation = turn;
		Host.Frame();
		Assert.True(l.rotation == turn);
		Assert.Empty(Errors);
	}

	[Fact]
	public void ZoneBorderPlaneFitsBetweenCornersLessSpacing()
	{
		var z = Scene.Obj("z").AddComponent<ZoneBorderPlaneScaled>();
		z.Spacing = 1;
		z.transform.localScale = new Vector3(2, 0.5f, 1);
		z.SetSize(Vector3.zero, new Vector3(10, 0, 6));
		// The expected numbers fit corners (0, 0) to (10, 6) less 1 of spacing at each side: (10 −
		// 2) / 2 = 4 and (6 − 2) / 0.5 = 8 against the scale, starting at (1, 0, 1).
		Assert.True(z.transform.position == new Vector3(1, 0, 1));
		Assert.True(((RectTransform)z.transform).sizeDelta == new Vector2(4, 8));
	}
}
