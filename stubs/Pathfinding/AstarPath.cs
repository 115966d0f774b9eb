// Stand-in for the A* Pathfinding Project 3.x (AstarPath, Pathfinding): plain, a grid whose node areas the scene sets.
using Pathfinding;
using UnityEngine;

/// The scene's pathfinding object; the last one awoken is active.
public class AstarPath : MonoBehaviour
{
	public static AstarPath active;

	public AstarData astarData = new AstarData();

	void Awake()
	{
		active = this;
	}
}

namespace Pathfinding
{
	public class AstarData
	{
		public GridGraph gridGraph;
	}

	/// A graph node; area is the number of the region it belongs to.
	public class Node
	{
		public int area;
		internal Vector3 position;
	}

	public struct NNInfo
	{
		public Node node;

		public NNInfo(Node node)
		{
			this.node = node;
		}
	}

	/// Square cells of nodeSize on the XZ plane around center: width along x, depth along z, node (x, z) at nodes[z * width + x].
	public class GridGraph
	{
		readonly int width, depth;
		readonly float nodeSize;
		readonly Vector3 center;
		readonly Node[] nodes;

		public GridGraph(int width, int depth, float nodeSize, Vector3 center)
		{
			this.width = width;
			this.depth = depth;
			this.nodeSize = nodeSize;
			this.center = center;
			nodes = new Node[width * depth];
			for (int z = 0; z < depth; z++)
				for (int x = 0; x < width; x++)
					nodes[z * width + x] = new Node { position = center + new Vector3((x + 0.5f - width * 0.5f) * nodeSize, 0f, (z + 0.5f - depth * 0.5f) * nodeSize) };
		}

		/// Gives every node whose position lies inside the bounds (seen from above) the area number.
		public void SetArea(Bounds bounds, int area)
		{
			foreach (var node in nodes)
				if (node.position.x >= bounds.min.x && node.position.x <= bounds.max.x && node.position.z >= bounds.min.z && node.position.z <= bounds.max.z)
					node.area = area;
		}

		public NNInfo GetNearest(Vector3 position)
		{
			int x = Mathf.Clamp(Mathf.FloorToInt((position.x - center.x) / nodeSize + width * 0.5f), 0, width - 1);
			int z = Mathf.Clamp(Mathf.FloorToInt((position.z - center.z) / nodeSize + depth * 0.5f), 0, depth - 1);
			return new NNInfo(nodes[z * width + x]);
		}
	}
}
