/*
 * Holds the whole state of one four-player hand and serves it to the Monte Carlo tree search
 * through IState. A hand moves through three stages: Bidding, where PostBid advances the turn and
 * ends bidding; Declaration, where trump, partner ace and exchange are chosen; and Play, which
 * Start opens. In Play, PlayCard resolves each trick and TakeTrick collects it. GetMoves lists the
 * legal moves for the current stage and seat. Scoring is derived from Bid, Declarer, Partner and
 * TricksTaken. The private copy constructor copies every mutable collection, so search clones and
 * determinizations don't alter the live game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CallAceWhist.Enums.Bids;
using CallAceWhist.Enums.Card;
using CallAceWhist.ListShuffle;
using CallAceWhist.Moves.Bidding;
using CallAceWhist.Moves.Declare;
using CallAceWhist.Moves.Exchange;
using CallAceWhist.Moves.Play;
using InformationSetMonteCarloTreeSearch;
using Random = System.Random;

namespace CallAceWhist {
	public class State : IState<Move> {
		private static Random random = new Random();

		public enum Stage {
			Bidding,
			Declaration,
			Play
		}

		private const int PLAYERS = 4;
		
		public int Dealer { get; private set; }
		public Stage CurrentStage { get; set; }
		public int CurrentPlayer { get; set; }
		/// <summary>
		/// Seats wrap around, so the seat after 3 is 0.
		/// </summary>
		public int NextPlayer => (CurrentPlayer + 1) % PLAYERS;
		public bool[] Passed { get; private set; }
		public Bid Bid { get; set; }
		public int Declarer { get; set; }
		public Suit Trump { get; set; }
		public Suit PartnerAce { get; set; }
		public List<Card>[] Hands { get; private set; }
		public int[] TricksTaken { get; private set; }
		public Stack<Card> DiscardedCards { get; private set; }
		public List<Card> CurrentTrick { get; private set; }
		public Stack<Card> Exchange { get; private set; }
		public List<Card> ExchangedCards { get; private set; }
		public List<int> TrickHistory { get; private set; }
		public int Partner { get; set; }
		/// <summary>
		/// Starts from the bid's value. A won non-solo bid is tripled when no separate partner
		/// exists, that is, when the partner is unknown or is the declarer. A Tournee bid is then
		/// multiplied by 4 if the exchange pile is empty, or by 2 if one card remains. Example: bid
		/// value 2, Tournee, one exchange card left gives 4.
		/// </summary>
		public int GameValue {
			get {
				var value = Bid.Value;
				if (Partner == Declarer || Partner < 0) {
					if (DidDeclarerWin && !Bid.bidValue.IsSolo()) value *= 3;
				}

				if (Bid.attachment == Attachment.Tournee) {
					switch (Exchange.Count) {
						case 0:
							value *= 4;
							break;
						case 1:
							value *= 2;
							break;
					}
				}
				return value;
			}
		}

		public bool IsGameOver {
			get {
				// More than three passes means all four seats passed, so no bid stands and the
				// hand ends at once.
				if (Passed.Count(p => p) > 3) return true;
				// Otherwise the hand ends only when every hand is empty and the last trick has
				// also been collected.
				if (Hands.All(h => h.Count < 1) && CurrentTrick.Count < 1) return true;
				return false;
			}
		}

		public bool DidDeclarerWin {
			get {
				// With no declarer there is nothing to win, so this is false.
				if (Declarer < 0) return false;
				var declarerTricks = TricksTaken[Declarer];
				// A partner counts only when known and distinct from the declarer. The total must
				// fall inside the bid's inclusive min/max range.
				int partnerTricks = Partner != Declarer && Partner > -1 ? TricksTaken[Partner] : 0;
				int totalTricks = declarerTricks + partnerTricks;
				var minTricks = Bid.bidValue.GetMinAcceptable();
				var maxTricks = Bid.bidValue.GetMaxAcceptable();
				return totalTricks <= maxTricks && totalTricks >= minTricks;
			}
		}

		/// <summary>
		/// For each main suit, which seats have shown they lack it by not following. It is filled
		/// by PlayCard and used to restrict determinization.
		/// </summary>
		private Dictionary<Suit, bool[]> suitVoids;

		public State(int dealer) {
			this.Dealer = dealer;
			this.CurrentStage = Stage.Bidding;
			// The seat after the dealer bids first.
			this.CurrentPlayer = (dealer + 1) % PLAYERS;
			Passed = new bool[PLAYERS];
			Bid = new Bid(BidValue.None, Attachment.None);
			Declarer = -1;
			Trump = Suit.None;
			PartnerAce = Suit.None;
			Hands = new List<Card>[PLAYERS];
			for (var i = 0; i < PLAYERS; i++) {
				Hands[i] = new List<Card>();
			}

			TricksTaken = new int[PLAYERS];
			DiscardedCards = new Stack<Card>();
			CurrentTrick = new List<Card>();
			Exchange = new Stack<Card>();
			ExchangedCards = new List<Card>();
			TrickHistory = new List<int>();
			suitVoids = new Dictionary<Suit, bool[]>();
			foreach (var suit in SuitExtensions.MainSuits) {
				suitVoids.Add(suit, new bool[PLAYERS]);
			}
			Partner = -1;

			// The deck is popped into four hands of 13 cards, and whatever remains becomes the
			// exchange pile.
			var deck = new Stack<Card>(Card.GetDeck(3));
			for (var i = 0; i < PLAYERS; i++) {
				for (var j = 0; j < 13; j++) {
					Hands[i].Add(deck.Pop());
				}
			}

			while (deck.Count > 0) {
				Exchange.Push(deck.Pop());
			}
		}

		public IEnumerable<Move> GetMoves() {
			if (CurrentStage == Stage.Bidding) {
				// Passing is always offered.
				yield return new BidPass();
				var bids = Bid.GetBids();
				// With no bid yet, every bid is offered. Otherwise tooLow is cleared only after
				// the current bid itself is skipped, so just the bids listed after it in GetBids
				// appear.
				bool tooLow = Bid.bidValue != BidValue.None;
				foreach (var bid in bids) {
					if (!tooLow) {
						yield return new MakeBid(bid);
					}

					if (bid == Bid) {
						tooLow = false;
					}
				}
			} else if (CurrentStage == Stage.Declaration) {
				var availableSuits = new List<Suit>();
				availableSuits.Add(Suit.Clubs);
				availableSuits.Add(Suit.Hearts);
				availableSuits.Add(Suit.Diamonds);
				availableSuits.Add(Suit.Spades);
				// Suits already taken as trump or partner ace are removed so they can't be chosen
				// twice. Removing Suit.None changes nothing.
				availableSuits.Remove(Trump);
				availableSuits.Remove(PartnerAce);
				// A Halves bid calls the partner ace before anything else.
				if (Bid.attachment == Attachment.Halves && PartnerAce == Suit.None) {
					foreach (var suit in availableSuits) {
						yield return new DeclareAce(suit);
					}
				} else {
					if (!Bid.bidValue.IsSolo()) {
						// For non-solo bids trump comes first: a free choice of suit normally, or
						// accept/reject for Tournee.
						if (Trump == Suit.None) {
							if (Bid.attachment != Attachment.Tournee) {
								foreach (var suit in availableSuits) {
									yield return new DeclareTrump(suit);
								}
								yield break;
							} else if (Bid.attachment == Attachment.Tournee) {
								yield return new DeclareAccept();
								yield return new DeclareReject();
								yield break;
							}
						}

						// Once trump is set, the partner ace is called next.
						if (PartnerAce == Suit.None) {
							foreach (var suit in availableSuits) {
								yield return new DeclareAce(suit);
							}
							yield break;
						}
					}

					// Exchange step, skipped for Tournee. Each card in hand is offered while fewer
					// than three cards sit in ExchangedCards, and ExchangePass only while none do.
					// ExchangeTake is offered once three are in.
					if (Bid.attachment != Attachment.Tournee) {
						if (ExchangedCards.Count < 3) {
							foreach (var currentCard in Hands[CurrentPlayer]) {
								yield return new ExchangeAccept(currentCard);
							}
							if (ExchangedCards.Count < 1) {
								yield return new ExchangePass();
							}
						} else {
							yield return new ExchangeTake();
						}
					}
				}
			} else if (CurrentStage == Stage.Play) {
				if (CurrentTrick.Count < 4) {
					bool noCardFollows = true;
					// On the opening card leadSuit stays None. Unless a card has suit None,
					// nothing matches and the fallback below offers the whole hand.
					Suit leadSuit = Suit.None;
					if (CurrentTrick.Count > 0) {
						leadSuit = CurrentTrick[0].suit;
					}

					// When the partner ace's suit is led, its holder is offered only the ace.
					// Yielding it also clears noCardFollows, so the fallback can't add the rest.
					var hasPartnerAce = Hands[CurrentPlayer].Any(c => c.suit == PartnerAce && c.rank == Rank.Ace);
					foreach (var card in Hands[CurrentPlayer]) {
						if (leadSuit == PartnerAce && hasPartnerAce && card.rank != Rank.Ace) {
							// The holder of the partner ace must play it when its suit is led
						} else if (card.suit == leadSuit || leadSuit == Suit.Joker) {
							yield return new PlayCard(card);
							noCardFollows = false;
						}
					}

					// With no card of the led suit, any card may be played.
					if (noCardFollows) {
						foreach (var currentCard in Hands[CurrentPlayer]) {
							yield return new PlayCard(currentCard);
						}
					}
				} else {
					// A full trick allows only TakeTrick, whose AutoPerform returns true.
					yield return new TakeTrick();
				}
			}
		}

		public void DoMove(Move move) {
			move.DoMove(this);
		}

		public void PostBid() {
			// Bidding ends when three seats have passed and a real bid stands. The declarer opens
			// the Declaration stage, a Tournee bid moves the top exchange card to the discards,
			// and a plain bid gets Clubs as trump.
			if (Passed.Count(p => p) == PLAYERS - 1 && Bid.bidValue != BidValue.None) {
				CurrentPlayer = Declarer;
				CurrentStage = Stage.Declaration;

				if (Bid.attachment == Attachment.Tournee) {
					DiscardedCards.Push(Exchange.Pop());
				}

				if (Bid.attachment == Attachment.None) {
					Trump = Suit.Clubs;
				}
			}

			// The do-while steps to the next seat that hasn't passed. After bidding ends it
			// circles past the three passed seats and lands back on the declarer. When all four
			// have passed it is skipped, since no seat would stop it.
			if (Passed.Count(p => p) < PLAYERS) {
				do {
					CurrentPlayer = NextPlayer;
				} while (Passed[CurrentPlayer]);
			}
		}

		public void Start() {
			CurrentStage = Stage.Play;
			CurrentPlayer = Declarer;
		}

		/// <summary>
		/// Moves the card from hand into the trick. It marks the player void in the led suit when
		/// they don't follow a non-Joker lead, and reveals the partner when the called ace appears.
		/// On the fourth card it picks the winner and makes them current; otherwise the turn passes
		/// on.
		/// </summary>
		public void PlayCard(Card card) {
			Hands[CurrentPlayer].Remove(card);
			CurrentTrick.Add(card);
			var suit = CurrentTrick.First().suit;
			if (card.suit != suit && suit != Suit.Joker) {
				suitVoids[suit][CurrentPlayer] = true;
			}
			if (card.suit == PartnerAce && card.rank == Rank.Ace) Partner = CurrentPlayer;

			if (CurrentTrick.Count == PLAYERS) {
				var cardsBySeat = CurrentTrick.ToList();
				// CurrentPlayer played the last card, so rotating left 3 - CurrentPlayer times
				// puts each card at its player's seat index. Example: leader seat 2, last seat 1,
				// order [2,3,0,1] rotated twice gives [0,1,2,3].
				for (var i = 0; i < 3 - CurrentPlayer; i++) {
					var tmp = cardsBySeat[0];
					cardsBySeat.RemoveAt(0);
					cardsBySeat.Add(tmp);
				}

				int winner = -1;
				if (suit == Suit.Joker) {
					// A Joker lead goes to the seat after the last player, which is the leader.
					winner = NextPlayer;
				} else {
					// Any trump in the trick replaces the led suit as the suit that can win.
					if (cardsBySeat.Any(c => c.suit == Trump)) {
						suit = Trump;
					}

					int max = 0;
					for (var i = 0; i < PLAYERS; i++) {
						if (cardsBySeat[i].suit == suit) {
							// The winner < 0 check lets the first matching card win even when its
							// value is 0. Higher values under the current bid then replace it.
							if (winner < 0 || cardsBySeat[i].rank.GetValue(Bid) > max) {
								winner = i;
								max = cardsBySeat[i].rank.GetValue(Bid);
							}
						}
					}
				}

				CurrentPlayer = winner;
			} else {
				CurrentPlayer = NextPlayer;
			}
		}

		/// <summary>
		/// The declarer and a known partner each get their combined count. Every other seat gets
		/// all tricks not won by them, so before the partner is revealed all non-declarers count as
		/// one side.
		/// </summary>
		public int GetTricksForPlayersTeam(int perspectivePlayer) {
			if (Declarer < 0) return 0;
			if (perspectivePlayer == Declarer) {
				if (Partner != perspectivePlayer && Partner >= 0) {
					return TricksTaken[perspectivePlayer] + TricksTaken[Partner];
				}
				return TricksTaken[perspectivePlayer];
			}

			if (perspectivePlayer == Partner) {
				return TricksTaken[Declarer] + TricksTaken[perspectivePlayer];
			}

			var otherTricks = TricksTaken.Sum() - TricksTaken[Declarer];
			if (Partner != Declarer && Partner >= 0) {
				otherTricks -= TricksTaken[Partner];
			}
			return otherTricks;
		}

		/// <summary>
		/// Winners each get GameValue, and losers share the winners' total as a negative. Example:
		/// value 6, solo declarer wins, each of three losers gets -(6*1)/3 = -2. If declarer and
		/// partner lose, the two opponents get 6 each and the losers get -(6*2)/2 = -6.
		/// </summary>
		public int GetPointsForPlayer(int perspectivePlayer) {
			var winningTeam = new List<int>();
			var losingTeam = new List<int>();
			var declaringTeam = DidDeclarerWin ? winningTeam : losingTeam;
			var opposingTeam = DidDeclarerWin ? losingTeam : winningTeam;
			
			declaringTeam.Add(Declarer);
			if (Partner != Declarer && Partner >= 0) {
				declaringTeam.Add(Partner);
			}
			for (var i = 0; i < PLAYERS; i++) {
				if (!declaringTeam.Contains(i)) {
					opposingTeam.Add(i);
				}
			}

			var gameValue = GameValue;
			int losingTeamValue =  -(gameValue * winningTeam.Count) / losingTeam.Count;
			if (!winningTeam.Contains(perspectivePlayer)) return losingTeamValue;
			return gameValue;
		}

		/// <summary>
		/// True once the result can't change. For solos that is when even winning every remaining
		/// trick stays within the maximum, or when the maximum is already exceeded. Otherwise it is
		/// when the minimum is reached or can no longer be reached. A non-solo game stays undecided
		/// until the partner is known. 13 is the number of tricks in a hand.
		/// </summary>
		public bool IsGameDecided() {
			if (Declarer < 0) return false;
			if (!Bid.bidValue.IsSolo() && Partner < 0) return false;
			var declarerTricks = TricksTaken[Declarer];
			var partnerTricks = Partner != Declarer && Partner > -1 ? TricksTaken[Partner] : 0;
			var totalTricks = declarerTricks + partnerTricks;
			var remainingTricks = 13 - TricksTaken.Sum();
			if (Bid.bidValue.IsSolo()) {
				var maxTricks = Bid.bidValue.GetMaxAcceptable();
				if (remainingTricks + totalTricks <= maxTricks) return true;
				if (totalTricks > maxTricks) return true;
			} else {
				var minTricks = Bid.bidValue.GetMinAcceptable();
				if (totalTricks >= minTricks) return true;
				if (totalTricks + remainingTricks < minTricks) return true;
			}

			return false;
		}

		/// <summary>
		/// Each array, list, stack and the void map get their own copies, so moves on a clone leave
		/// the original untouched.
		/// </summary>
		private State(State original) {
			Dealer = original.Dealer;
			CurrentStage = original.CurrentStage;
			CurrentPlayer = original.CurrentPlayer;
			Passed = original.Passed.ToArray();
			Bid = original.Bid; // Already immutable, doesn't need to be cloned
			Declarer = original.Declarer;
			Trump = original.Trump; // Already immutable, doesn't need to be cloned
			PartnerAce = original.PartnerAce; // Already immutable, doesn't need to be cloned
			Hands = original.Hands.Select(h => h.ToList()).ToArray();
			TricksTaken = original.TricksTaken.ToArray();
			DiscardedCards = new Stack<Card>(original.DiscardedCards);
			CurrentTrick = original.CurrentTrick.ToList();
			Exchange = new Stack<Card>(original.Exchange);
			ExchangedCards = original.ExchangedCards.ToList();
			TrickHistory = original.TrickHistory.ToList();
			Partner = original.Partner;
			suitVoids = new Dictionary<Suit, bool[]>();
			foreach (var pair in original.suitVoids) {
				suitVoids.Add(pair.Key, pair.Value.ToArray());
			}
		}

		IState<Move> IState<Move>.Clone() => new State(this);


		/// <summary>
		/// Reshuffles hidden cards from one seat's view using ListShuffler, with LegalityChecker as
		/// its rule. The pool holds the other seats' hands (plus the viewer's own if
		/// selfDeterminize) and the exchange pile. It also holds the exchanged cards unless the
		/// viewer is the declarer, or the partner for Halves.
		/// </summary>
		void IState<Move>.DeterminizeFromPlayersPerspective(int perspectivePlayer, bool selfDeterminize) {
			// The new list holds the same List<Card> objects as Hands, so shuffling them changes
			// this state's hands in place.
			var hands = new List<List<Card>>(Hands);
			var voidRestrictions = GetVoidRestrictions().ToList();

			if (!selfDeterminize) {
				// The viewer's entries are removed from both lists so hand i still lines up with
				// restriction i.
				hands.RemoveAt(perspectivePlayer);
				voidRestrictions.RemoveAt(perspectivePlayer);
			}

			// After the first trick of an open bid the hands are visible, so only the exchange and
			// exchanged cards are pooled.
			if (Bid.bidValue.IsOpen() && TricksTaken.Sum() > 0) {
				hands.Clear();
				voidRestrictions.Clear();
			}
			
			var shuffledCards = new Dictionary<List<Card>, Dictionary<Suit, bool>>();
			for (var i = 0; i < hands.Count; i++) {
				shuffledCards.Add(hands[i], voidRestrictions[i]);
			}

			// Hide cards in exchange
			var exchange = Exchange.ToList();
			// A null restriction lets any card go into that list.
			shuffledCards.Add(exchange, null);
			int declarerOrPartner = Bid.attachment == Attachment.Halves ? Partner : Declarer;
			if (perspectivePlayer != declarerOrPartner) {
				shuffledCards.Add(ExchangedCards, null);
			}
			var listShuffler = new ListShuffler<Card, Dictionary<Suit, bool>>(shuffledCards, LegalityChecker);
			listShuffler.Shuffle();
			// The exchange was pooled as a list copy, so it is written back into a new stack.
			Exchange = new Stack<Card>(exchange);
		}

		/// <summary>
		/// A null map or a suit missing from the map imposes no limit. Otherwise a card is refused
		/// when its suit is marked void for that slot.
		/// </summary>
		private bool LegalityChecker(Card card, Dictionary<Suit, bool> restriction) {
			if (restriction == null) return true;
			if (!restriction.ContainsKey(card.suit)) return true;
			return !restriction[card.suit];
		}

		/// <summary>
		/// Yields one map per seat, in seat order, from main suit to whether that seat is known
		/// void. Determinization relies on the index matching the seat.
		/// </summary>
		public IEnumerable<Dictionary<Suit, bool>> GetVoidRestrictions() {
			for (var player = 0; player < PLAYERS; player++) {
				var restriction = new Dictionary<Suit, bool>();
				foreach (var suit in suitVoids) {
					restriction.Add(suit.Key, suit.Value[player]);
				}
				yield return restriction;
			}
		}

		void IState<Move>.DoMove(Move move) {
			DoMove(move);
		}

		System.Collections.Generic.List<Move> IState<Move>.GetAvailableMoves() => GetMoves().ToList();

		int IState<Move>.GetCurrentPlayer() {
			return CurrentPlayer;
		}

		double IState<Move>.GetNormalizedReward(int perspectivePlayer) {
			int score = GetPointsForPlayer(perspectivePlayer);
			// A positive score maps to log2(score) + 1, so 8 points gives 4, while zero or
			// negative gives 0. Each team trick adds 0.07, so more team tricks rank a result
			// higher at equal points.
			double pointsScore = score > 0 ? Math.Log(score, 2) + 1 : 0;
			double tricksScore = GetTricksForPlayersTeam(perspectivePlayer) * .07;
			return pointsScore + tricksScore;
		}

		bool IState<Move>.IsGameOver() {
			return IsGameOver;
		}

		bool IState<Move>.IsGameTooBoringToKeepSimulating() {
			return false;
		}
	}
}
