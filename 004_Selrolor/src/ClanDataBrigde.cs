using UnityEngine;
using Selrolor.Social.Clans;
using FenvaLin.Player;
using FenvaLin.Localization;
using Selrolor.Belvinia.Entities;
using System;

public class ClanDataBrigde : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		// Assign players nickname needed for the Chat.
		if (PlayerProfile.Instance != null)
			ClanChatController.PlayersNick = PlayerProfile.Instance.UniqueTeamName;

		// Get welcome message
		if (LocalizationManager.Instance != null)
			ClanChatController.AfterCreationMessage = LocalizationManager.Instance.GetLocalizedString("ID_CLANS_CHAT_WELCOME_MESSAGE");

		// Subscribed here and removed in OnDestroy, so each bridge answers profile ID requests
		// only while it exists.
		ClanPlayerInfoBelvinia.OnPlayerProfileIDRequested += GetPlayersProfileID;
	}

	void OnDestroy()
	{
		// Static event: without this the destroyed bridge would stay subscribed and still be
		// invoked.
		ClanPlayerInfoBelvinia.OnPlayerProfileIDRequested -= GetPlayersProfileID;
	}

	/// <summary>
	/// Answers synchronously: the callback runs before this method returns.
	/// </summary>
	void GetPlayersProfileID(Action<string> callback)
	{
		// Need to use profile ID since this is the one that is used when making clan members list.
		callback(PlayerProfile.Instance.GetProfile().Id);
	}

}
