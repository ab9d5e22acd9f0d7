using UnityEngine;
using Norvenex.GameLogic.GameLogic;
using Norvenex.Util;
/// <summary>
/// Opponent dice use the shared die behaviour unchanged.
/// </summary>
public class OpponentDie : GenericDie
{
}
