/*
 * Loads a prepared save copied from the output folder, then taps the plane, desk, storage and a
 * locked area in turn. Each tap opens only its expected window, and the next tap, which lands on
 * the shade, closes it.
 */
using System;
using System.IO;
using System.Linq;
using Mimenia.SDK.GUI;
using UnityEngine;
using Xunit;

public class ExampleTests : GameTest
{
	[Fact]
	public void TapsOnThePlaneDeskStorageAndALockedAreaOpenTheirWindowsWhoseShadeTakesTheNextTap()
	{
		File.Copy(Path.Combine(AppContext.BaseDirectory, "save.json"), SavePath);
		Scene.Build(SavePath);
		Frames(1);
		Assert.Empty(WindowBase.Opened);
		var taps = new[] { (Scene.PlaneAt, "UIOrdersInterface"), (Scene.DeskAt, "UIOrdersInterface"), (Scene.StorageAt, "UIStorageInterface"), (Scene.LockedAt, "UIDialog") };
		foreach (var (at, window) in taps)
		{
			Tap(at);
			Assert.Equal(new[] { window }, WindowBase.Opened.Select(w => w.GetType().Name));
			Tap(Scene.PlaneAt); // on the shade, which covers the map: the window closes and nothing opens
			Assert.Empty(WindowBase.Opened);
		}
		Assert.Empty(Errors);
	}
}
