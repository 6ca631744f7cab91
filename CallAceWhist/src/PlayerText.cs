/*
 * Shows one seat's name, points and role (Declarer or Partner) on a label, tinted with turnColor
 * while it is that seat's turn. It subscribes to GameController's OnUpdateGame in Start,
 * unsubscribes in OnDestroy, and rebuilds the text on every update.
 */
using CallAceWhist;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerText : MonoBehaviour {
	[SerializeField]
	private int player;
	[SerializeField]
	private TextMeshPro text;
	[SerializeField]
	private Color turnColor;
	[SerializeField]
	private Color normalColor;

	private void Start() {
		GameController.i.OnUpdateGame += OnUpdateGame;
	}

	private void OnDestroy() {
		GameController.i.OnUpdateGame -= OnUpdateGame;
	}

	private void OnUpdateGame(Move move, int index) {
		var state = GameController.i.Game;
		string playerTypeString = "";
		if (state != null) {
			// Declarer is checked first, so a declarer who is their own partner shows as Declarer.
			// With no game, only name and points appear.
			if (state.Declarer == player) {
				playerTypeString = "\nDeclarer";
			} else if (state.Partner == player) {
				playerTypeString = "\nPartner";
			}
		}

		text.text = $"{GameController.i.GetPlayerName(player)}\n{GameController.i.points[player]} pts{playerTypeString}";
		text.color = state != null && state.CurrentPlayer == player ? turnColor : normalColor;
	}
}
