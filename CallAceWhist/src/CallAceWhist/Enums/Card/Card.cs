/*
 * Defines cards as rank and suit pairs, their text symbols, the rank orderings used to value
 * cards, and a deck builder that returns cards in random order. GetValue picks one of two rank
 * orders depending on whether the bid is a solo game: Ace is highest (13) in the normal order and
 * lowest (1) in the solo order. GetSoloValue always uses the solo order, whatever the bid.
 * ToString joins the rank and suit symbols, so the Ace of Spades prints as "A♠".
 */
using CallAceWhist.Enums.Bids;
using System;
using System.Linq;

namespace CallAceWhist.Enums.Card {
    public static class RankExtensions {
        /// <summary>
        /// A rank's value is its position plus one, so Two is 1, King is 12 and Ace is 13.
        /// </summary>
        private static Rank[] normalOrder = {
            Rank.Two, Rank.Three, Rank.Four, Rank.Five, Rank.Six, Rank.Seven, Rank.Eight, Rank.Nine, Rank.Ten, Rank.Jack, Rank.Queen, Rank.King, Rank.Ace
        };

        /// <summary>
        /// Ace moves to the front, so here Ace scores 1 and King scores 13.
        /// </summary>
        private static Rank[] soloOrder = {
            Rank.Ace, Rank.Two, Rank.Three, Rank.Four, Rank.Five, Rank.Six, Rank.Seven, Rank.Eight, Rank.Nine, Rank.Ten, Rank.Jack, Rank.Queen, Rank.King
        };
        /// <summary>
        /// Reads bid.bidValue to choose the order. For example, Queen gives 11 under a numeric bid
        /// and 12 under Solo, Open or their pure variants.
        /// </summary>
        public static int GetValue(this Rank rank, Bid bid) {
            Rank[] order = bid.bidValue.IsSolo() ? soloOrder : normalOrder;
            for (int i = 0; i < order.Length; i++) {
                if (order[i] == rank) {
                    return i + 1;
                }
            }
            // Rank.None appears in neither order, so it scores 0.
            return 0;
        }

        public static int GetSoloValue(this Rank rank) {
            for (int i = 0; i < soloOrder.Length; i++) {
                if (soloOrder[i] == rank) {
                    return i + 1;
                }
            }
            return 0;
        }


        public static string GetSymbol(this Rank rank) {
            switch (rank) {
                case Rank.Ace:
                    return "A";
                case Rank.Two:
                    return "2";
                case Rank.Three:
                    return "3";
                case Rank.Four:
                    return "4";
                case Rank.Five:
                    return "5";
                case Rank.Six:
                    return "6";
                case Rank.Seven:
                    return "7";
                case Rank.Eight:
                    return "8";
                case Rank.Nine:
                    return "9";
                case Rank.Ten:
                    return "10";
                case Rank.Jack:
                    return "J";
                case Rank.Queen:
                    return "Q";
                case Rank.King:
                    return "K";
                case Rank.None:
                    return "";
            }
            return "";
        }
    }

    static class SuitExtensions {
        /// <summary>
        /// Covers the four playable suits and leaves out Joker and None. The order here differs
        /// from the Suit enum's declaration order.
        /// </summary>
        public static readonly Suit[] MainSuits = {
            Suit.Hearts, Suit.Diamonds, Suit.Clubs, Suit.Spades
        };

        public static string GetSymbol(this Suit suit) {
            switch (suit) {
                case Suit.Hearts:
                    return "♥";
                case Suit.Diamonds:
                    return "♦";
                case Suit.Spades:
                    return "♠";
                case Suit.Clubs:
                    return "♣";
                case Suit.Joker:
                    // Joker and None share the same symbol, so they look alike in card text.
                    return "-";
                case Suit.None:
                    return "-";
            }
            return "";
        }

    }

    public enum Suit {
        Hearts, Diamonds, Spades, Clubs, Joker, None
    }

    /// <summary>
    /// Ace has the underlying value 0, so casting a rank to int does not give its playing value;
    /// use GetValue instead.
    /// </summary>
    public enum Rank {
        Ace, Two, Three, Four, Five, Six, Seven, Eight, Nine, Ten, Jack, Queen, King, None
    }

    /// <summary>
    /// The fields are readonly, so a card never changes after construction. Default struct equality
    /// compares both fields, which is what lets List.Remove find a matching card.
    /// </summary>
    public struct Card {
        public readonly Rank rank;
        public readonly Suit suit;
        public Card(Rank rank, Suit suit) {
            this.rank = rank;
            this.suit = suit;
        }
        

        /// <summary>
        /// Builds 52 standard cards plus the given number of jokers. The jokers value must be at
        /// most 13, because each joker borrows ranks[j].
        /// </summary>
        public static Card[] GetDeck(int jokers) {
            System.Random random = new();
            Rank[] ranks = { Rank.Ace, Rank.Two, Rank.Three, Rank.Four, Rank.Five, Rank.Six, Rank.Seven, Rank.Eight, Rank.Nine, Rank.Ten, Rank.Jack, Rank.Queen, Rank.King };
            Suit[] suits = { Suit.Clubs, Suit.Diamonds, Suit.Hearts, Suit.Spades };
            System.Collections.Generic.List<Card> cardList = new();

            foreach (Suit s in suits) {
                foreach (Rank r in ranks) {
                    cardList.Add(new Card(r, s));
                }
            }

            for(int j = 0; j < jokers; j++) {
                // Jokers take ranks in order Ace, Two, Three and so on, so each one is distinct.
                // For example, GetDeck(2) adds "A-" and "2-" for 54 cards in all.
                cardList.Add(new Card(ranks[j], Suit.Joker));
            }

            // OrderBy computes one random key per card and then sorts, which yields a random
            // permutation of the list.
            return cardList.OrderBy(c => random.NextDouble()).ToArray();
        }

        public override string ToString() =>
            $"{rank.GetSymbol()}{suit.GetSymbol()}";
    }
}
