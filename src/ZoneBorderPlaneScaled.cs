/*
 * Stretches a UI image rect between two corners, inset by Spacing on x and z.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZoneBorderPlaneScaled : ZoneBorderPlane
{
    public Image Img;
    public float Spacing;
    public override void SetSize(Vector3 _min, Vector3 _max)
    {
        _min += new Vector3(Spacing, 0, Spacing);
        _max -= new Vector3(Spacing, 0, Spacing);
        var tran = ((RectTransform)transform);
        tran.position = _min;
        var size = _max - _min;
        // Dividing by local scale keeps the world size: 10 units at scale 0.5 needs a sizeDelta of
        // 20.
        tran.sizeDelta = new Vector2(size.x / tran.localScale.x, size.z / tran.localScale.y);
    }
}
