/*
 * Base for MonoBehaviour UI elements, each supplying its own parameterless Init.
 */
using UnityEngine;

public abstract class GUIElementBase : MonoBehaviour
{
    public abstract void Init();
}
