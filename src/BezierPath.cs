/*
 * Holds an ordered set of path node transforms and gives their world positions by index or the
 * nodes in reverse order.
 */
using UnityEngine;

public class BezierPath : MonoBehaviour
{
    public Transform[] nodes;

    public Vector3 this[int index] => nodes[index].position;
    public int count => nodes.Length;

    /// <summary>
    /// Builds a new array on each get.
    /// </summary>
    public Transform[] reverseNodes
    {
        get
        {
            Transform[] reverse = new Transform[nodes.Length];

            for (int i = 0; i < nodes.Length; i++)
            {
                reverse[i] = nodes[nodes.Length - 1 - i];
            }

            return reverse;
        }
    }
}
