using UnityEngine;

namespace Effects.UIExtensions
{
	/// <summary>
	/// Shine effect: after Play, a shine sweeps across the graphic, then waits loopDelay seconds
	/// and sweeps again. The sweep is the renderer's part; this build draws nothing.
	/// </summary>
	public class UIShiny : MonoBehaviour
	{
		public float loopDelay;

		public void Play()
		{
		}
	}
}
