/*
 * Moves one card object to wherever the current game state puts its card. Set fixes the card and
 * its texture. Every card subscribes to GameController updates and finds which zone holds its
 * card: a hand, the exchange, the exchanged or discarded piles, or the current trick. GoToHand or
 * GoToPile then turns that zone and the card's place in it into targetPos and targetRotation.
 * Update eases the transform toward that target, and when no game exists the card returns to where
 * it started.
 */
using System.Collections;
using System.Collections.Generic;
using CallAceWhist.Enums.Bids;
using CallAceWhist.Enums.Card;
using UnityEngine;
using System.Linq;
using CallAceWhist;
using CallAceWhist.Moves.Exchange;
using CallAceWhist.Moves.Play;

public class CardComponent : MonoBehaviour
{
    public Texture2D joker;
    public Texture2D[] clubs;
    public Texture2D[] hearts;
    public Texture2D[] diamonds;
    public Texture2D[] spades;

    [SerializeField]
    private MeshRenderer meshRenderer;

    /// <summary>
    /// Written by the layout methods and followed by Update.
    /// </summary>
    Vector3 targetPos;
    Quaternion targetRotation;

    /// <summary>
    /// Captured in Start from the deck position, and used again whenever the game is cleared
    /// between rounds.
    /// </summary>
    Vector3 originalPos;
    Quaternion originalRotation;

    Card card;

    void Awake()
    {
        GameController.i.OnUpdateGame += OnUpdateGame;
    }

    private void OnDestroy()
    {
        GameController.i.OnUpdateGame -= OnUpdateGame;
        Destroy(meshRenderer.sharedMaterial);
    }

    void OnUpdateGame(Move move, int player)
    {
        State game = GameController.i.Game;
        if (game == null)
        {
            // Game is null between rounds, so every card goes back to its starting spot on the
            // deck.
            targetPos = originalPos;
            targetRotation = originalRotation;
            return;
        }
        for (int i = 0; i < 4; i++)
        {
            if (game.Hands[i].Contains(card))
            {
                // Only player 0, the human, sees their own hand face up by default.
                bool shown = i == 0;

                // When the bid reports IsOpen() and at least one trick has been taken, every hand
                // is shown face up.
                if(game.Bid.bidValue.IsOpen() && game.TricksTaken.Sum() > 0)
                {
                    shown = true;
                }
                
                GoToHand(GameController.i.hands[i], game.Hands[i], true, shown);
                return;
            }
        }
        if(game.Exchange.Contains(card))
        {
            GoToHand(GameController.i.exchange, game.Exchange, false, false);
            return;
        }
        // This list is read in order as the exchanged cards, or the cards taken with the exchange,
        // followed by four cards for each entry of TrickHistory.
        var remaining = game.ExchangedCards.Concat(game.DiscardedCards.Reverse()).ToList();
        if(remaining.Contains(card))
        {
            IEnumerable<Card> exchanged;
            if (game.ExchangedCards.Count > 0)
            {
                // Once ExchangedCards is filled, those cards lie face down on the deck pile and
                // are taken off the front of remaining.
                exchanged = game.ExchangedCards;

                if(exchanged.Contains(card)) GoToPile(GameController.i.deck, exchanged, false);

                for (int i = 0; i < exchanged.Count(); i++)
                {
                    remaining.RemoveAt(0);
                }
            }
            else
            {
                // Otherwise the first 3 - Exchange.Count cards stand with the exchange face up;
                // for example, one card in Exchange means two are taken from remaining.
                int take = 3 - game.Exchange.Count;
                exchanged = remaining.Take(take).ToList();
                if(exchanged.Contains(card))
                {
                    IEnumerable<Card> shown = game.Exchange.Concat(exchanged);
                    GoToHand(GameController.i.exchange, shown, false, true);
                }
                for (int i = 0; i < take; i++)
                {
                    remaining.RemoveAt(0);
                }
            }

            // There is one list per player, and each TrickHistory entry names who took a trick, so
            // that player's list gains the next four cards.
            var tricks = new List<Card>[4];
            for (int i = 0; i < tricks.Length; i++)
            {
                tricks[i] = new List<Card>();
            }
            foreach(int trick in game.TrickHistory)
            {
                for(int i = 0; i < 4; i++)
                {
                    tricks[trick].Add(remaining[0]);
                    remaining.RemoveAt(0);
                }
            }

            for(int i = 0; i < 4; i++)
            {
                if(tricks[i].Contains(card))
                {
                    GoToHand(GameController.i.tricks[i], tricks[i], false, false, 4);
                }else if(game.TrickHistory.Count > 0 && i == game.TrickHistory.First() && exchanged.Contains(card))
                {
                    var combined = exchanged.Concat(tricks[i].Skip(exchanged.Count()));
                    GoToHand(GameController.i.tricks[i], combined, false, false, 4);
                }
            }
            return;
        }

        if (game.CurrentTrick.Contains(card))
        {
            // Cards in the trick being played lie face up at the trick anchor.
            GoToHand(GameController.i.trick, game.CurrentTrick, false, true);
        }
    }

    /// <summary>
    /// The card's index i in the pile (the pile's count if it is absent) decides its spot. Cards
    /// spread along the anchor's left axis, centred on the anchor, with a slight fan in height,
    /// depth and yaw. With groupSize 4 the integer division stacks each trick of four in one slot.
    /// For example, with a pile of 8 and index 5: slot 1 of 2, sideways offset 0.1 - 0.1 = 0, yaw
    /// change (1 - 1) * 3 = 0, and a rise of 0.025.
    /// </summary>
    void GoToHand(Transform anchor, IEnumerable<Card> pile, bool order, bool shown, int groupSize = 1)
    {
        if(order && shown)
        {
            Suit trumpSuit = GameController.i.Game.Trump;
            // Sorting on false before true puts jokers last and trumps just before them, then
            // orders by suit and by rank value under the current bid.
            pile =
                pile
                .OrderBy(c => c.suit == Suit.Joker)
                .ThenBy(c => c.suit == trumpSuit)
                .ThenBy(c => c.suit)
                .ThenBy(c => c.rank.GetValue(GameController.i.Game.Bid));
        }
        
        targetPos = anchor.position;
        int i = 0;
        foreach(Card c in pile)
        {
            if (c.Equals(card)) break;
            i++;
        }
        float offset = 0.1f;
        var direction = anchor.TransformDirection(Vector3.left);
        var backward = anchor.TransformDirection(Vector3.back);
        targetPos += direction * (i / groupSize) * offset;
        targetPos -= direction * (pile.Count() / groupSize) * 0.5f * offset;
        // Each later card sits 0.005 higher, so overlapping cards layer instead of intersecting.
        targetPos += Vector3.up * 0.005f * i;
        targetPos -= backward * Mathf.Abs((i / groupSize) - (pile.Count() / groupSize) / 2.0f) * 0.01f;
        float yRotation = anchor.rotation.eulerAngles.y;
        yRotation += ((i / groupSize) - (pile.Count() / groupSize) / 2.0f) * 3;
        // A pitch of 90 shows the face and -90 shows the back.
        targetRotation = Quaternion.Euler(shown ? 90 : -90, yRotation, 0);
        if (shown)
        {
            bool raise = false;
            // A face-up card that is the subject of any legal PlayCard or ExchangeAccept move is
            // lifted 0.2 back and 0.1 up to mark it as playable.
            IEnumerable<Move> moves = GameController.i.Game.GetMoves();
            if (moves.Any(m => (m is PlayCard) && (m as PlayCard).card.Equals(card)))
            {
                raise = true;
            }
            if (moves.Any(m => (m is ExchangeAccept) && (m as ExchangeAccept).card.Equals(card)))
            {
                raise = true;
            }
            if (raise)
            {
                targetPos += backward * offset * 2;
                targetPos += Vector3.up * 0.1f;
            }
        }
    }

    void GoToPile(Transform anchor, IEnumerable<Card> pile, bool shown)
    {
        targetPos = anchor.position;
        int i = 0;
        foreach (Card c in pile)
        {
            if (c.Equals(card)) break;
            i++;
        }
        // The step is 1/600 per card, the same spacing GameController.Start uses for the starting
        // deck.
        targetPos += Vector3.up * 0.0016666667f * i;
        targetRotation = Quaternion.Euler(shown ? 90 : -90, anchor.rotation.eulerAngles.y, 0);
    }

    public void Set(Card card)
    {
        Texture2D texture = joker;
        if (card.suit != Suit.Joker)
        {
            Texture2D[] textures;
            if (card.suit == Suit.Clubs)
            {
                textures = clubs;
            }
            else if (card.suit == Suit.Diamonds)
            {
                textures = diamonds;
            }
            else if (card.suit == Suit.Hearts)
            {
                textures = hearts;
            }
            else
            {
                textures = spades;
            }
            // Texture arrays are indexed by GetSoloValue() - 1, so a card whose solo value is 1
            // uses element 0.
            int index = card.rank.GetSoloValue() - 1;
            texture = textures[index];
        }

        // Copies the shared material so each card keeps its own texture instead of changing the
        // shared one; OnDestroy frees the copy.
        meshRenderer.material = Instantiate(meshRenderer.sharedMaterial);
        meshRenderer.material.mainTexture = texture;
        this.card = card;
    }

    void Start()
    {
        targetPos = transform.position;
        targetRotation = transform.rotation;
        
        originalPos = targetPos;
        originalRotation = targetRotation;
    }

    void Update()
    {
        Vector3 pos = targetPos;
        // While the card is more than 90 degrees from its target rotation, it aims 0.25 higher so
        // that flipping over clears the cards nearby.
        if (Quaternion.Angle(transform.rotation, targetRotation) > 90) pos += Vector3.up * 0.25f;
        transform.position = Vector3.Lerp(transform.position, pos, 10.0f * Time.deltaTime);
        transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, 10.0f * Time.deltaTime);
    }

    public void OnClick()
    {
        // GameController ignores the click unless it is the human's turn and the card belongs to a
        // legal move.
        GameController.i.PlayerCardMove(card);
    }
}
