/*
 * Scene-wide registry of map areas. In the editor it gathers child Area components, splits
 * blockers from normal areas and indexes them by Area.Index. At runtime it routes price, reward
 * and time queries to a chosen controller, turns clicks on empty ground into area selection and
 * unlock dialogs, and builds or removes border objects under a "borders" child. The static
 * instance is set in Awake and must exist before any static helper is used.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using JetBrains.Annotations;
using Pathfinding;
using UnityEngine;

[ExecuteInEditMode]
public class AreaManager : AreaInfoController
{
    public static AreaManager instance;
    /// <summary>
    /// Counted in Awake over non-blocker areas only; AreaInfoByOrder subtracts it to find its table
    /// step.
    /// </summary>
    [NonSerialized]
    public int UnlockedByDefaultCount = 0;
    private Area selectedArea;

    [SerializeField]
    int maxID = -1;
    public int MaxID { get { return maxID; } }
    /// <summary>
    /// Increments before returning, so with maxID at -1 the first ID handed out is 0.
    /// </summary>
    public int GetFreeID() { return maxID += 1; }

    /// <summary>
    /// Holds every child area including blockers; Areas exposes only the non-blocker subset kept in
    /// areasNew.
    /// </summary>
    [SerializeField]
    private List<Area> allAreas = new List<Area>();
    public List<Area> Areas { get { return areasNew; } }
    [SerializeField]
    private List<Area> areasNew = new List<Area>();

    /// <summary>
    /// Indexed by Area.Index, with unused indices left null; rebuilt by RefreshZones.
    /// </summary>
    [SerializeField]
    private Area[] areasOrdered = new Area[0];

    [SerializeField]
    private List<Area> blockers = new List<Area>();
    public List<Area> Blockers { get { return blockers; } }

    [NonSerialized]
    public List<Area> AreasUnlocked = new List<Area>();

    public List<Area> AllAreas { get { return allAreas; } }
    /// <summary>
    /// Builds a new list on each call, blockers included, of areas whose unlock finish time is
    /// positive.
    /// </summary>
    public List<Area> AreasInProgress { get { return AllAreas.FindAll(x => x.UnlockFinishTime > 0); } }

    public Area this[int _index]
    {
        get
        {
            return areasOrdered.IsInRange(_index) ? areasOrdered[_index] : null;
        }
    }

    public static Area GetArea(int _index)
    {
        return instance[_index];
    }
    public static bool GetAvailable(int _index)
    {
        var area = instance[_index];
        return area != null && area.Unlocked && area.Mode == Area.AreaMode.Normal;
    }

    /// <summary>
    /// An index with no area counts as unlocked.
    /// </summary>
    public static bool GetUnlocked(int _index)
    {
        var area = instance[_index];
        return area == null || area.Unlocked;
    }

    public string[] Groups = { "Default" };
    public static event Action OnAreasApplied;

    public AreaInfoController CustomController;
    static AreaInfoController controller;
    /// <summary>
    /// Lazily falls back to CustomController or this manager. Awake also assigns it, and once the
    /// static value is set it is not recomputed, so a later change to CustomController is not
    /// picked up.
    /// </summary>
    public static AreaInfoController Controller
    {
        get
        {
            if (controller == null)
                controller = instance.CustomController ?? instance;
            return controller;
        }
        private set { controller = value; }
    }

    void Awake()
    {
        instance = this;
        AreasUnlocked = new List<Area>(AllAreas.Count);

        GameCamera.OnEmptyClick += OnEmptyClick;

        UnlockedByDefaultCount = 0;
        foreach (var area in Areas)
            if (area.UnlockedByDefault)
                UnlockedByDefaultCount++;

        // Only zone unlock is subscribed here, so fences are removed when an area opens but are
        // not created on timer start.
        Area.OnZoneUnlock += DestroyFence;
        Controller = CustomController ?? this;
    }

    void OnDestroy()
    {
        GameCamera.OnEmptyClick -= OnEmptyClick;

        Area.OnTimerBegin -= CreateFence;
        Area.OnTimerEnd -= DestroyFence;
        Area.OnZoneUnlock -= DestroyFence;
    }

    void CreateFence(Area area)
    {
        GenerateBorder(area);
    }

    void DestroyFence(Area area)
    {
        DestroyBorder(area);
    }

    /// <summary>
    /// Every area and blocker is first set to its unlocked or default-unlocked state, then every
    /// entry in AllAreas applies it, and only then do listeners hear OnAreasApplied.
    /// </summary>
    public void Apply()
    {
        foreach (Area area in Areas)
            area.Set(area.Unlocked || area.UnlockedByDefault, false);

        foreach (Area blocker in Blockers)
            blocker.Set(blocker.Unlocked || blocker.UnlockedByDefault, false);

        foreach (Area area in AllAreas)
            area.Apply(false);

        if (OnAreasApplied != null)
            OnAreasApplied();
    }

    #region IAreaInfoController implementation
    public override string GetAreaUnlockable(Area _area)
    {
        if (Player.Current.level < _area.Level)
            return string.Format(Language.Get("Level_needed"), _area.Level);
        if (!_area.EnabledForOpen)
            return Language.Get("NeighboursFirst");
        return null;
    }

    public override List<Mimenia.SDK.Items.Item> GetAreaPrice(Area _area, List<Mimenia.SDK.Items.Item> _customPrice)
    {
        return _customPrice;
    }

    public override List<Mimenia.SDK.Items.Item> GetAreaReward(Area _area, List<Mimenia.SDK.Items.Item> _customReward)
    {
        return _customReward;
    }

    public override int GetAreaUnlockTime(Area _area, int _customTime)
    {
        // The custom time argument is ignored; the area's own UnlockTime is used.
        return _area.UnlockTime;
    }
    #endregion

    public static void ShowHighlight(Area _area)
    {
        if (_area != null)
            AreaHighlight.instance.ShowHighlight(_area.Nodes);
        else
            AreaHighlight.instance.HideHighlight();
    }

    void OnEmptyClick()
    {
        if (!Player.Active.IsCurrent()) return;
        var nav = GameCamera.instance.ScreenPointToNavCoord();
        var area = FindArea(nav);

        // Only a locked area in normal mode is selected; open areas, blockers and empty ground
        // clear the highlight.
        if (area != null && area.Mode == Area.AreaMode.Normal && !area.Unlocked)
            SelectArea(area);
        else
            ShowHighlight(null);
    }

    /// <summary>
    /// An area with a running timer either finishes through DoUnlock or opens a progress window
    /// with its speed-up action. Otherwise the player's level is checked, then neighbour
    /// availability, and an unlock dialog listing the area price is shown.
    /// </summary>
    public static void SelectArea(Area _area)
    {
        if (_area.UnlockFinishTime > 0)
        {
            ShowHighlight(_area);
            if (_area.DoUnlock()) return;
            Mimenia.SDK.GUI.GUIManager.Instance.GetWindow<UIProgressInterface>()
                .Open(_area.UnlockFinishTime, _area.UnlockTimeCashed, Language.Get("area"), _area.SpeedUp);
        }
        else
        {
            // Below the area's level, only a floating text with that level is shown before the
            // highlight.
            if (Player.Current.level >= _area.Level)
            {
                //Проверяем доступность
                if (!_area.EnabledForOpen)
                {
                    // When the area can't be opened yet, the camera moves to the first neighbour
                    // that can be opened and highlights it. The return skips the final highlight
                    // of the clicked area.
                    Area area = _area.Neighbours.Find(x => x.EnabledForOpen);
                    if (area != null)
                    {
                        SoaringText.instance.Init(Language.Get("NeighboursFirst"));
                        ShowHighlight(area);
                        GameCamera.instance.Show(area.transform.position, null);
                    }
                    return;
                }
                // This is the first non-currency price item the player holds too few of; if one is
                // found, the dialog also offers a video button worth one unit of it.
                Mimenia.SDK.Items.Item videoItem = _area.Price.Find(it => it.Category != Mimenia.SDK.Items.ItemCategory.Currency
                                                                         && it.Count > Player.Current.Items.ItemCount(it.id));
                if (videoItem != null)
                    UIDialog.Show(Language.Get("expand_territory_name"),
                                  new UIDialog.ItemListBuy(_area.Price),
                                  new UIDialog.VideoButton(new Mimenia.SDK.Items.Item(videoItem.id, 1)),
                                  new UIDialog.ButtonConfirm(() => _area.DoUnlock()));
                else
                    UIDialog.Show(Language.Get("expand_territory_name"),
                                  new UIDialog.ItemListBuy(_area.Price),
                                  new UIDialog.ButtonConfirm(() => _area.DoUnlock()));
            }
            else
                SoaringText.instance.Init(_area.Level);
        }
        // Reached after the dialog, the progress window or the level message; both early returns
        // skip it.
        ShowHighlight(_area);
    }

    public static Area FindArea(Vector3 _position)
    {
        GridGraph gridGraph = AstarPath.active.astarData.gridGraph;
        NNInfo info = gridGraph.GetNearest(_position);
        // The grid node's area number is used directly as an Area index, so grid areas and
        // Area.Index must agree.
        return info.node != null ? instance[info.node.area] : null;
    }

    public void RefreshZones()
    {
        RefreshZones(null);
    }

    private void RefreshZones(List<Area> _list)
    {
        // Only rebuilds in edit mode; during play the serialized lists are kept as saved.
        if (Application.isPlaying)
            return;
        if (_list == null)
            _list = new List<Area>(GetComponentsInChildren<Area>(true));

        allAreas = _list;
        areasNew = new List<Area>(_list.Count);
        blockers = new List<Area>(_list.Count);

        foreach (var area in _list)
        {
            if (area.Mode == Area.AreaMode.Blocker)
                blockers.Add(area);
            else
                areasNew.Add(area);
        }

        foreach (var area in _list)
            if (area != null)
            {
                // maxID only grows here, so removing the highest-index area leaves the array
                // length unchanged until ResetIDs.
                maxID = Math.Max(maxID, area.Index);
            }

        // Sized to cover the largest index: areas 0, 2 and 5 give length 6 with slots 1, 3 and 4
        // null.
        areasOrdered = new Area[MaxID + 1];
        foreach (var area in _list)
            if (area != null)
                areasOrdered[area.Index] = area;

        foreach (var area in _list)
            if (area != null)
                area.FindNeighbours();
    }

    public void Remove(Area _area)
    {
        AllAreas.Remove(_area);
        // Rebuilds from the shortened list instead of rescanning children; in play mode only the
        // removal from AllAreas happens.
        RefreshZones(AllAreas);
    }

    void OnEnable()
    {
        RefreshZones();
    }

    public void ResetIDs(int minId)
    {
        // The next GetFreeID then returns minId, and each area's ResetIndex runs afterwards in
        // list order.
        maxID = minId - 1;
        foreach (var area in AllAreas)
        {
            area.ResetIndex();
        }
    }

    void MakeTag(Area _owner, Transform _parent)
    {
        if (_owner.TagType == null) return;
        var bnd = _owner.ZoneBorder;
        var min = bnd.min.SetY(0f);
        var max = bnd.max.SetY(0f);
        var tag = Instantiate(_owner.TagType.gameObject).GetComponent<ZoneTag>();
        tag.Set(_owner);
        tag.name = _owner.name + "tag";
        // Position is a fraction across the zone bounds on x and z. Bounds from 0 to 10 in x with
        // Position.x of 0.3 place the tag at x 3, and height is forced to 0.
        tag.transform.position = new Vector3(Mathf.Lerp(min.x, max.x, tag.Position.x), 0, Mathf.Lerp(min.z, max.z, tag.Position.y));
        tag.transform.SetParent(_parent, true);

        // The tag gets an AreaBorder tied to its owner, so DestroyBorder removes it along with the
        // area's other borders.
        var bord = tag.gameObject.AddComponent<AreaBorder>();
        bord.Dependencies = new[] { _owner };
        bord.Mode = AreaBorder.ShowMode.ShowWhenOpenable;
    }

    void MakeFloor(Area _owner, Transform _parent)
    {
    }

    void MakeBorder(Area _owner, [CanBeNull] Area _other, Bounds _bnd, Dictionary<DictKey, AreaBorder> _borders, Transform _parent)
    {
    }

    /// <summary>
    /// Finds or creates the "borders" child at the manager's origin, which holds all generated
    /// border objects.
    /// </summary>
    Transform GetBordersObject()
    {
        var pool = this.gameObject.FindChildGameObject("borders");
        if (pool == null)
        {
            pool = new GameObject("borders");
            Transform _transform = pool.transform;
            _transform.SetParent(this.gameObject.transform, false);
            _transform.localPosition = Vector3.zero;
        }
        return pool.transform;
    }

    public void GenerateBorders()
    {
        Dictionary<DictKey, AreaBorder> borders = new Dictionary<DictKey, AreaBorder>();

        // The whole container is destroyed first so regeneration starts from nothing.
        var pool = this.gameObject.FindChildGameObject("borders");
        if (pool != null)
            DestroyImmediate(pool);
        var borderObj = GetBordersObject();

        // Only active child areas are used, unlike RefreshZones; the dictionary is shared across
        // all areas.
        var areas = GetComponentsInChildren<Area>();
        foreach (Area area in areas)
            GenerateBorder(area, borders, areas, borderObj);
    }

    void GenerateBorder(Area _area, Dictionary<DictKey, AreaBorder> _borders, IList<Area> _areas, Transform _parent)
    {
        if (_area.Mode == Area.AreaMode.Blocker) return;
        var list = _area.GetNeighbours(_areas);
        foreach (Area.NeightbourInfo info in list)
            MakeBorder(_area, info.Area, info.Bound, _borders, _parent);

        // Remaining edge spans not shared with a neighbour get borders with no other area.
        List<Bounds> free = _area.GetFree(list);

        foreach (Bounds bnd in free)
            MakeBorder(_area, null, bnd, null, _parent);

        MakeFloor(_area, _parent);
        MakeTag(_area, _parent);
    }

    public void GenerateBorder(Area _area)
    {
        // Forced removal drops every border involving the area before it is rebuilt with no shared
        // dictionary.
        DestroyBorder(_area, true);
        var borderObj = GetBordersObject();
        GenerateBorder(_area, null, GetComponentsInChildren<Area>(), borderObj);
    }

    public void DestroyBorder(Area _area, bool forced = false)
    {
        var bordObj = GetBordersObject();
        var bords = bordObj.GetComponentsInChildren<AreaBorder>();
        for (int i = bords.Length - 1; i >= 0; --i)
            if (bords[i].Dependencies.IndexOf(_area) >= 0)
            {
                if (forced)
                    DestroyImmediate(bords[i].gameObject);
                else
                {
                    // Without force, a border is destroyed only once every dependency is unlocked
                    // or is the area being opened. A border between A and a still-locked B stays
                    // when A opens.
                    var allUnlocked = true;
                    foreach (var dependency in bords[i].Dependencies)
                    {
                        allUnlocked = allUnlocked && (dependency.Unlocked || dependency == _area);
                    }

                    if (allUnlocked)
                        DestroyImmediate(bords[i].gameObject);
                }
            }
    }

    /// <summary>
    /// Key identifying the pair of areas a border lies between.
    /// </summary>
    struct DictKey
    {
        public Area Area1;
        public Area Area2;

        public DictKey(Area _key1, Area _key2)
        {
            Area1 = _key1;
            Area2 = _key2;
        }
    }
}
