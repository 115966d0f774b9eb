/*
 * Shows one tutorial dialog per bubble node, reusing the node's "dlg" group or creating one from
 * the dialog prefab. Init rebinds the owner, text, click handling and pending onNext callback.
 * Every instance sits in a static list, so Hide can close dialogs by owner. Close runs onNext and
 * plays Hide, and AnimatorFinish removes the bubble through Bubbles.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;

public class BubbleDialog : Bubble, IPointerClickHandler {

	public Text Text;
	public Animation Anims;
	public Button NextButton;
	public GraphicRaycaster Raycaster;

	public Transform CameraTarget;
	public RectTransform MoveableBubble;

    /// <summary>
    /// A given speaker prefab swaps a missing or mismatched _target for an active-player entity
    /// using that prefab. If none is found, _target is kept.
    /// </summary>
    public static EntityBase GetTarget(EntityBase _target, GameObject _speakerPrefab)
    {
        if (_speakerPrefab != null)
        {
            // Getting entity
            if (_target == null || _target.EntityData.prefab != _speakerPrefab)
            {
				EntityBase e = Mimenia.SDK.Player.Active.Entities.GetEntity((EntityBase _e) => { return _e.EntityData.prefab == _speakerPrefab; });
				if (e != null) _target = e;
            }
        }
        return _target;
    }

	public static BubbleDialog Show(EntityBase _target, ITutorialStageController _owner, string _text, bool _closeOnAnyClick, bool _showButton, Action _onNext)
	{
        if (_target == null) return null;
        if (_target.ViewObject == null)
            _target.ViewObjectCreate();
        return Show(_target.BubbleNode, _owner, _text, _closeOnAnyClick, _showButton, _onNext);
	}

    public static BubbleDialog Show(Transform _bubbleNode, ITutorialStageController _owner, string _text, bool _closeOnAnyClick, bool _showButton, Action _onNext)
    {
		if (_bubbleNode == null) return null;

		BubbleDialog dlg = null;
		
		_bubbleNode.gameObject.SetActive(true);
		
		BubbleGroup group = Bubbles.Get(_bubbleNode, "dlg");
	
		if (group != null)
		{
			// Reusing the group's first bubble means repeated Show calls on one node update a
			// single dialog instead of stacking.
			dlg = group.bubbles.First() as BubbleDialog;
		}
		
		if (dlg == null)
		{
			dlg = Bubbles.BPrefab(UITutorialInterface.DialogBubblePrefab.gameObject).GetComponent<BubbleDialog>();
			Bubbles.ShowCustom(_bubbleNode, "dlg", dlg);
		}

		dlg.Init(_owner, _text, _closeOnAnyClick, _showButton, _onNext);
		
		if (dlg.CameraTarget != null)
		{
			GameCamera.instance.Follow(dlg.CameraTarget);
		}

		return dlg;
	}
	
	static List<BubbleDialog> Opened = new List<BubbleDialog>();
	
	
	public static void Hide(ITutorialStageController _owner)
	{
		for (int i = Opened.Count-1; i >= 0 ; i--) 
		{
			// A null owner closes every dialog; otherwise only that owner's dialogs and those
			// whose owner has no current stage close. The backward loop keeps indices valid if
			// entries are removed.
			if (_owner == null || Opened[i].OwnerTutorial == _owner || !Opened[i].IsOwnerActive)
			{
				Opened[i].Close();
			}
		}
	}

	public ITutorialStageController OwnerTutorial { get; private set; } 
	public void Init(ITutorialStageController _owner, string _text, bool _closeOnAnyClick, bool _showButton, Action _onNext)
	{
		// Detaching from the previous owner first means a reused dialog reacts only to its current
		// owner stopping.
		if (OwnerTutorial != null) OwnerTutorial.OnStopEvent -= Close;
		
		OwnerTutorial = _owner;
		OwnerTutorial.OnStopEvent += Close;

		
		if (isClosing)
		{
			isClosing = false;
			
			Anims.Stop();
			Anims.Play("Show");
		}

		NextButton.gameObject.SetActive(_showButton);
		// Raycasts on this dialog are enabled only while the Next button is shown.
		Raycaster.enabled = _showButton;
		
		GameCamera.OnClick -= CloseOnAnyClick;
		
		if (_closeOnAnyClick)
		{
			GameCamera.OnClick += CloseOnAnyClick;
		}

		isClosing = false;
		
		Text.text = _text;
		
		SetPosition(GetDesiredPos());

        // The callback from an earlier Init is run before being replaced, so reusing a dialog does
        // not drop it.
        onNext.Execute();
        onNext = _onNext;
	}

	public void SetPosition(float _percentage)
	{
		// The position is a fraction of the parent's width, giving x = width * (-p - 0.5). With
		// width 800, p = 0.5 gives -800 and p = -0.5 gives 0.
		_percentage = Mathf.Clamp(_percentage, -0.5f, 0.5f);
		currentPos = _percentage;

		Vector2 pos = MoveableBubble.anchoredPosition;

		pos.x = ((RectTransform)MoveableBubble.parent).rect.width * (-_percentage - 0.5f);
		
		MoveableBubble.anchoredPosition = pos;
		
	}

	float currentPos;

	float GetDesiredPos()
	{
		// Maps the screen x of the bubble to -1..1, centre 0, which is wider than SetPosition's
		// clamp.
		return (GameCamera.instance.camera.WorldToScreenPoint(transform.position).x / Screen.width - 0.5f) * 2;
	}

	void Update()
	{
		float desiredPos = GetDesiredPos();

        // The value is zero within 0.3 of the target, then grows as the root of the excess, capped
        // at 1. For example, a gap of 0.55 gives 0.5, a lerp step of 5 * deltaTime.
        float animP = Mathf.Min(Mathf.Pow(Mathf.Max(0, Mathf.Abs(desiredPos - currentPos) - 0.3f), 0.5f), 1);

        if (animP > 0)
		    SetPosition(Mathf.Lerp(currentPos, desiredPos, animP * 10 * Time.deltaTime));
	}

    void Close(ITutorialStageController _tutorialStageController)
    {
        if (OwnerTutorial == _tutorialStageController)
        {
            Close();
        }
    }
    Action onNext;
	public void Close()
	{
        if (isClosing) return;

        onNext.Execute();
        onNext = null;

        isClosing = true;
		
		// An inactive object skips the Hide animation and finishes directly.
		if (gameObject.activeInHierarchy)
		{
			Anims.Play("Hide");
		}
		else
		{
			AnimatorFinish();
		}
		
	}

	bool IsOwnerActive { get { return OwnerTutorial != null && OwnerTutorial.currentStage != null; } }

	void OnEnable()
	{
        // A dialog re-enabled after closing began, or after its owner left its stage, is hidden at
        // once.
        if (isClosing || !IsOwnerActive)
        {
            Bubbles.Hide(Owner, 0);
        }
	}
	
	public void AnimatorFinish()
	{
		Bubbles.Hide(Owner, 0.01f);
	}
	
	void Awake()
	{
		Opened.Add(this);
		Anims.Play("Show");
	}

	void OnDestroy()
	{
        if (OwnerTutorial != null) OwnerTutorial.OnStopEvent -= Close;
        OwnerTutorial = null;
        onNext.Execute();
        onNext = null;
		Opened.Remove(this);
		GameCamera.OnClick -= CloseOnAnyClick;
	}
	
	bool isClosing = false;

	void CloseOnAnyClick(Transform _transform)
	{
		Close();
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (eventData.eligibleForClick)
			Close();
	}
}
