/*
 * Shows bubbles on a live scene and checks how they scale with camera zoom, clamp and turn at the
 * screen edge, route taps, follow the UI hidden flag and count down time. Each test shows a bubble
 * under a node with the key "ind", runs frames, reads positions, scales or texts, and ends with no
 * logged errors.
 */
using System.Linq;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BubbleTests : GameTest
{
	/// <summary>
	/// Fails with both vectors in the message when they are 0.01 or more apart.
	/// </summary>
	static void Near(Vector3 a, Vector3 b) => Assert.True((a - b).magnitude < 0.01f, a + " vs " + b);

	[Theory]
	[InlineData(0, 1, 0.8f)]
	[InlineData(0.5f, 1, 1.15f)]
	[InlineData(1, 2, 4.4f)]
	public void GroupScalesWithZoomKeepingMirroring(float zoom, float bubbleScale, float s)
	{
		Scene.Camera();
		var node = Scene.Obj("node");
		// The negative x scale mirrors the node, and the expected bubble scale keeps -s on x, so
		// the bubble keeps that sign while its size follows the zoom.
		node.transform.localScale = new Vector3(-2, 1, 1);
		node.SetActive(true);
		GameCamera.instance.BubbleScale = bubbleScale;
		GameCamera.instance.Zoom(zoom);
		Bubbles.ShowCustom(node.transform, "ind", Bubbles.BDrop(null));
		Host.Frame();
		Near(new Vector3(-s, s, s), Bubbles.Get(node.transform, "ind").transform.localScale);
		Assert.Empty(Errors);
	}

	[Fact]
	public void BoundedBubbleClampsToTheEdgeTurnsAndScales()
	{
		var e = World()[0];
		var go = Scene.Obj("bounded");
		go.AddComponent<SpriteRenderer>();
		var p = go.AddComponent<BubbleBounded>();
		p.RotationTarget = Scene.Obj("arrow", go).transform;
		p.OffscreenSize = 3;
		var b = (BubbleBounded)Bubbles.BPrefab(go);
		Bubbles.ShowCustom(e.BubbleNode, "ind", b);
		Frames(1);
		Near(e.BubbleNode.position, b.transform.position);
		Assert.True(b.RotationTarget.localRotation == Quaternion.identity);
		// At x = 300 the node is far off the left of the screen, so the bubble is held 32 pixels
		// in from the left edge, its arrow points left and its scale becomes OffscreenSize.
		GameCamera.instance.Show(new Vector3(300, 0, 0), null);
		Frames(1);
		var screen = Camera.main.WorldToScreenPoint(b.transform.position);
		Assert.Equal(32, screen.x, 1);
		Assert.InRange(screen.y, 32, Screen.height - 32);
		Assert.True((b.RotationTarget.localRotation * Vector3.right).x < -0.9f);
		Near(Vector3.one * 3, b.transform.lossyScale);
		// Moving the camera back brings the bubble onto its node again.
		GameCamera.instance.Show(Vector3.zero, null);
		Frames(1);
		Near(e.BubbleNode.position, b.transform.position);
		Assert.Empty(Errors);
	}

	[Fact]
	public void BubbleTapRunsOnClickElseTheMapObjectsTap()
	{
		var e = World()[0];
		var b = Bubbles.BDrop(null);
		Bubbles.ShowCustom(e.BubbleNode, "ind", b);
		int n = 0;
		b.onClick = () => n++;
		Host.Frame();
		Tap(b.transform.position);
		Assert.Equal(1, n);
		Assert.Empty(WindowBase.Opened);
		// With no onClick the tap falls through to the storage under the bubble, which opens its
		// window, and the counter stays at 1.
		b.onClick = null;
		Tap(b.transform.position);
		Assert.IsType<UIStorageInterface>(WindowBase.Opened.Single());
		Assert.Equal(1, n);
		Assert.Empty(Errors);
	}

	[Fact]
	public void BubbleNodeHidesAndShowsWithTheUI()
	{
		var node = World()[0].BubbleNode.gameObject;
		UIEventManager.IsUIHidden = true;
		Assert.False(node.activeSelf);
		// A storage created while the UI is hidden also starts with its node inactive.
		Assert.False(Scene.Storage(Scene.DeskAt).BubbleNode.gameObject.activeSelf);
		UIEventManager.IsUIHidden = false;
		Assert.True(node.activeSelf);
		Assert.Empty(Errors);
	}

	[Theory]
	[InlineData(false, 0.75f)]
	[InlineData(true, 0.25f)]
	public void TimeBubbleShowsTimeLeftOnEachTick(bool reverse, float fill)
	{
		var e = World()[0];
		var go = Scene.Obj("time");
		Scene.Set(go.AddComponent<TimeBubble>(), "timeText", Scene.Obj("t", go).AddComponent<Text>(),
			"progressImage", Scene.Obj("i", go).AddComponent<Image>(), "reverseFill", reverse);
		var b = (TimeBubble)Bubbles.BPrefab(go);
		Bubbles.ShowCustom(e.BubbleNode, "ind", b);
		long end = Clocks.time + 120;
		b.Init(end, 120);
		Assert.Equal("2:00", b.GetComponentInChildren<Text>().text);
		// After 30.5 s about three quarters of the 120 s remain, so the fill is 0.75, or 0.25 when
		// reverseFill counts what has passed.
		Frames(30.5f);
		Assert.Equal(Clocks.SecToTime(end - Clocks.time), b.GetComponentInChildren<Text>().text);
		Assert.Equal(fill, b.GetComponentInChildren<Image>().fillAmount, 2);
		Assert.Empty(Errors);
	}
}
