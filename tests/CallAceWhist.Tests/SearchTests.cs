using System;
using System.Linq;
using CallAceWhist;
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
        Assert.InRange(created, 2, 201);
        Assert.True(visited > 200);
    }

    [Fact]
    public void ATimeLimitStopsTheRunAndSelfDeterminizationStillReturnsALegalMove()
    {
        var game = new State(0);
        var search = new ISMCTS<Move>(game, 0.5, 1.4142135, 0.2);
        var move = search.Run();
        Assert.Contains(game.GetMoves(), m => m.MoveID() == move.MoveID());
        Assert.InRange(search.TimeTaken, 0.5, 5);
        Assert.True(search.IterationsPerformed < int.MaxValue);
    }

    [Fact]
    public void SleepPerStepSleepsOnEveryStep()
    {
        var search = new ISMCTS<Move>(new State(0), 3) { SleepPerStep = 20 };
        int steps = 0;
        search.OnVisitNode += (node, score, visits) => steps++;
        search.Run();
        Assert.True(search.TimeTaken >= steps * 0.02);
    }
}
