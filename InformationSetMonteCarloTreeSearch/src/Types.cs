/*
 * Contract between the search and a game: moves identified by string, and a state that can be
 * cloned, sampled, played and scored.
 */
using System.Collections.Generic;

namespace InformationSetMonteCarloTreeSearch
{
    public interface IMove
    {
        string MoveID();
    }

    public interface IState<T>
        where T : IMove
    {
        IState<T> Clone();
        void DeterminizeFromPlayersPerspective(int perspectivePlayer, bool selfDeterminize);

        int GetCurrentPlayer();
        List<T> GetAvailableMoves();

        bool IsGameOver();
        void DoMove(T move);
        /// <summary>
        /// Summed per node and averaged in the UCT score.
        /// </summary>
        double GetNormalizedReward(int perspectivePlayer);

        bool IsGameTooBoringToKeepSimulating();
    }
}
