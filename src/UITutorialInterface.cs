/*
 * Runs a tutorial speech window: a text bubble, an optional next button, and a speaker shown
 * either as a UI copy of a character in a panel or by a tail pointing at a live world entity. Show
 * fills the text, runs the previous step's callback, stores the new one, rewires click-to-close
 * and picks panel or world target before positioning. Closing through TryClose waits two frames,
 * and a Show in that gap cancels it so chained steps keep the window open.
 */
using System;
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UITutorialInterface : WindowBase, IPointerClickHandler
{
    public enum TutorialPosition
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        OverHead,
        Top,
        Bottom
    }

    [SerializeField] Button nextButton;
    [SerializeField] Text text;
    [SerializeField] GameObject defaultMob;
    [SerializeField] GameObject place;
    [SerializeField] GameObject dialogBubble;
    [SerializeField] BubbleDialog dialogBubblePrefab;
    [SerializeField] RectTransform tail;
    [SerializeField] GameObject mobPanel;
    /// <summary>
    /// Set by AttachTail; SetPosition reads it to flip bottom placements vertically when the tail
    /// aims at the world.
    /// </summary>
    [SerializeField] bool IsTargetingUI = true;
    [SerializeField] float animDelay = 8;
    [SerializeField] GameObject floorObject;
    public static BubbleDialog DialogBubblePrefab => instance.dialogBubblePrefab;

    public static Button NextButton => instance.nextButton;

    private static UITutorialInterface instance;

    /// <summary>
    /// Continuation for the current step; each path that runs it copies it and nulls the field
    /// first, so no later path runs it again.
    /// </summary>
    private event Action OnNext;

    /// <summary>
    /// True only for the frame in which Show started; lets a weak Hide in that frame be ignored.
    /// </summary>
    private bool justShown;

    /// <summary>
    /// Non-null while a deferred close is pending; TimeoutClose also checks it as a cancel flag
    /// after its wait.
    /// </summary>
    private Coroutine CloseRoutine;

    private EntityBase speakerMob;
    private EntityState prevState;
    private Vector3 dialogPosition;
    private RectTransform dialogRect, parentRect;
    private Vector3 offset;
    private Vector2 startTailSize;

    /// <summary>
    /// Waits two frames so a Show issued meanwhile can cancel through CloseCancel, then closes and
    /// runs the saved step callback after the window is closed.
    /// </summary>
    private IEnumerator TimeoutClose()
    {
        yield return null;
        yield return null;

        if (CloseRoutine == null)
        {
            yield break;
        }

        var nxt = OnNext;
        OnNext = null;

        Close(true);
        CloseRoutine = null;

        nxt.Execute();
    }

    private IEnumerator JustShownRoutine()
    {
        justShown = true;
        yield return null;
        justShown = false;
    }

    /// <summary>
    /// Always returns false; when the window is open, active and not already waiting, it schedules
    /// TimeoutClose instead.
    /// </summary>
    protected override bool TryClose()
    {
        if (IsOpened && gameObject.activeSelf && CloseRoutine == null)
        {
            CloseRoutine = StartCoroutine(TimeoutClose());
        }

        return false;
    }

    private void CloseCancel()
    {
        if (CloseRoutine != null)
        {
            StopCoroutine(CloseRoutine);
            CloseRoutine = null;
        }
    }

    private void NextStep()
    {
        Close();

        var nxt = OnNext;
        OnNext = null;

        nxt.Execute();
    }

    /// <summary>
    /// Caches the bubble's authored position and the tail's original size for later restores, and
    /// resolves the Overlay sorting layer once.
    /// </summary>
    protected override void Awake()
    {
        instance = this;
        Settings = WindowSettingPopup;

        dialogPosition = dialogBubble.transform.localPosition;
        dialogRect = dialogBubble.transform as RectTransform;
        parentRect = dialogRect.parent as RectTransform;
        startTailSize = tail.sizeDelta;

        nextButton.onClick.AddListener(NextStep);
        overlayID = SortingLayer.NameToID("Overlay");
    }

    public static Action<WindowBase> onTutorialOpen,
                                     onTutorialClose;

    public override void OnShow()
    {
        // Reopening during a pending deferred close keeps the window instead of closing it two
        // frames later.
        CloseCancel();
        onTutorialOpen.Execute(this);
        speakerMob = null;
        if (speakerMob == null || speakerMob.ViewGameObject == null)
        {
            mobParent.SetActive(true);
            place.SetActive(true);
            dialogBubble.transform.localPosition = dialogPosition;
        }
        else
        {
            mobParent.SetActive(false);
            place.SetActive(false);

            prevState = speakerMob.CurrentEntityState;
            speakerMob.StateChange(EntityState.Active);
            Animator animator = speakerMob.ViewGameObject.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                animator.Play("Hello");
            }

            GameCamera.instance.Follow(speakerMob.ViewObjectTransform);
            GameCamera.instance.Zoom(0f);
        }
    }

    private void LateUpdate()
    {
        if (speakerMob == null)
        {
            return;
        }

        var pos = RectTransformUtility.WorldToScreenPoint(Camera.main, speakerMob.ViewObjectWorldPosition + offset);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, pos, HUD.camera, out pos);
        dialogRect.localPosition = pos;
    }

    public override void OnHide()
    {
        if (speakerMob != null)
        {
            GameCamera.instance.Zoom(GameCamera.ZoomLevel.Default);
            if (Player.Current.level >= 3)
            {
                speakerMob.StateChange(prevState);
            }
        }

        GameCamera.OnClick -= OnClick;
        GameCamera.OnClickUI -= OnClick;

        // Runs the stored step callback on any close, then notifies onTutorialClose listeners.
        var nxt = OnNext;
        OnNext = null;

        nxt.Execute();

        onTutorialClose.Execute(this);
    }

    void OnClick(Transform _transform)
    {
        Close();
    }

    /// <summary>
    /// eligibleForClick turns false once the pointer drags, so drags over UI do not close the
    /// window.
    /// </summary>
    void OnClick(System.Collections.Generic.List<RaycastResult> _raycastResults, PointerEventData _pointerEventData)
    {
        if (_pointerEventData.eligibleForClick)
        {
            Close();
        }
    }

    /// <summary>
    /// Clicking the window itself closes it only while a step callback is waiting.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.eligibleForClick && OnNext != null)
        {
            Close();
        }
    }

    public static void Show(string _text, [CanBeNull] Action _onNext, TutorialPosition _position = TutorialPosition.TopLeft,
                            TriLogic _forceButton = TriLogic.Any, UnityEngine.Object mob = null, bool _closeOnAnyClick = false, string _animation = "")
    {
        var window = GUIManager.Instance.GetWindow<UITutorialInterface>();
        window.text.text = _text;

        // Runs the previous step's callback before replacing it, so a step superseded by a new
        // Show still gets its continuation.
        window.OnNext.Execute();
        window.OnNext = _onNext;

        // Any shows the next button exactly when there is a callback; Yes and No force it on or
        // off regardless.
        switch (_forceButton)
        {
            case TriLogic.Any:
                window.nextButton.gameObject.SetActive(_onNext != null);
                break;
            case TriLogic.Yes:
            case TriLogic.No:
                window.nextButton.gameObject.SetActive(_forceButton == TriLogic.Yes);
                break;
        }


        GameCamera.OnClickUI -= window.OnClick;
        GameCamera.OnClick -= window.OnClick;
        if (_closeOnAnyClick)
        {
            GameCamera.OnClick += window.OnClick;
            GameCamera.OnClickUI += window.OnClick;
        }

        // A Show arriving during a deferred close cancels it; Open runs only if the window is not
        // already open.
        window.CloseCancel();
        if (!window.IsOpened)
        {
            window.Open();
        }

        Transform target = null;
        // The pattern match checks only the plain reference; the following != null uses Unity's
        // overloaded equality, which also rejects a destroyed entity.
        if (mob is EntityBase entity && entity != null)
        {
            entity.ViewObjectCreate();
            // The live entity becomes the tail target only when its view exists and the Opened
            // check on non-popup, non-menu windows fails; otherwise its prefab goes to the panel.
            if (entity.ViewObject != null && !WindowBase.Opened.Contains(w => !(w.Settings.HasFlagUnsafe(WindowSettings.Popup) || w.Settings.HasFlagUnsafe(WindowSettings.Menu))))
            {
                target = entity.ViewObjectTransform;
            }
            else
            {
                mob = entity.EntityData.prefab;
            }
        }

        // Panel path: no mob shows defaultMob, a GameObject shows that prefab, an untargeted
        // entity shows its prefab. Otherwise panel copies hide and the tail tracks the entity.
        if (mob == null || mob is GameObject || target == null)
        {
            window.AttachTail(null);
            window.mobPanel.SetActive(true);
            window.ShowMob(mob as GameObject, _animation);
        }
        else
        {
            window.mobPanel.SetActive(false);
            window.HideMobsPrefabs();
            window.AttachTail(target);
        }

        window.SetPosition(_position);
        // StartCoroutine needs an active GameObject, so justShown is set only when the window is
        // active.
        if (window.gameObject.activeSelf)
        {
            window.StartCoroutine(window.JustShownRoutine());
        }
    }

    /// <summary>
    /// Plays by name on the first Animator under the target, then replays by hash if base layer 0
    /// has that state, otherwise logs a warning naming the object.
    /// </summary>
    static void PlayOn(GameObject _target, string _animation)
    {
        if (_target == null)
        {
            return;
        }

        Animator _animator = _target.GetComponentInChildren<Animator>();
        if (_animator != null)
        {
            _animator.Play(_animation);
            int hash = Animator.StringToHash(_animation);
            if (_animator.HasState(0, hash))
            {
                _animator.Play(hash);
            }
            else
            {
                Debug.LogWarning("Object " + _target.name + " does not have animaion with name " + _animation, _animator);
            }
        }
    }

    public TutorialPosition Position
    {
        get { return position; }
        set { SetPosition(value); }
    }


    /// <summary>
    /// Returns early when the position is unchanged, so changing IsTargetingUI alone does not
    /// re-lay out the panel. Example with pivot y 0.2 and height 100: BottomRight aimed at the
    /// world gives anchor (1,0), scale (-1,-1,1), y = 80, putting the flipped panel's bottom edge
    /// on the anchor; TopLeft gives anchor (0,1), scale (1,1,1), y = -80, putting its top edge
    /// there.
    /// </summary>
    private void SetPosition(TutorialPosition _position)
    {
        if (position == _position)
        {
            return;
        }

        var isTop = _position == TutorialPosition.TopLeft || _position == TutorialPosition.TopRight || _position == TutorialPosition.Top;
        var isLeft = _position == TutorialPosition.TopLeft || _position == TutorialPosition.BottomLeft || _position == TutorialPosition.Top || _position == TutorialPosition.Bottom;
        var isDefaultArrowPlacement = !isTop && !IsTargetingUI;
        mainPanel.anchorMin = new Vector2(isLeft ? 0 : 1, isTop ? 1 : 0);
        mainPanel.anchorMax = mainPanel.anchorMin;
        // Right-side placements mirror horizontally and world-aimed bottom placements also mirror
        // vertically; panel and next button take the same scale.
        text.rectTransform.localScale = isLeft ? new Vector3(1, isDefaultArrowPlacement ? -1 : 1, 1) : new Vector3(-1, isDefaultArrowPlacement ? -1 : 1, 1);
        mainPanel.localScale = text.rectTransform.localScale;
        nextButton.transform.localScale = mainPanel.localScale;
        mainPanel.anchoredPosition = new Vector2(0, (isTop ? mainPanel.pivot.y - 1 : IsTargetingUI ? mainPanel.pivot.y : 1 - mainPanel.pivot.y) * mainPanel.rect.height);
        position = _position;
    }

    [SerializeField] RectTransform mainPanel;
    [SerializeField, FormerlySerializedAs("Position")] TutorialPosition position;

    private Coroutine tailRoutine;

    /// <summary>
    /// A null target means the speaker is in the panel, so the tail snaps under the place marker's
    /// x at its original size; otherwise a coroutine tracks the target.
    /// </summary>
    private void AttachTail(Transform _target)
    {
        this.StopCoroutine(ref tailRoutine);
        tail.gameObject.SetActive(true);
        IsTargetingUI = _target == null;
        if (_target == null)
        {
            var tailParent = tail.parent as RectTransform;
            var placePosition = tailParent.InverseTransformPoint(place.transform.position);
            tail.localPosition = new Vector3(placePosition.x, tail.localPosition.y, 0);
            tail.sizeDelta = startTailSize;
            return;
        }

        tailRoutine = StartCoroutine(AttachTailRoutine(_target));
    }

    private IEnumerator AttachTailRoutine(Transform _target)
    {
        var tailParent = tail.parent as RectTransform;
        var tailW = tailParent.rect.width;
        var tailHW = tailW * 0.5f;
        var screenHH = Screen.height * 0.5f;

        var panelParent = mainPanel.parent as RectTransform;

        // Vector3.Lerp clamps t to 1, so the first pass with delta 1000 snaps panel and tail onto
        // the target; later frames ease at 10 or 25 times deltaTime.
        var delta = 1000f;
        while (_target != null)
        {
            var screenPos = GameCamera.instance.camera.WorldToScreenPoint(_target.position);
            var targetUIPos = HUD.camera.ScreenToWorldPoint(screenPos);

            if (position == TutorialPosition.Top || position == TutorialPosition.Bottom)
            {
                var targetLocalPos = tailParent.InverseTransformPoint(targetUIPos);
                // For Top and Bottom the panel slides horizontally toward the target, clamped so
                // it stays inside its parent's width.
                mainPanel.anchoredPosition = Vector3.Lerp(mainPanel.anchoredPosition,
                                                          new Vector3(Mathf.Clamp(targetLocalPos.x, 0, panelParent.rect.width - mainPanel.rect.width),
                                                                      mainPanel.anchoredPosition.y, 0), 10 * delta);
            }

            {
                var targetLocalPos = tailParent.InverseTransformPoint(targetUIPos);
                // xAlpha peaks at 1.5 over the tail area's centre and is 0.5 at its edges; yAlpha
                // peaks at 2 mid-screen and is 1 at top or bottom.
                var xAlpha = 1.5f - Mathf.Abs((targetLocalPos.x / tailHW) - 1);
                var yAlpha = 2f - Mathf.Abs((screenPos.y / screenHH) - 1);
                var posAlpha = Mathf.Clamp(xAlpha * yAlpha, 0, 1);
                // Products under 0.5 collapse the tail. Example: target at -0.2 of tail width, a
                // quarter up the screen, gives 0.1 × 1.5 = 0.15, so the tail shrinks to zero.
                if (posAlpha < 0.5f)
                {
                    posAlpha = 0;
                }

                tail.localPosition = Vector3.Lerp(tail.localPosition, new Vector3(Mathf.Clamp(targetLocalPos.x, 0, tailW), tail.localPosition.y, 0), 25 * delta);
                tail.sizeDelta = Vector3.Lerp(tail.sizeDelta, startTailSize * posAlpha, 10 * delta);
            }
            yield return null;
            delta = Time.deltaTime;
        }

        // Loop ends when the target is destroyed; the tail is hidden a frame later, until the next
        // AttachTail.
        yield return null;
        tail.gameObject.SetActive(false);
    }

    /// <summary>
    /// A weak Hide is skipped during the frame Show started; a normal Hide always closes an open
    /// window.
    /// </summary>
    public static void Hide(bool _weak = false)
    {
        var window = GUIManager.Instance.GetWindow<UITutorialInterface>();
        if (window.IsOpened)
        {
            if (!_weak || !window.justShown)
            {
                window.Close();
            }
        }
    }

    public static bool IsOpen()
    {
        var window = GUIManager.Instance.GetWindow<UITutorialInterface>();
        return window.gameObject.activeSelf && !window.isClosing;
    }

    private static int overlayID;

    public GameObject mobParent;
    private Coroutine animationRoutine;
    private System.Collections.Generic.List<GameObject> allMobs = new System.Collections.Generic.List<GameObject>();

    public void ShowMob(GameObject mob, string animation = "")
    {
        if (mob == null)
        {
            mob = defaultMob;
        }

        ShowMobsPrefab(mob, animation);
    }

    void HideMobsPrefabs()
    {
        foreach (var m in allMobs)
        {
            m.SetActive(false);
        }
    }

    private void SetMob(GameObject mob)
    {
        defaultMob = mob;
        offset = Vector3.up;

        var col = mob.GetComponentInChildren<Collider>();
        if (col == null)
        {
            return;
        }

        offset = col.bounds.min;
    }

    private void ShowMobsPrefab(GameObject prefab, string animation = "")
    {
        HideMobsPrefabs();

        // CharacterPrefabs can swap the prefab for its GUI variant and set the floor; without data
        // the prefab shows as is with the floor on. A null variant leaves every copy hidden.
        var data = CharacterPrefabs.Instance.GetData(prefab);
        if (data != null)
        {
            prefab = data.GUIPrefab;
            floorObject.gameObject.SetActive(data.UseFloor);
        }
        else
        {
            floorObject.gameObject.SetActive(true);
        }

        if (prefab == null)
        {
            return;
        }

        // The first cached copy with the prefab's name is reactivated and animated; a new copy is
        // built only when none matches.
        foreach (var m in allMobs)
        {
            if (prefab.name == m.name)
            {
                m.gameObject.SetActive(true);
                if (string.IsNullOrEmpty(animation))
                {
                    UnitAppearance.StartAnimationLoop(m.GetComponent<UnitAppearance>(), this, ref animationRoutine);
                }
                else
                {
                    PlayOn(m, animation);
                }

                return;
            }
        }

        SetMobsPrefab(prefab, animation);
    }


    private void SetMobsPrefab(GameObject prefab, string animation = "")
    {
        GameObject go = Instantiate(prefab);
        go.name = prefab.name;
        allMobs.Add(go);
        // Disables these components, and the colliders and clickers below, on the panel copy.
        UnitAppearance unitComponent = go.GetComponent<UnitAppearance>();
        if (unitComponent != null)
        {
            unitComponent.enabled = false;
        }

        Billboard billboard = go.GetComponent<Billboard>();
        if (billboard != null)
        {
            billboard.enabled = false;
        }

        YardUnit unit = go.GetComponent<YardUnit>();
        if (unit != null)
        {
            unit.enabled = false;
        }

        BoxCollider boxCollider = go.GetComponent<BoxCollider>();
        if (boxCollider != null)
        {
            boxCollider.enabled = false;
        }

        var clicker = go.GetComponent<ClickerObject>();
        if (clicker != null)
        {
            clicker.enabled = false;
        }

        // Layer 5 is Unity's built-in UI layer; only the root and SpriteRenderer objects are moved
        // to it.
        go.gameObject.layer = 5;
        go.transform.SetParent(mobParent.transform);

        // A SortingGroup controls its children's sorting, so Overlay goes on the group when
        // present and on each sprite renderer otherwise.
        SortingGroup sorting = go.GetComponentInChildren<SortingGroup>();
        if (sorting != null)
        {
            sorting.sortingLayerID = overlayID;
        }

        SpriteRenderer[] renderers = go.GetComponentsInChildren<SpriteRenderer>(true);
        go.layer = 5;
        foreach (var r in renderers)
        {
            r.gameObject.layer = 5;
            if (sorting == null)
            {
                r.sortingLayerID = overlayID;
            }
        }

        go.SetActive(false);
        go.transform.SetParent(mobParent.transform);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = new Vector3(-1f * prefab.transform.localScale.x, prefab.transform.localScale.y, prefab.transform.localScale.z);
        go.transform.rotation = Quaternion.identity;
        go.SetActive(true);
        allMobs.Add(go);
        if (string.IsNullOrEmpty(animation))
        {
            UnitAppearance.StartAnimationLoop(go.GetComponent<UnitAppearance>(), this, ref animationRoutine);
        }
        else
        {
            PlayOn(go, animation);
        }
    }
}
