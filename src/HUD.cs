using System;
using System.Collections;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD: the special offer button with its sale and countdown, and the money tree button, which
/// opens the money tree. Open it once; it is not counted among the open windows.
/// </summary>
public class UIMainInterface : WindowBase
{
	public static UIMainInterface MainInterface { get; private set; }

	public Button SpecialOfferButton;
	public Text OfferTime, OfferSale;
	public EnhancedButton MoneyTreeButton;

	protected override void Awake()
	{
		MainInterface = this;
		Settings = WindowSettings.Hud;
		base.Awake();
		GUIManager.Need<EnhancedButton>(SpecialOfferButton);
		OfferTime.transform.SetParent(SpecialOfferButton.transform, false);
		OfferSale.transform.SetParent(SpecialOfferButton.transform, false);
		GUIManager.Need<Button>(MoneyTreeButton).onClick.AddListener(() => GUIManager.Instance.OpenWindow<UIMoneyTree>());
	}

	public void UpdateOfferTime(long secondsLeft)
	{
		OfferTime.text = Clocks.SecToTime(secondsLeft);
	}

	public void RefreshOfferButton(bool visible, int salePercent)
	{
		SpecialOfferButton.gameObject.SetActive(visible);
		OfferSale.text = string.Format("-{0}%", salePercent);
	}
}

/// <summary>
/// Floating text over the HUD: shows a message for lifeTime seconds; taps pass through it. Made
/// under the GUI canvas on first use.
/// </summary>
public class SoaringText : MonoBehaviour
{
	static SoaringText current;

	public static SoaringText instance => current ? current : GUIManager.Build<SoaringText>("SoaringText", GUIManager.Instance.transform);

	public Text Text;
	[SerializeField] float lifeTime = 2;

	void Awake()
	{
		current = this;
		Text.raycastTarget = false;
	}

	public void Init(string text)
	{
		Text.text = text;
		gameObject.SetActive(true);
		StopAllCoroutines();
		StartCoroutine(HideLater());
	}

	public void Init(int level)
	{
		Init(Language.Get("Level_needed", level));
	}

	IEnumerator HideLater()
	{
		yield return new WaitForSeconds(lifeTime);
		gameObject.SetActive(false);
	}
}

/// <summary>
/// The UI camera: orthographic over the screen, so a screen point is the same point on the overlay
/// canvas, whose units are pixels.
/// </summary>
public static class HUD
{
	static Camera cam;

	public static Camera camera
	{
		get
		{
			if (!cam)
			{
				cam = new GameObject("HUD Camera").AddComponent<Camera>();
				cam.orthographic = true;
			}

			cam.orthographicSize = Screen.height / 2f;
			cam.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, -100);
			return cam;
		}
	}
}

/// <summary>
/// Whether the UI is hidden; setting it tells the listeners the new visibility.
/// </summary>
public static class UIEventManager
{
	static bool hidden;

	public static event Action<bool> OnUIVisibilityChanged;

	public static bool IsUIHidden
	{
		get => hidden;
		set
		{
			if (hidden != value)
			{
				hidden = value;
				OnUIVisibilityChanged?.Invoke(!value);
			}
		}
	}
}
