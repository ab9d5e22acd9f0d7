/*
 * A die type with GenericDie's behaviour and nothing added or overridden.
 */
using UnityEngine;
public class OpponentDie : GenericDie
{
}
