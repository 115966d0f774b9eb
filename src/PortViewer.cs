/*
 * Empty component with no fields or behaviour of its own.
 */
using Mimenia.SDK;
using UnityEngine;

public class PortViewer : MonoBehaviour
{
	
}
