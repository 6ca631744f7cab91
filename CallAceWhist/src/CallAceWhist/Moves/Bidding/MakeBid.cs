using CallAceWhist.Enums.Bids;
using System.Collections.Generic;

namespace CallAceWhist.Moves.Bidding {
    class MakeBid : Move {
        public readonly Bid bid;
        public MakeBid(Bid bid) {
            this.bid = bid;
        }

        public override void DoMove(State state) {
            state.Bid = bid;
            state.Declarer = state.CurrentPlayer;
            state.PostBid();
        }


        protected override string StringID() => $"bid_{bid.bidValue}_{bid.attachment}";

        public override string HumanReadableName() =>
            $"Bid {bid.Name} ({bid.Value} pts)";

        public override bool AutoPerform() =>
#if DEBUG
            false;
#else
            false;
#endif

        public override IEnumerable<string> AIComments() {
            yield return $"{bid.Name}.";
            yield return $"I'll go for {bid.Name}";
            yield return $"I can do {bid.Name}";
        }
    }
}
