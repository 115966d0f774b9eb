using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
	/// <summary>A tutorial step: Begin starts it, Complete ends it (End runs) and its stage goes on to the next step.</summary>
	public abstract class TutorialAction : MonoBehaviour
	{
		bool running;

		public TutorialStage Owner { get; internal set; }
		public ITutorialStageController Root { get { return Owner.Root; } }
		public IList<EntityBase> Targets { get { return Owner.Targets; } }

		protected abstract void Begin();

		/// <summary>Runs when the step completes or is abandoned.</summary>
		protected virtual void End()
		{
		}

		protected virtual string Autoname()
		{
			return GetType().Name;
		}

		public virtual int GetCost()
		{
			return 0;
		}

		/// <summary>May be called from Begin and more than once: only the first call of a running step counts.</summary>
		protected void Complete()
		{
			if (Stop()) Owner.Next();
		}

		internal void Run()
		{
			running = true;
			Begin();
		}

		/// <summary>Ends the step if it runs; false if it did not.</summary>
		internal bool Stop()
		{
			if (!running) return false;
			running = false;
			End();
			return true;
		}
	}

	/// <summary>A tutorial stage: the targets its steps act on, and the steps, run one after another.</summary>
	[Serializable]
	public class TutorialStage
	{
		public List<EntityBase> Targets = new List<EntityBase>();
		public List<TutorialAction> Actions = new List<TutorialAction>();

		public ITutorialStageController Root { get; private set; }
		public int Current { get; private set; } = -1;

		Action<TutorialStage> onDone;

		/// <summary>Begins the first step; onDone runs when the last one completes.</summary>
		public void Run(ITutorialStageController _root, Action<TutorialStage> _onDone)
		{
			Root = _root;
			onDone = _onDone;
			Current = -1;
			foreach (var a in Actions) a.Owner = this;
			Next();
		}

		internal void Next()
		{
			if (++Current < Actions.Count) Actions[Current].Run();
			else if (onDone != null) onDone(this);
		}

		/// <summary>Ends the running step without going on.</summary>
		public void Abort()
		{
			Actions.Get(Current)?.Stop();
		}
	}
}
