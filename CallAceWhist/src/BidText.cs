/*
 * Refreshes a 3D text label after every game update with the bid and its point value, or with a
 * round counter, followed by the trump and partner-ace symbols when a game exists.
 */
using CallAceWhist;
using CallAceWhist.Enums.Card;
using UnityEngine;
using TMPro;

public class BidText : MonoBehaviour
{
    [SerializeField]
    private TextMeshPro text;

    private void Start()
    {
        GameController.i.OnUpdateGame += OnUpdateGame;
        
    }

    private void OnDestroy()
    {
        GameController.i.OnUpdateGame -= OnUpdateGame;
    }

    private void OnUpdateGame(Move move, int player)
    {
        State game = GameController.i.Game;

        string l1 = game != null ? $"{game.Bid.Name} ({game.GameValue} pts)" : "";
        // With no game, or a bid with an empty name, the round counter is shown; for example, with
        // RoundsPlayed at 0 and roundsToPlay at 5 it reads "Round 1/5".
        if(game == null || game.Bid.Name == "")
        {
            l1 = $"Round {GameController.i.RoundsPlayed + 1}/{GameController.i.roundsToPlay}";
        }
        string l2 = "";

        if (game != null)
        {
            l2 = "\nTrump: " + game.Trump.GetSymbol() +
                    "\nPartner: " + game.PartnerAce.GetSymbol();
        }

        text.text = l1 + l2;
    }
}
