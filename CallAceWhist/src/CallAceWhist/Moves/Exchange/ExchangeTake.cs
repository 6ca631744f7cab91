using CallAceWhist.Enums.Bids;
using System.Collections.Generic;

namespace CallAceWhist.Moves.Exchange {
    class ExchangeTake : Move  {
        protected override string StringID() => "exchange_take";

        public override void DoMove(State state) {
            state.Hands[state.CurrentPlayer].AddRange(state.Exchange);
            state.Exchange.Clear();
            state.Start();
        }

        public override string HumanReadableName() => "Take Exchange";

        public override bool AutoPerform() =>
#if DEBUG
            true;
#else
            true;
#endif

        public override IEnumerable<string> AIComments() {
            yield return "Here we go.";
        }
    }
}
