using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
	/// <summary>
	/// Kinds of window. Hud: the always shown main interface, never listed in Opened and without a
	/// shadow.
	/// </summary>
	[Flags]
	public enum WindowSettings
	{
		None = 0,
		Popup = 1,
		Menu = 2,
		ManualCloseOnly = 4,
		Hud = 8
	}

	/// <summary>
	/// A window on the GUI canvas: Open shows it, Close hides it when TryClose allows; the open ones
	/// are listed in Opened.
	/// </summary>
	public class WindowBase : MonoBehaviour
	{
		static readonly List<WindowBase> opened = new List<WindowBase>();

		public static IEnumerable<WindowBase> Opened => opened;

		protected const WindowSettings WindowSettingPopup = WindowSettings.Popup;

		public WindowSettings Settings { get; set; }
		public bool IsOpened { get; private set; }
		public bool isClosing { get; private set; }

		protected virtual void Awake()
		{
			GUIManager.Instance.Register(this);
		}

		/// <summary>
		/// Shows the window above those already open, and its shadow, then runs OnShow; an open window
		/// stays as it is.
		/// </summary>
		public void Open()
		{
			if (IsOpened)
			{
				return;
			}

			IsOpened = true;
			isClosing = false;
			transform.SetAsLastSibling();
			gameObject.SetActive(true);
			if (!Settings.HasFlag(WindowSettings.Hud))
			{
				opened.Add(this);
				ShowShadow();
			}

			OnShow();
		}

		public void Close()
		{
			Close(false);
		}

		/// <summary>
		/// Close(true) skips TryClose. The window is already hidden and out of Opened when OnHide runs,
		/// so OnHide may open it again.
		/// </summary>
		public void Close(bool force)
		{
			if (!IsOpened || !force && !TryClose())
			{
				return;
			}

			BeforeClose();
			isClosing = true;
			IsOpened = false;
			opened.Remove(this);
			gameObject.SetActive(false);
			OnHide();
		}

		protected virtual bool TryClose()
		{
			return true;
		}

		protected virtual void BeforeClose() { }

		public virtual void OnShow() { }

		public virtual void OnHide() { }

		public virtual void ShowShadow()
		{
			WindowBackground.Show(this);
		}

		protected virtual void OnDestroy()
		{
			opened.Remove(this);
		}
	}

	/// <summary>
	/// The shade of an open window (a child of it, under its parts, filling the screen): dark, or clear
	/// where it only blocks input. A tap on it closes the window unless the window is ManualCloseOnly.
	/// </summary>
	public class WindowBackground : MonoBehaviour
	{
		public Image Image;
		public Button Button;
		WindowBase window;

		public static void Show(WindowBase w)
		{
			Show(w, new Color(0, 0, 0, 0.5f));
		}

		public static void ShowTransparent(WindowBase w)
		{
			Show(w, new Color(0, 0, 0, 0));
		}

		static void Show(WindowBase w, Color color)
		{
			var b = w.GetComponentInChildren<WindowBackground>(true);
			if (!b)
			{
				b = GUIManager.Build<WindowBackground>("Background", w.transform);
				b.window = w;
				b.transform.SetAsFirstSibling();
				b.Image.transform.SetParent(b.Button.transform, false);
				GUIManager.Stretch(b.transform);
				GUIManager.Stretch(b.Button.transform);
				GUIManager.Stretch(b.Image.transform);
				b.Button.onClick.AddListener(b.Tap);
			}

			b.Image.color = color;
		}

		void Tap()
		{
			if (!window.Settings.HasFlag(WindowSettings.ManualCloseOnly))
			{
				window.Close();
			}
		}
	}

	/// <summary>
	/// A drag-and-drop target: the object dropped on and the animator trigger played on a drop.
	/// </summary>
	public interface IDropTarget
	{
		GameObject GetTarget();
		Animator GetAnimator();
		string GetAnimatorDropTriggerName();
	}
}
