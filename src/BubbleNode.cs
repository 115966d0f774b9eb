/*
 * Toggles this node's GameObject with the global UI visibility event, and starts hidden if the UI
 * is already hidden.
 */
using UnityEngine;

public class BubbleNode : MonoBehaviour {

	void Awake()
	{
		UIEventManager.OnUIVisibilityChanged += SetVisible;
		
		if (UIEventManager.IsUIHidden)
		{
			SetVisible(false);
		}
	}

	void OnDestroy()
	{
		UIEventManager.OnUIVisibilityChanged -= SetVisible;
	}
	
	void SetVisible(bool _visible)
	{
		gameObject.SetActive(_visible);
	}
}
