using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
	/// <summary>
	/// A list of elements copied from a template: Template if set, else the first element child, else a
	/// plain ItemPrefab.
	/// </summary>
	public class GUIList : MonoBehaviour
	{
		public GUIElementBase Template;
		readonly List<GUIElementBase> elements = new List<GUIElementBase>();

		/// <summary>
		/// Hides every element; getElement shows them again.
		/// </summary>
		public void Clear()
		{
			foreach (var e in elements)
			{
				e.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// The i-th element, copied from the template when missing, shown and reset through Init.
		/// </summary>
		public GUIElementBase getElement(int i)
		{
			if (!Template)
			{
				Template = GetComponentInChildren<GUIElementBase>(true);
				if (!Template)
				{
					Template = GUIManager.Build<ItemPrefab>("Element", transform, false);
				}

				Template.gameObject.SetActive(false);
			}

			while (elements.Count <= i)
			{
				elements.Add(Instantiate(Template.gameObject, transform).GetComponent<GUIElementBase>());
			}

			var e = elements[i];
			e.gameObject.SetActive(true);
			e.Init();
			return e;
		}
	}

	/// <summary>
	/// An item element: the item's icon and a count text.
	/// </summary>
	public class ItemPrefab : GUIElementBase
	{
		public Image Icon;
		public Text Count;
		public int ItemId { get; private set; }

		public override void Init()
		{
			ItemId = -1;
			Icon.sprite = null;
			Count.text = string.Empty;
		}

		public void Init(int itemId, string countText)
		{
			var data = ItemDatabase.instance[itemId];
			ItemId = itemId;
			Icon.sprite = data != null ? data.icon : null;
			Count.text = countText;
		}
	}

	/// <summary>
	/// A HUD button part: it can be shown or hidden, and Pump swells it briefly to draw the eye.
	/// </summary>
	public class EnhancedButton : MonoBehaviour
	{
		public bool Active
		{
			get => gameObject.activeSelf;
			set => gameObject.SetActive(value);
		}

		public void Pump()
		{
			if (gameObject.activeInHierarchy)
			{
				StopAllCoroutines();
				StartCoroutine(Pulse());
			}
		}

		IEnumerator Pulse()
		{
			for (float t = 0; t < 0.5f; t += Time.deltaTime)
			{
				transform.localScale = Vector3.one * (1.2f - 0.2f * Mathf.Abs(4 * t - 1));
				yield return null;
			}

			transform.localScale = Vector3.one;
		}
	}
}
