/*
 * Video ad handler that always succeeds: every request finds an ad and every play reports success
 * with no error.
 */
using System;
using UnityEngine;

public class TestVideoAdHandler : BaseVideoAdHandler
{
	public override void Init()
	{
		Debug.Log("Initialized TestVideoAdHandler");
	}

	public override void RequestAd(float timeout, Action<bool> onResult)
	{
		onResult(true);
	}

	public override void Play(Action<bool, string> onResult)
	{
		onResult(true, null);
	}
}
