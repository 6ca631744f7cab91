using CallAceWhist.Enums.Bids;
using System.Collections.Generic;

namespace CallAceWhist.Moves.Exchange {
    class ExchangePass : Move {
        protected override string StringID() => "exchange_pass";

        public override void DoMove(State state) {
            state.Start();
        }

        public override string HumanReadableName() => "Don't Exchange";

        public override bool AutoPerform() =>
#if DEBUG
            false;
#else
            false;
#endif

        public override IEnumerable<string> AIComments() {
            yield return "I'm not going to exchange.";
            yield return "I'll skip exchanging.";
            yield return "No exchange.";
        }
    }
}
