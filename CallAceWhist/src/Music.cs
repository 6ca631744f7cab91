/*
 * Plays background music and named sound effects through one shared AudioSource, with toggles that
 * flip each on or off and update their labels.
 */
using UnityEngine;
using TMPro;

public class Music : MonoBehaviour
{
    public static Music i;
    AudioSource source;
    public AudioClip[] clips;
    public TextMeshProUGUI soundText;
    public TextMeshProUGUI musicText;



    void Awake() {
        // Static Play calls reach the source and clips through this instance, so they need Awake
        // to have run first.
        i = this;
        source = GetComponent<AudioSource>();
    }

    public void ToggleMusic() {
        if (source.isPlaying)
            source.Stop();
        else
            source.Play();

        musicText.text = source.isPlaying ? "Music ON" : "Music OFF";
    }

    bool sound = true;
    public void ToggleSound() {
        sound = !sound;

        soundText.text = sound ? "Sound ON" : "Sound OFF";
    }

    public static void Play(string s) {
        if (!i.sound)
            return;

        foreach (var c in i.clips)
            if (c.name == s) {
                i.source.PlayOneShot(c);
                break;
            }
    }
}
