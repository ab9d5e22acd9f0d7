namespace Effects.UIExtensions
{
	/// <summary>
	/// The texture an IParameterTexture effect keeps its parameters in. No effect in the project
	/// implements IParameterTexture, so it holds nothing.
	/// </summary>
	public class ParameterTexture
	{
	}
}
