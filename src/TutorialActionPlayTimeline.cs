/*
 * Plays a PlayableDirector timeline as a tutorial step, optionally on a fresh copy of an asset,
 * and swaps tutorial target entities into it. Begin stops camera follow, picks the director, calls
 * Bind and starts playback. Bind records each output bound to a GameObject or Component as a path
 * under the director, replaces placeholder objects with the targets' view objects, and then
 * rebinds each output by path. Update polls CheckComplete, which runs Cleanup and Complete once
 * the director time reaches its duration; End runs Cleanup if it is still due.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;

public class TutorialActionPlayTimeline : Mimenia.SDK.Tutorial.TutorialAction
{
    public const string Name = "Cutscene/Play (Timeline)";

    public PlayableDirector Target;

    /// <summary>
    /// When true, Begin plays an instantiated copy of Target, which Cleanup later destroys.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    bool isAsset;

    /// <summary>
    /// The director actually playing. It is null before Begin and after Cleanup, which tells End
    /// and CheckComplete whether cleanup is still due.
    /// </summary>
    PlayableDirector realTarget;

    /// <summary>
    /// Bindings captured by Bind; Unbind sets it to null so its restore runs only once.
    /// </summary>
    List<BindInfo> bindings;
    
    /// <summary>
    /// Targets moved into the timeline, kept so Unbind can put them back.
    /// </summary>
    List<EntityInfo> entititesUsed;

    /// <summary>
    /// When false, the step completes right after playback starts, and the timeline keeps running
    /// until it ends or End stops it.
    /// </summary>
    public bool WaitForComplete = true;

    /// <summary>
    /// Entry i is a slash or backslash path under the director that names a placeholder, which
    /// Targets entry i replaces; empty entries are skipped.
    /// </summary>
    [Tooltip("По завершению катсцены цели из спика Targets будут перемещены на позиции укзаанных объектов")]
    public string[] EndTargetPositions = new string[0];

    protected override void Begin()
    {
        GameCamera.instance.StopFollow();

        var instance = isAsset ? Instantiate(Target.gameObject).GetComponent<PlayableDirector>() : Target;
        // Hold keeps the director on its last frame at the end instead of stopping or looping;
        // CheckComplete compares time against duration.
        instance.extrapolationMode = DirectorWrapMode.Hold;

        Bind(instance);
        
        instance.Play();

        if (!WaitForComplete)
            Complete();
            

        // Set even after an early Complete, so the director stays tracked and is still cleaned up
        // by End or CheckComplete.
        realTarget = instance;
    }

    protected override void End()
    {
        if (realTarget != null)
            Cleanup();
    }

    /// <summary>
    /// Holds one output's binding as a path relative to the director, so it can be rebound after
    /// the hierarchy changes. SourceTargetType decides whether the GameObject or a component of
    /// that type is bound.
    /// </summary>
    class BindInfo
    {
        public UnityEngine.Object SourceObject;
        public string SourceName;
        public GameObject SourceTarget;
        public Type SourceTargetType;
        public string Path;
        public string[] PathSplit;

        public BindInfo(string _path) {
            Path = _path;
            // An empty path yields no segments, which later resolves to the director's own
            // transform.
            PathSplit = !string.IsNullOrEmpty(_path) ? _path.Split('/') : new string[0];
        }
    }

    /// <summary>
    /// Records what Bind changed on a moved entity's view object, so Unbind can restore its parent,
    /// sorting order and animator controller.
    /// </summary>
    class EntityInfo
    {
        public string Path;
        public Mimenia.SDK.Entities.EntityBase Entity;
        public Transform OriginalParent;
        /// <summary>
        /// Null when no SortingGroup was found, so nothing is restored.
        /// </summary>
        public int? SortingOrder;
        public Animator Animator;
        public RuntimeAnimatorController Controller;
    }

    void Bind(PlayableDirector _target)
    {
        bindings = new List<BindInfo>();

        var translator = _target.transform;

        // Pass one records each bound output. Outputs bound to nothing, or to an object that is
        // neither a GameObject nor a Component, are skipped.
        foreach (var binding in _target.playableAsset.outputs)
        {
            var target = _target.GetGenericBinding(binding.sourceObject);

            if (target == null)
                continue;

            Transform sourceTranslator = null;

            if (target is GameObject) {
                sourceTranslator = ((GameObject)target).transform;
            } else if (target is Component) {
                sourceTranslator = ((Component)target).transform;
            }

            if (sourceTranslator == null) {
                continue;
            }

            // Builds the path from the bound transform up to just below the director. For a
            // binding on director/A/B, the loop turns "B" into "A/B" and stops at A; a binding on
            // the director itself gives an empty path.
            var path = sourceTranslator != translator ? sourceTranslator.name : string.Empty;

            while(sourceTranslator != translator && sourceTranslator.parent != null && sourceTranslator.parent != translator)
            {
                sourceTranslator = sourceTranslator.parent;
                path = sourceTranslator.name + "/" + path;
            }

            var bindInfo = new BindInfo(path);
            bindInfo.SourceObject = binding.sourceObject;
            bindInfo.SourceName = target.name;
            // SourceTarget is where the upward walk stopped, the topmost ancestor below the
            // director.
            bindInfo.SourceTarget = sourceTranslator.gameObject;
            bindInfo.SourceTargetType = target.GetType();

            bindings.Add(bindInfo);
        }

        // Pass two replaces each placeholder found by path with its target entity's view object,
        // before any binding is resolved again.
        entititesUsed = new List<EntityInfo>(Targets.Count);

        for(var i = 0; i < EndTargetPositions.Length; i++)
        {
            var path = EndTargetPositions[i];

            var entity = Targets.Get(i);

            if(string.IsNullOrEmpty(path) || entity == null)
                continue;

            var pathSplit = path.Split('/', '\\');
            var sourceTranslator = translator;

            // Each segment is looked up among the children of the previous one. A missing segment
            // leaves null, and the entry is logged and skipped.
            for(var p = 0; p < pathSplit.Length; ++p)
            {
                sourceTranslator = sourceTranslator.Find(pathSplit[p]);

                if(sourceTranslator == null)
                    break;
            }

            if(sourceTranslator == null)
            {
                Debug.LogError("Unable to find object at path " + path);
                continue;
            }

            var entityInfo = new EntityInfo();
            // Added before the view object check, so a failed entry stays in the list with a null
            // Entity.
            entititesUsed.Add(entityInfo);

            entityInfo.Entity = entity;
            entityInfo.Path = path;

            entity.ViewObjectCreate();

            var entityTransform = entity.ViewObjectTransform;

            if (entityTransform == null)
            {
                Debug.LogError("Can't create view object for " + entityInfo.Entity);
                entityInfo.Entity = null;
                continue;
            }

            // The original parent is saved for Unbind. The view object is put under the
            // placeholder with its local position zeroed, then lifted to the placeholder's parent
            // with its world position kept, so it ends up as a sibling at the placeholder's spot.
            entityInfo.OriginalParent = entityTransform.parent;

            //убираем из иерархии лишние трансформы
            entityTransform.SetParent(sourceTranslator, true);
            entityTransform.localPosition = Vector3.zero;

            //исключаем слой утилит
            entityTransform.SetParent(entityTransform.parent.parent);
            // Taking the placeholder's name lets the path lookup in pass three find the entity
            // where the placeholder was.
            entityTransform.name = sourceTranslator.name;

            var sorting = entityTransform.GetComponentInChildren<UnityEngine.Rendering.SortingGroup>();

            if (sorting != null)
            {
                // The sorting order is saved and zeroed, and below that the animator controller is
                // saved and cleared; Unbind restores both.
                entityInfo.SortingOrder = sorting.sortingOrder;
                sorting.sortingOrder = 0;
            }

            entityInfo.Animator = entityTransform.GetComponentInChildren<Animator>();

            if (entityInfo.Animator != null)
            {
                entityInfo.Controller = entityInfo.Animator.runtimeAnimatorController;
                entityInfo.Animator.runtimeAnimatorController = null;
            }

            // Destroy is deferred to the end of the frame, so the placeholder is detached first;
            // otherwise Find could return it instead of the renamed entity.
            sourceTranslator.SetParent(null);
            Destroy(sourceTranslator.gameObject);
        }

        // Pass three resolves each recorded path again from the director and rebinds the output.
        // Where a segment is missing, it logs the children found at that point.
        foreach(var bindInfo in bindings)
        {
            var newTransform = translator;
            var found = true;

            for (var p = 0; p < bindInfo.PathSplit.Length; ++p)
            {
                var child = newTransform.Find(bindInfo.PathSplit[p]);

                if (child == null)
                {
                    var text = new System.Text.StringBuilder();
                    text.Append("Unable to find object for binding at path ");
                    text.AppendLine(bindInfo.Path);
                    text.AppendLine("Existing children: ");

                    for (var i = 0; i < newTransform.childCount; ++i)
                    {
                        text.AppendLine(newTransform.GetChild(i).name);
                    }

                    Debug.LogError(text.ToString());
                    found = false;
                    break;
                }

                newTransform = child;
            }

            if (!found)
                continue;

            UnityEngine.Object objectToBind;

            // A GameObject binding takes the found object itself; any other type takes the found
            // object's component of the recorded type.
            if (bindInfo.SourceTargetType == typeof(GameObject))
            {
                objectToBind = newTransform.gameObject;
            }
            else
            {
                objectToBind = newTransform.gameObject.GetComponent(bindInfo.SourceTargetType);
            }

            _target.SetGenericBinding(bindInfo.SourceObject, objectToBind);
        }
    }

    void Unbind()
    {
        // Null when Bind never ran or Unbind already ran.
        if (bindings == null)
            return;

        foreach(var entityInfo in entititesUsed)
        {
            //сущность не была создана
            if (entityInfo.Entity == null)
                continue;

            var viewObject = entityInfo.Entity.ViewObjectTransform;

            // Restores the name from EntityData, since Bind renamed the object after its
            // placeholder, and reparents it with its world position kept.
            viewObject.name = entityInfo.Entity.EntityData.name;
            viewObject.SetParent(entityInfo.OriginalParent, true);

            if (entityInfo.Animator != null)
            {
                entityInfo.Animator.runtimeAnimatorController = entityInfo.Controller;
            }

            if (entityInfo.SortingOrder != null)
            {
                viewObject.GetComponentInChildren<UnityEngine.Rendering.SortingGroup>().sortingOrder = entityInfo.SortingOrder.Value;
            }
        }

        bindings = null;
    }

    /// <summary>
    /// Polls every frame for the end of playback; CheckComplete does nothing once realTarget is
    /// null.
    /// </summary>
    private void Update()
    {
        CheckComplete();
    }

    void Cleanup() {
        realTarget.Stop();
        Unbind();

        // Only an instantiated copy is destroyed; a scene director is just stopped.
        if (realTarget != Target)
            Destroy(realTarget.gameObject);
        
        realTarget = null;
    }

    void CheckComplete()
    {
        if (realTarget == null)
            return;

        // Relies on the Hold wrap mode set in Begin.
        if(realTarget.time >= realTarget.duration)
        {
            Cleanup();
            Complete();
        }
    }
}
