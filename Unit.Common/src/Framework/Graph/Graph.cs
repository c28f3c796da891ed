using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Unit.Common.Framework.Graph
{
    /// <summary>
    /// A state machine over the values of TNode. Edges are named by an action; moving along one
    /// runs its transition once its guard, if any, has agreed.
    /// </summary>
    public class Graph<TNode> where TNode : System.Enum
    {
        private class Edge
        {
            public TNode To { get; set; }
            public Action OnTransition { get; set; }
            public Func<string, Task<bool>> Guard { get; set; }
        }

        private readonly Dictionary<TNode, Dictionary<string, Edge>> _edges = new Dictionary<TNode, Dictionary<string, Edge>>();
        private List<string> _allowedActions;
        private TNode _currentNode;

        public Graph(TNode initialNode)
        {
            _currentNode = initialNode;
            AddNode(initialNode);
        }

        public void AddNode(TNode node)
        {
            if (!_edges.ContainsKey(node))
            {
                _edges[node] = new Dictionary<string, Edge>();
            }
        }

        /// <summary>
        /// A second edge with the same action from the same node replaces the first.
        /// </summary>
        public void AddEdge(TNode from, TNode to, string action, Action onTransition, Func<string, Task<bool>> guard = null)
        {
            AddNode(from);
            AddNode(to);
            _edges[from][action] = new Edge { To = to, OnTransition = onTransition, Guard = guard };
        }

        /// <summary>
        /// From now on only these actions can be taken, even when forced.
        /// </summary>
        public void RestrictActions(List<string> allowedActions)
        {
            _allowedActions = allowedActions;
        }

        /// <summary>
        /// Takes the edge named action from the current node. Returns false when there is none,
        /// when the action is restricted, or when the guard refuses; force skips the guard.
        /// </summary>
        public async Task<bool> MoveTo(string action, bool silency = false, bool force = false)
        {
            if (_allowedActions != null && !_allowedActions.Contains(action))
            {
                return false;
            }

            if (!_edges.TryGetValue(_currentNode, out var edges) || !edges.TryGetValue(action, out var edge))
            {
                return false;
            }

            if (!force && edge.Guard != null && !await edge.Guard(action))
            {
                return false;
            }

            _currentNode = edge.To;
            edge.OnTransition?.Invoke();
            return true;
        }

        public TNode GetCurrentNode()
        {
            return _currentNode;
        }
    }
}
