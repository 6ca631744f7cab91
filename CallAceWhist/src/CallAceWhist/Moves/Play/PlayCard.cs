/*
 * A move that plays one card from the current player's hand through State.PlayCard; it is never
 * auto-performed and offers no AI comments.
 */
using CallAceWhist.Enums.Card;

namespace CallAceWhist.Moves.Play {
	class PlayCard : Move {
		public readonly Card card;

		public PlayCard(Card card) {
			this.card = card;
		}

		protected override string StringID() {
			// The ID is built from suit and rank, so two moves for equal cards get the same ID.
			return $"play_{card.suit}_{card.rank}";
		}

		public override void DoMove(State state) {
			state.PlayCard(card);
		}

		public override string HumanReadableName() {
			return $"Play {card.rank} of {card.suit}";
		}

		public override bool AutoPerform() {
			return false;
		}

		public override System.Collections.Generic.IEnumerable<string> AIComments() {
			yield break;
		}
	}
}
