using UnityEngine;

public class BubbleNode : MonoBehaviour {

	void Awake()
	{
		UIEventManager.OnUIVisibilityChanged += HideStuff;
		
		if (UIEventManager.IsUIHidden)
		{
			HideStuff(false);
		}
	}

	void OnDestroy()
	{
		UIEventManager.OnUIVisibilityChanged -= HideStuff;
	}
	
	/// <summary>
	/// Argument is the new visibility: true shows the node, false hides it.
	/// </summary>
	void HideStuff(bool _b)
	{
		gameObject.SetActive(_b);
	}
}
