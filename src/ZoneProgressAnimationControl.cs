/*
 * Keeps one progress animation per area index while that area's unlock timer is running. Timer
 * start, timer end and unlock events all feed one reconcile step, and enabling also picks up areas
 * already in progress.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Tools;
using UnityEngine;

public class ZoneProgressAnimationControl : MonoBehaviour
{
    [SerializeField]
    ZoneProgressAnimation animationPrefab;

    Dictionary<int, ZoneProgressAnimation> animatedAreas = new Dictionary<int, ZoneProgressAnimation>(4);

    void OnEnable()
    {
        Area.OnTimerBegin += OnTimerBegin;
        Area.OnTimerEnd += OnTimerEnd;
        Area.OnGlobalUnlocked += OnUnlocked;
        foreach (Area area in AreaManager.instance.AreasInProgress)
            OnTimerBegin(area);
    }

    void OnDisable()
    {
        Area.OnTimerBegin -= OnTimerBegin;
        Area.OnTimerEnd -= OnTimerEnd;
        Area.OnGlobalUnlocked -= OnUnlocked;

        foreach (KeyValuePair<int, ZoneProgressAnimation> animatedArea in animatedAreas)
            Destroy(animatedArea.Value.gameObject);
        // Disabling removes the animations outright instead of calling DestroyAnimated.
        animatedAreas.Clear();
    }

    void OnUnlocked(Area _area, bool _isUnlocked)
    {
        UpdateAreaAnimation(_area);
    }

    void OnTimerEnd(Area _area)
    {
        UpdateAreaAnimation(_area);
    }

    void OnTimerBegin(Area _area)
    {
        UpdateAreaAnimation(_area);
    }

    void UpdateAreaAnimation(Area _area)
    {
        // An area is animated only while its finish time is positive and still ahead of
        // Clocks.time.
        var canAnimated = _area.UnlockFinishTime > 0 && Clocks.time < _area.UnlockFinishTime;
        var animationExist = animatedAreas.ContainsKey(_area.Index);

        // Repeated events are harmless: when the wanted and actual states already match, nothing
        // changes.
        if (canAnimated == animationExist)
            return;

        if (!canAnimated)
        {
            animatedAreas[_area.Index].DestroyAnimated();
            animatedAreas.Remove(_area.Index);
        }
        else
        {
            var anim = Instantiate(animationPrefab.gameObject).GetComponent<ZoneProgressAnimation>();
            // Parented under this controller without keeping world position, then placed by Init.
            anim.transform.SetParent(transform, false);
            anim.Init(_area);

            animatedAreas.Add(_area.Index, anim);
        }
    }
}
