/*
 * Packs two, three or four values into one float: each is clamped to 0–1, floored to a fixed-width
 * integer, and the shifted fields are summed.
 */
using UnityEngine;

public static class Packer
{
  /// <summary>
  /// 浮動小数をFloatに詰める。
  /// </summary>
  public static float ToFloat(float x, float y, float z, float w)
  {
    x = (x < 0 ? 0f : (1 < x ? 1 : x));
    y = (y < 0 ? 0f : (1 < y ? 1 : y));
    z = (z < 0 ? 0f : (1 < z ? 1 : z));
    w = (w < 0 ? 0f : (1 < w ? 1 : w));
    // Four 6-bit fields fill 24 bits, within a float's exact integer range; x=1, y=0.5 gives 63 +
    // (31 << 6) = 2047.
    return (Mathf.FloorToInt(w * 0x3F) << 18) + (Mathf.FloorToInt(z * 0x3F) << 12) + (Mathf.FloorToInt(y * 0x3F) << 6) + (Mathf.FloorToInt(x * 0x3F));
  }

  /// <summary>
  /// Vector4をFloatに詰める。
  /// </summary>
  public static float ToFloat(Vector4 factor)
  {
    return ToFloat(Mathf.Clamp01(factor.x), Mathf.Clamp01(factor.y), Mathf.Clamp01(factor.z), Mathf.Clamp01(factor.w));
  }

  /// <summary>
  /// 3つの浮動小数をFloatに詰める。
  /// </summary>
  public static float ToFloat(float x, float y, float z)
  {
    x = (x < 0 ? 0f : (1 < x ? 1 : x));
    y = (y < 0 ? 0f : (1 < y ? 1 : y));
    z = (z < 0 ? 0f : (1 < z ? 1 : z));
    // Three 8-bit fields, each from 0 to 255, in 24 bits.
    return (Mathf.FloorToInt(z * 0xFF) << 16) + (Mathf.FloorToInt(y * 0xFF) << 8) + Mathf.FloorToInt(x * 0xFF);
  }

  /// <summary>
  /// 2つの浮動小数をFloatに詰める。
  /// </summary>
  public static float ToFloat(float x, float y)
  {
    x = (x < 0 ? 0f : (1 < x ? 1 : x));
    y = (y < 0 ? 0f : (1 < y ? 1 : y));
    // Two 12-bit fields, each from 0 to 4095, also in 24 bits.
    return (Mathf.FloorToInt(y * 0xFFF) << 12) + Mathf.FloorToInt(x * 0xFFF);
  }
}
