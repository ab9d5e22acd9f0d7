/*
 * Reads and deletes a profile stored as JSON under the same PlayerPrefs key that UserProfile uses,
 * with the older field set. Json.NET ignores JSON fields that have no matching member by default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

namespace LegacyAPIConnector
{
	public class BasicLegacyUserProfile
	{
		public string userId;
		public string displayName
		{
			get
			{
				if (guest)
				{
					// Same guest rule as BasicUserProfile: hex digits after the third character.
					return "guest" + Int32.Parse(this.referralCode.Substring(3), NumberStyles.HexNumber);
				}
				return this.username;
			}
		}
		public string username;
		public bool guest;
		public string referralCode;
		public int wins;
		public int loses;
	}

	public class LegacyUserProfile : BasicLegacyUserProfile
	{
		public int coins;
		public string email;
		public int tutorialStep;
		public bool telegramLinked;
		public List<int> usedFreePackages;
		public List<BasicLegacyUserProfile> friends;

		public static LegacyUserProfile Load()
		{
			try
			{
				// Any exception during the read or the parse is swallowed, and the method then
				// returns null.
				return JsonConvert.DeserializeObject<LegacyUserProfile>(PlayerPrefs.GetString("APIConnector.UserProfile"));
			}
			catch
			{

			}
			return null;
		}

		public static void Delete()
		{
			try
			{
				PlayerPrefs.DeleteKey("APIConnector.UserProfile");
				PlayerPrefs.Save();
			}
			catch
			{

			}
		}
	}
}
