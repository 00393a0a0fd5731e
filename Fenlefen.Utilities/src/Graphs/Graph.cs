using System;
using System.Collections.Generic;

namespace Fenlefen.Utilities.Graphs
{
    [Serializable]
    public class Graph
    {
        private List<Edge> edges = new List<Edge>();
        private List<Node> nodes = new List<Node>();
        public readonly EdgeCollection Edges;
        public readonly NodeCollection Nodes;

        public Graph()
        {
            this.Edges = new EdgeCollection(this);
            this.Nodes = new NodeCollection(this);
        }

        /// <summary>
        /// Index is the edge's position in the edge list, so an edge's Index always matches
        /// edges[Index] as long as edges are only appended.
        /// </summary>
        protected void AppendToEdgeList(Edge edge)
        {
            edge.Index = this.edges.Count;
            this.edges.Add(edge);
        }

        /// <summary>
        /// Sets Index to the list position and binds the node to this graph; Link relies on Graph
        /// to reject nodes from other graphs.
        /// </summary>
        protected void AppendToNodeList(Node node)
        {
            node.Index = this.nodes.Count;
            node.Graph = this;
            this.nodes.Add(node);
        }

        /// <summary>
        /// Merges nodes joined by edges heavier than threshold (strictly greater) into one node,
        /// found by breadth-first search. condensedNodes maps each original Index to its node in
        /// the new graph. Edges between the same pair of groups are summed into one edge.
        /// </summary>
        public Graph Condense(float threshold, out Node[] condensedNodes)
        {
            Graph graph = new Graph();
            condensedNodes = new Node[nodes.Count];
            bool[] defined = new bool[nodes.Count];
            Queue<Node> q = new Queue<Node>();
            Node Current;
            Node Next;
            // Each unvisited node starts a new group; its whole component over heavy edges is then
            // flooded into that group.
            foreach (Node Source in this.nodes)
            {
                if (!defined[Source.Index])
                {
                    Current = graph.Nodes.Add();
                    defined[Source.Index] = true;
                    condensedNodes[Source.Index] = Current;
                    q.Enqueue(Source);

                    while (q.Count > 0)
                    {
                        Next = q.Dequeue();
                        foreach (DirectedEdge e in Next.DirectedEdges)
                        {
                            // Light edges are not followed, but they still reach the result
                            // through the edge pass below.
                            if (!defined[e.Node.Index] && e.Edge.Weight > threshold)
                            {
                                defined[e.Node.Index] = true;
                                condensedNodes[e.Node.Index] = Current;
                                q.Enqueue(e.Node);
                            }
                        }
                    }
                }
            }

            Node N0, N1;
            Edge condensedEdge;
            foreach (Edge edge in this.edges)
            {
                N0 = condensedNodes[edge.Node0.Index];
                N1 = condensedNodes[edge.Node1.Index];
                // Edges are summed by group pair, so two original edges between the same groups
                // become one edge; Link would throw on a second edge.
                condensedEdge = FindEdge(N0, N1);
                if (condensedEdge == null)
                {
                    condensedEdge = graph.Link(N0, N1, 0);
                }
                condensedEdge.Weight += edge.Weight;

                // If the links were a loop and the nodes weren't, increase weight again.
                if (N0 == N1 && edge.Node0 != edge.Node1)
                {
                    condensedEdge.Weight += edge.Weight;
                }
            }
            return graph;
        }

        /// <summary>
        /// Halves the threshold until the result has at most maxNodeCount nodes. Each pass
        /// condenses the previous result, so groups only grow. The 1e-20 floor stops the loop when
        /// the limit cannot be reached.
        /// </summary>
        public Graph Condense(float threshold, int maxNodeCount, out float usedThreshold, out Node[] condensedNodes)
        {
            usedThreshold = threshold;
            Graph result = Condense(usedThreshold, out condensedNodes);

            while (result.Nodes.Count > maxNodeCount && usedThreshold > 1e-20f)
            {
                usedThreshold /= 2;
                Node[] nodes;
                result = result.Condense(usedThreshold, out nodes);
                // Composes the mappings: each original node goes to its old group, then to that
                // group's new node. Example: original 5 -> group 2 -> new node 0.
                for (int i = 0; i < condensedNodes.Length; i++)
                {
                    condensedNodes[i] = nodes[condensedNodes[i].Index];
                }
            }
            return result;
        }

        /// <summary>
        /// Bisects the threshold between 0 and the given value, aiming for a node count within
        /// [minNodeCount, maxNodeCount], with at most 16 steps. Each step condenses the previous
        /// result, so nodes already merged stay merged even when the threshold rises.
        /// </summary>
        public Graph Condense(float threshold, int minNodeCount, int maxNodeCount, out float usedThreshold, out Node[] condensedNodes)
        {
            float maxThreshold = threshold;
            float minThreshold = 0;
            usedThreshold = threshold;
            Graph result = Condense(usedThreshold, out condensedNodes);

            for (int b = 0; (result.Nodes.Count > maxNodeCount || result.Nodes.Count < minNodeCount) && b < 16; b++)
            {
                // Too many nodes means the threshold was too high, so it becomes the upper bound;
                // too few makes it the lower bound.
                if (result.Nodes.Count > maxNodeCount)
                    maxThreshold = usedThreshold;
                else
                    minThreshold = usedThreshold;

                usedThreshold = minThreshold + (maxThreshold - minThreshold) / 2;
                Node[] nodes;
                result = result.Condense(usedThreshold, out nodes);
                for (int i = 0; i < condensedNodes.Length; i++)
                {
                    condensedNodes[i] = nodes[condensedNodes[i].Index];
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a new graph with the same node and edge order, so Index values match the source.
        /// Edges are added in the original order, so neighbor order is kept as well.
        /// </summary>
        public Graph Copy()
        {
            Graph result = new Graph();
            foreach (Node n in this.nodes)
            {
                result.Nodes.Add();
            }
            foreach (Edge e in this.edges)
            {
                result.Link(result.Nodes[e.Node0.Index], result.Nodes[e.Node1.Index], e.Weight);
            }
            return result;
        }

        /// <summary>
        /// Adds one undirected edge. Both nodes must belong to this graph, and only one edge is
        /// allowed per pair; a second link in either direction throws. A self-loop is added to the
        /// neighbor list only once.
        /// </summary>
        public Edge Link(Node nodeA, Node nodeB, float weight)
        {
            if (nodeA == null)
                throw new ArgumentNullException("nodeA");
            if (nodeB == null)
                throw new ArgumentNullException("nodeB");
            if (nodeA.Graph != this || nodeB.Graph != this)
                throw new ArgumentException("Nodes must be in the proper graph to be linked.");
            if (FindEdge(nodeA, nodeB) != null)
                throw new ArgumentException("Nodes are already linked.");

            Edge edge = new Edge(nodeA, nodeB, weight);
            AppendToEdgeList(edge);
            nodeA.Link(edge, nodeB);
            if (nodeA != nodeB)
            {
                nodeB.Link(edge, nodeA);
            }
            return edge;
        }

        /// <summary>
        /// Symmetric adjacency matrix indexed by node Index; missing edges are 0, and a self-loop
        /// sits on the diagonal.
        /// </summary>
        public float[,] ToMultiArray()
        {
            float[,] result = new float[nodes.Count, nodes.Count];
            foreach (Edge e in this.edges)
            {
                result[e.Node0.Index, e.Node1.Index] = e.Weight;
                result[e.Node1.Index, e.Node0.Index] = e.Weight;
            }
            return result;
        }

        public double[,] ToMultiArrayD()
        {
            double[,] result = new double[nodes.Count, nodes.Count];
            foreach (Edge e in this.edges)
            {
                result[e.Node0.Index, e.Node1.Index] = e.Weight;
                result[e.Node1.Index, e.Node0.Index] = e.Weight;
            }
            return result;
        }

        /// <summary>
        /// Linear scan of nodeA's neighbors; because each edge is stored on both ends, the order of
        /// the arguments does not matter.
        /// </summary>
        public static Edge FindEdge(Node nodeA, Node nodeB)
        {
            if (nodeA == null)
                throw new ArgumentNullException("nodeA");
            if (nodeB == null)
                throw new ArgumentNullException("nodeB");

            foreach (DirectedEdge e in nodeA.DirectedEdges)
            {
                if (e.Node == nodeB)
                    return e.Edge;
            }
            return null;
        }

        [Serializable]
        public struct DirectedEdge
        {
            private Edge edge;
            private Node node;

            public DirectedEdge(Edge edge, Node node)
            {
                this.edge = edge;
                this.node = node;
            }

            public Edge Edge
            {
                get
                {
                    return this.edge;
                }
            }

            public Node Node
            {
                get
                {
                    return this.node;
                }
            }
        }

        [Serializable]
        public class Edge
        {
            private Node node0;
            private Node node1;
            private float weight;
            private int index;

            internal Edge(Node node0, Node node1, float weight)
            {
                if (node0 == null)
                    throw new ArgumentNullException("node0");
                if (node1 == null)
                    throw new ArgumentNullException("node1");

                this.node0 = node0;
                this.node1 = node1;
                this.weight = weight;
            }

            /// <summary>
            /// Both ends share the graph, which Link enforces, so node0 is enough to read it.
            /// </summary>
            public Graph Graph
            {
                get
                {
                    return this.node0.Graph;
                }
            }

            public int Index
            {
                get
                {
                    return this.index;
                }
                internal set
                {
                    this.index = value;
                }
            }

            public Node Node0
            {
                get
                {
                    return this.node0;
                }
            }

            public Node Node1
            {
                get
                {
                    return this.node1;
                }
            }

            public float Weight
            {
                get
                {
                    return this.weight;
                }
                set
                {
                    this.weight = value;
                }
            }
        }

        [Serializable]
        public class EdgeCollection : IEnumerable<Edge>
        {
            private readonly Graph graph;

            internal EdgeCollection(Graph g)
            {
                this.graph = g;
            }

            public Edge this[int index]
            {
                get
                {
                    return this.graph.edges[index];
                }
            }

            public int Count
            {
                get
                {
                    return this.graph.edges.Count;
                }
            }

            public IEnumerator<Edge> GetEnumerator()
            {
                foreach (Edge e in this.graph.edges)
                {
                    yield return e;
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }
        }

        [Serializable]
        public class NodeCollection : IEnumerable<Node>
        {
            private readonly Graph graph;

            internal NodeCollection(Graph g)
            {
                this.graph = g;
            }

            public Node this[int index]
            {
                get
                {
                    return this.graph.nodes[index];
                }
            }

            public int Count
            {
                get
                {
                    return this.graph.nodes.Count;
                }
            }

            public IEnumerator<Node> GetEnumerator()
            {
                foreach (Node n in this.graph.nodes)
                {
                    yield return n;
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }

            /// <summary>
            /// Nodes can only be made through this method, which appends them and sets their Index
            /// and Graph.
            /// </summary>
            public Node Add()
            {
                Node n = new Node();
                this.graph.AppendToNodeList(n);
                return n;
            }
        }

        [Serializable]
        public class Node
        {
            private Graph graph;
            private int index;
            /// <summary>
            /// Each undirected edge appears once in each endpoint's list; a self-loop appears once.
            /// </summary>
            private List<DirectedEdge> neighbors = new List<DirectedEdge>();

            internal Node()
            {

            }

            public Graph Graph
            {
                get
                {
                    return this.graph;
                }
                internal set
                {
                    this.graph = value;
                }
            }

            public int Index
            {
                get
                {
                    return this.index;
                }
                internal set
                {
                    this.index = value;
                }
            }

            public int NeighborCount
            {
                get
                {
                    return this.neighbors.Count;
                }
            }

            public IEnumerable<DirectedEdge> DirectedEdges
            {
                get
                {
                    foreach (DirectedEdge e in this.neighbors)
                    {
                        yield return e;
                    }
                }
            }

            public IEnumerable<Edge> Edges
            {
                get
                {
                    foreach (DirectedEdge e in this.neighbors)
                    {
                        yield return e.Edge;
                    }
                }
            }

            public IEnumerable<Node> Nodes
            {
                get
                {
                    foreach (DirectedEdge e in this.neighbors)
                    {
                        yield return e.Node;
                    }
                }
            }

            public DirectedEdge GetDirectedEdge(int index)
            {
                return this.neighbors[index];
            }

            public Edge GetEdge(int index)
            {
                return this.neighbors[index].Edge;
            }

            public Node GetNode(int index)
            {
                return this.neighbors[index].Node;
            }

            internal void Link(Edge e, Node n)
            {
                this.neighbors.Add(new DirectedEdge(e, n));
            }
        }
    }
}
