// Stand-in for the Unity engine (not the engine's code): assets, renderers, sound and the camera.
// Nothing is drawn and no sound is heard: a clip played is written down by name for a text screen.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Texture2D : Object
    {
        public Texture2D(string name) { this.name = name; }
    }

    public class Material : Object
    {
        public Texture2D mainTexture;
    }

    public class MeshRenderer : Component
    {
        public Material material;

        /// <summary>The renderer's own material; the stand-in makes no copy on reading material either.</summary>
        public Material sharedMaterial => material;
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : Component
    {
        public AudioClip clip;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Engine.Sounds.Add(clip.name);
        }

        public void Stop() => isPlaying = false;

        public void PlayOneShot(AudioClip oneShot) => Engine.Sounds.Add(oneShot.name);
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }

        public string text { get; }
    }

    public class Camera : Component
    {
        const float FieldOfView = 60;

        public static Camera main => Engine.Find<Camera>().FirstOrDefault();

        /// <summary>Pixels from the bottom left corner, with the distance in front of the camera as z.</summary>
        public Vector3 WorldToScreenPoint(Vector3 point)
        {
            var local = Quaternion.Inverse(transform.rotation) * (point - transform.position);
            float focal = Screen.height / 2f / MathF.Tan(FieldOfView / 2 * MathF.PI / 180);
            return new Vector3(Screen.width / 2f + local.x / local.z * focal, Screen.height / 2f + local.y / local.z * focal, local.z);
        }
    }
}
