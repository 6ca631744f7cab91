using CallAceWhist.Enums.Bids;
using System.Collections.Generic;

namespace CallAceWhist.Moves.Declare {
    class DeclareReject : Move {
        protected override string StringID() => "declare_reject";

        public override void DoMove(State state) {
            state.DiscardedCards.Push(state.Exchange.Pop());
            if (state.Exchange.Count < 1) {
                state.Trump = state.DiscardedCards.Peek().suit;
            }
        }

        public override string HumanReadableName() => "Don't accept as trump";

        public override bool AutoPerform() =>
#if DEBUG
            false;
#else
            false;
#endif

        public override IEnumerable<string> AIComments() {
            yield return "Nah.";
            yield return "Let's see another.";
            yield return "No thanks.";
        }
    }
}
