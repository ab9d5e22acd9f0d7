/*
 * Reports a first launch to a server once per install, sending the device identifier, the market
 * number and AppKey. The payload is Base64 text encoded byte by byte against a per-run key, which
 * is sent in front of it. Only an "OK" reply marks the install as reported; otherwise the next
 * launch tries again.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

public class DownloadSubmit : MonoBehaviour {

	private static MD5 md5 = MD5.Create();

	public enum MarketType {
		Bazaar,
		Sibche,
		Myket,
		AppStore,
		GooglePlay
	}

	private const MarketType CurrentMarket = MarketType.GooglePlay;

	public string AppKey = "YOUR_APP_KEY";

	public bool FirstRun {
		get {
			// True until a successful report stores the key; setting it true deletes the key
			// again.
			return !PlayerPrefs.HasKey("DownloadSubmit_FirstRun");
		}
		set {
			if(value)
				PlayerPrefs.DeleteKey("DownloadSubmit_FirstRun");
			else
				PlayerPrefs.SetInt("DownloadSubmit_FirstRun", 0);
			
			PlayerPrefs.Save();
		}
	}


	void Start() {
		if (FirstRun) {
			StartCoroutine(submitDownloader((int)CurrentMarket, SystemInfo.deviceUniqueIdentifier, AppKey));
			// The object stays alive across scene loads until the reply arrives.
			DontDestroyOnLoad(gameObject);
		}
	}

	public static void recode(byte[] input, List<byte> key) {
		for (int i = 0; i < input.Length; i++)
			input[i] = (byte)((2 * key[i % key.Count] - input[i] + 256) % 256);
	}

	private IEnumerator submitDownloader(int marketId, string uid, string appName) {
		List<byte> key = new List<byte>();

		// Hashing the current ticks gives a fresh 16-byte key on each run.
		key.AddRange(md5.ComputeHash(BitConverter.GetBytes(DateTime.Now.Ticks)));

		string keystr = "";

		foreach(byte b in key)
			keystr += b.ToString("x2");

		key.Clear();

		// The key becomes the 32 ASCII bytes of its hex form, and those bytes are what the body
		// begins with.
		key.AddRange(Encoding.UTF8.GetBytes(keystr));

		var args = new string[] {uid, marketId.ToString(), appName};
		string args64 = "";
		for (int i = 0; i < args.Length; i++) {
			string b64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(args[i]));
			// Base64 never produces a semicolon, so the separator cannot clash with the values.
			args64 += b64;
			if (i != args.Length-1)
				args64 += ";";
		}

		var data = Encoding.UTF8.GetBytes(args64);

		recode(data, key);

		// The body is the 32 key bytes followed by the encoded payload, which lets the receiver
		// undo the encoding.
		key.AddRange(data);
		WWW www = new WWW("http://gameservice.example/notification/submit_user/", key.ToArray());
     
		yield return www;
  
		if(string.IsNullOrEmpty(www.error) && www.text == "OK") {
			print ("First run init ok!");
			FirstRun = false;
			Destroy(gameObject);
		}
	}
}
