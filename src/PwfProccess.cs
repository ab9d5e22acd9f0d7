/*
 * Tracks one process received from PWF messages: its id, owner, finish time and each user's
 * invitation state. setState copies a PwfState into these fields, recounts the users, and calls
 * usreStateChange once for each user in the message. isAvailable reports whether finishTime is
 * still later than MainApi.CurrentUtc.
 */
using System;
using System.Collections.Generic;
using Norvenex.PWF.Messages;
using UnityEngine;

public class PwfProccess
{
	public delegate void GoToRemove(PwfProccess sender);

	public delegate void UserStateChange(PwfProccess sender, string userId, PwfState.UserState data);

	public string id;

	public string ownerId;

	public UserStateChange usreStateChange;

	public bool blockable = true;

	public Dictionary<string, PwfState.UserState> usersState = new Dictionary<string, PwfState.UserState>();

	public DateTime finishTime;

	public int joinedUsers;

	public int joinedOrWatingUsers;

	public string removeText;

	internal void setState(PwfState data)
	{
		id = data.id;
		ownerId = data.ownerId;
		// Counters restart on every call, so they reflect only users in this message; users
		// missing from it stay in usersState but are not counted.
		joinedUsers = (joinedOrWatingUsers = 0);
		finishTime = data.finish_time;
		foreach (KeyValuePair<string, PwfState.UserState> entry in data.usersState)
		{
			if (!this.usersState.ContainsKey(entry.Key))
			{
				this.usersState[entry.Key] = entry.Value;
			}
			this.usersState[entry.Key] = entry.Value;
			// Accept counts toward both totals, while Pending counts only toward joinedOrWatingUsers.
			if (this.usersState[entry.Key].state == PwfState.UserState.InvitationStatus.Accept)
			{
				joinedUsers++;
				joinedOrWatingUsers++;
			}
			if (this.usersState[entry.Key].state == PwfState.UserState.InvitationStatus.Pending)
			{
				joinedOrWatingUsers++;
			}
			// Fires for every user in the message, even when that user's state did not change.
			if (usreStateChange != null)
			{
				Debug.Log("state change and triger for listenr");
				usreStateChange(this, entry.Key, entry.Value);
			}
		}
		Debug.Log("joinedOrWatingUsers :  " + joinedOrWatingUsers + " : " + joinedUsers);
	}

	public bool isAvailable()
	{
		// Strictly later, so the process stops counting as available at the exact finish time.
		return finishTime > MainApi.CurrentUtc;
	}
}
