/*
 * Serializable record of one player's user data, role and flags, with team index starting at -1.
 */
using DG.Tweening;
using System;
using Norvenex.Entity;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

[Serializable]
public class PlayerInfo
{
    public UserDataEsencial userData;
    public int role;
    public bool isBot;
    public bool isCurrentUser;
    public bool isUnplayable;

    public int teamIndex = -1;
}
