/*
 * Keeps a bubble at its anchor while the anchor is on screen. Off screen, it pins the bubble to a
 * padded edge of the screen, turns its RotationTarget toward the anchor and resizes it. Awake and
 * SetRotation record the resting position, rotation and scale. LateUpdate moves the bubble back to
 * that resting state or applies the edge placement each frame.
 */
using Mimenia.SDK.GUI;
using UnityEngine;

public class BubbleBounded:IconBubble {
    #region FIELDS

    /// <summary>
    /// This must be assigned, because Awake reads its rotation.
    /// </summary>
    public Transform RotationTarget = null;
    /// <summary>
    /// Padding is given in canvas units and converted to pixels. OffscreenSize is the target world
    /// scale at full off-screen blend.
    /// </summary>
    public float AngleOffset = 0, Padding = 32, OffscreenSize = 1;

    Transform trans;
    Vector3 basePosition, ownerOffset;
    Quaternion baseRotation;
    Vector3 baseScale;
    MapObject owner;

    #endregion

    protected override void Awake() {
        base.Awake();
        trans = transform;
        basePosition=trans.localPosition;
        baseRotation=RotationTarget.localRotation;
        baseScale=trans.localScale;
    }

    /// <summary>
    /// Records the resting pose again after the base rotation is applied. The anchor point becomes
    /// the parent MapObject raised by half its map height.
    /// </summary>
    public override void SetRotation(float _angleDegrees) {
        base.SetRotation(_angleDegrees);
        basePosition=trans.localPosition;
        baseRotation=RotationTarget.localRotation;
        baseScale=trans.localScale;
        owner=GetComponentInParent<MapObject>();
        if(owner!=null) ownerOffset=Vector3.up*owner.MapSize.y*0.5f;
    }

    void LateUpdate() {
        float padding = Padding*GUIManager.Instance.Canvas.scaleFactor;
        Transform t = trans.parent;
        // Turns the stored local resting position into a world point through the parent.
        Vector3 worldPoint = t != null ? t.localToWorldMatrix.MultiplyPoint(basePosition) : basePosition;
        var screenPos = GameCamera.instance.camera.WorldToScreenPoint(worldPoint);
        // Rate of about ten per second for the Slerp and Lerp easing.
        float delta = Time.deltaTime*10;
        var innerRect = new Rect(padding,padding,
                    Screen.width - padding*2,Screen.height - padding*2);
        // Only x and y are tested, so the depth of the point does not affect the check.
        if(innerRect.Contains(screenPos)) {
            trans.position = worldPoint;
            RotationTarget.localRotation = Quaternion.Slerp(
                RotationTarget.localRotation,baseRotation,delta);
            trans.localScale = Vector3.Lerp(trans.localScale,baseScale,delta);
            return;
        }
        var screenDelta = new Vector2(
            Mathf.Abs(screenPos.x - Screen.width*.5f) / Screen.width,
            Mathf.Abs(screenPos.y - Screen.height*.5f) / Screen.height);
        // The sum of the per-axis distances from the screen centre, as screen fractions, minus
        // one. A point one width right of the screen edge at mid-height gives 1+0-1=0. A point 1.5
        // widths out from the centre gives 0.5.
        float lerpT = Mathf.Clamp01(Vector2.Dot(screenDelta,Vector2.one) - 1);
        var camPos = GameCamera.Transform.position;
        var localPos = worldPoint - camPos;
        // The point's depth along the camera's view, used as the starting distance along the edge
        // ray.
        float localDistance = Vector3.Dot(GameCamera.Transform.forward,localPos);
        screenPos = new Vector3(
         Mathf.Clamp(screenPos.x,innerRect.xMin,innerRect.xMax),
         Mathf.Clamp(screenPos.y,innerRect.yMin,innerRect.yMax));
        Ray newRay = GameCamera.instance.camera.ScreenPointToRay(screenPos);
        Vector3 afterPlanePosition =
            newRay.GetPoint(Mathf.Lerp(localDistance,100,lerpT));
        trans.position = afterPlanePosition;
        Vector3 localTarget = Vector3.ProjectOnPlane(
            (owner != null ? owner.transform.position + ownerOffset : worldPoint) - afterPlanePosition,
            -GameCamera.Transform.forward);
        // The angle comes from the x and y of the on-plane vector pointing at the anchor, plus
        // AngleOffset.
        float angle = Mathf.Atan2(-localTarget.y,localTarget.x) * Mathf.Rad2Deg + AngleOffset;
        RotationTarget.localRotation = Quaternion.Slerp(
            RotationTarget.localRotation,Quaternion.Euler(0,0,angle),delta);
        try {
            Vector3 scal = t != null ? t.lossyScale : Vector3.one;
            // Dividing by the parent's lossy scale keeps the world size near OffscreenSize
            // whatever the parent scale is.
            trans.localScale = Vector3.Lerp(baseScale,
                new Vector3(OffscreenSize/scal.x,OffscreenSize/scal.y,OffscreenSize/scal.z),
                lerpT);
        } catch { }
    }
}
