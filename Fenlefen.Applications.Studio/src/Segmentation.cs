using System;
using System.Windows.Forms;
using Fenlefen.Matlab;
using Fenlefen.Utilities.Graphs;

namespace Fenlefen.Applications.Studio
{
	/// <summary>
	/// Treats segmentation of scenes.
	/// </summary>
	internal class Segmentation : IDisposable
	{
		private Engine matlabEngine;
		private SceneTraits sceneTraits;
		private ReferenceImages refImg;
		private ReferenceImages prevRefImg;
		private int width;
		private int height;
		private int condNodeCount;
		private int segCount;
		private Graph prevSegmentation;
		private SegmentationConfigControl configControl;
		#region Segmentation contructors, destructors etc.
		/// <summary>
		/// Creates a new Segmentation object that segments graphs of a scene.
		/// </summary>
		public Segmentation(SceneTraits sceneTraits)
		{
			configControl = new SegmentationConfigControl();

			this.sceneTraits = sceneTraits;
		}

		/// <summary>
		/// Releases all unmanaged resources held by this Segmentation.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases all unmanaged resources held by this Segmentation.
		/// </summary>
		/// <param name="disposing">
		/// <b>true</b> if the object is being disposed explicitly through
		/// <see cref="Dispose()"/>; <b>false</b> if the object is being
		/// destructed automatically.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			if (matlabEngine != null)
			{
				matlabEngine.Close();
				matlabEngine = null;
			}
		}

		/// <summary>
		/// Releases all unmanaged resources held by this Segmentation.
		/// </summary>
		~Segmentation()
		{
			this.Dispose(false);
		}
		#endregion
		#region Segmentation properties
		/// <summary>
		/// The number of nodes in the condensed graph.
		/// </summary>
		public int CondensedNodeCount
		{
			get
			{
				return condNodeCount;
			}
		}

		/// <summary>
		/// A control that configures this segmentation object visually.
		/// This property is <b>null</b> if no configure control exists for this segmentation.
		/// </summary>
		public Control ConfigControl
		{
			get
			{
				return configControl;
			}
		}

		/// <summary>
		/// <b>true</b> if this segmentation needs the color information for segmentation; <b>false</b> if not.
		/// </summary>
		public bool NeedsColor
		{
			get
			{
				return configControl.UseColor;
			}
		}

		/// <summary>
		/// <b>true</b> if this segmentation needs the depth information for segmentation; <b>false</b> if not.
		/// </summary>
		public bool NeedsDepth
		{
			get
			{
				// Depth is always requested, as SceneNodeDistance reads it for every edge.
				return configControl.UseDepth || true;
			}
		}

		/// <summary>
		/// <b>true</b> if this segmentation needs the element IDs of the scene for segmentation; <b>false</b> if not.
		/// </summary>
		public bool NeedsElementIDs
		{
			get
			{
				// Element IDs are always requested, as SceneNodeDistance compares them for every
				// edge.
				return configControl.UseElement || configControl.UseGroup || configControl.UseImportance || true;
			}
		}

		/// <summary>
		/// <b>true</b> if this segmentation needs the normals of geometry in the scene for segmentation; <b>false</b> if not.
		/// </summary>
		public bool NeedsNormals
		{
			get
			{
				return configControl.UseNormal;
			}
		}

		/// <summary>
		/// The number of segments in the segmentation.
		/// </summary>
		public int SegmentCount
		{
			get
			{
				return segCount;
			}
		}
		#endregion
		#region Segmentation methods
		/// <summary>
		/// Segments a scene.
		/// </summary>
		public void SegmentScene(ReferenceImages referenceImages, ReferenceImages previousReferenceImages)
		{
			// The MATLAB engine is created only when first needed and closed when the setting is
			// turned off, so toggling between frames is allowed.
			if (configControl.UseMatlab && matlabEngine == null)
			{
				matlabEngine = new Engine();
			}
			else if (!configControl.UseMatlab && matlabEngine != null)
			{
				matlabEngine.Close();
				matlabEngine = null;
			}

			refImg = referenceImages;
			prevRefImg = previousReferenceImages;
			width = refImg.Width;
			height = refImg.Height;

			Graph graph = BuildGraph();
			Graph.Node[] condensedNodes;
			Graph condensedGraph;
			if (configControl.UseCondensingThreshold)
			{
				condensedGraph = graph.Condense(configControl.CondensingThreshold, out condensedNodes);
			}
			else
			{
				float averageWeight;
				condensedGraph = graph.Condense(configControl.CondensingThreshold, 50, 100, out averageWeight, out condensedNodes);
				// Without a fixed threshold, the condense call reports its average weight, and
				// that value is stored back as the threshold shown in the control.
				configControl.CondensingThreshold = averageWeight;
			}
			condNodeCount = condensedGraph.Nodes.Count;

			Graph condensedGraphBackup = null;
			if (configControl.UseCoherency)
			{
				// The copy must be taken before linking, since linking appends nodes and edges to
				// condensedGraph.
				condensedGraphBackup = condensedGraph.Copy();
				LinkWithPreviousSegments(condensedGraph, condensedNodes);
			}

			int[] segmentOfCondensedNode;
			if (configControl.UseMatlab)
			{
				segmentOfCondensedNode = MatlabSegmentation(condensedGraph, condensedNodes);
			}
			else
			{
				segmentOfCondensedNode = CondensedGraphSegmentation(condensedGraph, condensedNodes);
			}

			// A null result means the MATLAB path aborted; the image segments and the previous
			// segmentation graph are then left unchanged.
			if (segmentOfCondensedNode != null)
			{
				if (configControl.UseCoherency)
				{
					// The solver ran on a graph with extra nodes for previous segments; going back
					// to the backup drops them, and copying only the first Nodes.Count entries
					// keeps labels for the real condensed nodes.
					condensedGraph = condensedGraphBackup;
					int[] oldSegmentOfCondensedNode = segmentOfCondensedNode;
					segmentOfCondensedNode = new int[condensedGraph.Nodes.Count];
					for (int i = 0; i < segmentOfCondensedNode.Length; i++)
					{
						segmentOfCondensedNode[i] = oldSegmentOfCondensedNode[i];
					}
					// Segments that held only previous-frame nodes no longer contain any node, so
					// they are removed to keep segment indices dense.
					RemoveEmptySegments(segmentOfCondensedNode);
				}

				refImg.SegmentCount = segCount;
				for (int y = 0; y < height; y++)
				{
					for (int x = 0; x < width; x++)
					{
						// Pixel (x, y) is node y * width + x; condensedNodes maps each pixel to
						// its condensed node, whose Index selects the segment.
						refImg.SetSegment(x, y, segmentOfCondensedNode[condensedNodes[y * width + x].Index]);
					}
				}

				// Kept so that the next frame can link its pixels to these segments.
				CreatePrevSegmentationGraph(condensedGraph, condensedNodes, segmentOfCondensedNode);
			}
		}

		/// <summary>
		/// Builds the initial graph used by this segmentation.
		/// </summary>
		private Graph BuildGraph()
		{
			Graph graph = new Graph();

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					graph.Nodes.Add();
				}
			}

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					// Nodes were added in row-major order, so this index matches the node list;
					// each pixel links only right and down so every neighbour pair gets one edge.
					int node = y * width + x;
					int neighbor;
					if (x + 1 < width)
					{
						neighbor = y * width + (x + 1);
						graph.Link(graph.Nodes[node], graph.Nodes[neighbor], EdgeWeight(x, y, x + 1, y));
					}
					if (y + 1 < height)
					{
						neighbor = (y + 1) * width + x;
						graph.Link(graph.Nodes[node], graph.Nodes[neighbor], EdgeWeight(x, y, x, y + 1));
					}
				}
			}

			return graph;
		}

		private int[] CondensedGraphSegmentation(Graph condGraph, Graph.Node[] condensedNodes)
		{
			segCount = condGraph.Nodes.Count;
			int[] segmentOfCondensedNode = new int[condGraph.Nodes.Count];
			for (int i = 0; i < segmentOfCondensedNode.Length; i++)
			{
				segmentOfCondensedNode[i] = i;
			}
			return segmentOfCondensedNode;
		}

		/// <summary>
		/// Creates a graph that represents the actual segmentation and stores it in <see cref="prevSegmentation"/>.
		/// </summary>
		/// <param name="condGraph"></param>
		/// <param name="condensedNodes"></param>
		/// <param name="segmentOfCondNode"></param>
		private void CreatePrevSegmentationGraph(Graph condGraph, Graph.Node[] condensedNodes, int[] segmentOfCondNode)
		{
			prevSegmentation = new Graph();

			// Create a node for every segment and store it in a table using the temporal segment IDs as indices.
			Graph.Node[] nodeOfSegment = new Graph.Node[segCount];
			for (int i = 0; i < segCount; i++)
			{
				nodeOfSegment[i] = prevSegmentation.Nodes.Add();
			}

			// Traverse through the new graph and create an edge for every connection between
			// nodes that have different segments. If there is already an edge between those nodes,
			// add the current edge's weight to it.
			for (int i = 0; i < condGraph.Nodes.Count; i++)
			{
				foreach (Graph.DirectedEdge directedEdge in condGraph.Nodes[i].DirectedEdges)
				{
					// Edges whose ends fall in the same segment add onto a self edge of that
					// segment node.
					Graph.Node node = nodeOfSegment[segmentOfCondNode[i]];
					Graph.Node neighbor = nodeOfSegment[segmentOfCondNode[directedEdge.Node.Index]];
					Graph.Edge edge = Graph.FindEdge(node, neighbor);
					if (edge == null)
					{
						edge = prevSegmentation.Link(node, neighbor, 0f);
					}
					edge.Weight += directedEdge.Edge.Weight;
				}
			}
		}

		/// <summary>
		/// Calculates the weight of an edge in the segmentation graph based on it's adjacent nodes' properties.
		/// </summary>
		/// <param name="ax">The x coordinate of the first node.</param>
		/// <param name="ay">The y coordinate of the first node.</param>
		/// <param name="bx">The x coordinate of the second node.</param>
		/// <param name="by">The y coordinate of the second node.</param>
		/// <returns>The edge weight between node A and node B.</returns>
		private float EdgeWeight(int ax, int ay, int bx, int by)
		{
			return EdgeWeight(ax, ay, bx, by, refImg, refImg);
		}

		/// <summary>
		/// Calculates the weight of an edge in the segmentation graph based on it's adjacent nodes' properties.
		/// </summary>
		/// <param name="ax">The x coordinate of the first node.</param>
		/// <param name="ay">The y coordinate of the first node.</param>
		/// <param name="bx">The x coordinate of the second node.</param>
		/// <param name="by">The y coordinate of the second node.</param>
		/// <param name="refImgA"></param>
		/// <param name="refImgB"></param>
		/// <returns>The edge weight between node A and node B.</returns>
		private float EdgeWeight(int ax, int ay, int bx, int by, ReferenceImages refImgA, ReferenceImages refImgB)
		{
			float weight = configControl.ConstantWeight;

			weight += SceneNodeDistance(ax, ay, bx, by, refImgA, refImgB);

			if (configControl.UseColor)
			{
				float temp;
				float tempSquared = 0;
				temp = (refImgA.GetColorRed(ax, ay) - refImgB.GetColorRed(bx, by)) / 255f;
				tempSquared += temp * temp;
				temp = (refImgA.GetColorGreen(ax, ay) - refImgB.GetColorGreen(bx, by)) / 255f;
				tempSquared += temp * temp;
				temp = (refImgA.GetColorBlue(ax, ay) - refImgB.GetColorBlue(bx, by)) / 255f;
				tempSquared += temp * temp;
				// Each channel difference is scaled to [0, 1]; e.g. a red difference of 51 alone
				// gives 0.04 before the squared color weight.
				tempSquared *= configControl.ColorWeight * configControl.ColorWeight;
				weight += tempSquared;
			}

			if (configControl.UseDepth)
			{
				float temp;
				float bias = configControl.DepthBias;
				// Depths are compared as reciprocals, so one depth step matters more near the
				// camera; the bias keeps a zero depth from dividing by zero.
				temp = 1 / (refImgA.GetDepth(ax, ay) + bias) - 1 / (refImgB.GetDepth(bx, by) + bias);
				weight += temp * temp * configControl.DepthWeight;
			}

			if (configControl.UseNormal)
			{
				float temp;
				temp = (refImgA.GetNormal(ax, ay) - refImgB.GetNormal(bx, by)).GetLengthSquared();
				weight += temp * configControl.NormalWeight * configControl.NormalWeight;
			}

			if (configControl.UseElement)
			{
				if (refImgA.GetElementID(ax, ay) != refImgB.GetElementID(bx, by))
				{
					// Element, group and importance terms scale the accumulated sum, so they only
					// matter when the earlier terms are nonzero.
					weight *= 1f + configControl.ElementWeight;
				}
			}

			if (configControl.UseGroup)
			{
				int elementIDA = refImgA.GetElementID(ax, ay);
				int elementIDB = refImgB.GetElementID(bx, by);
				if (elementIDA != elementIDB)
				{
					// ID -1 marks background and has no group entry, so a background-to-element
					// edge always counts as crossing groups.
					if (elementIDA == -1 || elementIDB == -1 || sceneTraits.Groups[elementIDA] != sceneTraits.Groups[elementIDB])
					{
						weight *= 1f + configControl.GroupWeight;
					}
				}
			}

			if (configControl.UseImportance)
			{
				int elementIDA = refImgA.GetElementID(ax, ay);
				int elementIDB = refImgB.GetElementID(bx, by);
				float importanceA;
				float importanceB;
				if (elementIDA == -1)
				{
					importanceA = sceneTraits.BackgroundImportance;
				}
				else
				{
					importanceA = sceneTraits.Importances[elementIDA];
				}
				if (elementIDB == -1)
				{
					importanceB = sceneTraits.BackgroundImportance;
				}
				else
				{
					importanceB = sceneTraits.Importances[elementIDB];
				}

				// The higher importance of the two ends, raised to 1 + ImportanceWeight; with
				// importances in [0, 1] a larger exponent shrinks the factor.
				weight *= (float)Math.Pow(Math.Max(importanceA, importanceB), 1f + configControl.ImportanceWeight);
			}

			if (configControl.UseCoherency && refImgA != refImgB)
			{
				weight /= configControl.CoherencyWeight;
			}

			// The result lies in (0, 1] plus 1e-6, so alike pixels get weights near 1 and a
			// float.MaxValue distance drops to 1e-6, never zero, which keeps every edge present.
			return (float)Math.Exp(-weight) + 1e-6f;
		}

		/// <summary>
		/// Links the graph to the previous segment for temporal coherency.
		/// Must not be called for the same condensed graph more than once.
		/// </summary>
		/// <param name="condGraph"></param>
		/// <param name="condensedNodes"></param>
		private void LinkWithPreviousSegments(Graph condGraph, Graph.Node[] condensedNodes)
		{
			if (prevSegmentation == null)
			{
				// No link to a previous segmentation, because this is the first one.
				return;
			}

			Graph.Node[] nodeOfSegment = new Graph.Node[prevSegmentation.Nodes.Count];

			// Use the index of each node as an artificial segment ID.
			// Add nodes to the condensed graph.
			for (int i = 0; i < nodeOfSegment.Length; i++)
			{
				nodeOfSegment[i] = condGraph.Nodes.Add();
			}

			// Copy edges from the segmentation graph to the condensed graph.
			foreach (Graph.Edge edge in prevSegmentation.Edges)
			{
				condGraph.Link(nodeOfSegment[edge.Node0.Index], nodeOfSegment[edge.Node1.Index], edge.Weight);
			}

			// Add some edges between pixels and their corresponding segments of the previous frame.
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					Graph.Node node = condensedNodes[y * width + x];
					// The previous frame's segment IDs must stay below prevSegmentation's node
					// count, as they index nodeOfSegment.
					int prevSegment = prevRefImg.GetSegment(x, y);
					// An edge may already exist from an earlier pixel of the same condensed node,
					// so weights accumulate instead of duplicating the link.
					Graph.Edge edge = Graph.FindEdge(node, nodeOfSegment[prevSegment]);
					if (edge == null)
					{
						edge = condGraph.Link(node, nodeOfSegment[prevSegment], 0f);
					}
					// Same pixel position in both frames; the differing image pair makes
					// EdgeWeight divide by the coherency weight.
					edge.Weight += EdgeWeight(x, y, x, y, refImg, prevRefImg);
				}
			}
		}

		/// <summary>
		/// Segments a graph using Matlab.
		/// </summary>
		private int[] MatlabSegmentation(Graph condGraph, Graph.Node[] condensedNodes)
		{
			const int MaximumNodeCount = 1024;
			// Graphs above 1024 nodes are refused, and segCount is set to 0 with no labels
			// returned.
			if (condGraph.Nodes.Count > MaximumNodeCount)
			{
				MessageBox.Show("Too many nodes in condensed graph, segmentation aborted: " + condGraph.Nodes.Count);
				segCount = 0;
				return null;
			}

			int[] segmentOfCondNode = new int[condGraph.Nodes.Count];

			try
			{
				using (Matrix adjacenceMatrix = Matrix.FromMultiArray(condGraph.ToMultiArrayD()))
				{
					matlabEngine.SetMatrix("w", adjacenceMatrix);
				}
				using (Matrix matSegmentCountWeight = Matrix.FromScalar(configControl.SegmentCountWeight))
				{
					matlabEngine.SetMatrix("segCountWeight", matSegmentCountWeight);
				}
				// The chosen algorithm is passed as its integer enum value; the MATLAB function
				// must set both segments and k.
				matlabEngine.Evaluate("[segments, k] = Segment(w, segCountWeight, " + (int)configControl.Algorithm + ");");
				using (Matrix segments = matlabEngine.GetMatrix("segments"))
				{
					for (int i = 0; i < condGraph.Nodes.Count; i++)
					{
						segmentOfCondNode[i] = (int)segments[i];
					}
				}
				using (Matrix segmentCount = matlabEngine.GetMatrix("k"))
				{
					segCount = (int)segmentCount.ToScalar();
				}
			}
			catch (MatlabException e)
			{
				MessageBox.Show("Matlab exception, segmentation aborted:\n\n" + e.ToString());
				segCount = 0;
				return null;
			}

			return segmentOfCondNode;
		}

		/// <summary>
		/// Removes segment indices from <paramref name="segmentOfCondNode"/> that are not part of the segmentation and reduces the number
		/// of segments accordingly.
		/// </summary>
		/// <param name="segmentOfCondNode"></param>
		private void RemoveEmptySegments(int[] segmentOfCondNode)
		{
			bool[] isUsed = new bool[segCount];
			for (int i = 0; i < segmentOfCondNode.Length; i++)
			{
				// Every entry must lie in [0, segCount); a larger index throws here.
				isUsed[segmentOfCondNode[i]] = true;
			}
			int[] segmentOffset = new int[segCount];
			int offset = 0;
			for (int i = 0; i < segCount; i++)
			{
				segmentOffset[i] = offset;
				if (!isUsed[i])
				{
					offset++;
				}
			}
			for (int i = 0; i < segmentOfCondNode.Length; i++)
			{
				// Each index shifts down by the count of unused segments below it; with used set
				// {0, 2, 3} of 4, index 2 becomes 1 and 3 becomes 2.
				segmentOfCondNode[i] -= segmentOffset[segmentOfCondNode[i]];
			}
			segCount -= offset;
		}

		private float SceneNodeDistance(int ax, int ay, int bx, int by, ReferenceImages refImgA, ReferenceImages refImgB)
		{
			float distance = 0;
			if (refImgA.GetElementID(ax, ay) != refImgB.GetElementID(bx, by))
			{
				float depthA = refImgA.GetDepth(ax, ay);
				float depthB = refImgB.GetDepth(bx, by);
				// No segmentation across silhouettes
				if (Math.Min(depthA, depthB) < 15 || Math.Abs(depthA - depthB) > 30)
				{
					distance = float.MaxValue;
				}
			}
			return distance;
		}
		#endregion
	}
}
