using UnityEngine;

/// <summary>
/// Store handler of the Myket build (RalbeZa.Branch "Myket"). No Myket billing SDK is in the
/// project, so it only names its market and keeps the base handler's answers: a purchase or
/// consume reports that buying is unavailable, never a paid purchase.
/// </summary>
public class MyketIAPHandler : IAPHandler
{
    protected override void init()
    {
        base.init();
        Market = "myket";
        IsToman = true;
    }
}
