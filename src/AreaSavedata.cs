/*
 * Saves and restores which areas are open as a JSON array under "o". The result is pushed into the
 * scene through AreaManager.Apply, both at the end of deserializing and after the player finishes
 * loading.
 */
using UnityEngine;
using Mimenia.SDK;

public class AreaSavedata : PlayerStored
{
    public const string NameShort = "zn";
    public const string NameFull = "Zones";
    void Awake()
    {
        Player.OnAfterLoaded += ApplyAreas;
    }

    void OnDestroy()
    {
        Player.OnAfterLoaded -= ApplyAreas;
    }
    public override void Deserialize(JsonObject _data)
    {
        // Every non-blocker area is prepared before any saved entry is applied.
        foreach (var area in AreaManager.instance.Areas)
            area.BeforeDeserialize();

        // Entries are either objects carrying the index in "i" or bare numbers; both are resolved
        // through the manager's indexer.
        var list = JSONHelper.Get<JsonArray>(_data, "o", null);
        if (list != null)
            for (int i = list.Count - 1; i >= 0; --i)
            {
                var obj = list[i] as JsonObject;
                int ind = obj != null ? JSONHelper.Get(obj, "i", -1) : list[i].Cast(-1);
                var open = AreaManager.instance[ind];

                // An index with no area of its own opens every area whose OwnerIndex matches it.
                if (open != null)
                {
                    Debug.Log("Unlocking area: " + open.name);
                    if (obj != null)
                        open.Deserialize(list[i]);
                    else
                        open.Deserialize();
                }
                else
                {
                    foreach (var area in AreaManager.instance.Areas)
                    {
                        if (area.OwnerIndex == ind)
                        {
                            area.Set(true, false);
                        }
                    }
                }
            }

        AreaManager.instance.Apply();
    }

    public override JsonObject Serialize()
    {
        var open = new JsonArray();

        JsonObject so;
        foreach (var area in AreaManager.instance.Areas)
        {
            so = area.Serialize();
            // Areas returning null are left out; when none are saved, the whole block is omitted.
            if (so != null)
                open.Add(so);
        }

        if (open.Count == 0)
            return null;

        so = new JsonObject();
        so["o"] = open;
        return so;
    }

    void ApplyAreas(Player player, bool isFirstLoad)
    {
        // Only reacts to the player this component is stored for.
        if (player == Player)
            AreaManager.instance.Apply();
    }
}
