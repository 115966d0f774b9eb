/*
 * Base for border pieces that size themselves between two world corners.
 */
using UnityEngine;

public abstract class ZoneBorderPlane : MonoBehaviour
{
    public abstract void SetSize(Vector3 _min, Vector3 _max);
}
