/*
 * Plays sound effects for notable card plays. It reads the game after the move is applied, because
 * OnUpdateGame fires after Game.DoMove, so a trick count of 1 means the card has just led and a
 * count of 4 means it completed the trick.
 */
using CallAceWhist;
using CallAceWhist.Enums.Card;
using System.Linq;
using UnityEngine;
using CallAceWhist.Moves.Play;

public class CardPlaySounds : MonoBehaviour
{
	void Start()
	{
		GameController.i.OnUpdateGame += OnUpdateGame;
	}

	private void OnDestroy()
	{
		GameController.i.OnUpdateGame -= OnUpdateGame;
	}

	void OnUpdateGame(Move move, int player)
	{
		if(move is PlayCard)
		{
			var card = (move as PlayCard).card;
			var game = GameController.i.Game;
			var trick = game.CurrentTrick;

			// Several of these checks can match one play, and each match plays its own sound.
			if(card.suit == Suit.Joker && trick.Count == 1)
			{
				Music.Play("joker");
			}
			if (card.suit == game.Trump && card.rank == Rank.Ace && trick.Count == 1)
			{
				Music.Play("secure");
			}
			if (card.suit == game.PartnerAce && card.rank == Rank.Ace)
			{
				Music.Play("partner");
			}
			// A trump played as the fourth card, after three cards with no trump, plays "steal".
			if(card.suit == game.Trump && game.CurrentTrick.Count == 4 && game.CurrentTrick.Take(3).All(c => c.suit != game.Trump))
			{
				Music.Play("steal");
			}
		}
	}
}
