/*
 * Window subclass whose show, hide and enable hooks and static Show have empty bodies.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UIToursistNeedService : WindowBase
{
  protected override void Awake()
  {
    base.Awake();
  }

  void OnEnabled()
  {
    
  }

  void OnDisable()
  {
    
  }

  public override void OnShow()
  {
    
  }

  public override void OnHide()
  {
    
  }

  public static void Show()
  {
  }
}
