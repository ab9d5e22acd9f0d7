/*
 * Plays the game's sound effects, menu music and looping ambient tracks through one manager that
 * persists across scenes; copies brought by later scenes give way to it. Callers use the static
 * helpers, each of which does nothing when no manager is found and otherwise passes a serialized
 * AudioSource to playAudio or stopAudio. Fades run as coroutines that record their source in
 * fadingSources, so overlapping fades on one source wait their turn. Playlists are tracked by name
 * in two lists: one says a loop should continue, the other that its coroutine is still alive.
 * Muting switches between two mixer snapshots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour {

	#region Singleton
	private static AudioManager instance;

	/// <summary>
	/// Falls back to a scene search when Awake has not yet run, so early static calls still reach
	/// the manager; with none in the scene it returns null, which every helper checks.
	/// </summary>
	public static AudioManager Instance {
		get {
			if (instance == null)
				instance = FindObjectOfType<AudioManager>();
			return instance;
		}
	}
	#endregion

	#region SFX
	[Header("Snapshots")]
	public AudioMixerSnapshot normalSnapshot;
	public AudioMixerSnapshot muteSnapshot;

	[Header("SFX")]
	public AudioSource clickOpen;
	public AudioSource clickClose;
	public AudioSource ladderStep;
	public AudioSource clickTab;
	public AudioSource popUp;
	public AudioSource[] winStars;
	public AudioSource[] gemCollect;
	public AudioSource dieRoll;
	public AudioSource dieDrop;
	public AudioSource dieSelect;
	public AudioSource error;
	public AudioSource hitPlayer;
	public AudioSource movePiece;
	public AudioSource warning;
	public AudioSource notification;
	public AudioSource timer;
	public AudioSource timeOutBuzz;
	public AudioSource pickup;
	public AudioSource ladderOnBoard;
	public AudioSource snake1;
	public AudioSource snake2;
	public AudioSource snakePass;
	public AudioSource chatBubble;
	public AudioSource chatOther;
	public AudioSource winGame;
	public AudioSource loseGame;
	public AudioSource punchGem;
	public AudioSource openChest;

	/// <summary>
	/// Seconds taken by every fade and cross-fade, and how early a cross-faded playlist starts its
	/// next track.
	/// </summary>
	private const float fadeTime = 1f;

	[Header("Musics")]
	public AudioSource menuMusic;
	[Header("Jungle")]
	public AudioSource[] enviromentsSFX;
	#endregion

	/// <summary>
	/// Sources with a fade under way: playAudio may restart such a source even though it is
	/// playing, and a new fade waits until the source leaves this list.
	/// </summary>
	private List<AudioSource> fadingSources = new List<AudioSource>();
	/// <summary>
	/// Names that should keep looping; removing a name is how stopListLooped ends that playlist.
	/// </summary>
	private List<string> playlists = new List<string>();
	/// <summary>
	/// Names whose playList coroutine is still alive, including its closing fade-out, so starting
	/// the same name again waits for it.
	/// </summary>
	private List<string> playlistsPlaying = new List<string>();

	private void Awake() {
		// A reloaded scene brings another manager; the one already kept goes on playing.
		if (instance != null && instance != this) {
			Destroy(gameObject);
			return;
		}
		// The surviving manager is kept across scene loads, so its sources, fades and playlists
		// carry on.
		DontDestroyOnLoad(gameObject);
		instance = this;
	}

	/// <summary>
	/// Moves to the chosen mixer snapshot over half a second, so muting is a short ramp.
	/// </summary>
	public static void SetMute(bool state) {
		if (Instance == null)
			return;

		if (state)
			Instance.muteSnapshot.TransitionTo(0.5f);
		else
			Instance.normalSnapshot.TransitionTo(0.5f);
	}

	public static void Init() {
		// A missing key reads as 0, so a first launch starts unmuted.
		SetMute(PlayerPrefs.GetInt("isMute") == 1);
	}

	private void playAudio(AudioSource source, bool fade = false) {
		// A source that is already playing is left alone unless it is fading; a missing source or
		// clip makes the call do nothing.
		if (source != null && source.clip != null && (!source.isPlaying || fadingSources.Contains(source))) {
			if (fade) {
				// The fade-in is wrapped with the condition that no fade is running on this
				// source, so a fade-out in progress is allowed to finish first.
				StartCoroutine(Utils.DoAfterCondition(() => {
					fadingSources.Add(source);
					// The inspector volume is the fade target and is put back at the end, so later
					// plays start at the same level.
					float vol = source.volume;
					source.volume = 0;
					source.Play();
					StartCoroutine(Utils.DoOverTime(fadeTime, (float dt) => {
						source.volume = Mathf.Lerp(0, vol, dt);
					}, () => {
						source.volume = vol;
						fadingSources.Remove(source);
					}));
				}, () => !fadingSources.Contains(source)));
			} else {
				source.Play();
			}
		}
	}
	private void stopAudio(AudioSource source, bool fade = true) {
		// Only a playing source is stopped; stopping fades out by default, unlike playing.
		if (source != null && source.clip != null && source.isPlaying) {
			if (fade) {
				StartCoroutine(Utils.DoAfterCondition(() => {
					fadingSources.Add(source);
					float vol = source.volume;
					StartCoroutine(Utils.DoOverTime(fadeTime, (float dt) => {
						source.volume = Mathf.Lerp(vol, 0, dt);
					}, () => {
						// Stop comes before the volume is restored, so the old level never becomes
						// audible.
						source.Stop();
						source.volume = vol;
						fadingSources.Remove(source);
					}));
				}, () => !fadingSources.Contains(source)));
			} else {
				source.Stop();
			}
		}
	}

	/// <summary>
	/// Either source may be null: a null sourceIn gives a plain fade-out, a null sourceOut a plain
	/// fade-in; both end with their original volumes restored.
	/// </summary>
	private IEnumerator doCrossFade(AudioSource sourceOut, AudioSource sourceIn) {
		float volIn = (sourceIn != null) ? sourceIn.volume : 0;
		float volOut = (sourceOut != null) ? sourceOut.volume : 0;
		if (sourceIn != null) {
			sourceIn.volume = 0;
			sourceIn.Play();
		}
		yield return StartCoroutine(Utils.DoOverTime(fadeTime, (float dt) => {
			if (sourceIn != null)
				sourceIn.volume = Mathf.Lerp(0, volIn, dt);
			if (sourceOut != null)
				sourceOut.volume = Mathf.Lerp(volOut, 0, dt);
		}));
		if (sourceOut != null) {
			sourceOut.Stop();
			sourceOut.volume = volOut;
		}
		if (sourceIn != null)
			sourceIn.volume = volIn;
	}

	private void playListLooped(string name, List<AudioSource> list, bool crossFade = true) {
		StartCoroutine(playList(name, list, crossFade));
	}

	private void stopListLooped(string name) {
		// The loop notices the removal at its next frame check, then fades out its current track
		// before ending.
		if (playlists.Contains(name))
			playlists.Remove(name);
	}

	private IEnumerator playList(string name, List<AudioSource> list, bool crossFade = true) {
		// A previous run under this name may still be fading out, and two coroutines would
		// otherwise share the name in both lists.
		while (playlistsPlaying.Contains(name))
			yield return null;

		playlists.Add(name);
		playlistsPlaying.Add(name);
		AudioSource current = null;

		while (playlists.Contains(name)) {
			for (int i = 0; i < list.Count; i++) {
				if (crossFade) {
					yield return StartCoroutine(doCrossFade(current, list[i]));
				} else {
					if (current != null)
						current.Stop();
					list[i].Play();
				}
				current = list[i];
				if (crossFade) {
					// With a 30-second clip and fadeTime 1, the wait ends at 29 seconds, so the
					// next cross-fade overlaps the last second of this track.
					while (current.clip.length - current.time > fadeTime) {
						if (!playlists.Contains(name))
							break;
						yield return null;					
					}
				} else {
					// Without cross-fading, the next track starts only after this one has stopped
					// by itself.
					while (current.isPlaying) {
						if (!playlists.Contains(name))
							break;
						yield return null;
					}
				}
				if (!playlists.Contains(name))
					break;
			}
			// Gives up the frame on each pass, so an empty list cannot spin forever in one frame.
			yield return null;
		}

		// Whatever track was playing when the loop ended fades out rather than stopping abruptly.
		if (current != null)
			yield return StartCoroutine(doCrossFade(current, null));
		if (playlists.Contains(name))
		   playlists.Remove(name);
		playlistsPlaying.Remove(name);
	}

	public static void PlayClickOpen () {
		if(Instance != null)
			Instance.playAudio(Instance.clickOpen);
	}
		
	public static void PlayClickClose () {
		if(Instance != null)
			Instance.playAudio(Instance.clickClose);
	}
		
	public static void PlayClickTab () {
		if(Instance != null)
			Instance.playAudio(Instance.clickTab);
	}

	public static void PlayPopup () {
		if(Instance != null)
			Instance.playAudio(Instance.popUp);
	}

		
	public static void PlayDieDrop() {
		if(Instance != null)
			Instance.playAudio(Instance.dieDrop);
	}

	public static void PlayDieRoll() {
		if(Instance != null)
			Instance.playAudio(Instance.dieRoll);
	}
		
	public static void PlayDieSelect() {
		if(Instance != null)
			Instance.playAudio(Instance.dieSelect);
	}

	public static void StopDieRoll() {
		if(Instance != null)
			Instance.stopAudio(Instance.dieRoll);
	}
		
	public static void PlayHit () {
		if (Instance != null)
			Instance.playAudio(Instance.hitPlayer);
	}

	public static void PlayError () {
		if (Instance != null)
			Instance.playAudio(Instance.error);
	}
		
	public static void PlayNotification () {
		if (Instance != null)
			Instance.playAudio(Instance.notification);
	}

	public static void PlayWinGame () {
		if (Instance != null)
			Instance.playAudio(Instance.winGame);
	}

	public static void PlayLoseGame () {
		if (Instance != null)
			Instance.playAudio(Instance.loseGame);
	}

	public static void PlayWarning () {
		if (Instance != null)
			Instance.playAudio(Instance.warning);
	}

	public static void PlayPickup () {
		if(Instance != null)
			Instance.playAudio(Instance.pickup);
	}
		
	public static void StopPickup() {
		if(Instance != null)
			Instance.stopAudio(Instance.pickup);
	}

	public static void PlayLadderOnBoard() {
		if (Instance != null)
			Instance.playAudio(Instance.ladderOnBoard);
	}
		
	public static void PlaySnake1 () {
		if(Instance != null)
			Instance.playAudio(Instance.snake1);
	}
		
	public static void PlaySnake2 () {
		if(Instance != null)
			Instance.playAudio(Instance.snake2);
	}

	public static void PlaySnakePass () {
		if(Instance != null)
			Instance.playAudio(Instance.snakePass);
	}

	public static void PlayPunchGem () {
		if(Instance != null)
			Instance.playAudio(Instance.punchGem);
	}

	public static void PlayMovePiece () {
		if(Instance != null)
			Instance.playAudio(Instance.movePiece);
	}

	public static void PlayChestOpen () {
		if(Instance != null)
			Instance.playAudio(Instance.openChest);
	}

	public static void PlayChatBubble () {
		if(Instance != null)
			Instance.playAudio(Instance.chatBubble);
	}

	public static void PlayChatOther () {
		if(Instance != null)
			Instance.playAudio(Instance.chatOther);
	}

	public static void PlayWinStar (int id) {
		// The id indexes winStars directly, so it must lie within the array.
		if(Instance != null)
			Instance.playAudio(Instance.winStars[id]);
	}

	public static void PlayGemCollect (int id) {
		if(Instance != null)
			Instance.playAudio(Instance.gemCollect[id]);
	}

	public static void PlayTimer () {
		if (Instance != null)
			Instance.playAudio(Instance.timer);
	}

	public static void StopTimer () {
		if (Instance != null)
			Instance.stopAudio(Instance.timer);
	}
		
	public static void PlayTimeOutBuzz () {
		if (Instance != null)
			Instance.playAudio(Instance.timeOutBuzz);
	}

	public static void PlayMenuMusic () {
		// Music fades in, and StopMenuMusic fades it out.
		if(Instance != null)
			Instance.playAudio(Instance.menuMusic, true);
	}

	public static void StopMenuMusic () {
		if(Instance != null)
			Instance.stopAudio(Instance.menuMusic, true);
	}

	public static void PlayEnvSFX (int id=0) {
		if (Instance != null) {
			try {
			// Ids of 2 and above fall back to track 0; an index outside the array throws inside
			// the try, and the call then plays nothing.
			Instance.playAudio (Instance.enviromentsSFX [id < 2 ? id : 0], true);
			} catch {
			}
		}
	}

	public static void StopEnvSFX (int id=0) {
		if(Instance != null)
			Instance.stopAudio(Instance.enviromentsSFX [id < 2 ? id : 0]);
	}
}
