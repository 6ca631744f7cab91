/*
 * Drives the match as a scene-wide singleton: it holds the game State, scores, rounds, camera
 * target and the table anchors used for card layout. When it is an AI player's turn, Update starts
 * a worker thread that runs an ISMCTS search and hands the chosen move back through waitedMove. On
 * a later frame the main thread applies that move with DoMove. DoMove raises OnUpdateGame,
 * schedules auto-performed moves, rebuilds the human's move buttons, or starts WaitNewGame, which
 * scores the round and deals the next one. Human input arrives through PlayerCardMove and
 * PlayerOtherMove.
 */
using CallAceWhist;
using CallAceWhist.Enums.Card;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Threading;
using System.Linq;
using UnityEngine;
using TMPro;
using InformationSetMonteCarloTreeSearch;
using CallAceWhist.Moves.Exchange;
using CallAceWhist.Moves.Play;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Being static, this survives scene loads, so only the very first Awake reloads the scene and
    /// later loads skip it.
    /// </summary>
    private static bool reloaded = false;

    public enum gameState
    {
        Menu, Playing
    }

    public State Game
    {
        get; private set;
    }

    public gameState CurrentState {
        get; private set;
    }
    public static GameController i;

    [Header("Camera Positions")]
    [SerializeField]
    private Transform menuPosition;
    [SerializeField]
    private Transform gamePosition;

    [Header("Game Positions")]
    public Transform deck;
    public Transform[] hands;
    public Transform[] tricks;
    public Transform trick;
    public Transform exchange;

    [Header("Prefabs")]
    [SerializeField]
    private GameObject cardPrefab;
    public GameObject moveButton;
    public GameObject moveButtonContainer;

    /// <summary>
    /// waiting is true while a move is pending from the thread or a coroutine; waitedMove carries
    /// that move to Update.
    /// </summary>
    bool waiting = false;
    Move waitedMove = null;

    [HideInInspector]
    public int[] points;

    public Transform CameraTarget
    {
        get
        {
            if (CurrentState == gameState.Menu) return menuPosition;
            return gamePosition;
        }
    }

    public int RoundsPlayed { get; private set; }
    public int roundsToPlay;
    public GameObject gameover;
    public TextMeshProUGUI gameovertext;

    /// <summary>
    /// The arguments are the move and the player who made it; null and -1 are sent when a round
    /// starts or is cleared, and Game may then be null.
    /// </summary>
    public event Action<Move, int> OnUpdateGame;

    void Awake()
    {
        if (!reloaded)
        {
            reloaded = true;
            ReloadScene();
        }
        i = this;
    }
    

    private void Start()
    {
        points = new int[4];

        Card[] deck = Card.GetDeck(3);
        for (int i = 0; i < deck.Length; i++)
        {
            GameObject card = GameObject.Instantiate(cardPrefab, transform);
            card.transform.position = this.deck.transform.position;
            // Cards are stacked 1/600 apart and flipped 180 degrees, so the deck lies face down.
            card.transform.position += Vector3.up * i * 1.0f / 600.0f;
            card.transform.localRotation *= Quaternion.Euler(180, 0, 0);
            card.GetComponent<CardComponent>().Set(deck[i]);
        }
    }

    public string GetPlayerName(int index)
    {
        // Index 0 is the human, and player p above 0 maps to spawnedAvatars[p - 1].
        if (index == 0) return "You";
        index--;
        return AvatarSpawner.i.spawnedAvatars[index].name;
    }

    public Transform GetLookTarget(int index)
    {
        if (Game == null) return null;
        List<Transform> targets = new List<Transform>();
        targets.Add(trick);
        targets.Add(hands[Game.CurrentPlayer]);
        // The candidates are the trick and the current player's hand, plus the camera on the
        // human's turn, or the current player's head when that player is someone other than the
        // asking avatar.
        if (Game.CurrentPlayer == 0) targets.Add(Camera.main.transform);
        else if (Game.CurrentPlayer != index) targets.Add(AvatarSpawner.i.spawnedAvatars[Game.CurrentPlayer - 1].Head);
        return targets[UnityEngine.Random.Range(0, targets.Count)];
    }

    private void Update()
    {
        if (Game == null) return;
        if (!waiting && Game.CurrentPlayer != 0)
        {
            // waiting is set before the thread starts, so only one search runs per turn.
            waiting = true;
            Thread thread = new Thread(new ThreadStart(Think));
            thread.Start();
        }
        else if (waiting && waitedMove != null)
        {
            waiting = false;
            // The move reaches the game only here, on the main thread.
            DoMove(waitedMove);
            waitedMove = null;
        }
    }

    IEnumerator WaitAutoMove(Move move)
    {
        yield return new WaitForSeconds(2.0f);
        waitedMove = move;
    }

    IEnumerator WaitNewGame()
    {
        yield return new WaitForSeconds(3.0f);
        for (int i = 0; i < 4; i++)
        {
            // Each player's points for the round are added to the running totals before the game
            // is cleared.
            points[i] += Game.GetPointsForPlayer(i);
        }
        State oldGame = Game;
        RoundsPlayed++;
        Game = null;
        OnUpdateGame(null, -1);
        if (RoundsPlayed >= roundsToPlay)
        {
            // The decrement keeps BidText on the last round; for example, with roundsToPlay 5 it
            // shows "Round 5/5" rather than 6/5.
            RoundsPlayed--;
            OnUpdateGame(null, -1);
            gameover.SetActive(true);
            // A tie with the top score counts as a win for the human.
            bool win = points[0] == points.Max();
            gameovertext.text = win ? "Congratulations!" : "Too bad...";
            Music.Play(win ? "win" : "lose");
        }
        else
        {
            yield return new WaitForSeconds(2.0f);
            StartGame(oldGame.Dealer);
            // Clearing waiting after the new deal lets Update start the next AI search.
            waiting = false;
        }
    }

    public void Restart()
    {
        RoundsPlayed = 0;
        points = new int[4];
        gameover.SetActive(false);
        // -1 makes StartGame pick a random previous dealer.
        StartGame(-1);
        waiting = false;
    }

    public void Quit()
    {
        Application.Quit();
    }

    public void ReloadScene()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }


    private double RandomRange(double min, double max)
    {
        System.Random random = new System.Random();
        // Returns a value scaled into the range from min up to, but not including, max.
        return random.NextDouble() * (max - min) + min;
    }

    void Think()
    {
        // Search time budget: bidding gets more, forced or decided positions almost none, scaled
        // by 0.7 to 1.5.
        double mean = Game.CurrentStage == State.Stage.Bidding ? 6 : 3;
        if (Game.IsGameDecided()) mean = 1;
        if (Game.GetMoves().Count() == 1) mean = 1;
        mean *= RandomRange(0.7, 1.5);
        // The search runs on the worker thread; its move is handed to Update through waitedMove.
        ISMCTS<Move> mcts = new ISMCTS<Move>(Game, mean, 1.4142135, mean * 0.3);
        Move move = mcts.Run();
        waitedMove = move;
    }

    

    public void StartGame(int lastDealer)
    {
        if (lastDealer < 0) lastDealer = UnityEngine.Random.Range(0, 4);
        CurrentState = gameState.Playing;
        // The deal moves one seat on, wrapping from 3 to 0.
        int dealer = (lastDealer + 1) % 4;
        Game = new State(dealer);
        PrintMoves();
        OnUpdateGame(null, -1);
    }

    private void DoMove(Move move)
    {
        Music.Play("card");
        // The mover is read before DoMove, because applying the move changes CurrentPlayer.
        int currentPlayer = Game.CurrentPlayer;
        Game.DoMove(move);
        OnUpdateGame(move, currentPlayer);
        var moves = Game.GetMoves().ToList();

        if (moves.Any(m => m.AutoPerform()))
        {
            // The first auto-performable move is applied 2 seconds later through WaitAutoMove, and
            // the method returns before the buttons are rebuilt.
            Move autoMove = moves.First(m => m.AutoPerform());
            waiting = true;
            StartCoroutine(WaitAutoMove(autoMove));
            return;
        }

        foreach (Transform child in moveButtonContainer.transform) Destroy(child.gameObject);

        if (!Game.IsGameOver)
        {
            PrintMoves();
        }
        else
        {
            waiting = true;
            StartCoroutine(WaitNewGame());
        }
    }

    void PrintMoves()
    {
        // Only non-card moves get buttons; cards are played and accepted by clicking them.
        if (!Game.IsGameOver && Game.CurrentPlayer == 0)
        {
            foreach (Move move in Game.GetMoves().ToList())
            {
                if (!(move is ExchangeAccept) && !(move is PlayCard))
                {
                    MoveButton button = GameObject.Instantiate(moveButton, moveButtonContainer.transform).GetComponent<MoveButton>();
                    button.Set(move);
                }
            }
        }
    }

    public void PlayerOtherMove(string id)
    {
        if (Game.CurrentPlayer == 0)
        {
            foreach (Move move in Game.GetMoves().ToList())
            {
                // Button moves are matched to the legal moves by their MoveID string.
                if (move.MoveID() == id) DoMove(move);
            }
        }
    }

    public void PlayerCardMove(Card card)
    {
        if (Game.CurrentPlayer == 0)
        {
            foreach (Move move in Game.GetMoves().ToList())
            {
                // A clicked card can match either an exchange acceptance or a card play.
                if (move is ExchangeAccept && (move as ExchangeAccept).card.Equals(card))
                {
                    DoMove(move);
                }
                else if (move is PlayCard && (move as PlayCard).card.Equals(card))
                {
                    DoMove(move);
                }
            }
        }
    }
}
