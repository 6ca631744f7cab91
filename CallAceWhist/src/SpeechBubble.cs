/*
 * Shows a random AI comment in a bobbing bubble over the avatar of the seat that just moved. Every
 * game update with a move from a seat other than 0 stops the running coroutine and starts Bubble
 * afresh. Bubble parks the bubble off-screen, picks one of the move's comments, and moves the
 * bubble to the avatar's head for three seconds before parking it again. An empty comment, or a
 * move with none, leaves it parked.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CallAceWhist;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

public class SpeechBubble : MonoBehaviour {
	private TextMeshProUGUI text;
	private Vector3 targetPos;

	public GameObject scrollview;

	private void Awake() {
		text = GetComponentInChildren<TextMeshProUGUI>();
		Hide();
	}

	private void Start() {
		GameController.i.OnUpdateGame += OnUpdateGame;
	}

	private void Hide() {
		// Hiding moves the target far beyond the screen's corner instead of disabling the object,
		// so Update keeps running.
		targetPos = new Vector3(Screen.width + 1000, Screen.height + 1000);
		scrollview.SetActive(true);
	}

	private void Update() {
		var pos = (Vector2)targetPos;
		pos += Vector2.down * 50;
		pos += Vector2.up * Mathf.Cos(Mathf.Sin(Time.time * .5f + .2f)) * 50;
		pos += Vector2.right * Mathf.Sin(Time.time * 1.2f + .5f) * 8;
		transform.position = pos;
	}

	private void OnDestroy() {
		GameController.i.OnUpdateGame -= OnUpdateGame;
	}

	private void OnUpdateGame(Move move, int player) {
		if (move == null || AvatarSpawner.i.spawnedAvatars.Count < 1) return;
		if (player != 0) {
			StopAllCoroutines();
			StartCoroutine(Bubble(move, player));
		}
	}

	private IEnumerator Bubble(Move move, int player) {
		Hide();
		var comments = move.AIComments().ToArray();
		if (comments.Length < 1) yield break;
		var comment = comments[Random.Range(0, comments.Length)];
		if (comment == "") yield break;
		// The avatar list has no entry for seat 0, so seat n uses index n - 1.
		var avatar = AvatarSpawner.i.spawnedAvatars[player - 1];
		Vector2 playerPos = Camera.main.WorldToScreenPoint(avatar.Head.position);
		Music.Play("dialogue");
		targetPos = playerPos;
		scrollview.SetActive(false);
		text.text = comment;
		yield return new WaitForSeconds(3);
		Hide();
	}
}
