using System;
using UnityEngine;

/// Runs value linearly toward to (PlayForward) or from (PlayReverse) over the given times,
/// calling onUpdate every frame and onFinished(forward) when it gets there.
public class FloatLinearTweener : MonoBehaviour
{
	public float value, from, to, forwardTime, reverseTime;
	public Action<float> onUpdate;
	public Action<bool> onFinished;
	bool playing, forward;

	public void Set(float value, float from, float to, float forwardTime, float reverseTime, Action<float> onUpdate, Action<bool> onFinished)
	{
		this.value = value;
		this.from = from;
		this.to = to;
		this.forwardTime = forwardTime;
		this.reverseTime = reverseTime;
		this.onUpdate = onUpdate;
		this.onFinished = onFinished;
	}

	public void PlayForward()
	{
		forward = playing = true;
	}

	public void PlayReverse()
	{
		forward = false;
		playing = true;
	}

	void Update()
	{
		if (!playing)
		{
			return;
		}
		float target = forward ? to : from;
		float step = Time.deltaTime * Math.Abs(to - from) / (forward ? forwardTime : reverseTime);
		value = value < target ? Math.Min(value + step, target) : Math.Max(value - step, target);
		onUpdate?.Invoke(value);
		if (value == target)
		{
			playing = false;
			onFinished?.Invoke(forward);
		}
	}
}
