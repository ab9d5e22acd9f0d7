/*
 * Base video ad handler whose defaults report no ad and a failed play; subclasses override Init,
 * RequestAd and Play to use a real ad source.
 */
using System;
using UnityEngine;

public class BaseVideoAdHandler : MonoBehaviour
{
	[HideInInspector]
	public string Provider;

	/// <summary>
	/// Builds a GameObject named after T that survives scene loads, attaches T to it and stores the
	/// provider string on the new handler.
	/// </summary>
	public static BaseVideoAdHandler Create<T>(string provider) where T : BaseVideoAdHandler
	{
		var gameObject = new GameObject(typeof(T).Name);
		DontDestroyOnLoad(gameObject);
		var handler = gameObject.AddComponent<T>();
		handler.Provider = provider;
		return handler;
	}

	public virtual void Init()
	{
		Debug.Log("BaseVideoAdProvider.Init");
	}

	public virtual void RequestAd(float timeout, Action<bool> onResult)
	{
		onResult(false);
	}

	public virtual void Play(Action<bool, string> onResult)
	{
		onResult(false, Localize.Get("Not implemented"));
	}
}
