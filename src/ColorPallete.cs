/// <summary>
/// Names of the colours in ColorSetter.Pallete. team0 to team3 are looked up by name
/// ("team" + index), so they must keep that spelling.
/// </summary>
public enum ColorPallete
{
    BGColor,
    UIText,
    UITextDark,
    UITextDisable,
    team0,
    team1,
    team2,
    team3,
    disabledPiece,
    notificationText,
    team0light,
    team1light,
    team2light,
    team3light,
    frameYellow,
    frameWhite
}
