using CallAceWhist.Enums.Bids;
using CallAceWhist.Enums.Card;
using System.Collections.Generic;

namespace CallAceWhist.Moves.Declare {
    class DeclareTrump : Move {
        public readonly Suit suit;
        public DeclareTrump(Suit suit) {
            this.suit = suit;
        }
        protected override string StringID() => $"declare_trump_{suit}";

        public override void DoMove(State state) {
            state.Trump = suit;
        }

        public override string HumanReadableName() => $"Declare {suit} as Trump";

        public override bool AutoPerform() =>
#if DEBUG
            false;
#else
            false;
#endif

        public override IEnumerable<string> AIComments() {
            yield return $"The trump suit is {suit}";
        }
    }
}
