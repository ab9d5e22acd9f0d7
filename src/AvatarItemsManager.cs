/*
 * Declares a MonoBehaviour with no fields or methods.
 */
using UnityEngine;
using UnityEngine.UI;
using Norvenex;
using Norvenex.Entity;
using Norvenex.MetaMessage;
using RALVORIAStandalone.Core.ClientMessage;

public class AvatarItemsManager : MonoBehaviour {
}
