/*
 * NUnit tests that build small graphs with Graph.Nodes.Add and Graph.Link, then check the lookups,
 * neighbor lists and weights that follow. They also check that Condense merges strongly linked
 * nodes into a smaller graph with combined edge weights. Each test builds its own graph, so the
 * tests share no state.
 */
namespace Fenlefen.Utilities.Graphs.Tests
{
    using NUnit.Framework;

    [TestFixture]
    public class GraphTests
    {
        #region Tests

        [Test]
        public void BuildGraph()
        {
            Graph graph = new Graph();

            Graph.Node[] nodes = new Graph.Node[3];
            for (int i = 0; i < 3; i++)
            {
                nodes[i] =  graph.Nodes.Add();
            }

            // Link returns the new edge, and the static FindEdge finds it again from the node
            // pair; a pair that was never linked gives null.
            Graph.Edge e01 = graph.Link(nodes[0], nodes[1], 1.0f);
            Assert.AreSame(e01, Graph.FindEdge(nodes[0], nodes[1]));
            Assert.IsNull(Graph.FindEdge(nodes[0], nodes[2]));
            Assert.AreEqual(1.0f, e01.Weight);

            // One link shows up in both endpoints' neighbor lists, at index 0 because it is each
            // node's first link.
            Assert.AreEqual(1, nodes[0].NeighborCount);
            Assert.AreSame(e01, nodes[0].GetEdge(0));
            Assert.AreSame(nodes[1], nodes[0].GetNode(0));
            Assert.AreEqual(1, nodes[1].NeighborCount);
            Assert.AreSame(e01, nodes[1].GetEdge(0));
            Assert.AreSame(nodes[0], nodes[1].GetNode(0));

            Assert.AreSame(nodes[0], e01.Node0);
            Assert.AreSame(nodes[1], e01.Node1);

            Assert.AreEqual(0, nodes[2].NeighborCount);

            Graph.Edge e02 = graph.Link(nodes[0], nodes[2], 2.0f);
            Assert.AreSame(e02, Graph.FindEdge(nodes[0], nodes[2]));
            Assert.AreEqual(2.0f, e02.Weight);
            Assert.IsTrue(e02 != Graph.FindEdge(nodes[0], nodes[1]));
            Assert.AreEqual(2, nodes[0].NeighborCount);
            Assert.AreEqual(1, nodes[2].NeighborCount);

            // A self-loop adds one to nodes[0]'s neighbor count, taking it from 2 to 3.
            Graph.Edge e00 = graph.Link(nodes[0], nodes[0], 3.0f);
            Assert.AreSame(e00, Graph.FindEdge(nodes[0], nodes[0]));
            Assert.AreEqual(3, nodes[0].NeighborCount);
            Assert.AreEqual(3.0f, e00.Weight);

            Assert.AreEqual(3, graph.Nodes.Count);
            Assert.AreEqual(3, graph.Edges.Count);
        }

        [Test]
        public void CondenseGraph()
        {
            Graph graph = new Graph();

            Graph.Node[] nodes = new Graph.Node[3];
            for (int i = 0; i < 3; i++)
            {
                nodes[i] = graph.Nodes.Add();
            }

            graph.Link(nodes[0], nodes[1], 1.0f);
            graph.Link(nodes[0], nodes[2], 0.2f);
            graph.Link(nodes[1], nodes[2], 0.4f);

            graph.Link(nodes[0], nodes[0], 0.1f);
            graph.Link(nodes[1], nodes[1], 0.8f);
            graph.Link(nodes[2], nodes[2], 0.3f);

            Assert.AreEqual(3, graph.Nodes.Count);
            // Three links between distinct nodes plus three self-loops give six edges.
            Assert.AreEqual(6, graph.Edges.Count);

            Graph.Node[] indexMap;
            // indexMap takes an original node's Index to the node that stands for it in the
            // condensed graph.
            Graph cGraph = graph.Condense(0.5f, out indexMap);

            Assert.AreEqual(2, cGraph.Nodes.Count);
            Assert.AreEqual(3, cGraph.Edges.Count);
            // Only the 1.0 edge joins two distinct nodes with a weight above 0.5, so nodes 0 and 1
            // merge and node 2 stays alone.
            Assert.AreSame(indexMap[nodes[0].Index], indexMap[nodes[1].Index]);
            // The 0.2 and 0.4 edges into node 2 combine into 0.6.
            Assert.IsTrue(Sharp3D.Math.Core.MathFunctions.ApproxEquals(0.6f, Graph.FindEdge(cGraph.Nodes[0], cGraph.Nodes[1]).Weight, 0.000001f));
            // The expected 2.9 equals 2×1.0 + 0.1 + 0.8, so the merged 1.0 edge counts twice, next
            // to the two old self-loops.
            Assert.IsTrue(Sharp3D.Math.Core.MathFunctions.ApproxEquals(2.9f, Graph.FindEdge(cGraph.Nodes[0], cGraph.Nodes[0]).Weight, 0.000001f));
            Assert.IsTrue(Sharp3D.Math.Core.MathFunctions.ApproxEquals(0.3f, Graph.FindEdge(cGraph.Nodes[1], cGraph.Nodes[1]).Weight, 0.000001f));
        }
        #endregion
    }
}
