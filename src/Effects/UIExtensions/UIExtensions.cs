/*
 * Option enums for blur, color blending, shadow, image effect and effect area, plus an interface
 * pairing a parameter index with a ParameterTexture.
 */
using UnityEngine;

namespace Effects.UIExtensions
{
	/// <summary>
	/// No explicit values, so None is 0 and the default.
	/// </summary>
	public enum BlurMode {
		None,
		FastBlur,
		MediumBlur,
		DetailBlur
	}

	public enum ColorMode {
		Multiply,
		Fill,
		Add,
		Subtract
	}

	public enum ShadowStyle
	{
		None,
		Shadow,
		Outline,
		Outline8,
		Shadow3
	}

	public enum EffectMode {
		None,
		Grayscale,
		Sepia,
		Nega,
		Pixel
	}
	
	public enum EffectArea
	{
		RectTransform,
		Fit,
		Character
	}

	public interface IParameterTexture
	{
		int parameterIndex { get; set; }
		ParameterTexture ptex { get; }
	}
}
