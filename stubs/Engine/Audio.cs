// Stand-in for Unity's audio: AudioSource (plays by the clock: a clip ends after its length, unless looped) and
// UnityEngine.Audio's mixer snapshots (TransitionTo makes the snapshot its mixer's current one). No sound is made.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        bool playing;
        float startedAt;
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public bool loop;
        float Elapsed => (Time.unscaledTime - startedAt) * pitch;
        public bool isPlaying => playing && clip != null && (loop || Elapsed < clip.length);
        public float time => !isPlaying ? 0 : loop && clip.length > 0 ? Elapsed % clip.length : Elapsed;
        public void Play() { playing = true; startedAt = Time.unscaledTime; }
        public void Stop() => playing = false;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object { public AudioMixerSnapshot snapshot; }
    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer;
        public void TransitionTo(float timeToReach) { if (audioMixer != null) audioMixer.snapshot = this; }
    }
}
