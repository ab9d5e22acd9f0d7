using UnityEngine;

namespace Effects.UIExtensions
{
	/// <summary>
	/// Shine effect: after Play, a shine sweeps across the graphic (effectFactor runs from 0 to 1
	/// in duration seconds), then waits loopDelay seconds and sweeps again.
	/// </summary>
	public class UIShiny : MonoBehaviour
	{
		public float effectFactor;
		public float duration = 1;
		public float loopDelay;

		bool playing;
		float time;

		public void Play()
		{
			time = 0;
			effectFactor = 0;
			playing = true;
		}

		void Update()
		{
			if (!playing)
			{
				return;
			}
			time += Time.deltaTime;
			if (time >= duration + loopDelay)
			{
				time -= duration + loopDelay;
			}
			effectFactor = Mathf.Clamp01(time / duration);
		}
	}
}
