/*
 * Abstract base for reward-video ads. A subclass stores itself in the static instance, and the
 * static RewardVideoReady and ShowRewardVideo calls forward to its overrides. Cooldown and pool
 * size come from inspector expressions evaluated with the player's spending power as S, then
 * rounded to whole numbers.
 */
using UnityEngine;
using ML.Engine.Utility;

public abstract class AdsMimenia : MonoBehaviour
{

	public delegate void onAdsShowComplete(bool isOk);
	/// <summary>
	/// Set by a subclass; until then RewardVideoReady reports false.
	/// </summary>
	protected static AdsMimenia instance;

	public int CoolDownTime
	{
		get { return Mathf.RoundToInt((float)cooldownTimeExp.Evaluate(new Expression.Arg("S", Mimenia.SDK.Player.Current.LifeTimeValue.spendingPower))); }
	}

	public int PoolSize
	{
		get { return Mathf.RoundToInt((float)poolSizeExp.Evaluate(new Expression.Arg("S", Mimenia.SDK.Player.Current.LifeTimeValue.spendingPower))); }
	}

	[ExpressionArgument("S", 0, "Player spending power")]
	[SerializeField] private Expression cooldownTimeExp;
	[ExpressionArgument("S", 0, "Player spending power")]
	[SerializeField] private Expression poolSizeExp;


	public static bool RewardVideoReady()
	{
		return instance != null && instance.rewardVideoReady();
	}
	/// <summary>
	/// Requires instance to be set, so callers check RewardVideoReady first.
	/// </summary>
	public static void ShowRewardVideo(onAdsShowComplete pOnAdsShowComplete)
	{
		instance.showRewardVideo(pOnAdsShowComplete);
	}

	protected abstract bool rewardVideoReady();
	protected abstract void showRewardVideo(onAdsShowComplete pOnAdsShowComplete);
}
