/*
 * Abstract base for all game moves: MoveID exposes each subclass's StringID, and DoMove applies
 * the move to a State.
 */
using InformationSetMonteCarloTreeSearch;

namespace CallAceWhist {
	public abstract class Move : IMove {
		protected abstract string StringID();
		public string MoveID() => StringID();
		public abstract void DoMove(State state);
		public abstract string HumanReadableName();
		public abstract System.Collections.Generic.IEnumerable<string> AIComments();
		public abstract bool AutoPerform();
	}
}
