/*
 * Runs ISMCTS<Move> searches on game States and checks that each returns a move legal in the real
 * game. They cover a run limited by iterations while counting node events, a run limited by time,
 * and a self-determinizing search whose moves are checked by the CheckedState wrapper. The last
 * test relates SleepPerStep to the time taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CallAceWhist;
using CallAceWhist.Enums.Bids;
using CallAceWhist.Enums.Card;
using InformationSetMonteCarloTreeSearch;
using Xunit;

public class SearchTests
{
    [Fact]
    public void AnIterationLimitedRunReturnsALegalMoveAndReportsItsNodes()
    {
        var game = new State(3);
        var search = new ISMCTS<Move>(game, 200) { SleepPerStep = 0 };
        int created = 0, visited = 0;
        search.OnCreateNode += (node, parent) => created++;
        search.OnVisitNode += (node, score, visits) => visited++;
        var move = search.Run();
        Assert.Contains(game.GetMoves(), m => m.MoveID() == move.MoveID());
        Assert.Equal(200, search.IterationsPerformed);
        // The search creates at most one node per iteration, plus the root.
        Assert.InRange(created, 2, 201);
        // Every iteration reports at least one visit, and some report more than one.
        Assert.True(visited > 200);
    }

    [Fact]
    public void ATimeLimitStopsTheRunAndSelfDeterminizationStillReturnsALegalMove()
    {
        var game = new State(0);
        var search = new ISMCTS<Move>(game, 0.5, 1.4142135, 0.2);
        var move = search.Run();
        Assert.Contains(game.GetMoves(), m => m.MoveID() == move.MoveID());
        // TimeTaken is in seconds, so a 0.5 limit must stop the run no sooner than 0.5 s.
        Assert.InRange(search.TimeTaken, 0.5, 5);
        Assert.True(search.IterationsPerformed < int.MaxValue);
    }

    [Fact]
    public void SelfDeterminizationPlaysOnlyMovesLegalInTheSampledHandAndReturnsOneLegalInTheGame()
    {
        var game = new State(3) { Bid = new Bid(BidValue.Seven, Attachment.None), Declarer = 0, Trump = Suit.Clubs, PartnerAce = Suit.Hearts, CurrentStage = State.Stage.Play, CurrentPlayer = 0 };
        var illegal = new List<string>();
        var move = new ISMCTS<Move>(new CheckedState(game, illegal), 300, 0.7, 300).Run();
        Assert.Empty(illegal);
        Assert.Contains(game.GetMoves(), m => m.MoveID() == move.MoveID());
    }

    /// <summary>The game's state, noting each move that the search plays on it while it is not legal there.</summary>
    class CheckedState : IState<Move>
    {
        readonly IState<Move> state;
        readonly List<string> illegal;

        public CheckedState(IState<Move> state, List<string> illegal)
        {
            this.state = state;
            this.illegal = illegal;
        }

        /// <summary>
        /// The clone shares the same illegal list, so moves played on the search's copies are all
        /// recorded in one place.
        /// </summary>
        public IState<Move> Clone() => new CheckedState(state.Clone(), illegal);
        public void DeterminizeFromPlayersPerspective(int player, bool selfDeterminize) => state.DeterminizeFromPlayersPerspective(player, selfDeterminize);
        public int GetCurrentPlayer() => state.GetCurrentPlayer();
        public List<Move> GetAvailableMoves() => state.GetAvailableMoves();
        public bool IsGameOver() => state.IsGameOver();
        public double GetNormalizedReward(int player) => state.GetNormalizedReward(player);
        public bool IsGameTooBoringToKeepSimulating() => state.IsGameTooBoringToKeepSimulating();

        public void DoMove(Move move)
        {
            // A move counts as legal when some move in the inner state's current list has the same
            // ID. An illegal move is still applied after it is recorded.
            if (!state.GetAvailableMoves().Any(m => m.MoveID() == move.MoveID())) illegal.Add(move.MoveID());
            state.DoMove(move);
        }
    }

    [Fact]
    public void SleepPerStepSleepsOnEveryStep()
    {
        var search = new ISMCTS<Move>(new State(0), 3) { SleepPerStep = 20 };
        int steps = 0;
        search.OnVisitNode += (node, score, visits) => steps++;
        search.Run();
        // Each counted step sleeps at least 20 ms, which is 0.02 s.
        Assert.True(search.TimeTaken >= steps * 0.02);
    }
}
