/*
 * Example UI. A drop target offers its own GameObject with no animator or trigger name. A window
 * wires a close button and a button that logs a click.
 */
using UnityEngine;
using UnityEngine.UI;


using Mimenia.SDK.GUI;


public class DropTargetSample : MonoBehaviour, IDropTarget
{
	public GameObject GetTarget()
	{
		return gameObject;
	}

	public Animator GetAnimator()
	{
		return null;
	}

	public string GetAnimatorDropTriggerName()
	{
		return null;
	}
}

public class SampleWindow : WindowBase
{
	[SerializeField] private Button closeButton;
	[SerializeField] private Button someButton;

	protected override void Awake()
	{
		// Base setup runs before the button listeners are added.
		base.Awake();
		closeButton.onClick.AddListener(Close);
		someButton.onClick.AddListener(ButtonClick);
	}

	private void ButtonClick()
	{
		Debug.Log("Button click!");
	}

	public override void OnShow()
	{
		
	}

	public override void OnHide()
	{
	}
}
