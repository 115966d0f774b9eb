using System;
using System.Collections.Generic;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>A running tutorial, as its dialogs and steps see it.</summary>
public interface ITutorialStageController
{
	TutorialStage currentStage { get; }
	event Action<ITutorialStageController> OnStopEvent;
}

/// <summary>The tutorial runner: runs its stages one after another and stops when all are done or on Stop.</summary>
public class TutorialController : MonoBehaviour, ITutorialStageController
{
	public List<TutorialStage> Stages = new List<TutorialStage>();

	public TutorialStage currentStage { get; private set; }
	public event Action<ITutorialStageController> OnStopEvent;
	int index;

	/// <summary>Runs the tutorial from the given stage, stopping a run in progress first.</summary>
	public void Play(int _stage = 0)
	{
		Stop();
		index = _stage - 1;
		NextStage(null);
	}

	void NextStage(TutorialStage _done)
	{
		if (_done != currentStage) return;
		if (++index < Stages.Count)
		{
			currentStage = Stages[index];
			currentStage.Run(this, NextStage);
		}
		else Stop();
	}

	/// <summary>Abandons the running step and raises OnStopEvent; does nothing when no stage runs.</summary>
	public void Stop()
	{
		var stage = currentStage;
		if (stage == null) return;
		currentStage = null;
		stage.Abort();
		if (OnStopEvent != null) OnStopEvent(this);
	}
}
