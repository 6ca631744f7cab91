// The game's scene, built as the engine would load it: the objects that the scripts' fields expect,
// wired as the scene sets them. Models, textures and clips are blank placeholders named after what
// they stand for.
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the Game scene in code: it creates every object the scripts look for, fills their fields
/// and finally starts the music. Private serialized fields are filled through Set by reflection, so
/// a name that matches no instance field makes GetField return null and the build throw. Spot and
/// Child make bare transforms, Seat turns a point to one of the table's four sides, and Button
/// gives an object a click listener, a click sound and a label. The card, avatar and move button
/// templates pass through Engine.Prefab, which takes them out of the scene, so Engine.Find and the
/// text screen never see them.
/// </summary>
public static class GameScene
{
    public const string Name = "Game";
    public static int RoundsToPlay = 5;

    static readonly string[] Players = { "Anna", "Ben", "Clara", "Dirk" };
    static readonly string[] Clips = { "card", "click", "dialogue", "joker", "secure", "partner", "steal", "win", "lose" };
    static readonly string[] Ranks = { "A", "2", "3", "4", "5", "6", "7", "8", "9", "10", "J", "Q", "K" };

    public static void Build()
    {
        // Engine.Load runs Build with its loading flag set, so no component made here gets Awake
        // until the whole scene exists.
        var controller = new GameObject("GameController").AddComponent<GameController>();
        var table = Spot("Trick", new Vector3(0, 0, 0), 0);
        Set(controller, "trick", table);
        Set(controller, "deck", Spot("Deck", new Vector3(0, 0, 1.2f), 0));
        Set(controller, "exchange", Spot("Exchange", new Vector3(0, 0, -1.2f), 0));
        // Seat turns its point a quarter turn per seat about the vertical, so hands 0 to 3 land at
        // (0, 0, -3), (-3, 0, 0), (0, 0, 3) and (3, 0, 0).
        Set(controller, "hands", Enumerable.Range(0, 4).Select(i => Spot("Hand " + i, Seat(i, 0, -3), 90 * i)).ToArray());
        Set(controller, "tricks", Enumerable.Range(0, 4).Select(i => Spot("Tricks " + i, Seat(i, 1.8f, -1.8f), 90 * i)).ToArray());
        var menuPosition = Spot("Menu Position", new Vector3(0, 4, -9), 0);
        var gamePosition = Spot("Game Position", new Vector3(0, 6, -6), 0);
        menuPosition.LookAt(table);
        gamePosition.LookAt(table);
        Set(controller, "menuPosition", menuPosition);
        Set(controller, "gamePosition", gamePosition);
        Set(controller, "roundsToPlay", RoundsToPlay);
        Set(controller, "cardPrefab", CardPrefab());

        var camera = Spot("Main Camera", menuPosition.position, 0);
        camera.rotation = menuPosition.rotation;
        camera.gameObject.AddComponent<Camera>();
        camera.gameObject.AddComponent<CameraBehaviour>();

        var spawner = new GameObject("AvatarSpawner").AddComponent<AvatarSpawner>();
        spawner.prefabs = Players.Select(AvatarPrefab).ToArray();
        // Chairs exist only for seats 1 to 3; seat 0 is the side the camera looks from.
        spawner.chairs = Enumerable.Range(1, 3).Select(i => Spot("Chair " + i, Seat(i, 0, -4.2f), 90 * i)).ToArray();

        var bidText = new GameObject("BidText").AddComponent<BidText>();
        Set(bidText, "text", bidText.gameObject.AddComponent<TextMeshPro>());
        for (int i = 0; i < 4; i++)
        {
            var playerText = new GameObject("PlayerText " + i).AddComponent<PlayerText>();
            Set(playerText, "player", i);
            Set(playerText, "text", playerText.gameObject.AddComponent<TextMeshPro>());
            // TextScreen puts "> " before a text whose green is below 1, which holds for this 0.8
            // and not for normalColor's 1.
            Set(playerText, "turnColor", new Color(1, 0.8f, 0));
            Set(playerText, "normalColor", new Color(1, 1, 1));
        }

        var canvas = new GameObject("Canvas").transform;
        var bubble = Child("SpeechBubble", canvas);
        Child("Text", bubble).gameObject.AddComponent<TextMeshProUGUI>();
        bubble.gameObject.AddComponent<SpeechBubble>().scrollview = Child("Scroll View", bubble).gameObject;

        var buttons = Child("Move Buttons", canvas);
        controller.moveButtonContainer = buttons.gameObject;
        var moveButton = Child("Move Button", null);
        var move = moveButton.gameObject.AddComponent<MoveButton>();
        // The listener is persistent, so Engine.Clone rebinds it and each copy's button calls its
        // own MoveButton; because the template becomes a prefab, its empty label is never listed.
        Button(moveButton, "", move.Click);
        controller.moveButton = Engine.Prefab(moveButton.gameObject);

        var music = new GameObject("Music").AddComponent<Music>();
        var source = music.gameObject.AddComponent<AudioSource>();
        source.clip = new AudioClip("music");
        music.clips = Clips.Select(c => new AudioClip(c)).ToArray();
        music.gameObject.AddComponent<CardPlaySounds>();

        var menu = Child("Menu", canvas);
        new GameObject("MainMenuToggler").AddComponent<MainMenuToggler>().target = menu.gameObject;
        var rules = Child("Rules", canvas);
        Button(Child("Play", menu), "Play", controller.Restart);
        Button(Child("Rules", menu), "Rules", () => rules.gameObject.SetActive(true));
        music.musicText = Button(Child("Music", menu), "Music ON", music.ToggleMusic);
        music.soundText = Button(Child("Sound", menu), "Sound ON", music.ToggleSound);
        Button(Child("Quit", menu), "Quit", controller.Quit);

        var rulesText = Child("Rules Text", rules).gameObject;
        rulesText.AddComponent<TextMeshProUGUI>();
        // GetManifestResourceStream gives null when no resource has exactly this name, and
        // StreamReader then throws ArgumentNullException.
        using (var stream = typeof(GameController).Assembly.GetManifestResourceStream("Rules.txt"))
        {
            rulesText.AddComponent<RulesReader>().text = new TextAsset(new StreamReader(stream).ReadToEnd());
        }
        Button(Child("Close", rules), "Close", () => rules.gameObject.SetActive(false));
        // Rules and Game Over are hidden only after their buttons exist; inactive objects drop out
        // of Engine.Objects, so their texts and buttons stay off the text screen until they are
        // shown.
        rules.gameObject.SetActive(false);

        var gameover = Child("Game Over", canvas);
        controller.gameover = gameover.gameObject;
        controller.gameovertext = Child("Game Over Text", gameover).gameObject.AddComponent<TextMeshProUGUI>();
        Button(Child("Restart", gameover), "Restart", controller.Restart);
        Button(Child("Quit", gameover), "Quit", controller.Quit);
        gameover.gameObject.SetActive(false);

        source.Play();
    }

    static GameObject CardPrefab()
    {
        var card = Spot("Card", new Vector3(0, 0, 0), 0);
        // A quarter turn about x lays the card flat and turns its back, (0, 0, -1), to (0, 1, 0),
        // so TextScreen.FaceUp counts the template as face up.
        card.rotation = Quaternion.Euler(90, 0, 0);
        var renderer = card.gameObject.AddComponent<MeshRenderer>();
        renderer.material = new Material();
        var component = card.gameObject.AddComponent<CardComponent>();
        Set(component, "meshRenderer", renderer);
        component.joker = new Texture2D("Joker");
        // Texture names are rank then suit, such as "AC" or "10H"; TextScreen shows cards by these
        // names, and a typed line must match one to click a card.
        component.clubs = Textures("C");
        component.diamonds = Textures("D");
        component.hearts = Textures("H");
        component.spades = Textures("S");
        card.gameObject.AddComponent<Button>().onClick.AddPersistentListener(component.OnClick);
        return Engine.Prefab(card.gameObject);
    }

    /// <summary>Ace to King, as CardComponent.Set indexes them.</summary>
    static Texture2D[] Textures(string suit) => Ranks.Select(r => new Texture2D(r + suit)).ToArray();

    static GameObject AvatarPrefab(string player)
    {
        var model = Spot(player, new Vector3(0, 0, 0), 0);
        Child("Head", model).position = new Vector3(0, 1.6f, 0);
        foreach (var side in new[] { "L", "R" })
        {
            float x = side == "L" ? -0.15f : 0.15f;
            Child("UpperLeg." + side, model).position = new Vector3(x, 0.9f, 0);
            Child("Foot." + side, model).position = new Vector3(x, 0.05f, 0);
        }
        return Engine.Prefab(model.gameObject);
    }

    /// <summary>A button that calls click and plays its sound, with label as its text.</summary>
    static TextMeshProUGUI Button(Transform parent, string label, UnityAction click)
    {
        // The label sits on a child named Label, which is where TextScreen's Label looks for a
        // button's text.
        parent.gameObject.AddComponent<Button>().onClick.AddPersistentListener(click);
        parent.gameObject.AddComponent<ButtonSound>();
        var text = Child("Label", parent).gameObject.AddComponent<TextMeshProUGUI>();
        text.text = label;
        return text;
    }

    /// <summary>A point of seat i's side of the table, turned with the seat.</summary>
    static Vector3 Seat(int i, float x, float z) => Quaternion.Euler(0, 90 * i, 0) * new Vector3(x, 0, z);

    static Transform Spot(string name, Vector3 position, float yaw)
    {
        var spot = new GameObject(name).transform;
        spot.position = position;
        spot.rotation = Quaternion.Euler(0, yaw, 0);
        return spot;
    }

    static Transform Child(string name, Transform parent)
    {
        var child = new GameObject(name).transform;
        // With false, the child keeps its new zero position, identity rotation and unit scale as
        // local values, so it sits exactly at its parent.
        child.SetParent(parent, false);
        return child;
    }

    /// <summary>Sets a field as the scene stores it, private serialized fields included.</summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
}
