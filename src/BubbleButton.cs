/*
 * Tapping runs onClick when one is set; otherwise an OnTap message goes to the nearest parent
 * MapObject.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using Mimenia.SDK.Entities;

public class BubbleButton : Bubble
{
    public Action onClick;

    protected void OnTap()
    {
        if (onClick != null) onClick();
        else
        {
            MapObject mo = GetComponentInParent<MapObject>();
            if (mo != null) mo.SendMessage("OnTap");
        }
    }
}
