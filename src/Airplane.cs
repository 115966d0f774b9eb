/*
 * Flies the board-orders plane along its path as a Vehicle, adding propeller spin, a trail,
 * movement sound and a particle effect that runs only inside a fixed area. Path start turns these
 * effects on; path end turns them off, restores the parked wiggle and lets the base decide
 * arrival. On each player load the plane is placed at the path start and, if board quests are
 * unlocked, snapped to the end so PathDone runs and the return handlers fire. A tap opens the
 * orders window only while the plane is parked and the active player is the current one.
 */
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Quests;
using UnityEngine;

public class Airplane : Vehicle
{
    public static Airplane instance = null;

    [SerializeField]
    protected GameObject trail;

    public ParticleSystem particle;

    [Header("Propeller")]
    [SerializeField]
    private Transform[] propellers;
    [SerializeField]
    private ParticleSystem[] propellersParticles;
    private FloatLinearTweener propellerSpeedTweener;
    public float propellerSpeed = 900f;
    private bool propellerRoutineDone = true;

    public override bool unlocked => Player.Active.BoardQuests.IsUnlocked;

    /// <summary>
    /// Each frame, checks whether the plane is inside the window of z between 28 and 37 with y
    /// below 2.5, and plays or stops the particle only when that answer changes. At z 30, y 1 it
    /// plays; climbing to y 3 stops it.
    /// </summary>
    private IEnumerator CheckParticleActive()
    {
        particle.gameObject.SetActive(true);

        bool isActive = particle.isPlaying;

        Transform trans = transform;

        yield return null;

        while (true)
        {
            bool isParticleNeeded = (trans.position.z > 28f && trans.position.z < 37f) && (trans.position.y < 2.5f);
            if (isActive != isParticleNeeded)
            {
                isActive = isParticleNeeded;

                if (isActive)
                {
                    particle.Play();
                }
                else
                {
                    particle.Stop();
                }
            }

            yield return null;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        instance = this;
        // Every arrival, the parked one at load too, pays the board orders done before it.
        onReturn += () => Player.Current.BoardQuests.OnTransportArrive();
    }

    /// <summary>
    /// Replaces the base Start without calling it, so no path starts here; movement waits for
    /// OnLoad or TryCall.
    /// </summary>
    protected override void Start()
    {
        Player.OnLoaded += OnLoad;
    }

    private void OnDestroy()
    {
        Player.OnLoaded -= OnLoad;
    }

    /// <summary>
    /// Calls Vehicle.PathBegin directly rather than the override, so tilt and the particle check
    /// are not started, only the flight effects below.
    /// </summary>
    public void MoveToStartPosition()
    {
        StopCoroutine("StartPathRoutine");
        transform.position = path[0];
        transform.rotation = Quaternion.LookRotation(path[0] - path[1]);
        available = false;

        base.PathBegin();
        trail.SetActive(true);
        TogglePropeller(true);
        ToggleSound(true);
        ToggleWiggle(false);
    }

    /// <summary>
    /// Placing the plane exactly on the last node makes PathDone find it within 0.5 of the end, so
    /// the base marks it available, fires OnReturn and re-enables the collider.
    /// </summary>
    public void MoveToEndPosition()
    {
        StopCoroutine("StartPathRoutine");
        transform.position = path[path.nodes.Length - 1];
        transform.rotation = Quaternion.LookRotation(path[path.nodes.Length-1] - path[path.nodes.Length - 2]);
        available = true;
        PathDone();
    }

    /// <summary>
    /// base.Start runs Vehicle.Start, which sets off along path.nodes; that happens only at or
    /// above the appear level, and Set still skips it unless board quests are unlocked.
    /// </summary>
    public void TryCall()
    {
        transform.position = path[0];
        transform.rotation = Quaternion.LookRotation(path[0] - path[1]);
        available = false;

        if (Player.Current.level >= Player.Current.BoardQuests.appearLevel)
        {
            base.Start();
        }
    }

    protected void OnLoad(Player player, bool first)
    {
        transform.position = path[0];
        transform.rotation = Quaternion.LookRotation(path[0] - path[1]);
        available = false;

        // Start then end in sequence switches the flight effects on and at once off again, leaving
        // a parked, wiggling plane whose return handlers have run.
        if (unlocked)
        {
            MoveToStartPosition();
            MoveToEndPosition();
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        propellerRoutineDone = true;
    }

    protected override void PathBegin()
    {
        base.PathBegin();

        ToggleTilt(true);
        trail.SetActive(true);
        TogglePropeller(true);
        ToggleSound(true);
        ToggleWiggle(false);
        
        particle.gameObject.SetActive(true);
        StartCoroutine("CheckParticleActive");
    }

    protected override void PathDone()
    {
        ToggleTilt(false);
        trail.SetActive(false);
        TogglePropeller(false);
        ToggleSound(false);
        ToggleWiggle(true);
        
        StopCoroutine("CheckParticleActive");
        particle.Stop();
        
        base.PathDone();
    }

    private void OnTap()
    {
        if (!available || !Player.Active.IsCurrent())
        {
            return;
        }
        
        GUIManager.Instance.OpenWindow<UIOrdersInterface>();
    }

    private void SetupTweener()
    {
        propellerSpeedTweener = gameObject.AddComponent<FloatLinearTweener>();

        // When the tweener finishes its reverse run, the spin routine is stopped, so propellers
        // keep turning at a speed set by the tweener value until then.
        propellerSpeedTweener.Set(0.0f, 0.0f, 1.0f, 1.0f, 1.0f, null, delegate (bool direction)
        {
            if (!direction)
            {
                StopCoroutine("PropellerRoutine");
            }
        });
    }

    private void TogglePropeller(bool active)
    {
        if (propellerSpeedTweener == null)
        {
            SetupTweener();
        }

        propellersParticles[0].gameObject.SetActive(active);
        propellersParticles[1].gameObject.SetActive(active);

        if (active)
        {
            propellersParticles[0].Play();
            propellersParticles[1].Play();
            StopCoroutine("PropellerRoutine");
            StartCoroutine("PropellerRoutine");
            propellerSpeedTweener.PlayForward();
        }
        else
        {
            propellersParticles[0].Stop();
            propellersParticles[1].Stop();
            propellerSpeedTweener.PlayReverse();
            propellerRoutineDone = true;
        }
    }

    /// <summary>
    /// Each frame rotates every propeller about z by deltaTime times a speed lerped from 0 to
    /// propellerSpeed by the tweener value; at value 0.5 and the default 900 that is 450 degrees
    /// per second. The enumerator is reset so it walks the array again next frame.
    /// </summary>
    private IEnumerator PropellerRoutine()
    {
        propellerRoutineDone = false;

        var rotator = propellers.GetEnumerator();
        while (true)
        {
            while (rotator.MoveNext())
            {
                (rotator.Current as Transform).Rotate(0f, 0f, Time.deltaTime * Mathf.Lerp(0f, propellerSpeed, propellerSpeedTweener.value));
            }

            rotator.Reset();
            yield return null;
        }
    }
}
