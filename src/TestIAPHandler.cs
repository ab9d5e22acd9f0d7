/*
 * Inherits all base behaviour unchanged: purchases fail and price tags fall back to defaults.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class TestIAPHandler : IAPHandler
{
}
