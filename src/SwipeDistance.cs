/*
 * Totals, per entity id, how far the pointer has moved during drags, and saves and loads those
 * totals with the player data. Each drag step measures the move since the last recorded position
 * for that entity, scaled by 100. When a drag ends, the recorded positions are dropped, so the
 * next drag starts fresh. The totals live in a static dictionary shared by every caller.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using Object = System.Object;


public static class SwipeDistance
{
    private static readonly Dictionary<int, float> SlideDistance = new Dictionary<int, float>(32);
    private static readonly Dictionary<EntityBase, Vector3> SlideDistanceTemp = new Dictionary<EntityBase, Vector3>(8);

    public static float GetDistance(EntityData _entity)
    {
        if (_entity == null)
        {
            return 0;
        }


        return SlideDistance.GetOrDefault(_entity.id, 0);
    }

    public static float GetDistance(int _entityId)
    {
        return SlideDistance.GetOrDefault(_entityId, 0);
    }

    /// <summary>
    /// Runs once at startup through the Unity attribute, hooking the drag events and registering
    /// the save key.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        SowOrHarwestInterface.OnDrag += OnDrag;

        SowOrHarwestInterface.OnDragEnd += () =>
        {
            SlideDistanceTemp.Clear();
        };

        PlayerData.SerializationSubscribe("fdst", Serialize, Deserialize);
    }

    private static void OnDrag(EntityView _view)
    {
        var camera = GameCamera.instance.camera;

        var mousePosition = camera.MouseViewport();

        // The first event of a drag only records the position, so nothing is added for it.
        if (!SlideDistanceTemp.ContainsKey(_view.Entity))
        {
            SlideDistanceTemp.Add(_view.Entity, mousePosition);
        }
        else
        {
            var offset = (mousePosition - SlideDistanceTemp[_view.Entity]).magnitude;

            // Moves under 0.001 keep the old baseline, so small steps add up until together they
            // pass it. Example: going from 0.2 to 0.7 along one axis is 0.5, which adds 50.
            if (offset >= 0.001f)
            {
                var entityId = _view.Entity.EntityData.id;

                SlideDistanceTemp[_view.Entity] = mousePosition;

                if (SlideDistance.ContainsKey(entityId))
                {
                    SlideDistance[entityId] += offset * 100;
                }
                else
                {
                    // A new entry starts at the offset times 100.
                    SlideDistance.Add(entityId, offset * 100);
                }

            }
        }
    }

    private static JsonObject Serialize(Player _player)
    {
        JsonObject jsonObject = new JsonObject();

        var data = new JsonArray(SlideDistance.Count);

        foreach (var _pair in SlideDistance)
        {
            // Totals are floored to whole numbers when saved, so their fractions are lost across a
            // save.
            JsonObject item = new JsonObject
            {
                {"i", _pair.Key},
                {"v", Mathf.FloorToInt(_pair.Value)}
            };

            data.Add(item);
        }

        jsonObject["d"] = data;
        return jsonObject;
    }

    private static void Deserialize(Player _player, JsonObject _jsonObject)
    {
        SlideDistance.Clear();

        JsonArray entries = _jsonObject.Get<JsonArray>("d");
        if (entries != null)
        {
            foreach (JsonObject entry in entries)
            {
                var entityId = entry.Get("i", -1);

                // Entries with no id read as -1 and are skipped; ids must be unique, as Add throws
                // on a repeated key.
                if (entityId >= 0)
                {
                    SlideDistance.Add(entityId, entry.Get("v", 0f));
                }
            }
        }
    }
}
