/*
 * Holds a set of bubbles and rescales itself every frame from the camera zoom, multiplied by the
 * sign of the parent's lossy scale and by the camera's bubble scale.
 */
using UnityEngine;

public class BubbleGroup : MonoBehaviour {

	public Bubble[] bubbles;
	
	public void Hide(float _time = 0)
	{
		Bubbles.Hide(this, _time);
	}
	
	Transform trans;
	
	void Awake()
	{
		trans = transform;
	}

	public System.Collections.Generic.List<T> GetBubbles<T>()  where T : Bubble
	{
		System.Collections.Generic.List<T> ret = new System.Collections.Generic.List<T>();
		
		for (int i = bubbles.Length - 1; i >= 0; i--)
		{
			T t = bubbles[i] as T;
			if (t != null) ret.Add(t);  
		}
		
		return ret;
	}
	
	void LateUpdate()
	{
		UpdateScale(GameCamera.instance.zoom);
	}

	void UpdateScale(float _zoom)
	{

		// Zoom maps onto 0.8..2.2. Zoom 0 gives 0.8, 0.5 gives 1.15, and 1 or more gives 2.2.
		_zoom = 0.8f + 1.4f * Mathf.Max(0, Mathf.Clamp01(_zoom * _zoom));
		
		Vector3 scale = new Vector3(_zoom, _zoom, _zoom);
		
		if (trans.parent != null)
		{
			scale = Vector3.Scale(scale, trans.parent.lossyScale.Sign());
		}
		
		trans.localScale = scale * GameCamera.instance.BubbleScale;

	}
}
