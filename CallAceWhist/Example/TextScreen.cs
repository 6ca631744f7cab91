// The engine has no renderer here: this shows what the scripts put on screen as text, and turns a
// typed line into a click.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Turns the engine's live objects into a page of text, and a typed line back into a click. Render
/// lists every non-empty text that is not a button label, then the cards grouped by the spot each
/// lies nearest to, then the labelled buttons numbered from 1. Click rebuilds the same button list.
/// A number therefore means what the last page showed only while the buttons stay the same.
/// </summary>
public static class TextScreen
{
    /// <summary>Every text on screen, the cards by spot, then the buttons that can be clicked.</summary>
    public static string Render()
    {
        var screen = new StringBuilder("------------------------------------------------------------\n");
        foreach (var text in Engine.Find<TMP_Text>().Where(t => t.text != "" && Label(t) == null))
        {
            // A text whose green is below 1, such as (1, 0.8, 0), gets "> " in front; white gets
            // two spaces.
            string prefix = text.color.g < 1 ? "> " : "  ";
            if (text.transform.parent?.GetComponent<SpeechBubble>() != null)
            {
                var at = text.transform.position;
                // A bubble outside the 1280 by 720 screen is left out; one inside is credited to
                // the avatar whose Head projects nearest to it.
                if (at.x < 0 || at.y < 0 || at.x > UnityEngine.Screen.width || at.y > UnityEngine.Screen.height) continue;
                var avatar = Engine.Find<Avatar>().OrderBy(a => Distance(Camera.main.WorldToScreenPoint(a.Head.position), at)).First();
                prefix += avatar.name + " says: ";
            }
            // Texts over 200 characters keep their line breaks; shorter ones are joined, so "a\nb"
            // prints as "a | b".
            screen.AppendLine(prefix + (text.text.Length > 200 ? text.text : text.text.Replace("\n", " | ")));
        }
        if (GameController.i != null) Cards(screen);
        var buttons = Buttons();
        if (buttons.Count > 0)
        {
            screen.AppendLine("Buttons: " + string.Join("  ", buttons.Select((b, i) => $"[{i + 1}] {Label(b).text}")));
        }
        return screen.ToString();
    }

    static void Cards(StringBuilder screen)
    {
        var controller = GameController.i;
        var spots = new List<(string name, Transform spot)>();
        for (int i = 0; i < 4; i++) spots.Add((controller.GetPlayerName(i) + " - hand", controller.hands[i]));
        spots.Add(("Trick", controller.trick));
        spots.Add(("Exchange", controller.exchange));
        spots.Add(("Deck", controller.deck));
        for (int i = 0; i < 4; i++) spots.Add((controller.GetPlayerName(i) + " - tricks", controller.tricks[i]));

        var cards = Engine.Find<CardComponent>().ToLookup(c => Nearest(c, spots));
        foreach (var (name, spot) in spots)
        {
            // Cards are ordered by how far they lie along the spot's left direction, smallest
            // first: for a spot with no yaw, left is (-1, 0, 0), so a card at x 0.5 comes before
            // one at x -0.5.
            var here = cards[spot].OrderBy(c => Along(c.transform.position - spot.position, spot.TransformDirection(Vector3.left))).ToList();
            if (here.Count == 0) continue;
            // A face-up card more than 0.09 above its spot is shown in brackets; face-down cards
            // are only counted.
            var up = here.Where(FaceUp).Select(c => c.transform.position.y - spot.position.y > 0.09f ? $"[{Name(c)}]" : Name(c)).ToList();
            int down = here.Count - up.Count;
            if (down > 0) up.Add($"({down} face down)");
            screen.AppendLine($"  {name}: {string.Join(" ", up)}");
        }
    }

    static Transform Nearest(CardComponent card, List<(string name, Transform spot)> spots) =>
        spots.OrderBy(s => Distance(card.transform.position, s.spot.position)).First().spot;

    public static float Distance(Vector3 a, Vector3 b) => MathF.Sqrt(Along(a - b, a - b));

    static float Along(Vector3 a, Vector3 axis) => a.x * axis.x + a.y * axis.y + a.z * axis.z;

    static bool FaceUp(CardComponent card) => (card.transform.rotation * Vector3.back).y > 0;

    static string Name(CardComponent card) => card.GetComponent<MeshRenderer>().material.mainTexture.name;

    static TextMeshProUGUI Label(Component c) =>
        c.transform.parent?.GetComponent<Button>() != null ? c as TextMeshProUGUI : c.GetComponent<Button>() != null ? c.GetComponentInChildren<TextMeshProUGUI>() : null;

    static List<Button> Buttons() => Engine.Find<Button>().Where(b => Label(b) != null).ToList();

    /// <summary>Clicks a button by its number or label, or a face-up card by its name; false when nothing matches.</summary>
    public static bool Click(string line)
    {
        line = line.Trim();
        var buttons = Buttons();
        // A number from 1 to the button count picks a button by position; any other line,
        // out-of-range numbers included, is matched against labels, ignoring case.
        var button = int.TryParse(line, out int number) && number > 0 && number <= buttons.Count
            ? buttons[number - 1]
            : buttons.FirstOrDefault(b => string.Equals(Label(b).text, line, StringComparison.OrdinalIgnoreCase));
        button ??= Engine.Find<CardComponent>().Where(c => FaceUp(c) && string.Equals(Name(c), line, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(c => c.transform.position.y).FirstOrDefault()?.GetComponent<Button>();
        button?.onClick.Invoke();
        return button != null;
    }
}
