/*
 * Drives the bubbles over a crafting entity's BubbleNode in response to EntityCrafter events,
 * acting only for entities of the current player. When an entity is ready, it shows one icon
 * bubble per distinct drop, and clicking a bubble collects that drop. On start or collect, it
 * either hides everything when no drop is left or, after 1.2 seconds, rebuilds the icons if more
 * are shown than there are distinct item ids. On idle with no job and no drop, it swaps the "ind"
 * bubble after one second. All delays run as coroutines on the node's BubbleNode component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using UnityEngine.Events;
using Mimenia.SDK.Tools;

public static class FactoryBubbleCreator
{
    /// <summary>
    /// Unity calls this once after the first scene loads, so the handlers attach without any scene
    /// object; this class never removes them.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        EntityCrafter.OnReady += ShowBubble;
        EntityCrafter.OnIdle += OnIdle;
        // Collect and start share one handler, so both re-check the drops that remain.
        EntityCrafter.OnCollect += OnStart;
        EntityCrafter.OnStart += OnStart;
    }

    private static void OnStart(EntityCrafter _entityProducer)
    {
        if (!_entityProducer.Player.IsCurrent() ||
            _entityProducer.ViewObject == null) return;

        // With no drop left, pending node routines stop and every bubble is hidden; otherwise the
        // check waits 1.2 seconds.
        if (!_entityProducer.jobs.GotDrop())
        {
            Bubbles.StopNodeRoutines(_entityProducer.BubbleNode);
            Bubbles.HideAll(_entityProducer.BubbleNode);
        }
        else
        {
            var bubbleNodeMono = _entityProducer.BubbleNode.GetBubbleNodeMono();
            bubbleNodeMono.StartCoroutine(Timeout(checkAfterDelay, _entityProducer, 1.2f));
        }
    }

    /// <summary>
    /// Ownership and view are checked again because they may have changed during the delay. Item
    /// ids are counted once each; if, say, three IconBubbles are shown for two distinct ids, the
    /// node is cleared and rebuilt by ShowBubble.
    /// </summary>
    private static void checkAfterDelay(EntityCrafter _entityProducer)
    {
        if (_entityProducer.Player.IsCurrent() &&
            _entityProducer.ViewObject != null)
        {
            List<int> dropIds = new List<int>();
            foreach (EntityDrop entityDrop in _entityProducer.jobs.GetDrop())
            {
                if (!dropIds.Contains(entityDrop.AsItem.id))
                    dropIds.Add(entityDrop.AsItem.id);
            }

            if (Bubbles.GetBubbles<IconBubble>(_entityProducer.BubbleNode).Count > dropIds.Count)
            {
                Bubbles.HideAll(_entityProducer.BubbleNode);
                ShowBubble(_entityProducer);
            }
        }
    }

    private static void OnIdle(EntityCrafter _entityProducer)
    {
        if (_entityProducer.ViewObject == null ||
            _entityProducer.Player.IsCurrent() == false) return;

        // An entity that is still working or still holds a drop keeps its current bubbles.
        if (_entityProducer.jobs.GotJob() ||
            _entityProducer.jobs.GotDrop()) return;

        BubbleNode bubbleNodeMono = _entityProducer.BubbleNode.GetBubbleNodeMono();
        // Cancels any delayed change or drop check still pending on this node, so only the latest
        // idle swap runs.
        bubbleNodeMono.StopAllCoroutines();
        bubbleNodeMono.StartCoroutine(Timeout(ChangeBubble, _entityProducer));
    }

    /// <summary>
    /// Waits _timeout seconds, one by default, then passes the argument to the action through
    /// Execute.
    /// </summary>
    private static IEnumerator Timeout<T>(Action<T> _action, T _argument, float _timeout = 1f)
    {
        yield return new WaitForSeconds(_timeout);
        _action.Execute(_argument);
    }

    private static void ChangeBubble(EntityCrafter _entityProducer)
    {
        // The "ind" slot is cleared first, so any category other than Factory ends with no bubble
        // there.
        Bubbles.Hide(_entityProducer.BubbleNode, "ind");
        var category = _entityProducer.EntityData.Category;
        switch (category)
        {
            case EntityCategory.Factory:
                Bubbles.ShowCustom(_entityProducer.BubbleNode, "ind", Bubbles.BZzz());
                break;
        }
    }

    /// <summary>
    /// Node routines stop only when a view exists, but bubbles are still built without a view as
    /// long as BubbleNode is set.
    /// </summary>
    private static void ShowBubble(EntityCrafter _house)
    {
        if (!_house.Player.IsCurrent()) return;

        Transform node = _house.BubbleNode;
        if (node == null) return;

        if (_house.ViewObject != null)
        {
            Bubbles.StopNodeRoutines(node);
        }

        EntityDrop[] entityDrops = _house.jobs.GetDrop();
        if (entityDrops.Length == 0) return;
        var bubbles = new List<Bubble>(entityDrops.Length);
        var dropIds = new List<int>(entityDrops.Length);
        for (int index = 0; index < entityDrops.Length; index++)
        {
            var dr = entityDrops[index];
            var drId = dr.ID;
            // Drops are deduplicated by ID, so drops with ids 5, 5 and 7 give two bubbles.
            if (dropIds.Contains(drId)) continue;
            dropIds.Add(drId);
            var iconBubble = Bubbles.BDrop(dr.AsItem.icon);
            // The lambda captures this iteration's drop; a click removes only its own bubble, and
            // only when TryCollect succeeds.
            iconBubble.onClick = () =>
            {
                if (_house.TryCollect(dr))
                {
                    iconBubble.StartCoroutine(HideBubble(iconBubble.transform));
                }
            };
            bubbles.Add(iconBubble);
        }

        Bubbles.ShowCustom(_house.BubbleNode, "ind", 2f, bubbles.ToArray());
    }

    /// <summary>
    /// Plays "off" at once on every Animator in the bubble and its children, then waits one second
    /// before destroying it; with no animators the bubble is destroyed immediately.
    /// </summary>
    private static IEnumerator HideBubble(Transform node)
    {
        Animator[] animators = node.GetComponentsInChildren<Animator>();
        if (animators != null && animators.Length > 0)
        {
            foreach (Animator animator in animators)
            {
                animator.CrossFade("off", 0.0f);
            }

            yield return new WaitForSeconds(1F);
        }

        Object.DestroyImmediate(node.gameObject);
    }
}
