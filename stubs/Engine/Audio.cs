// Stand-in for Unity's audio: AudioSource (plays by the clock: a clip ends after its length) and
// UnityEngine.Audio's mixer snapshots. No sound is made.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        bool playing;
        float startedAt;
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        float Elapsed => (Time.unscaledTime - startedAt) * pitch;
        public bool isPlaying => playing && clip != null && Elapsed < clip.length;
        public float time => !isPlaying ? 0 : Elapsed;
        public void Play() { playing = true; startedAt = Time.unscaledTime; }
        public void Stop() => playing = false;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object { public void TransitionTo(float timeToReach) { } }
}
