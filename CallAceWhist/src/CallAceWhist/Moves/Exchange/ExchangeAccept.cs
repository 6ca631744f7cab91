using CallAceWhist.Enums.Card;
using System.Collections.Generic;

namespace CallAceWhist.Moves.Exchange {
    class ExchangeAccept : Move {
        public readonly Card card;
        public ExchangeAccept(Card card) {
            this.card = card;
        }
        protected override string StringID() =>
            $"exchange_{card.suit}_{card.rank}";

        public override void DoMove(State state) {
            state.Hands[state.CurrentPlayer].Remove(card);
            state.ExchangedCards.Add(card);
        }

        public override string HumanReadableName() => $"Exchange {card.rank} of {card.suit}";

        public override bool AutoPerform() =>
#if DEBUG
            false;
#else
            false;
#endif

        public override IEnumerable<string> AIComments() {
            yield return "I'll exchange.";
        }
    }
}
