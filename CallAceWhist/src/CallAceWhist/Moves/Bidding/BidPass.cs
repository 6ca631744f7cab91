using CallAceWhist.Enums.Bids;
using System.Collections.Generic;

namespace CallAceWhist.Moves.Bidding {
    class BidPass : Move {
        protected override string StringID() => "bid_pass";

        public override void DoMove(State state) {
            state.Passed[state.CurrentPlayer] = true;
            state.PostBid();
        }

        public override string HumanReadableName() => "Pass";

        public override bool AutoPerform() =>
#if DEBUG
            false;
#else
            false;
#endif

        public override IEnumerable<string> AIComments() {
            yield return "I'll Pass.";
            yield return "Pass";
        }
    }
}
