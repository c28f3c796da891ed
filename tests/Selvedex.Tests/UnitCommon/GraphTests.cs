/*
 * Checks Graph<State>, a state machine whose edges join two nodes under an action name. An edge
 * can have an effect to run when taken and an async guard that can refuse the move. It starts at
 * Idle and changes node only through MoveTo.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Unit.Common.Framework.Graph;
using Xunit;

namespace Selvedex.Tests.UnitCommon
{
    public class GraphTests
    {
        private enum State { Idle, Editing }

        private static Graph<State> NewGraph(bool guardAnswer, List<string> log)
        {
            var graph = new Graph<State>(State.Idle);
            // Edit's guard returns the fixed answer given to NewGraph; Quit has no guard. Each
            // edge logs its name, so the log shows which edge actually ran.
            graph.AddEdge(State.Idle, State.Editing, "Edit", () => log.Add("Edit"), action => Task.FromResult(guardAnswer));
            graph.AddEdge(State.Editing, State.Idle, "Quit", () => log.Add("Quit"));
            return graph;
        }

        /// <summary>
        /// Cases: the guard allows the move; the guard refuses it; the guard refuses but force
        /// moves anyway. The edge's effect is logged only when the move happens.
        /// </summary>
        [Theory]
        [InlineData(true, false, true)]
        [InlineData(false, false, false)]
        [InlineData(false, true, true)]
        public async Task Guard_decides_the_move_unless_forced(bool guardAnswer, bool force, bool moved)
        {
            var log = new List<string>();
            var graph = NewGraph(guardAnswer, log);

            Assert.Equal(moved, await graph.MoveTo("Edit", false, force));
            Assert.Equal(moved ? State.Editing : State.Idle, graph.GetCurrentNode());
            Assert.Equal(moved ? 1 : 0, log.Count);
        }

        [Fact]
        public async Task Action_without_edge_from_the_current_node_does_not_move()
        {
            var graph = NewGraph(true, new List<string>());

            // Quit only leaves Editing, so from Idle there is no edge to take and MoveTo returns
            // false.
            Assert.False(await graph.MoveTo("Quit"));
            Assert.Equal(State.Idle, graph.GetCurrentNode());
        }

        [Fact]
        public async Task Restricted_graph_takes_only_the_allowed_actions_even_when_forced()
        {
            var graph = NewGraph(true, new List<string>());
            // Only Quit stays allowed, so Edit is refused below even with force set.
            graph.RestrictActions(new List<string> { "Quit" });

            Assert.False(await graph.MoveTo("Edit", false, true));
            Assert.Equal(State.Idle, graph.GetCurrentNode());
        }
    }
}
