using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DranoBex.Runtime.Nav.Interface;
using DranoBex.Runtime.Type;

namespace DranoBex.Runtime.Nav
{
    //我们的A*算法实现将采用迭代器方法
	public class AStart2
	{
		protected AStartNode2 StartNode;
		protected AStartNode2 EndNode;
		protected List<AStartNode2> OpenList = new List<AStartNode2>();
		protected List<AStartNode2> ClosedList = new List<AStartNode2>();




		public AStart2()
		{
			
		}

		/// <summary>
		/// 逐步执行A*寻路，每一步返回当前处理的节点，最后返回终点节点
		/// </summary>
		/// <param name="startPoint">起点</param>
		/// <param name="endPoint">终点</param>
		public IEnumerator<AStartNode2> GetAStartPathByStep(IAstartNavNeighborNode startPoint, IAstartNavNeighborNode endPoint)
		{
			// Both lists are shared fields, so two walks running at once on the same instance
			// interfere with each other.
			OpenList.Clear();
			ClosedList.Clear();

			StartNode = new AStartNode2(startPoint, null);
			EndNode = new AStartNode2(endPoint, null);

            {
				OpenList.Add(StartNode);
				while (true)
				{
					// An empty open list ends the search; EndNode is then yielded without a parent
					// chain.
					if (!GetBestFScoreNodeFormOpenList(out AStartNode2 node)) { break; }
					if (NodeIndexOfClosedList(node.Homologous, out _)) continue;

					if (!node.IsHomoValid)
						throw new Exception("导航规划失败，原因是路径中存在一个无效的节点");

					// The == operator compares positions, so any node at the goal position counts
					// as the goal.
					if (node == EndNode)
					{
						// The goal node taken from the open list becomes EndNode, so walking back
						// through CameNode gives the path with the goal once.
						EndNode = node;
						break;
					}

					ClosedList.Add(node);

					int count = node.Homologous.GetAstartNavNeighborCount();
					for (int i = 0; i < count; i++)
					{
						IAstartNavNeighborNode neighbor = node.Homologous.GetAstartNavNeighbor(i);

						// Only closed positions are skipped. The same position can go into the
						// open list more than once; the copy with the lower score is taken first
						// and the later copies are skipped.
						if (NodeIndexOfClosedList(neighbor, out _))
						{
							continue;
						}

						AStartNode2 neighborNode = new AStartNode2(neighbor, node);

						neighborNode.SetScore(node, EndNode);
						OpenList.Add(neighborNode);
					}
					yield return node;
				}
				yield return EndNode;
			}
		}

		bool GetBestFScoreNodeFormOpenList(out AStartNode2 node, bool allowRemove = true)
		{
			node = null;
			// Returns false only when the list is empty.
			if (!(OpenList.Count > 0)) return false;
			if (OpenList.Count <= 1)
			{
				node = OpenList[0];
				if (allowRemove) OpenList.RemoveAt(0);
				return true;
			}
			node = OpenList[0];
			int bestIndex = 0;
			for (int i = 1; i < OpenList.Count; i++)
			{
				// The strict less-than keeps the earliest node when scores tie.
				if (OpenList[i].FScore < node.FScore)
				{
					node = OpenList[i];
					bestIndex = i;
				};
			}
			if (allowRemove) OpenList.RemoveAt(bestIndex);
			return true;
		}

		bool NodeIndexOfClosedList(IAstartNavNeighborNode node, out int index)
		{
			index = -1;
			Vector2 position = node.AstartNavNodePosition2;
			for (int i = 0; i < ClosedList.Count; i++)
			{
				// Compares by position using the AStartNode2 operator that takes a Vector2.
				if (ClosedList[i] == position)
				{
					index = i;
					return true;
				}
			}
			return false;
		}
	}
}
