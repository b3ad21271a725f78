/*
 * On start, unless a mandatory tutorial is running, loads the player's seen custom-message IDs and
 * all message data, drops seen IDs whose message no longer exists, keeps only messages inside
 * their date window that have not reached their allowed display count, and shows them one at a
 * time in a single modal. Each message's confirm callback is ShowNextMessagePopupOrClose itself,
 * so messages chain by messageIndexToShow. After the last one, the IDs opened in this run are
 * appended to the seen list and saved to the profile. Seen IDs are stored with repeats, one entry
 * per display, which is how display counts are tallied.
 */
using System.Collections.Generic;
using FenvaLin.Player;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
	public class CustomMessageController : MonoBehaviour
	{
		[SerializeField]
		private CustomMessageModal customMessageModal;
		private List<CustomMessageData> messages;
		private List<int> idsOfDisplayedMessages;
		private List<int> idsOfMessagesOpenedInCurrentProcess = new List<int>();
		private int messageIndexToShow;
		private bool modalOpened;

		private void Start()
		{
		    
		    // Returning here leaves every list except idsOfMessagesOpenedInCurrentProcess unset,
		    // so nothing is shown for the rest of this component's life.
		    if ( TutorialController.IsMandatoryTutorialInProgress() )
		    {
		        return;
		    }
		    
			idsOfDisplayedMessages = Singleton<PlayerProfile>.Instance.GetSeenCustomMessages();
			messages = Singleton<GameDataManager>.Instance.CustomMessagesData;

			idsOfDisplayedMessages = RemoveRecordsOfMessagesNoPresentInSpreadsheet(idsOfDisplayedMessages, messages);
			messages = FilterMessagesValidToShow(messages);
			if (messages.Count > 0)
			{
				ShowNextMessagePopupOrClose();
			}
		}

		/// <summary>
		/// Keeps a seen ID only if some message has that ID, and tests each entry separately, so
		/// repeats of a kept ID all stay. Example: seen [3, 3, 9] with messages having IDs 3 and 5
		/// gives [3, 3].
		/// </summary>
		private List<int> RemoveRecordsOfMessagesNoPresentInSpreadsheet(List<int> idsOfDisplayedMessages, List<CustomMessageData> messages)
		{
			// Walking backwards means RemoveAt never shifts an entry that has not been visited
			// yet.
			for (int idDisplayed = idsOfDisplayedMessages.Count - 1; idDisplayed >= 0; idDisplayed--)
			{
				bool hasBeenSpreadsheeted = false;
				for (int message = 0; message < messages.Count; message++)
				{
					if (idsOfDisplayedMessages[idDisplayed].Equals(messages[message].ID))
					{
						hasBeenSpreadsheeted = true;
					}
				}
				if (!hasBeenSpreadsheeted)
				{
					idsOfDisplayedMessages.RemoveAt(idDisplayed);
				}
			}

			return idsOfDisplayedMessages;
		}

		private List<CustomMessageData> FilterMessagesValidToShow(List<CustomMessageData> _messages)
		{
			// Seen messages are filtered last, against the already pruned seen list.
			_messages = FilterOutNotStarted(_messages);
			_messages = FilterOutPastEnd(_messages);
			_messages = FilterOutSeenMessages(_messages, idsOfDisplayedMessages);
			return _messages;
		}

		private List<CustomMessageData> FilterOutNotStarted(List<CustomMessageData> _messages)
		{
			for (int index = _messages.Count - 1; index >= 0; index--)
			{
				// The comparison is strict, so a message whose start equals the current server
				// time is kept.
				if (_messages[index].dateStart > ServerTime.Now)
				{
					_messages.RemoveAt(index);
				}
			}
			return _messages;
		}

		private List<CustomMessageData> FilterOutPastEnd(List<CustomMessageData> _messages)
		{
			for (int index = _messages.Count - 1; index >= 0; index--)
			{
				// A message whose end equals the current server time is still kept.
				if (_messages[index].dateEnd < ServerTime.Now)
				{
					_messages.RemoveAt(index);
				}
			}
			return _messages;
		}

		/// <summary>
		/// Counts how often each message ID appears in the seen list and drops the message once
		/// that count reaches countOfDisplays. Example: ID 7 seen twice is removed with
		/// countOfDisplays 2 and kept with 3. A countOfDisplays of zero or less removes the message
		/// even if it was never seen.
		/// </summary>
		private List<CustomMessageData> FilterOutSeenMessages(List<CustomMessageData> _messages, List<int> idsOfDisplayedMessages)
		{
			//remove seen messages
			List<CustomMessageData> toRemove = new List<CustomMessageData>();

			for (int i = 0; i < _messages.Count; i++)
			{
				//count hit of this message
				int seens = 0;
				for (int index = 0; index < idsOfDisplayedMessages.Count; index++)
				{
					if (_messages[i].ID.Equals(idsOfDisplayedMessages[index]))
					{
						seens++;
					}
				}

				if (seens >= _messages[i].countOfDisplays)
				{
					//we have already seen this message
					toRemove.Add(_messages[i]);
				}
			}

			// Removal happens after the counting loop so that loop's indexes over _messages stay
			// valid.
			for (int i = 0, count = toRemove.Count; i < count; i++)
			{
				_messages.Remove(toRemove[i]);
			}

			return _messages;
		}

		private void ShowNextMessagePopupOrClose()
		{
			// True while messageIndexToShow is a valid index. With two messages, calls at index 0
			// and 1 show them and the call at index 2 takes the closing branch.
			if (messages.Count >= messageIndexToShow + 1)
			{
				// The ID is recorded when the message is opened, not when it is confirmed.
				idsOfMessagesOpenedInCurrentProcess.Add(messages[messageIndexToShow].ID);
				SetupModalAndShow(messages[messageIndexToShow], ShowNextMessagePopupOrClose);
				messageIndexToShow += 1;
			}
			else
			{
				AddMessagesIdToListOfDisplayed(idsOfMessagesOpenedInCurrentProcess);
				// Resetting the flag lets a later SetupModalAndShow open the modal through the
				// ScreenManager again.
				modalOpened = false;
				customMessageModal.onConfirm();
			}
		}

		private void SetupModalAndShow(CustomMessageData messageData, System.Action onMessageClosedCallback)
		{
			customMessageModal.Setup(messageData, onMessageClosedCallback);
			// Only the first message opens the modal. Later messages just call Setup again on the
			// modal that is already open.
			if (!modalOpened)
			{
				ScreenManager.Instance.OpenInteractiveElement(customMessageModal);
				modalOpened = true;
			}
		}

		private void AddMessagesIdToListOfDisplayed(List<int> ids)
		{
			// Clearing the list after appending keeps a second call from adding the same IDs
			// twice. The full list, repeats included, is then written to the profile.
			idsOfDisplayedMessages.AddRange(ids);
			ids.Clear();
			Singleton<PlayerProfile>.Instance.SetCustomMessagesSeen(idsOfDisplayedMessages);
		}
	}
}
