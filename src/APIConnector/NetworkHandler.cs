/*
 * Defines the data shapes exchanged with a game server (start parameters, a full game sync
 * snapshot and a command message) and an event dispatcher that keeps one multicast delegate per
 * GameEvent. Callers add or remove listeners per event type, and a subclass raises events through
 * invokeListener. The same file holds the user profile types: a basic profile that can be copied
 * into a gameplay profile by a JSON round trip, and a full profile cached as JSON in PlayerPrefs
 * under a single key and lazily reloaded by its static instance property.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace APIConnector {
	public class NetworkHandler {
		public class BaseEventParams {
			/// <summary>
			/// Each access builds a new instance rather than returning a shared one.
			/// </summary>
			public static BaseEventParams Empty => new();

			public override string ToString() {
				// SerializeObject is given the runtime object, so a subclass's fields appear in
				// the JSON after its own type name.
				return $"[{GetType().Name}] {JsonConvert.SerializeObject(this)}";
			}
		}

		public class StartGameParams : BaseEventParams {
			public int maxWarnings;
			public int turnTimeMs;
			public List<int> teams;
			public int turn;
			public int startDelayMs;
		}

		public class GameSync {
			public int version;
			public List<List<int>> pieces;
			public int turn;
			public int state;
			public int timeout;
			public List<int> warnings;
			/// <summary>
			/// Two slots by default; a deserialized payload may replace the array with one of
			/// another length.
			/// </summary>
			public int[] die = new int[2];
			public int winner;
			public int prize;
		}

		[Serializable]
		public class NetworkMessage {
			public int cmd;
			public string meta;
			public GameSync sync;
		}

		public enum GameEvent {
			Error,
			DieRoll,
			SelectDice,
			FirstMove,
			FirstMoveFinished,
			SecondMove,
			SecondMoveFinish,
			Timeout,
			Chat,
			EndOfGame,
			Kick,
			Sync,
			Ping,
			TeamLeft,
			TeamJoined,
			StartGame,
			TurnChanged,
			IdleTimeout,
			Disconnected,
			Connected,
			GameCancelled
		}

		public delegate void NetworkEventDelegate(GameEvent type, BaseEventParams p);

		public static NetworkHandler instance;
		/// <summary>
		/// Each value is a multicast delegate chain. Removing the last handler leaves the key
		/// mapped to null, which is why the other methods check for null as well as for the key.
		/// </summary>
		private Dictionary<GameEvent, NetworkEventDelegate> listeners = new();

		public struct NetworkEvent {
			public GameEvent type;
			public BaseEventParams parameters;
			public NetworkEvent(GameEvent type, BaseEventParams parameters) { this.type = type; this.parameters = parameters; }
		}

		public void AddListener(GameEvent type, NetworkEventDelegate action) {
			if (listeners.ContainsKey(type) && listeners[type] != null)
				listeners[type] += action;
			else
				listeners[type] = action;
		}

		public void RemoveListener(GameEvent type, NetworkEventDelegate action) {
			if (listeners.ContainsKey(type) && listeners[type] != null)
				listeners[type] -= action;
		}

		public void RemoveAllListenersForEvent(GameEvent type) {
			if (listeners.ContainsKey(type))
				listeners.Remove(type);
		}

		public void RemoveAllListeners() {
			// Swaps in a new dictionary rather than clearing the old one.
			listeners = new();
		}

		protected void invokeListener(GameEvent type, BaseEventParams parameters) {
			// If a handler throws, the exception is logged and any handlers after it in the chain
			// are not called for this event.
			if (listeners.ContainsKey(type) && listeners[type] != null)
				try {
					listeners[type].Invoke(type, parameters);
				} catch (Exception ex) {
					UnityEngine.Debug.LogError("Exception in invokeListener: " + ex);
				}
		}
	}

	[Serializable]
	public class BasicUserProfile {
		public string userId;
		public string username;
		public bool guest;
		public int avatarId;
		public string referralCode;
		public int wins;
		public int loses;
		/// <summary>
		/// Returns true for every instance.
		/// </summary>
		public bool isCurrentProfile() => true;
		public string displayName {
			get {
				if (guest) {
					// Guest names skip the first three characters of referralCode and parse the
					// rest as hex, e.g. "abc1F" gives "1F" = 31 and "guest31". A null code, a code
					// shorter than three characters or a non-hex remainder throws.
					int id = int.Parse(referralCode.Substring(3), System.Globalization.NumberStyles.HexNumber);
					return "guest" + id;
				} else {
					return username;
				}
			}
		}

		public override string ToString() => "[BasicUserProfile]: " + JsonConvert.SerializeObject(this, Formatting.Indented);

		public GamePlayUserProfile GetGamePlayClone(int teamIndex) {
			// Only the serialized fields are carried into the new object; teamIndex is set after
			// the copy.
			var c = JsonConvert.DeserializeObject<GamePlayUserProfile>(JsonConvert.SerializeObject(this));
			c.teamIndex = teamIndex;
			return c;
		}
	}

	[Serializable]
	public class UserProfile : BasicUserProfile {
		public DateTime createdAt;
		public long sequenceId;
		public int coins;
		public string email;
		public int tutorialStep;
		public bool telegramLinked;
		public bool banned;
		public bool usedReferral;
		public string segment;
		public int videoAdCounter;
		public DateTime nextAvailableVideo;
		public List<int> usedFreePackages;
		public List<BasicUserProfile> friends;

		private static UserProfile _instance;
		public static UserProfile instance {
			get {
				// Loading is tried only while nothing is cached. A failed parse is logged and
				// leaves the value null, so the next access tries again.
				if (_instance == null && UnityEngine.PlayerPrefs.HasKey("APIConnector.UserProfile")) {
					try {
						_instance = JsonConvert.DeserializeObject<UserProfile>(UnityEngine.PlayerPrefs.GetString("APIConnector.UserProfile"));
					} catch (Exception ex) {
						UnityEngine.Debug.LogWarning("Could not load cached user profile: " + ex);
					}
				}
				return _instance;
			}
		}
		/// <summary>
		/// Reading this can trigger the PlayerPrefs load.
		/// </summary>
		public static bool hasCachedProfile => instance != null;

		public int GetRemainingVideoCount() {
			// Works on the cached static profile, not on this object. Once the current UTC time
			// reaches nextAvailableVideo, the counter resets and the next window opens 24 hours
			// later. The method returns 0 on every path.
			if (MainApi.CurrentUtc >= UserProfile.instance.nextAvailableVideo) {
				UserProfile.instance.videoAdCounter = 0;
				UserProfile.instance.nextAvailableVideo = MainApi.CurrentUtc.AddHours(24);
				UserProfile.instance.Save();
			}
			return 0;
		}

		public bool IsFriendsWith(string userId) {
			// A missing friends list is replaced with an empty one and saved before the search.
			if (friends == null) {
				friends = new();
				Save();
			}
			foreach (var friend in friends)
				if (friend.userId == userId)
					return true;
			return false;
		}

		public void Save() {
			// Makes this object the cached instance, so later reads of instance return it, then
			// writes it and flushes PlayerPrefs.
			_instance = this;
			UnityEngine.PlayerPrefs.SetString("APIConnector.UserProfile", JsonConvert.SerializeObject(this));
			UnityEngine.PlayerPrefs.Save();
		}

		public override string ToString() => "[UserProfile]: " + JsonConvert.SerializeObject(this, Formatting.Indented);

		public BasicUserProfile GetBasicClone() {
			// JSON round trip copies only the fields that BasicUserProfile declares.
			return JsonConvert.DeserializeObject<BasicUserProfile>(JsonConvert.SerializeObject(this));
		}
	}
}
