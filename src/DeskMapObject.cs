/*
 * Tapping this map object always opens the orders window, with no checks.
 */
using Mimenia.SDK.GUI;

public class DeskMapObject : MapObject
{
    public override void OnTap()
    {
        GUIManager.Instance.OpenWindow<UIOrdersInterface>();
    }
}
