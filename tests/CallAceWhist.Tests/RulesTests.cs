/*
 * Checks the rules on State objects built directly, with no scene. Cards are written as text such
 * as "10H" and turned into Card values by C; Do finds a move by its ID and applies it. Playing,
 * Bidden and Scored each set up a State at a given stage: in play with given hands, just after
 * bidding, or with tricks already counted. Expected values come from tracing each hand seat by
 * seat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CallAceWhist;
using CallAceWhist.Enums.Bids;
using CallAceWhist.Enums.Card;
using CallAceWhist.Moves.Bidding;
using CallAceWhist.Moves.Play;
using InformationSetMonteCarloTreeSearch;
using Xunit;

public class RulesTests
{
    /// <summary>
    /// A rank's position in this array is cast to Rank, so the order of the entries decides each
    /// rank's value.
    /// </summary>
    static readonly string[] Ranks = { "A", "2", "3", "4", "5", "6", "7", "8", "9", "10", "J", "Q", "K" };

    /// <summary>"10H" is the Ten of Hearts; "2J" the joker of rank Two.</summary>
    internal static Card C(string s) =>
        new Card((Rank)Array.IndexOf(Ranks, s[..^1]), s[^1] switch { 'H' => Suit.Hearts, 'D' => Suit.Diamonds, 'S' => Suit.Spades, 'C' => Suit.Clubs, _ => Suit.Joker });

    /// <summary>
    /// Single throws unless exactly one offered move has this ID, so a typo or a move that is not
    /// legal fails the test.
    /// </summary>
    static void Do(State game, string moveId) => game.DoMove(game.GetMoves().Single(m => m.MoveID() == moveId));

    static void Play(State game, string card) => Do(game, $"play_{C(card).suit}_{C(card).rank}");

    static List<Card> Offered(State game) => game.GetMoves().OfType<PlayCard>().Select(m => m.card).ToList();

    /// <summary>Seat 0 declares bid and the others have passed; each hand is given as text.</summary>
    static State Playing(BidValue bid, Suit trump, Suit partnerAce, params string[] hands)
    {
        // Only the hands are replaced, with four space-separated card lists; the dealt exchange
        // stays as it was.
        var game = new State(3) { Bid = new Bid(bid, Attachment.None), Declarer = 0, Trump = trump, PartnerAce = partnerAce, CurrentStage = State.Stage.Play, CurrentPlayer = 0 };
        for (int i = 0; i < 4; i++)
        {
            game.Hands[i].Clear();
            game.Hands[i].AddRange(hands[i].Split(' ').Select(C));
        }
        return game;
    }

    /// <summary>Seat 0 bids, the others pass.</summary>
    static State Bidden(string bid)
    {
        var game = new State(3);
        Do(game, bid);
        // Three passes after seat 0's bid end the bidding, with seat 0 as declarer.
        for (int i = 0; i < 3; i++) Do(game, "bid_pass");
        return game;
    }

    [Fact]
    public void BiddingOffersOnlyHigherBidsAndEndsAfterThreePasses()
    {
        var game = new State(0);
        Assert.Equal(1, game.CurrentPlayer);
        Assert.Equal(33, game.GetMoves().Count()); // Pass and 32 bids
        Do(game, "bid_pass");
        Do(game, "bid_Nine_None");
        var offered = game.GetMoves().OfType<MakeBid>().Select(m => m.bid).ToList();
        // After Nine with no attachment, the lowest bid offered is Solo.
        Assert.Equal(new Bid(BidValue.Solo, Attachment.None), offered[0]);
        Assert.DoesNotContain(new Bid(BidValue.Nine, Attachment.None), offered);
        Assert.Contains(new Bid(BidValue.Thirteen, Attachment.Halves), offered);
        Do(game, "bid_Nine_Halves");
        Do(game, "bid_pass");
        Assert.Equal(2, game.CurrentPlayer); // seat 1 passed before and is skipped
        Assert.Equal(State.Stage.Bidding, game.CurrentStage);
        Do(game, "bid_pass");
        Assert.Equal(State.Stage.Declaration, game.CurrentStage);
        // Seat 1 passed, seat 2 bid Nine, seat 3 raised to Nine Halves, and seats 0 and 2 passed.
        // That makes three passes, so seat 3 declares and moves first.
        Assert.Equal(3, game.Declarer);
        Assert.Equal(3, game.CurrentPlayer);
    }

    [Fact]
    public void FourPassesEndTheHandWithNoPoints()
    {
        var game = new State(1);
        for (int i = 0; i < 4; i++) Do(game, "bid_pass");
        Assert.True(game.IsGameOver);
        Assert.All(Enumerable.Range(0, 4), p => Assert.Equal(0, game.GetPointsForPlayer(p)));
    }

    [Fact]
    public void PlainBidHasClubsTrumpThenPartnerAceThenExchange()
    {
        var game = Bidden("bid_Seven_None");
        // A plain bid fixes Clubs as trump at once, so Clubs is missing from the partner aces
        // offered.
        Assert.Equal(Suit.Clubs, game.Trump);
        Assert.Equal(new[] { "declare_ace_Hearts", "declare_ace_Diamonds", "declare_ace_Spades" }, game.GetMoves().Select(m => m.MoveID()));
        Do(game, "declare_ace_Hearts");
        // The partner stays unknown (-1) until the called ace is played.
        Assert.Equal(-1, game.Partner);
        Assert.Equal(14, game.GetMoves().Count()); // 13 cards to set aside or no exchange
        var exchange = game.Exchange.ToList();
        // Once three cards are set aside, the only move left is to take the exchange, and it is
        // performed automatically.
        foreach (var card in game.Hands[0].Take(3).ToList()) Do(game, $"exchange_{card.suit}_{card.rank}");
        Assert.Equal("exchange_take", game.GetMoves().Single().MoveID());
        Assert.True(game.GetMoves().Single().AutoPerform());
        Do(game, "exchange_take");
        Assert.Equal(13, game.Hands[0].Count);
        Assert.All(exchange, c => Assert.Contains(c, game.Hands[0]));
        Assert.Equal(State.Stage.Play, game.CurrentStage);
        Assert.Equal(0, game.CurrentPlayer);
    }

    [Fact]
    public void TourneeTurnsUpExchangeCardsUntilOneIsAcceptedAndCountsMoreTheFewerAreLeft()
    {
        var accepted = Bidden("bid_Seven_Tournee");
        Assert.Single(accepted.DiscardedCards);
        Assert.Equal(new[] { "declare_accept", "declare_reject" }, accepted.GetMoves().Select(m => m.MoveID()));
        Do(accepted, "declare_accept");
        Assert.Equal(accepted.DiscardedCards.Peek().suit, accepted.Trump);
        // Accepting the first turned-up card gives a value of 2. Rejecting twice empties the
        // exchange and forces the last card's suit as trump, which gives 8.
        Assert.Equal(2, accepted.GameValue);

        var rejected = Bidden("bid_Seven_Tournee");
        Do(rejected, "declare_reject");
        Assert.Equal(Suit.None, rejected.Trump);
        Do(rejected, "declare_reject");
        Assert.Empty(rejected.Exchange);
        Assert.Equal(rejected.DiscardedCards.Peek().suit, rejected.Trump);
        Assert.Equal(8, rejected.GameValue);
        var ace = rejected.GetMoves().First();
        Assert.StartsWith("declare_ace_", ace.MoveID());
        rejected.DoMove(ace);
        Assert.Equal(State.Stage.Play, rejected.CurrentStage);
    }

    [Fact]
    public void HalvesCallsThePartnerAceFirstAndItsHolderDeclaresAndExchanges()
    {
        var game = Bidden("bid_Seven_Halves");
        // No trump is fixed yet, so all four partner aces are offered.
        Assert.Equal(4, game.GetMoves().Count());
        var aceOfSpades = C("AS");
        int holder = Array.FindIndex(game.Hands, h => h.Contains(aceOfSpades));
        Do(game, "declare_ace_Spades");
        // When no hand holds the ace of spades it lies in the exchange, and the declarer is its
        // own partner.
        int partner = holder < 0 ? 0 : holder;
        Assert.Equal(partner, game.Partner);
        Assert.Equal(partner, game.CurrentPlayer);
        Assert.Equal(new[] { "declare_trump_Clubs", "declare_trump_Hearts", "declare_trump_Diamonds" }, game.GetMoves().Select(m => m.MoveID()));
        Do(game, "declare_trump_Hearts");
        Assert.Contains(game.GetMoves(), m => m.MoveID() == "exchange_pass");
        Do(game, "exchange_pass");
        Assert.Equal(State.Stage.Play, game.CurrentStage);
        Assert.Equal(0, game.CurrentPlayer);
    }

    [Fact]
    public void PlayersFollowSuitAndThePartnerAceMustBePlayedWhenItsSuitIsLed()
    {
        var game = Playing(BidValue.Seven, Suit.Clubs, Suit.Hearts, "5H 2S", "AH 3H 2D", "4H KS 3J", "2C 3C");
        Assert.Equal(2, Offered(game).Count);
        Play(game, "5H");
        // Seat 1 must play the called ace of hearts rather than 3H when hearts are led.
        Assert.Equal(new[] { C("AH") }, Offered(game));
        Play(game, "AH");
        Assert.Equal(1, game.Partner);
        // Seat 2 has to follow with its heart, so neither KS nor the joker is offered.
        Assert.Equal(new[] { C("4H") }, Offered(game));
        Play(game, "4H");
        // Seat 3 holds no hearts, so all its cards are offered.
        Assert.Equal(new[] { C("2C"), C("3C") }, Offered(game));
    }

    /// <summary>Plays one trick from the leader on, one card a seat in turn, and returns who took it.</summary>
    static int Trick(BidValue bid, Suit trump, int leader, params string[] cards)
    {
        // Rotates the cards so the leader holds cards[0]. With leader 2, seats 2, 3, 0 and 1 hold
        // cards 0 to 3.
        var hands = Enumerable.Range(0, 4).Select(seat => cards[(seat - leader + 4) % 4]).ToArray();
        var game = Playing(bid, trump, Suit.None, hands);
        game.CurrentPlayer = leader;
        foreach (var card in cards) Play(game, card);
        Do(game, "take_trick");
        // After take_trick, the winner is the seat to move and the only entry in TrickHistory.
        Assert.Equal(game.CurrentPlayer, game.TrickHistory.Single());
        Assert.Equal(4, game.DiscardedCards.Count);
        return Array.IndexOf(game.TricksTaken, 1);
    }

    [Fact]
    public void TheTrickGoesToTheHighestTrumpElseTheHighestOfTheLedSuitAndAJokerLeadToTheLeader()
    {
        // Leader 2 plays 5H and seat 3 trumps with 2C; in the second trick, seat 2's AH beats the
        // other hearts.
        Assert.Equal(3, Trick(BidValue.Seven, Suit.Clubs, 2, "5H", "2C", "AH", "KH"));
        Assert.Equal(2, Trick(BidValue.Seven, Suit.Clubs, 0, "5H", "KS", "AH", "2H"));
        Assert.Equal(2, Trick(BidValue.Solo, Suit.None, 1, "5H", "9H", "AH", "2H"));
        // Seat 3 leads the joker and wins even though seat 0 plays the trump ace.
        Assert.Equal(3, Trick(BidValue.Seven, Suit.Clubs, 3, "2J", "AC", "AH", "KC"));
    }

    static State Scored(BidValue bid, int partner, params int[] tricks)
    {
        var game = new State(3) { Bid = new Bid(bid, Attachment.None), Declarer = 0, Partner = partner };
        // No cards are dealt into play; only the trick counts are set.
        tricks.CopyTo(game.TricksTaken, 0);
        return game;
    }

    [Fact]
    public void PointsGoToTheWinningSideAndTheLosersPayInEqualParts()
    {
        var won = Scored(BidValue.Seven, 2, 4, 1, 3, 5);
        Assert.True(won.DidDeclarerWin);
        // Seats 0 and 2 together take 4 + 3 = 7 tricks, enough for Seven, so each gains 1 and each
        // opponent loses 1.
        Assert.Equal(new[] { 1, -1, 1, -1 }, Enumerable.Range(0, 4).Select(won.GetPointsForPlayer));
        var lost = Scored(BidValue.Eight, 2, 4, 2, 3, 4);
        Assert.False(lost.DidDeclarerWin);
        // A side total of 7 falls short of Eight, which is worth 2 points for each seat.
        Assert.Equal(new[] { -2, 2, -2, 2 }, Enumerable.Range(0, 4).Select(lost.GetPointsForPlayer));
        var alone = Scored(BidValue.Seven, 0, 7, 2, 2, 2);
        Assert.Equal(3, alone.GameValue);
        // Playing alone, the declarer wins 3 and each of the three others pays 1.
        Assert.Equal(new[] { 3, -1, -1, -1 }, Enumerable.Range(0, 4).Select(alone.GetPointsForPlayer));
        var solo = Scored(BidValue.Solo, -1, 2, 4, 4, 3);
        Assert.Equal(8, solo.GameValue);
        // Each opponent gains 8, and the declarer pays 3 × 8 = 24.
        Assert.Equal(new[] { -24, 8, 8, 8 }, Enumerable.Range(0, 4).Select(solo.GetPointsForPlayer));
        Assert.Equal(32, new Bid(BidValue.Eleven, Attachment.GoodOnes).Value);
    }

    [Fact]
    public void TheHandIsDecidedOnceMoreTricksCannotChangeTheOutcome()
    {
        Assert.False(Scored(BidValue.Seven, -1, 9, 0, 0, 0).IsGameDecided());
        // Seats 0 and 2 have already reached 7 tricks.
        Assert.True(Scored(BidValue.Seven, 2, 4, 0, 3, 0).IsGameDecided());
        // The side has 6 tricks and 4 remain, so either side can still win.
        Assert.False(Scored(BidValue.Seven, 2, 3, 3, 3, 0).IsGameDecided());
        // The opponents hold 7 of the 13 tricks, so the declarer's side can reach at most 6.
        Assert.True(Scored(BidValue.Seven, 2, 0, 4, 0, 3).IsGameDecided());
        Assert.True(Scored(BidValue.Solo, -1, 2, 0, 0, 0).IsGameDecided());
        Assert.False(Scored(BidValue.Solo, -1, 0, 5, 5, 0).IsGameDecided());
        Assert.True(Scored(BidValue.Solo, -1, 1, 4, 4, 4).IsGameDecided());
    }

    [Fact]
    public void DeterminizationKeepsThePerspectiveHandAndKnownVoids()
    {
        var game = Playing(BidValue.Seven, Suit.Clubs, Suit.Spades, "5H 9D KD", "2S 3D 4C", "6H 7H QD", "8H 2D JC");
        Play(game, "5H");
        // Seat 1 plays a spade to a heart lead, so any sample must give it no hearts.
        Play(game, "2S"); // seat 1 shows it holds no hearts
        // Determinization is random, so 30 samples are checked.
        for (int i = 0; i < 30; i++)
        {
            IState<Move> copy = ((IState<Move>)game).Clone();
            copy.DeterminizeFromPlayersPerspective(0, false);
            var hands = ((State)copy).Hands;
            Assert.Equal(new[] { C("9D"), C("KD") }, hands[0]);
            Assert.DoesNotContain(hands[1], c => c.suit == Suit.Hearts);
            Assert.Equal(game.Hands.Select(h => h.Count), hands.Select(h => h.Count));
            // The sample may shuffle the hidden cards among the other hands and the exchange, but
            // the cards and the hand sizes must stay the same.
            Assert.Equal(game.Hands.SelectMany(h => h).Concat(game.Exchange).OrderBy(c => c.ToString()), hands.SelectMany(h => h).Concat(((State)copy).Exchange).OrderBy(c => c.ToString()));
        }
    }
}
