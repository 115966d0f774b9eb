/*
 * Shows its owning area's basic price in a text label, refreshing on start, on Set and whenever
 * any area is unlocked or relocked; it also runs in edit mode.
 */
using Mimenia.SDK;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ZoneTag : MonoBehaviour
{
    [SerializeField]
    Area owner;

    [SerializeField]
    Text price;

    public Vector2 Position = new Vector2(0.5f,0.5f);

    void Start()
    {
        Apply();
    }

    void OnEnable()
    {
        Area.OnGlobalUnlocked += OnUnlocked;
    }

    void OnDisable()
    {
        Area.OnGlobalUnlocked -= OnUnlocked;

    }

    void OnUnlocked(Area _area, bool _unlocked)
    {
        // Refreshes on any area's event, not only the owner's.
        if (owner != null)
            Apply();
    }

    public void Set(Area _area)
    {
        owner = _area;
        Apply();
    }

    void Apply()
    {
        if (price != null && owner != null)
            price.text = owner.BasicPrice.ToString();
    }
}
