/*
 * Base bubble that knows its owning group and has an empty SetRotation hook.
 */
using UnityEngine;

public class Bubble:MonoBehaviour {
    #region PROPERTIES

    public BubbleGroup Owner { get; set; }

    #endregion	

    #region METHODS

    public virtual void SetRotation(float _angleDegrees) { }

    #endregion	
}
