/*
 * Closing move for a full trick. It credits the trick to the current player, records that player
 * in TrickHistory, pushes the trick's cards onto the discard stack and clears the trick.
 * State.PlayCard has already made the trick winner the current player when the fourth card landed.
 */
using CallAceWhist.Enums.Card;

namespace CallAceWhist.Moves.Play {
	class TakeTrick : Move {
		protected override string StringID() {
			return "take_trick";
		}

		public TakeTrick() {
		}

		public override void DoMove(State state) {
			state.TricksTaken[state.CurrentPlayer]++;
			state.TrickHistory.Add(state.CurrentPlayer);

			foreach (var card in state.CurrentTrick) {
				state.DiscardedCards.Push(card);
			}

			state.CurrentTrick.Clear();
		}

		public override string HumanReadableName() {
			return "Take Trick";
		}

		public override bool AutoPerform() {
			return true;
		}

		public override System.Collections.Generic.IEnumerable<string> AIComments() {
			yield return "Mine!";
			yield return "Yoink.";
			yield return "I'll take that.";
			yield return "Thank you very much.";
			// The empty entries make a silent reaction likely when one line is picked at random,
			// since SpeechBubble shows nothing for an empty comment.
			yield return "";
			yield return "";
			yield return "";
			yield return "";
			yield return "";
		}
	}
}
