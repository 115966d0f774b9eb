/*
 * Runs the port boat as a Vehicle that shows a wake particle while moving and a reward box whose
 * visibility follows the boat quest state. On load it subscribes to quest rewards, then snaps to
 * the path end when unlocked and the return time has run out, or parks at the start as unavailable
 * when locked. Arriving ends in OnReturn, which refreshes the reward box.
 */
using Mimenia.SDK;
using Mimenia.SDK.Quests;
using UnityEngine;

public class Boat : Vehicle
{
    public BezierPath traningPath;
    
    public bool IsMoving => _isMoving;
    
    public static Boat instance = null;
    private ParticleSystem _particleSystem;
    private bool _isMoving = false;
    
    public GameObject RewardBox;
    
    public override bool unlocked => Player.Current.level >= Player.Current.BoatQuests.appearLevel;
    
    protected override void Awake()
    {
        base.Awake();
        instance = this;
        _particleSystem = GetComponentInChildren<ParticleSystem>(true);
    }

    protected override void Start()
    {
        Player.OnLoaded += OnLoad;
    }

    private void OnDestroy()
    {
        Player.OnLoaded -= OnLoad;
        if (Player.Current) Player.Current.BoatQuests.OnGotReward -= InitBoxes;
    }

    protected void OnLoad(Player player, bool first)
    {
        // Removed first, so repeated loads keep one handler.
        player.BoatQuests.OnGotReward -= InitBoxes;
        player.BoatQuests.OnGotReward += InitBoxes;

        if (unlocked)
        {
            // If the return time is still above zero, the boat is left where it is.
            if (Player.Current.BoatQuests.ReturnTime <= 0)
            {
                transform.position = path[path.nodes.Length - 1];
                transform.rotation = Quaternion.LookRotation(path[path.nodes.Length - 1] - path[path.nodes.Length - 2]);
                PathDone();
            }
        }
        else
        {
            transform.position = path[0];
            transform.rotation = Quaternion.LookRotation(path[0] - path[1]);
            available = false;
        }
    }

    /// <summary>
    /// Stops any running iTween; Set then starts the training route, but only when the boat is
    /// unlocked.
    /// </summary>
    public void SetTraningPath()
    {
        iTween.Stop(this.gameObject);

        this.transform.position = traningPath[0];

        this.transform.rotation = Quaternion.LookRotation(traningPath[1] - traningPath[0]);

        Set(this.traningPath.nodes);
    }

    private void OnEnable()
    {
        ToggleWiggle(true);
    }
    
    protected override void PathBegin()
    {
        base.PathBegin();

        _isMoving = true;
        ToggleTilt(true);
        _particleSystem.Play();
        InitBoxes();
    }

    /// <summary>
    /// Unlike the base, this never restarts the path when the boat stops short of the end; it just
    /// stays unavailable.
    /// </summary>
    protected override void PathDone()
    {
        _isMoving = false;
        ToggleTilt(false);
        _particleSystem.Stop();
        available = (path.nodes[path.nodes.Length - 1].transform.position - transform.position).magnitude < 0.5f;
        if (available)
        {
            OnReturn();
            MyCollider.enabled = true;
        }
    }

    public override void OnReturn()
    {
        base.OnReturn();
        InitBoxes();
    }

    private void InitBoxes()
    {
        QuestManagerBoat boatQuests = Player.Current.BoatQuests;

        // Example: return time 0, no completed quest and two bonuses shows the box; any other case
        // hides it.
        RewardBox.SetActive(boatQuests.ReturnTime <= 0 && !boatQuests.HaveCompleteQuest && boatQuests.BonusList.Count > 0);
    }

    /// <summary>
    /// Opens the speed-up window only when the current player is the active one.
    /// </summary>
    private void OnTap()
    {
        if (Player.Current != Player.Active)
        {
            return;
        }

        UISpeedUpPortInterface.Show();
    }
}
