using UnityEngine;

/// <summary>A bubble button that shows an icon, such as a drop waiting to be collected.</summary>
public class IconBubble : BubbleButton
{
	public SpriteRenderer Renderer;

	protected virtual void Awake()
	{
		if (Renderer == null) Renderer = GetComponentInChildren<SpriteRenderer>();
	}

	public Sprite Icon
	{
		get { return Renderer.sprite; }
		set { Renderer.sprite = value; }
	}
}
