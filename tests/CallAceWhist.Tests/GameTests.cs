/*
 * Plays the card game through its built scene and its rendered text screen, as a user would. Load
 * sets the round count, loads the scene, runs three frames and then empties Engine.Sounds, so each
 * test hears only the sounds it causes. Tests read the screen through Line, Buttons and Raised and
 * act through Click; Until runs frames until the game has moved on. Give, and the Tournee test's
 * writes to Passed, change the live State directly to force a deal. All tests share the
 * GameController and AvatarSpawner singletons, so the "scene" collection keeps xUnit from running
 * them in parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using CallAceWhist;
using CallAceWhist.Enums.Card;
using CallAceWhist.Moves.Play;
using UnityEngine;
using Xunit;
using static RulesTests;

/// <summary>
/// The jobs of the game, through the scene as the start builds it and the engine stand-in runs it,
/// clicked as a user clicks. The computer seats think for real seconds meanwhile.
/// </summary>
[Collection("scene")]
public class GameTests
{
    /// <summary>
    /// Read again on every use: once a hand ends the controller can hold another State or null, and
    /// PlayHand compares references to notice this.
    /// </summary>
    static State Game => GameController.i.Game;
    static string Screen => TextScreen.Render();

    static void Load(int rounds = 1)
    {
        GameScene.RoundsToPlay = rounds;
        Engine.LoadScene(GameScene.Name, GameScene.Build);
        Frames(3);
        Engine.Sounds.Clear();
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Engine.Frame();
    }

    /// <summary>
    /// The limit is wall-clock time because the computer seats think in real seconds. The condition
    /// is checked before each frame, so one that already holds returns without running a frame. The
    /// failure message carries the screen as it was when time ran out.
    /// </summary>
    static void Until(Func<bool> condition, int seconds = 120)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out at:\n" + Screen);
            Engine.Frame();
            Thread.Sleep(1);
        }
    }

    /// <summary>
    /// Fails when TextScreen finds nothing under that label. The two frames afterwards let the
    /// click take effect before the next read of the screen.
    /// </summary>
    static void Click(string line)
    {
        Assert.True(TextScreen.Click(line), line + " is not on:\n" + Screen);
        Frames(2);
    }

    /// <summary>
    /// TrimStart removes the "&gt; " that marks the seat to move (see the check on the seat lines
    /// in the Play test), so prefixes match either way. When no line matches, the result is ""
    /// rather than null, which lets the regex helpers return empty lists.
    /// </summary>
    static string Line(string start) => Screen.Split('\n').Select(l => l.TrimStart('>', ' ')).FirstOrDefault(l => l.StartsWith(start)) ?? "";

    /// <summary>
    /// For "Buttons: [1] Play  [2] Rules" this yields Play and Rules; a label runs up to the two
    /// spaces before the next "[" or to the end of the line. Callers click a button by its
    /// bracketed number, so Buttons.Count.ToString() picks the last one.
    /// </summary>
    static List<string> Buttons => Regex.Matches(Line("Buttons:"), @"\[\d+\] (.*?)(?=  \[|$)").Select(m => m.Groups[1].Value).ToList();

    /// <summary>
    /// Only cards shown in brackets on seat 0's hand line count as raised; the Play test checks
    /// that these are exactly the legal PlayCard moves.
    /// </summary>
    static List<string> Raised => Regex.Matches(Line("You - hand:"), @"\[(\w+)\]").Select(m => m.Groups[1].Value).ToList();

    /// <summary>
    /// The rank's symbol followed by the suit name's first letter, the same text as the card
    /// texture names and the screen. Every joker becomes "Joker", so names are not unique, and
    /// comparisons use sorted lists rather than sets.
    /// </summary>
    static string Name(Card card) => card.suit == Suit.Joker ? "Joker" : card.rank.GetSymbol() + card.suit.ToString()[0];

    /// <summary>
    /// The null check covers the gap between hands, when the controller has no State.
    /// </summary>
    static bool MyTurn(State.Stage stage) => Game != null && Game.CurrentStage == stage && Game.CurrentPlayer == 0 && !Game.IsGameOver;

    /// <summary>Plays, and at seat 0's first turn bids the highest bid offered, which the others can only pass.</summary>
    static void BidHighest()
    {
        Until(() => MyTurn(State.Stage.Bidding) && Buttons.Count > 0);
        // Buttons follow GetMoves order with Pass first, so the last button is the highest bid.
        Click(Buttons.Count.ToString());
        Until(() => MyTurn(State.Stage.Declaration) && Buttons.Count > 0);
    }

    /// <summary>Deals seat 0 these cards as a stacked deck would, swapped with others of its cards, at its turn.</summary>
    static void Give(params string[] cards)
    {
        var wanted = cards.Select(C).ToList();
        // Only wanted cards that seat 0 does not already hold are swapped in.
        foreach (var card in wanted.Where(c => !Game.Hands[0].Contains(c)))
        {
            // The spare is never one of the wanted cards, so a later swap cannot undo an earlier
            // one. This needs seat 0 to hold more cards than are wanted.
            var spare = Game.Hands[0].First(c => !wanted.Contains(c));
            // The card is not in seat 0's hand. When no hand holds it, it lies in the exchange.
            var holder = Game.Hands.FirstOrDefault(h => h.Contains(card));
            Game.Hands[0][Game.Hands[0].IndexOf(spare)] = card;
            if (holder != null)
            {
                holder[holder.IndexOf(card)] = spare;
                continue;
            }
            // Enumerating a Stack runs from top to bottom, so reversing and pushing again restores
            // the same order with the card replaced by the spare.
            var exchange = Game.Exchange.Select(c => c.Equals(card) ? spare : c).Reverse().ToList();
            Game.Exchange.Clear();
            exchange.ForEach(Game.Exchange.Push);
        }
    }

    [Fact]
    public void StartLaysTheDeckSeatsTheAvatarsAndShowsTheMenu()
    {
        Load();
        var names = Engine.Find<CardComponent>().Select(c => c.GetComponent<MeshRenderer>().material.mainTexture.name).OrderBy(n => n);
        Assert.Equal(Card.GetDeck(3).Select(Name).OrderBy(n => n), names);
        Assert.Contains("Deck: (55 face down)", Screen);
        // Three of the four listed names must be among the spawned avatars.
        Assert.Equal(3, AvatarSpawner.i.spawnedAvatars.Select(a => a.name).Intersect(new[] { "Anna", "Ben", "Clara", "Dirk" }).Count());
        Assert.Equal("Play Rules Music ON Sound ON Quit", string.Join(" ", Buttons));
        // The camera is moved away, and after 60 frames it must be back within 0.01 of its target.
        Camera.main.transform.position = new Vector3(5, 5, 5);
        Frames(60);
        Assert.True(TextScreen.Distance(Camera.main.transform.position, GameController.i.CameraTarget.position) < 0.01f);
    }

    [Fact]
    public void PlayDealsANewGameWithSeatZerosHandFaceUp()
    {
        Load(3);
        var menuCamera = GameController.i.CameraTarget.position;
        Click("Play");
        Frames(40);
        Assert.All(Game.Hands, h => Assert.Equal(13, h.Count));
        Assert.Equal(3, Game.Exchange.Count);
        // The seat after the dealer moves first; with dealer 3, (3 + 1) % 4 gives seat 0.
        Assert.Equal((Game.Dealer + 1) % 4, Game.CurrentPlayer);
        Assert.StartsWith("Round 1/3", Line("Round"));
        // Skip(3) drops "You", "-" and "hand:"; brackets are trimmed because raised cards carry
        // them.
        Assert.Equal(Game.Hands[0].Select(Name).OrderBy(n => n), Line("You - hand:").Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(3).Select(n => n.Trim('[', ']')).OrderBy(n => n));
        for (int i = 0; i < 4; i++)
        {
            var name = GameController.i.GetPlayerName(i);
            Assert.Contains((i == Game.CurrentPlayer ? "> " : "  ") + name + " | 0 pts\n", Screen);
            Assert.Contains(name + " - hand:", Screen);
        }
        Assert.DoesNotContain("[1] Play", Screen);
        // After 40 frames the camera must be at least ten times closer to the new target than the
        // menu position is.
        Assert.True(TextScreen.Distance(Camera.main.transform.position, GameController.i.CameraTarget.position) < TextScreen.Distance(menuCamera, GameController.i.CameraTarget.position) / 10);
    }

    [Fact]
    public void BiddingOffersAButtonPerMoveAndThreePassesAfterABidEndIt()
    {
        Load();
        Click("Play");
        Until(() => MyTurn(State.Stage.Bidding) && Buttons.Count > 0);
        Assert.Equal(Game.GetMoves().Select(m => m.HumanReadableName()), Buttons);
        Assert.Equal("Pass", Buttons[0]);
        var bid = Buttons.Last();
        Click(Buttons.Count.ToString());
        Assert.Empty(Buttons);
        // The bid label without its first four characters must appear just before "| Trump" on the
        // screen.
        Assert.Contains(bid.Substring(4) + " | Trump", Screen);
        // A computer seat's pass appears as speech in one of these two wordings.
        Until(() => Screen.Contains(" says: Pass") || Screen.Contains(" says: I'll Pass."));
        Until(() => MyTurn(State.Stage.Declaration));
        Assert.Equal(0, Game.Declarer);
        Assert.Equal(3, Game.Passed.Count(p => p));
        Assert.Contains("You | 0 pts | Declarer", Screen);
    }

    [Fact]
    public void HalvesCallsThePartnerAceAndItsHolderDeclaresTrump()
    {
        Load();
        Click("Play");
        BidHighest();
        Assert.Equal(4, Buttons.Count);
        // Suits whose ace is in another seat's hand sort first. FindIndex gives -1 for an ace in
        // the exchange and 0 for one in seat 0's hand, and both sort last.
        var suit = new[] { Suit.Hearts, Suit.Diamonds, Suit.Spades, Suit.Clubs }.OrderBy(s => Array.FindIndex(Game.Hands, h => h.Contains(new Card(Rank.Ace, s))) > 0 ? 0 : 1).First();
        int holder = Array.FindIndex(Game.Hands, h => h.Contains(new Card(Rank.Ace, suit)));
        Click($"Declare Ace of {suit} as Partner");
        Assert.Equal(suit, Game.PartnerAce);
        // A computer holder becomes the partner and declares trump itself. Otherwise seat 0
        // declares, as the rules tests show when the ace is in the exchange.
        if (holder > 0)
        {
            Assert.Contains($"{GameController.i.GetPlayerName(holder)} | 0 pts | Partner", Screen);
            Until(() => Game.Trump != Suit.None);
        }
        else
        {
            Click("1");
        }
        Frames(2);
        Assert.Contains($"13 Halves (128 pts) | Trump: {Game.Trump.GetSymbol()} | Partner: {suit.GetSymbol()}", Screen);
        // The called ace's suit is never among the trump choices.
        Assert.NotEqual(suit, Game.Trump);
    }

    [Fact]
    public void SeatZeroSetsThreeCardsAsideAndTheExchangeIsTakenByItself()
    {
        Load();
        Click("Play");
        BidHighest();
        // With the ace of spades in its own hand, seat 0 is its own partner and declares trump
        // with button 1.
        Give("AS");
        Click("Declare Ace of Spades as Partner");
        Click("1");
        // All 13 cards raised means seat 0 may set any of them aside.
        Until(() => Raised.Count == 13);
        Assert.Equal(new[] { "Don't Exchange" }, Buttons);
        var exchange = Game.Exchange.ToList();
        foreach (var card in Raised.Take(3).ToList())
        {
            Click(card);
            Until(() => !Raised.Contains(card));
            // After the first card is set aside, "Don't Exchange" is no longer offered.
            Assert.Empty(Buttons);
        }
        Assert.Equal(3, Game.ExchangedCards.Count);
        Until(() => Game.CurrentStage == State.Stage.Play);
        Assert.Equal(13, Game.Hands[0].Count);
        // The exchange is taken automatically, which brings the hand back to 13 and adds every
        // card that lay there.
        Assert.All(exchange, c => Assert.Contains(c, Game.Hands[0]));
    }

    [Fact]
    public void SeatZeroPlaysRaisedCardsAndEachTrickGoesToItsWinnersPileWithItsSounds()
    {
        Load();
        Click("Play");
        BidHighest();
        // C reads "AJ" as a joker, because J is not one of the four suit letters.
        Give("AS", "AH", "AJ");
        Click("Declare Ace of Spades as Partner");
        Click("Declare Hearts as Trump");
        Click("Don't Exchange");
        Until(() => Raised.Count == 13);
        Engine.Sounds.Clear();
        Click("Joker");
        Assert.Equal(new[] { "card", "joker" }, Engine.Sounds);
        Until(() => Line("Trick:").Contains("Joker"));
        // A joker lead takes the trick for its leader, so seat 0's pile gains the trick's four
        // cards face down.
        Until(() => Game.TricksTaken[0] == 1 && Line("You - tricks:").Contains("(4 face down)"));
        Until(() => MyTurn(State.Stage.Play) && Raised.Count == 12);
        Assert.Equal(Game.GetMoves().OfType<PlayCard>().Select(m => Name(m.card)).OrderBy(n => n), Raised.OrderBy(n => n));
        Engine.Sounds.Clear();
        // Playing the ace of hearts, which is trump here, records the "secure" sound.
        Click("AH");
        Assert.Contains("secure", Engine.Sounds);
        Until(() => MyTurn(State.Stage.Play) && Raised.Count == 11);
        Engine.Sounds.Clear();
        // The called partner ace records the "partner" sound.
        Click("AS");
        Assert.Contains("partner", Engine.Sounds);
    }

    [Fact]
    public void TourneesTurnedUpCardLeavesTheExchangeForTheFirstTrickWinnersPile()
    {
        Load();
        Click("Play");
        Until(() => MyTurn(State.Stage.Bidding) && Buttons.Count > 0);
        // The other seats count as passed, so seat 0's bid ends the bidding at once.
        for (int i = 1; i < 4; i++) Game.Passed[i] = true;
        Click(Buttons.Last(b => b.Contains("Tournee")));
        var turnedUp = Name(Game.DiscardedCards.Peek());
        // The turned-up card is the top of DiscardedCards and is shown face up beside the two
        // face-down exchange cards.
        Until(() => Line("Exchange:") == $"Exchange: {turnedUp} (2 face down)");
        Click("Accept as Trump");
        Click("1");
        Until(() => Raised.Count == 13);
        Click(Raised[0]);
        Until(() => Game.TrickHistory.Count > 0);
        string pile = GameController.i.GetPlayerName(Game.TrickHistory[0]) + " - tricks:";
        // The first trick's winner receives the four trick cards plus the turned-up card, five
        // face down in all.
        Until(() => Line("Exchange:") == "Exchange: (2 face down)" && Line(pile).EndsWith("(5 face down)"), 20);
    }

    /// <summary>Seat 0 bids highest, then takes the first button or plays the first raised card until the hand ends.</summary>
    static void PlayHand()
    {
        BidHighest();
        var game = Game;
        // The loop ends when the controller holds a different State, that is when the hand is
        // over.
        while (Game == game)
        {
            Until(() => Game != game || (Game.CurrentPlayer == 0 && (Buttons.Count > 0 || Raised.Count > 0)));
            // Button 1 is taken whenever buttons are shown; otherwise the first raised card is
            // played.
            if (Game == game) Click(Buttons.Count > 0 ? "1" : Raised[0]);
        }
    }

    [Fact]
    public void EachHandScoresItsPointsAndAfterTheLastRoundTheGameIsOverUntilRestart()
    {
        Load(2);
        Click("Play");
        var first = Game;
        PlayHand();
        // The points are read from the finished first State before the next hand replaces it.
        var points = Enumerable.Range(0, 4).Select(first.GetPointsForPlayer).ToArray();
        Until(() => Game != null);
        Assert.Equal(points, GameController.i.points);
        // The dealer moves one seat on for the second hand.
        Assert.Equal((first.Dealer + 1) % 4, Game.Dealer);
        Assert.Contains("Round 2/2", Screen);
        Assert.Contains($"You | {points[0]} pts", Screen);
        var second = Game;
        PlayHand();
        Until(() => Line("Buttons:") == "Buttons: [1] Restart  [2] Quit");
        var total = Enumerable.Range(0, 4).Select(p => points[p] + second.GetPointsForPlayer(p)).ToArray();
        Assert.Equal(total, GameController.i.points);
        // A tie for the most points still counts as a win for seat 0.
        bool won = total[0] == total.Max();
        Assert.Contains(won ? "Congratulations!" : "Too bad...", Screen);
        Assert.Contains(won ? "win" : "lose", Engine.Sounds);
        Assert.Contains("Round 2/2", Screen);
        Click("Quit");
        // After Quit the engine's frame call returns false.
        Assert.False(Engine.Frame());
        Click("Restart");
        Assert.Contains("Round 1/2", Screen);
        // Restart sets every seat's points back to zero and the round count back to 1.
        Assert.Equal(new int[4], GameController.i.points);
        Assert.DoesNotContain("Restart", Screen);
    }

    [Fact]
    public void TheMenusQuitEndsTheFrames()
    {
        Load();
        Click("Quit");
        Assert.False(Engine.Frame());
    }

    [Fact]
    public void MusicAndSoundToggleWithTheirLabelsAndButtonsClick()
    {
        Load();
        Click("Music ON");
        Assert.Contains("[3] Music OFF", Screen);
        Assert.Equal(new[] { "click" }, Engine.Sounds);
        Click("Music OFF");
        // Turning music back on records "music" and then the click.
        Assert.Equal(new[] { "click", "music", "click" }, Engine.Sounds);
        Click("Sound ON");
        // With sound off, the click records nothing, so the count stays at 3.
        Assert.Equal(3, Engine.Sounds.Count);
        Click("Sound OFF");
        Assert.Equal("click", Engine.Sounds[3]);
        Assert.Contains("[4] Sound ON", Screen);
    }

    [Fact]
    public void TheRulesPanelShowsTheRulesText()
    {
        Load();
        Click("Rules");
        Assert.Contains("BIDDING\n", Screen);
        Assert.Contains("Close", Buttons);
        Click("Close");
        Assert.DoesNotContain("BIDDING", Screen);
    }

    [Fact]
    public void HeadsTurnAndAComputerSeatsCommentShowsNearItsAvatarForThreeSeconds()
    {
        Load();
        var heads = AvatarSpawner.i.spawnedAvatars.Select(a => a.Head.rotation).ToList();
        int speaker = -1;
        // The handler keeps the seat of the latest move, so the wait below ends once a computer
        // seat has moved.
        GameController.i.OnUpdateGame += (move, player) => speaker = player;
        Click("Play");
        Until(() => speaker > 0 || MyTurn(State.Stage.Bidding) && Buttons.Count > 0);
        // When seat 0 bids first, it passes so that a computer seat moves next.
        if (speaker <= 0) Click("Pass");
        Until(() => speaker > 0);
        Until(() => Screen.Contains(GameController.i.GetPlayerName(speaker) + " says: "), 1);
        float shown = Time.time;
        Until(() => !Screen.Contains(" says: "));
        // Measured in engine time, the speech lasts about three seconds.
        Assert.InRange(Time.time - shown, 2.9f, 3.2f);
        Frames(150);
        // Each avatar's start rotation is looked up by its index in its avatars list, and every
        // head must have turned by more than one degree.
        Assert.All(AvatarSpawner.i.spawnedAvatars, a => Assert.True(Quaternion.Angle(heads[a.avatars.IndexOf(a)], a.Head.rotation) > 1));
    }
}
