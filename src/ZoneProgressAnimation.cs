/*
 * Effect centred on an area and scaled to its x and z size; subclasses may override its removal.
 */
using UnityEngine;

public class ZoneProgressAnimation : MonoBehaviour 
{
    public virtual void Init(Area _area)
    {
        transform.position = _area.Center;
        transform.localScale = new Vector3(_area.Size.x, 1, _area.Size.z);
    }

    public virtual void DestroyAnimated()
    {
        Destroy(gameObject);
    }
}
