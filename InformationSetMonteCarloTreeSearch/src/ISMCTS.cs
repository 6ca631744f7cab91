/*
 * Chooses a move for the player to act by information set Monte Carlo tree search. Each iteration
 * of Run clones the root state and determinizes it from the current player's view. It then calls
 * SelectChild, ExpandTree, Simulate and Backpropagate in that order, passing the current node,
 * state and legal moves between them through shared fields. Tree edges are keyed by move ID, so
 * one tree pools statistics across many sampled worlds, and events report node creation and
 * visits.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace InformationSetMonteCarloTreeSearch
{
    public class ISMCTS<T>
        where T : IMove
    {
        private IState<T> rootState;
        private IState<T> currentState;
        private List<T> possibleMoves;
        private Node<T> currentNode;

        /// <summary>
        /// Milliseconds to pause after each reported step; each pause also extends timeLimit by the
        /// same amount, so pauses do not use up the search budget.
        /// </summary>
        public int SleepPerStep { get; set; } = 0;
        public double TimeTaken { get; private set; }
        public int IterationsPerformed { get; private set; }

        private int iterationLimit;
        private double timeLimit;

        private double selfDetermineTime;
        private int selfDetermineIterations;

        /// <summary>
        /// Elapsed time is read only every 100 iterations, so a run can pass timeLimit by up to 99
        /// iterations, and the self-determinize flag changes only at these checks.
        /// </summary>
        private const int TIME_CHECK_ITERATION_INTERVAL = 100;

        private double explorationFactor;

        private Random random;

        public event OnCreateNodeDelegate OnCreateNode;
        public event OnVisitNodeDelegate OnVisitNode;

        public delegate void OnCreateNodeDelegate(Guid newNode, Guid parent);
        public delegate void OnVisitNodeDelegate(Guid node, double UCTScore, int visits);

        /// <summary>
        /// Search stops at whichever comes first, iterations or timeLimit in seconds;
        /// self-determinization stays on while either of its two bounds is not yet reached.
        /// </summary>
        public ISMCTS(IState<T> state, double timeLimit, int iterations, double explorationFactor = 0.7, int selfDetermineIterations = 0, double selfDetermineTime = 0)
        {
            rootState = state;
            iterationLimit = iterations;
            this.timeLimit = timeLimit;
            this.selfDetermineTime = selfDetermineTime;
            this.selfDetermineIterations = selfDetermineIterations;
            this.explorationFactor = explorationFactor;
            random = new Random();
        }

        public ISMCTS(IState<T> state, double timeLimit, double explorationFactor = 0.7, double selfDetermineTime = 0) : this(state, timeLimit, int.MaxValue, explorationFactor, 0, selfDetermineTime)
        {
        }

        /// <summary>
        /// An infinite time limit means the elapsed check never ends the loop, so only the
        /// iteration count does.
        /// </summary>
        public ISMCTS(IState<T> state, int iterations, double explorationFactor = 0.7, int selfDetermineIterations = 0) : this(state, double.PositiveInfinity, iterations, explorationFactor, selfDetermineIterations, 0)
        {
        }

        private void Sleep()
        {
            if (SleepPerStep > 0)
            {
                timeLimit += SleepPerStep / 1000f;

                System.Threading.Thread.Sleep(SleepPerStep);
            }
        }

        public T Run()
        {
            // The root has no move and player -1, which tells Backpropagate to skip its update.
            var rootNode = new Node<T>(null, default, -1);

            OnCreateNode?.Invoke(rootNode.guid, Guid.Empty);
            Sleep();

            var startTimestamp = DateTime.Now;

            int i = 0;
            bool selfDeterminize = selfDetermineIterations > 0 || selfDetermineTime > 0;

            for (i = 0; i < iterationLimit; i++)
            {
                if (i % TIME_CHECK_ITERATION_INTERVAL == 0)
                {
                    double elapsedSeconds = (DateTime.Now - startTimestamp).TotalSeconds;
                    if (elapsedSeconds >= timeLimit) break;

                    // Example: selfDetermineIterations 500 and selfDetermineTime 0 give true at
                    // checks i = 0 through 400, so iterations 0 to 499 self-determinize, and false
                    // from i = 500 on.
                    selfDeterminize = i < selfDetermineIterations || elapsedSeconds < selfDetermineTime;
                }

                currentNode = rootNode;
                // Cloning leaves rootState untouched, since every phase below mutates currentState
                // with DoMove.
                currentState = rootState.Clone();
                currentState.DeterminizeFromPlayersPerspective(currentState.GetCurrentPlayer(), selfDeterminize);

                possibleMoves = currentState.GetAvailableMoves();

                OnVisitNode?.Invoke(currentNode.guid, currentNode.GetUCTScore(explorationFactor), currentNode.Visits);
                Sleep();

                SelectChild();
                ExpandTree();
                Simulate();
                Backpropagate();
            }

            IterationsPerformed = i;
            TimeTaken = (DateTime.Now - startTimestamp).TotalSeconds;

            // Self-determinized iterations also expand moves of sampled hands, so only children whose
            // move is legal in the real root compete. With none, the caller gets default(T).
            var rootMoveIds = rootState.GetAvailableMoves().Select(m => m.MoveID()).ToList();
            var legalChildren = rootNode.Children.Where(c => rootMoveIds.Contains(c.LastMove.MoveID())).ToArray();
            if (legalChildren.Length < 1) return default;

            // The strict comparison keeps the earliest added child when visit counts tie.
            Node<T> mostVisited = legalChildren[0];
            foreach (var child in legalChildren)
            {
                if (child.Visits > mostVisited.Visits)
                {
                    mostVisited = child;
                }
            }

            return mostVisited.LastMove;
        }

        private void SelectChild()
        {
            // Descends only while every legal move already has a child; a legal move without one
            // stops it so ExpandTree can add it. That condition also ensures Node.SelectChild
            // finds at least one matching child.
            while (possibleMoves.Count > 0 && !currentState.IsGameOver() && currentNode.CountUntriedMoves(possibleMoves) < 1)
            {
                currentNode = currentNode.SelectChild(possibleMoves, explorationFactor);

                currentState.DoMove(currentNode.LastMove);

                possibleMoves = currentState.GetAvailableMoves();

                OnVisitNode?.Invoke(currentNode.guid, currentNode.GetUCTScore(explorationFactor), currentNode.Visits);
                Sleep();
            }
        }

        private void ExpandTree()
        {
            var untriedMoves = currentNode.GetUntriedMoves(possibleMoves);
            if (untriedMoves.Length > 0)
            {
                T chosenMove = untriedMoves[random.Next(0, untriedMoves.Length)];
                // Read before DoMove so the new node records who made the move; Backpropagate
                // scores the node for that player.
                int player = currentState.GetCurrentPlayer();

                // A forced move at a non-root node is played without a node of its own, then
                // selection and expansion resume from the same node with the new legal moves, so
                // chains of forced moves collapse into one tree level.
                if(possibleMoves.Count == 1 && currentNode.Parent != null)
                {
                    currentState.DoMove(chosenMove);
                    possibleMoves = currentState.GetAvailableMoves();

                    SelectChild();
                    ExpandTree();
                }
                else
                {
                    var parentNode = currentNode;

                    currentNode = currentNode.AddChild(chosenMove, player);
                    currentState.DoMove(chosenMove);

                    possibleMoves = currentState.GetAvailableMoves();

                    OnCreateNode?.Invoke(currentNode.guid, parentNode.guid);
                    Sleep();
                }
            }
        }

        private void Simulate()
        {
            while (possibleMoves.Count > 0 && !currentState.IsGameOver())
            {
                // The playout may stop early, in which case the reward is read from an unfinished
                // state.
                if(currentState.IsGameTooBoringToKeepSimulating())
                {
                    break;
                }

                // Playout moves are uniformly random and add no nodes.
                currentState.DoMove(possibleMoves[random.Next(0, possibleMoves.Count)]);
                possibleMoves = currentState.GetAvailableMoves();
            }

            OnVisitNode?.Invoke(currentNode.guid, currentNode.GetUCTScore(explorationFactor), currentNode.Visits);
            Sleep();
        }

        private void Backpropagate()
        {
            while (currentNode != null)
            {
                OnVisitNode?.Invoke(currentNode.guid, currentNode.GetUCTScore(explorationFactor), currentNode.Visits);
                Sleep();

                if (currentNode.LastMovingPlayer > -1)
                {
                    // Every node on the path is scored on the same final state, from the view of
                    // the player whose move led to it.
                    double reward = currentState.GetNormalizedReward(currentNode.LastMovingPlayer);

                    currentNode.Update(reward);
                }
                currentNode = currentNode.Parent;
            }
        }
    }

    /// <summary>
    /// One move edge in the shared tree, holding its mover, visit count, summed reward and how
    /// often it was eligible for selection.
    /// </summary>
    internal class Node<T>
        where T : IMove
    {
        public readonly Guid guid = Guid.NewGuid();

        public Node<T> Parent { get; private set; }
        /// <summary>
        /// Returns a copy, so callers cannot change the child list.
        /// </summary>
        public Node<T>[] Children { get { return children.ToArray(); } }
        public T LastMove { get; private set; }
        public int LastMovingPlayer { get; private set; }

        public int Visits { get; private set; }

        List<Node<T>> children;

        /// <summary>
        /// Starts at 1 and counts the selections in which this child's move was legal; it takes the
        /// place the parent visit count has in standard UCT.
        /// </summary>
        int considerations;
        double totalReward;

        public Node(Node<T> parent, T lastMove, int lastMovingPlayer)
        {
            Parent = parent;
            children = new List<Node<T>>();
            LastMove = lastMove;
            LastMovingPlayer = lastMovingPlayer;

            totalReward = 0;
            Visits = 0;
            considerations = 1;
        }

        public T[] GetUntriedMoves(List<T> possibleMoves)
        {
            // Moves are matched by MoveID, so a legal move counts as tried whenever any child
            // carries a move with the same ID.
            return possibleMoves.ExceptOn(children.Select(c => c.LastMove), m => m.MoveID()).ToArray();
        }

        public int CountUntriedMoves(List<T> possibleMoves)
        {
            return possibleMoves.ExceptOnCount(children.Select(c => c.LastMove), m => m.MoveID());
        }

        public Node<T> SelectChild(List<T> possibleMoves, double explorationFactor)
        {
            Node<T> selected = null;
            double bestUCT = double.NegativeInfinity;

            var possibleMoveIds = possibleMoves.Select(m => m.MoveID());

            foreach (var child in children.Where(c => possibleMoveIds.Contains(c.LastMove.MoveID())))
            {
                double uct = child.GetUCTScore(explorationFactor);

                if (uct > bestUCT)
                {
                    bestUCT = uct;
                    selected = child;
                }
                // Every eligible child, chosen or not, is counted after being scored, so its own
                // score uses the count from before this round.
                child.considerations++;
            }

            return selected;
        }

        public Node<T> AddChild(T move, int player)
        {
            Node<T> newChild = new Node<T>(this, move, player);
            children.Add(newChild);

            return newChild;
        }

        public void Update(double rewardForLastPlayer)
        {
            Visits++;
            totalReward += rewardForLastPlayer;
        }

        public double GetUCTScore(double exploration)
        {
            // Average reward plus exploration. Example: totalReward 3, Visits 4, considerations 9,
            // exploration 0.7 gives 0.75 + 0.7 * sqrt(ln 9 / 4) ≈ 0.75 + 0.52 = 1.27.
            return totalReward / Visits + exploration * Math.Sqrt(Math.Log(considerations) / Visits);
        }
    }
}
