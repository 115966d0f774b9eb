// Stand-in for Audio Toolkit (AudioController, AudioObject): plain; a sound playing is an AudioObject child that plays nothing.
using System.Collections.Generic;
using UnityEngine;

/// Plays sounds by name. Host side: Played (names in order).
public static class AudioController
{
	public static readonly List<string> Played = new List<string>();

	static GameObject root;

	public static AudioObject Play(string audioID)
	{
		if (root == null)
			root = new GameObject("AudioController");
		return Play(audioID, root.transform);
	}

	public static AudioObject Play(string audioID, Transform parent)
	{
		Played.Add(audioID);
		var go = new GameObject("AudioObject");
		go.transform.SetParent(parent, false);
		var audio = go.AddComponent<AudioObject>();
		audio.audioItem = new AudioItem { Name = audioID };
		return audio;
	}
}

public class AudioItem
{
	public string Name;
}

/// One sound playing; it goes when stopped.
public class AudioObject : MonoBehaviour
{
	public AudioItem audioItem;

	public void Stop()
	{
		Destroy(gameObject);
	}
}
