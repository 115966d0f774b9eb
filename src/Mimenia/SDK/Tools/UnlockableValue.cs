using System;
using UnityEngine;

namespace Mimenia.SDK.Tools
{
	/// A level gate: unlocked once its player reaches RequiredLevel.
	[Serializable]
	public class UnlockableValue
	{
		[SerializeField] int requiredLevel;
		[NonSerialized] Player player;

		/// Raised once, on the level-up that unlocks it.
		public event Action OnUnlocked;

		public int RequiredLevel
		{
			get => requiredLevel;
			set => requiredLevel = value;
		}

		/// True when already unlocked; otherwise waits for the player's level-ups.
		public bool Init(Player p)
		{
			player = p;
			Unsubscribe();
			if (IsUnlocked()) return true;
			Player.OnLevelUp += LevelUp;
			return false;
		}

		public bool IsUnlocked() => (player ? player : Player.Current)?.level >= requiredLevel;

		public void Unsubscribe() => Player.OnLevelUp -= LevelUp;

		void LevelUp(Player p)
		{
			if (p != player || !IsUnlocked()) return;
			Unsubscribe();
			OnUnlocked?.Invoke();
		}
	}
}
