/*
 * Builds a 2D grid of nodes over a rectangle on the XZ plane, marks cells as obstacles from a
 * navigation texture, and finds paths across it with A*. Grid's Awake stores the component as the
 * static instance and builds the node array, so Pathfinder can only run after that Awake. FindPath
 * moves both ends onto free cells and expands nodes through GetNeighbors and the 10/14 step cost.
 * It then follows parent links back into a list, which callers can store with SetPath for gizmo
 * drawing. Costs and parents are written onto the shared nodes, so each search writes into the
 * grid itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalroRen.Graphics.Simulation
{
	public class Grid : MonoBehaviour
	{
		/// <summary>
		/// Set by the most recent Awake; GetInstance returns null until a Grid has woken.
		/// </summary>
		private static Grid instance;

		public bool showGrid;

		[SerializeField] private Vector2 gridWorldSize;
		[SerializeField] private float nodeRadius;
		[SerializeField] private Texture2D navigationMap;
		[Header("GPS Map Options: ")]
		[SerializeField] private RectTransform gpsMap;
		[SerializeField] private bool flipVertically;

		private Node[,] grid;
		private List<Node> path;

		private Vector3 worldBottomLeft;
		private float nodeDiameter;
		private int gridSizeX, gridSizeY;

		public static Grid GetInstance() { return instance; }
		/// <summary>
		/// Recomputes the cell counts from the serialized fields with the same rounding as
		/// Initialize, so it works before the node array exists.
		/// </summary>
		public Vector2Int GetGridSize() { return new Vector2Int(Mathf.RoundToInt(gridWorldSize.x / (nodeRadius * 2)), Mathf.RoundToInt(gridWorldSize.y / (nodeRadius * 2)));  }
		public List<Node> GetPath() 
		{
			return path;
		}
		public void SetPath(List<Node> p)
        {
			path = p;
        }
		public Node[,] GetGrid()
        {
			return grid;
        }
		public void ToggleGPSMap2D(bool value)
		{
			if(gpsMap != null)
				gpsMap.gameObject.SetActive(value);
        }
		public bool GetFlipGPSMapVertically()
		{
			return flipVertically;
		}
		/// <summary>
		/// Box centred on the map's transform, with an X size of sizeDelta.x × localScale.x, a Z
		/// size of sizeDelta.y × localScale.z, and a fixed height of 1000.
		/// </summary>
		public Bounds GetGPSMapBounds()
		{
			return new Bounds(gpsMap.position, new Vector3(gpsMap.sizeDelta.x * gpsMap.localScale.x, 1000, gpsMap.sizeDelta.y * gpsMap.localScale.z));
		}

		private void Awake()
        {
			instance = this;
			Initialize();
        }

		/// <summary>
		/// Cell counts are the world size divided by the cell diameter, rounded to the nearest
		/// integer: a 100 by 60 area with nodeRadius 2 gives a 25 by 15 grid. Calling this again
		/// replaces the whole node array.
		/// </summary>
		public void Initialize()
        {
			nodeDiameter = nodeRadius * 2;
			gridSizeX = Mathf.RoundToInt(gridWorldSize.x / nodeDiameter);
			gridSizeY = Mathf.RoundToInt(gridWorldSize.y / nodeDiameter);

			CreateGrid();
		}

		private void CreateGrid()
		{
			grid = new Node[gridSizeX, gridSizeY];
			worldBottomLeft = transform.position - Vector3.right * gridWorldSize.x / 2 - Vector3.forward * gridWorldSize.y / 2;

			for (int x = 0; x < gridSizeX; x++)
			{
				for (int y = 0; y < gridSizeY; y++)
				{
					// Each node sits at its cell's centre: with nodeRadius 0.5, cell (0,0) is 0.5
					// units in from the corner on both axes, and cell (2,0) is 2.5 units along X.
					Vector3 worldPoint = worldBottomLeft + Vector3.right * (x * nodeDiameter + nodeRadius) + Vector3.forward * (y * nodeDiameter + nodeRadius);
					grid[x, y] = new Node(false, worldPoint, x, y);
					if(navigationMap != null)
                    {
						// These checks run inside the loop, so a failure logs once at cell (0,0)
						// and stops construction there, leaving the later entries unset.
						if(!navigationMap.isReadable)
                        {
							Debug.LogError("Navigation Map needs to be marked as readable!");
							return;
                        }
						if (navigationMap.width != gridSizeX || navigationMap.height != gridSizeY)
						{
							Debug.LogError("Navigation Map needs to be the same size as the grid size! Current size is: " + navigationMap.width.ToString() + "x" + navigationMap.height.ToString());
							return;
						}

						// Texture pixel (x,y) maps directly to cell (x,y); a red channel below 0.5
						// marks the cell as blocked, so dark pixels are obstacles.
						if (navigationMap.GetPixel(x,y).r < 0.5f)
						{
							grid[x,y].SetObstacle(true);
						}
						else
							grid[x, y].SetObstacle(false);
					}
					else
						grid[x, y].SetObstacle(false);
				}
			}
		}

		/// <summary>
		/// Returns up to eight cells: the four edge neighbours first, then the four diagonals,
		/// skipping any index outside the grid, so a corner cell yields three. Obstacles are
		/// included, and callers filter them out.
		/// </summary>
		public List<Node> GetNeighbors(Node node)
		{
			List<Node> neighbors = new List<Node>();

			// Add the node above, below, left and right of the current node
			if (node.GridX >= 0 && node.GridX < gridSizeX && node.GridY + 1 >= 0 && node.GridY + 1 < gridSizeY)
			{
				neighbors.Add(grid[node.GridX, node.GridY + 1]);
			}
			if (node.GridX >= 0 && node.GridX < gridSizeX && node.GridY - 1 >= 0 && node.GridY - 1 < gridSizeY)
			{
				neighbors.Add(grid[node.GridX, node.GridY - 1]);
			}
			if (node.GridX + 1 >= 0 && node.GridX + 1 < gridSizeX && node.GridY >= 0 && node.GridY < gridSizeY)
			{
				neighbors.Add(grid[node.GridX + 1, node.GridY]);
			}
			if (node.GridX - 1 >= 0 && node.GridX - 1 < gridSizeX && node.GridY >= 0 && node.GridY < gridSizeY)
			{
				neighbors.Add(grid[node.GridX - 1, node.GridY]);
			}

			// Add the diagonal nodes of the current node
			if (node.GridX + 1 >= 0 && node.GridX + 1 < gridSizeX && node.GridY + 1 >= 0 && node.GridY + 1 < gridSizeY)
			{
				neighbors.Add(grid[node.GridX + 1, node.GridY + 1]);
			}
			if (node.GridX + 1 >= 0 && node.GridX + 1 < gridSizeX && node.GridY - 1 >= 0 && node.GridY - 1 < gridSizeY)
			{
				neighbors.Add(grid[node.GridX + 1, node.GridY - 1]);
			}
			if (node.GridX - 1 >= 0 && node.GridX - 1 < gridSizeX && node.GridY + 1 >= 0 && node.GridY + 1 < gridSizeY)
			{
				neighbors.Add(grid[node.GridX - 1, node.GridY + 1]);
			}
			if (node.GridX - 1 >= 0 && node.GridX - 1 < gridSizeX && node.GridY - 1 >= 0 && node.GridY - 1 < gridSizeY)
			{
				neighbors.Add(grid[node.GridX - 1, node.GridY - 1]);
			}

			return neighbors;
		}

		/// <summary>
		/// If the cell under the position is blocked, this probes one cell for each step i from 0
		/// to gridSizeX − 1 and picks the direction by i mod 10. Values 1 to 4 are the diagonals, 5
		/// and 6 lie along X, 7 and 8 along Z, and 0 or 9 give (x + i, y − i). For example, i = 12
		/// probes (x − 12, y + 12). A probe past an edge is clamped onto that edge. If no probe
		/// finds a free cell, the original blocked node is returned.
		/// </summary>
		public Node GetNearestNonObstacle(Vector3 position)
		{
			Node nearestNode = NodeFromWorldPoint(position);

			// Check if the node is an obstacle and return it if it's not
			if (!nearestNode.obstacle)
			{
				return nearestNode;
			}

			int x = nearestNode.GridX;
			int y = nearestNode.GridY;

            for (int i = 0; i < gridSizeX; i++)
            {
				int xMod = 0, yMod = 0;

				int mod = i % 10;
				if (mod == 1)
				{
					xMod = x + i; yMod = y + i;
				}
				else if (mod == 2)
				{
					xMod = x - i; yMod = y + i;
				}
				else if(mod == 3)
				{
					xMod = x + i; yMod = y - i;
				}
				else if (mod == 4)
				{
					xMod = x - i; yMod = y - i;
				}
				else if (mod == 5)
				{
					xMod = x + i; yMod = y;
				}
				else if (mod == 6)
				{
					xMod = x - i; yMod = y;
				}
				else if (mod == 7)
				{
					xMod = x; yMod = y + i;
				}
				else if (mod == 8)
				{
					xMod = x; yMod = y - i;
				}
				else
				{
					xMod = x + i; yMod = y - i;
				}

				Node newCell = grid[Mathf.Clamp(xMod, 0, gridSizeX - 1), Mathf.Clamp(yMod, 0, gridSizeY - 1)];
				if (!newCell.obstacle)
                {
					return newCell;
                }

			}

			return nearestNode;
		}

		public Node NodeFromWorldPoint(Vector3 worldPosition)
		{
			Vector3 worldToThis = transform.InverseTransformPoint(worldPosition);

			// A position outside the area returns cell (0,0) instead of failing; IsOutOfBounds,
			// which uses the same edge test, tells the two cases apart.
			if(worldToThis.x < -(gridWorldSize.x / 2) || worldToThis.x > (gridWorldSize.x / 2))
            {
				return grid[0,0];
            }
			if (worldToThis.z < -(gridWorldSize.y / 2) || worldToThis.z > (gridWorldSize.y / 2))
			{
				return grid[0, 0];
			}

			// Example: a width of 100 with 50 cells and local x = 0 gives round(50 × 0.5) = 25. At
			// the far edge the result equals the cell count, and the clamp below pulls it back to
			// 49.
			int x = Mathf.RoundToInt((worldToThis.x + gridWorldSize.x / 2) * (gridSizeX / gridWorldSize.x));
			int y = Mathf.RoundToInt((worldToThis.z + gridWorldSize.y / 2) * (gridSizeY / gridWorldSize.y));
			x = Mathf.Clamp(x, 0, gridSizeX - 1);
			y = Mathf.Clamp(y, 0, gridSizeY - 1);

			return grid[x, y];
		}

		public bool IsOutOfBounds(Vector3 worldPosition)
		{
			Vector3 worldToThis = transform.InverseTransformPoint(worldPosition);

			if (worldToThis.x < -(gridWorldSize.x / 2) || worldToThis.x > (gridWorldSize.x / 2))
			{
				return true;
			}
			if (worldToThis.z < -(gridWorldSize.y / 2) || worldToThis.z > (gridWorldSize.y / 2))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Always draws the area outline. When showGrid is set and the grid exists, it also draws
		/// one cube per node: red for obstacles, white for free cells, and black for stored path
		/// cells, which overrides the other two colours. Each cube is nodeRadius wide, which is
		/// half a cell.
		/// </summary>
		void OnDrawGizmos()
		{
			Gizmos.DrawWireCube(transform.position, new Vector3(gridWorldSize.x, 1, gridWorldSize.y));
			if (grid != null && showGrid)
			{
				foreach (Node n in grid)
				{
					if (n.obstacle)
					{
						Gizmos.color = Color.red;
					}
					else
					{
						Gizmos.color = Color.white;
					}

					if (path != null)
						if (path.Contains(n))
						{
							Gizmos.color = Color.black;
						}

					Gizmos.DrawCube(n.worldPosition, Vector3.one * nodeRadius);
				}
			}
		}
	}

	/// <summary>
	/// A grid cell plus its per-search A* state: gCost is the cost from the start, hCost is the
	/// estimate to the target, and parent is the step back toward the start.
	/// </summary>
	public class Node
	{
		public int gCost;
		public int hCost;
		public bool obstacle;
		public Vector3 worldPosition;
		public int GridX;
		public int GridY;
		public Node parent;

		public Node(bool _obstacle, Vector3 _worldPos, int _gridX, int _gridY)
		{
			obstacle = _obstacle;
			worldPosition = _worldPos;
			GridX = _gridX;
			GridY = _gridY;
		}

		public int FCost { get { return gCost + hCost; } }
		public void SetObstacle(bool isOb)
        {
			obstacle = isOb;
        }
	}

	public class Pathfinder
	{

		/// <summary>
		/// Each step picks the open node with the lowest FCost by a linear scan, breaking ties by
		/// the lower hCost, then closes it and updates its free neighbours. Returns the nodes from
		/// just after the start up to the target, an empty list when both ends land on the same
		/// cell, or null when the open set empties first.
		/// </summary>
		public static List<Node> FindPath(Vector3 startPos, Vector3 targetPos, Grid grid)
		{
			Node startNode = GetNearestNeighbour(startPos, grid);
			Node targetNode = GetNearestNeighbour(targetPos, grid);

			List<Node> openSet = new List<Node>();
			HashSet<Node> closedSet = new HashSet<Node>();

			openSet.Add(startNode);

			while (openSet.Count > 0)
			{
				Node currentNode = openSet[0];
				for (int i = 1; i < openSet.Count; i++)
				{
					// Check if the node has a lower FCost, or an equal FCost and is closer to the target node
					if (openSet[i].FCost < currentNode.FCost || (openSet[i].FCost == currentNode.FCost && openSet[i].hCost < currentNode.hCost))
					{
						currentNode = openSet[i];
					}
				}

				openSet.Remove(currentNode);
				closedSet.Add(currentNode);

				if (currentNode == targetNode)
				{
					return RetracePath(startNode, targetNode);
				}

				foreach (Node neighbor in grid.GetNeighbors(currentNode))
				{
					if (neighbor.obstacle || closedSet.Contains(neighbor))
					{
						continue;
					}

					int newCostToNeighbor = currentNode.gCost + GetDistance(currentNode, neighbor);

					// A neighbour takes new costs and this node as parent on first discovery, or
					// when this route gives a lower gCost.
					if (newCostToNeighbor < neighbor.gCost || !openSet.Contains(neighbor))
					{
						neighbor.gCost = newCostToNeighbor;
						neighbor.hCost = GetDistance(neighbor, targetNode);
						neighbor.parent = currentNode;

						if (!openSet.Contains(neighbor))
						{
							openSet.Add(neighbor);
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Scans squares of growing half-width around the cell under pos, column by column, and
		/// returns the first free cell in scan order rather than the nearest by distance. The cell
		/// and grid size come from the static instance, while cells are read from the grid
		/// argument. If the squares cover the whole grid without finding a free cell, the original
		/// cell is returned.
		/// </summary>
		private static Node GetNearestNeighbour(Vector3 pos, Grid grid)
		{
			Node startNode = Grid.GetInstance().NodeFromWorldPoint(pos);
			int gridSizeX = Grid.GetInstance().GetGridSize().x;
			int gridSizeY = Grid.GetInstance().GetGridSize().y;

			int maxRange = 0;

			while (true)
			{
				int checkX1 = startNode.GridX - maxRange;
				int checkX2 = startNode.GridX + maxRange;
				int checkY1 = startNode.GridY - maxRange;
				int checkY2 = startNode.GridY + maxRange;

				if (checkX1 < 0 && checkX2 >= gridSizeX && checkY1 < 0 && checkY2 >= gridSizeY)
				{
					return startNode;
				}

				for (int checkX = Mathf.Max(0, startNode.GridX - maxRange); checkX <= Mathf.Min(gridSizeX - 1, startNode.GridX + maxRange); checkX++)
				{
					for (int checkY = Mathf.Max(0, startNode.GridY - maxRange); checkY <= Mathf.Min(gridSizeY - 1, startNode.GridY + maxRange); checkY++)
					{
						Node checkNode = grid.GetGrid()[checkX, checkY];

						if (!checkNode.obstacle)
						{
							return checkNode;
						}
					}
				}

				maxRange++;
			}
		}

		/// <summary>
		/// Follows parent links back from the end until it reaches the start, then reverses the
		/// list; the start node itself is not included.
		/// </summary>
		private static List<Node> RetracePath(Node startNode, Node endNode)
		{
			List<Node> path = new List<Node>();
			Node currentNode = endNode;

			while (currentNode != startNode)
			{
				path.Add(currentNode);
				currentNode = currentNode.parent;
			}

			path.Reverse();
			return path;
		}

		/// <summary>
		/// Each diagonal step costs 14 (about 10 × √2) and each straight step costs 10. Example: 3
		/// columns and 1 row apart gives 14 × 1 + 10 × 2 = 34.
		/// </summary>
		private static int GetDistance(Node nodeA, Node nodeB)
		{
			int distX = Mathf.Abs(nodeA.GridX - nodeB.GridX);
			int distY = Mathf.Abs(nodeA.GridY - nodeB.GridY);

			if (distX > distY)
			{
				return 14 * distY + 10 * (distX - distY);
			}

			return 14 * distX + 10 * (distY - distX);
		}
	}
}
