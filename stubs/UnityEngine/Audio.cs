// Stand-in for Unity's audio (UnityEngine): no sound device here, so a source only keeps its settings and playing changes nothing.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>Seconds; a placeholder clip lasts one.</summary>
        public float length { get; } = 1f;
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;

        public void Play() { }
        public void Stop() { }
        public void PlayOneShot(AudioClip oneShot) { }

        /// <summary>As in Unity: a "One shot audio" object at the point, playing the clip, gone when it ends.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length);
        }
    }
}
