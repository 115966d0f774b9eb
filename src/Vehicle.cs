/*
 * Moves a vehicle along a BezierPath with iTween and tracks whether it is parked at the last node.
 * Send travels the reversed nodes and Summon the forward ones, optionally from a later node. Both
 * go through Set, which restarts StartPathRoutine: it turns to face the second node, then tweens
 * along all the nodes and calls PathDone at the end. PathDone counts arrival within 0.5 of the
 * last node as parked and fires OnReturn; otherwise it sets off forward again. Tilt and wiggle add
 * motion on separate pivots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using UnityEngine;

public class Vehicle : MonoBehaviour
{
    public delegate void EventHandler();
    /// <summary>
    /// Runs on each return. A handler passed to Send or Summon is also kept in onReturnOnce, so
    /// OnReturn can remove it after this one return.
    /// </summary>
    public event EventHandler onReturn;

    /// <summary>
    /// True only after PathDone finds the vehicle within 0.5 of the last node; cleared when any
    /// path begins.
    /// </summary>
    public bool available { get; protected set; }
    public virtual bool unlocked => true;

    [SerializeField]
    protected BezierPath path;

    public GameObject hideRoot;

    public static Action<Vehicle> OnVehicleSent;

    private Collider _collider;

    protected Collider MyCollider => _collider ?? (_collider = GetComponent<Collider>());

    protected EventHandler onReturnOnce;

    [SerializeField]
    protected Transform tiltPivot;
    private float mAngle;
    
    [Header("Wiggle")]
    [SerializeField]
    protected AnimationCurve wigglePositionCurve;
    [SerializeField]
    protected AnimationCurve wiggleRotationCurve;
    [SerializeField]
    protected Transform wigglePivot;
    protected FloatLinearTweener wiggleTweener;
    protected Vector3 originalWigglePosition;

    [SerializeField]
    protected float speed = 5f;

    [SerializeField]
    protected float minAngularVelocity = 15f;

    [SerializeField]
    protected float maxAngularVelocity = 60f;

    [SerializeField]
    protected string movementSound = string.Empty;

    [SerializeField]
    protected string arrivalSound = string.Empty;

    public iTween.EaseType EaseType = iTween.EaseType.easeInOutSine;

    [SerializeField]
    [Header("Tilt")]
    protected float tiltPower = 15f;
    protected bool tiltRoutineDone = true;

    [SerializeField]
    protected float wigglePower = 0.15f;

    /// <summary>
    /// hideRoot stays hidden until a path begins or the vehicle returns; the wiggle pivot's rest
    /// position is kept as the base for wiggle offsets.
    /// </summary>
    protected virtual void Awake()
    {
        hideRoot.SetActive(false);
        transform.position = path[0];
        originalWigglePosition = wigglePivot.transform.localPosition;
    }

    protected virtual void Start()
    {
        Set(path.nodes);
    }

    protected virtual void OnDisable()
    {
        tiltRoutineDone = true;
    }

    /// <summary>
    /// Only a parked, unlocked vehicle can leave. It travels the reversed nodes and ends at node 0,
    /// where PathDone finds it away from the last node and sends it forward again, so one Send
    /// makes a round trip that ends in OnReturn.
    /// </summary>
    public void Send(EventHandler onReturn = null)
    {
        if (!available || !unlocked)
        {
            return;
        }

        OnVehicleSent.Execute(this);

        onReturnOnce = onReturn;
        
        if (onReturnOnce != null)
        {
            this.onReturn += onReturnOnce;
        }
        
        Set(path.reverseNodes);
    }

    public void Summon(EventHandler onReturn = null, int skipPoints = 0)
    {
        if (available || !unlocked)
        {
            return;
        }

        onReturnOnce = onReturn;
        
        if (onReturnOnce != null)
        {
            this.onReturn += onReturnOnce;
        }

        if (skipPoints > 0)
        {
            var points = new List<Transform>();
            points.AddRange(path.nodes);

            // Keeps the last nodes, never fewer than two: with 6 nodes, skipping 3 keeps nodes 3
            // to 5, and skipping 10 keeps nodes 4 and 5.
            int kept = Mathf.Max(path.nodes.Length - skipPoints, 2);
            while (points.Count > kept)
            {
                points.RemoveAt(0);
            }

            // Jumps to the first kept node only when that node is closer to the end, so a vehicle
            // already further along is not pulled back.
            if (Vector3.Distance(transform.position, path.nodes[path.nodes.Length - 1].position) >
                Vector3.Distance(points[0].position, path.nodes[path.nodes.Length - 1].position))
            {
                transform.position = points[0].position;
            }

            transform.rotation = Quaternion.LookRotation(points[1].position - points[0].position);

            Set(points.ToArray());
        }
        else
        {
            Set(path.nodes);
        }
    }

    /// <summary>
    /// Stopping iTween and the routine first keeps a single movement running; a locked vehicle does
    /// not start at all.
    /// </summary>
    protected virtual void Set(Transform[] path)
    {
        iTween.Stop(gameObject);

        StopCoroutine("StartPathRoutine");

        if (unlocked)
        {
            StartCoroutine("StartPathRoutine", path);
        }
    }

    protected IEnumerator StartPathRoutine(Transform[] path)
    {
        PathBegin();
        
        Vector3 p = path[1].position;
        Quaternion targetRotation = Quaternion.LookRotation(new Vector3(p.x, this.transform.position.y, p.z) - this.transform.position);
        Quaternion startRotation = this.transform.rotation;
        var deltaAngle = Mathf.Abs(Mathf.DeltaAngle(startRotation.eulerAngles.y, targetRotation.eulerAngles.y));
        // deltaAngle is unsigned, so left and right turns take the same time.
        // Example: 90 degrees over clamp(45, 15, 60) = 45 takes 2 seconds.
        var turnTime = deltaAngle / Mathf.Clamp(deltaAngle * 0.5f, minAngularVelocity, maxAngularVelocity);
        // Only nearly aligned starts snap: with the clamp at its minimum of 15, turnTime stays at
        // or under 0.1 up to 1.5 degrees.
        if (turnTime > 0.1f)
        {
            var time = 0f;
            ToggleTilt(false);
            yield return null;
            
            transform.rotation = Quaternion.Euler(0, Mathf.LerpAngle(startRotation.eulerAngles.y, targetRotation.eulerAngles.y, time),0);
            yield return null;
            
            ToggleTilt(true);
            while (time != 1)
            {
                yield return null;
                time = Mathf.Clamp01(time + Time.deltaTime / turnTime);
                transform.rotation = Quaternion.Euler(0, Mathf.LerpAngle(startRotation.eulerAngles.y, targetRotation.eulerAngles.y, time),0);
            }
        }
        else
        {
            ToggleTilt(false);
            yield return null;
            
            transform.rotation = Quaternion.Euler(0, Mathf.LerpAngle(startRotation.eulerAngles.y, targetRotation.eulerAngles.y, 1),0);
            yield return null;
            
            ToggleTilt(true);
        }

        float length = 0;
        // The tween time is the length of every segment of the path over speed.
        for (int i = 1; i < path.Length; i++)
        {
            length += Vector3.Distance(path[i].position, path[i - 1].position);
        }

        // iTween calls PathDone by name on this object when it finishes, so overrides run.
        // Example: segments of 3 and 4 at speed 5 take 1.4 seconds.
        iTween.MoveTo(this.gameObject, iTween.Hash(
        "path", path,
        "time", length / speed,
        "orienttopath", true,
        "looktime", 0.5f, 
        "easetype", this.EaseType, 
        "oncomplete", "PathDone"));

    }

    protected virtual void PathBegin()
    {
        // The sound plays only when leaving a parked state; the collider stays off for the whole
        // trip, so it cannot be hit while moving.
        if (available && !string.IsNullOrEmpty(arrivalSound))
        {
            AudioController.Play(arrivalSound);
        }

        available = false;
        MyCollider.enabled = false;
        hideRoot.SetActive(true);
    }

    public virtual void OnReturn()
    {
        hideRoot.SetActive(true);

        if (!string.IsNullOrEmpty(arrivalSound))
        {
            AudioController.Play(arrivalSound);
        }

        // Subscribers run first, then the one-shot handler is removed, so it fires for this return
        // only.
        if (onReturn != null)
        {
            onReturn();
            onReturn -= onReturnOnce;
        }
    }

    protected virtual void PathDone()
    {
        available = (path.nodes[path.nodes.Length - 1].transform.position - transform.position).magnitude < 0.5f;

        if (!available)
        {
            Set(path.nodes);
        }
        else
        {
            OnReturn();
            MyCollider.enabled = true;
        }
    }

    /// <summary>
    /// Starts a movement sound only if no child audio object with that item exists, so repeated
    /// calls do not stack; turning off stops every matching one.
    /// </summary>
    protected void ToggleSound(bool on)
    {
        if (string.IsNullOrEmpty(movementSound))
        {
            return;
        }

        List<AudioObject> list = new List<AudioObject>(GetComponentsInChildren<AudioObject>());
        list.RemoveAll(delegate (AudioObject ao)
        {
            return ao.audioItem.Name != movementSound;
        });

        if (on && list.Count == 0)
        {
            AudioController.Play(movementSound, transform);
        }
        else if (!on)
        {
            foreach (AudioObject audio in list)
            {
                audio.Stop();
            }
        }
    }

    /// <summary>
    /// Moves from toward to in 1 ms steps of 0.001 times strength each, with deltaTime capped at
    /// one second. Example: strength 5 over 0.016 s is 16 steps of 0.5 percent, keeping about 92
    /// percent of the gap.
    /// </summary>
    private static float SpringLerp(float from, float to, float strength, float deltaTime)
    {
        if (deltaTime > 1f)
        {
            deltaTime = 1f;
        }
        int steps = Mathf.RoundToInt(deltaTime * 1000f);
        deltaTime = 0.001f * strength;
        for (int i = 0; i < steps; i++)
        {
            from = Mathf.Lerp(from, to, deltaTime);
        }
        return from;
    }

    public void ToggleTilt(bool active)
    {
        // tiltRoutineDone is true while the routine is not running, so this returns when the
        // requested state already holds.
        if (active == !tiltRoutineDone)
        {
            return;
        }

        if (active)
        {
            StartCoroutine("TiltRoutine");
        }
        else
        {
            StopCoroutine("TiltRoutine");
            tiltRoutineDone = true;
            tiltPivot.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Each frame, the yaw change since the last frame times tiltPower is added to mAngle, which
    /// SpringLerp eases toward 0 before it is applied as roll. A 2 degree turn at tiltPower 15 adds
    /// 30.
    /// </summary>
    private IEnumerator TiltRoutine()
    {
        tiltRoutineDone = false;

        var yRotation = transform.localRotation.eulerAngles.y;

        while (true)
        {
            var rotation = Mathf.DeltaAngle(transform.localRotation.eulerAngles.y, yRotation);

            yRotation = transform.localRotation.eulerAngles.y;

            mAngle += rotation * tiltPower;

            mAngle = SpringLerp(mAngle, 0, 5, Time.deltaTime);

            tiltPivot.localRotation = Quaternion.Euler(0, 0f, -mAngle);

            yield return null;
        }
    }

    protected void ToggleWiggle(bool active)
    {
        // The tweener is created once; its update callback offsets the pivot's height and roll
        // from the two curves, scaled by wigglePower.
        if (!wiggleTweener)
        {
            wiggleTweener = gameObject.AddComponent<FloatLinearTweener>();
            wiggleTweener.Set(0.0f, 0.0f, 1.0f, 0.5f, 0.5f, delegate (float value)
            {
                wigglePivot.localPosition = originalWigglePosition + new Vector3(0, wigglePositionCurve.Evaluate(value) * wigglePower, 0);
                wigglePivot.localRotation = Quaternion.Euler(0, 0, wiggleRotationCurve.Evaluate(value) * wigglePower);
            },
            null);
        }

        if (active)
        {
            wiggleTweener.to = 1.0f;
            // Each finish starts the opposite direction, so the wiggle keeps cycling until it is
            // turned off.
            wiggleTweener.onFinished = delegate (bool direction)
            {
                if (direction)
                {
                    wiggleTweener.PlayReverse();
                }
                else
                {
                    wiggleTweener.PlayForward();
                }
            };
            wiggleTweener.PlayForward();
        }
        else
        {
            // The finish handler is cleared and the target set to 0.5 before playing forward, so
            // the cycle stops there.
            wiggleTweener.to = 0.5f;
            wiggleTweener.onFinished = null;
            wiggleTweener.PlayForward();
        }


    }
}
