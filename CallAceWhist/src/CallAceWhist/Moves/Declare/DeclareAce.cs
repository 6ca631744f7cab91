using CallAceWhist.Enums.Bids;
using CallAceWhist.Enums.Card;
using System.Collections.Generic;
using System.Linq;

namespace CallAceWhist.Moves.Declare {
    class DeclareAce : Move {
        public readonly Suit suit;
        public DeclareAce(Suit suit) {
            this.suit = suit;
        }
        protected override string StringID() => $"declare_ace_{suit}";

        public override void DoMove(State state) {
            state.PartnerAce = suit;

            if (state.Bid.attachment == Attachment.Halves) {
                for (int h = 0; h < state.Hands.Length; h++) {
                    if (state.Hands[h].Any(c => c.suit == suit && c.rank == Rank.Ace)) {
                        state.Partner = h;
                    }
                }
                if (state.Partner < 0) {
                    state.Partner = state.CurrentPlayer;
                }
                state.CurrentPlayer = state.Partner;
            }

            if (state.Bid.attachment == Attachment.Tournee) {
                state.Start();
            }
        }

        public override string HumanReadableName() => $"Declare Ace of {suit} as Partner";

        public override bool AutoPerform() =>
#if DEBUG
            false;
#else
            false;
#endif

        public override IEnumerable<string> AIComments() {
            yield return $"My partner is the Ace of {suit}";
        }
    }
}
