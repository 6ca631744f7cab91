using CallAceWhist.Enums.Bids;
using System.Collections.Generic;

namespace CallAceWhist.Moves.Declare {
    class DeclareAccept : Move {
        protected override string StringID() => "declare_accept";

        public override void DoMove(State state) {
            state.Trump = state.DiscardedCards.Peek().suit;
        }

        public override string HumanReadableName() => "Accept as Trump";

        public override bool AutoPerform() =>
#if DEBUG
            false;
#else
            false;
#endif

        public override IEnumerable<string> AIComments() {
            yield return "Yes!";
            yield return "Sure.";
            yield return "Accepted.";
        }
    }
}
