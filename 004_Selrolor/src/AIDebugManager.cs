/*
 * Keeps bounded in-memory AI debug logs: one shared list of every message and one list per
 * strategy-executor id, each capped at MAX_MSGS by dropping the oldest entry. AddMessage stamps a
 * message with the timer label, team id and executor name, then writes it to both lists.
 * GetLogsForTeam reads one list back as newline-joined text, and id 0 (no team) selects the shared
 * list.
 */
using System.Collections.Generic;

public class AIDebugManager: Singleton<AIDebugManager>
{
	/// <summary>
	/// When a list already holds this many entries, its oldest is removed before each add, so a
	/// list never grows past 20.
	/// </summary>
	public const int MAX_MSGS = 20;
	public List<string> Messages;
	public Dictionary<int, List<string>> CyclistMessages;
	public AIDebugWindow Window;

	protected AIDebugManager()
	{
		Reset();
	}

	public void Reset()
	{
		Messages = new List<string>();
		CyclistMessages = new Dictionary<int, List<string>>();
	}

	public string GetAllLogs()
	{
		return GetLogsForTeam(null);
	}

	public string GetLogsForTeam(Team team)
	{
		// A null team maps to id 0, which GetMessages treats as the shared list; an unseen
		// executor id gets an empty list registered and returned.
		List<string> messages = GetMessages(team != null ? team.StrategyExecutor.AssignedId : 0);
		string log = string.Empty;
		for(int i = 0; i < messages.Count; ++i)
		{
			if(i > 0)
			{
				log += "\n";
			}
			log += messages[i];
		}
		return log;
	}

	public void AddMessage(Team team, string msg)
	{
		string finalMsg = "["+GameplayUI.Instance.BottomUI.LabelTimer.text+"]"+"[T#"+(team.Data.StaticData != null ? team.Data.StaticData.TeamId.ToString() : "P")+"]["+(team.StrategyExecutor != null ? team.StrategyExecutor.Data.Name : "NULL")+"] "+msg;
		AddMessage(finalMsg, Messages);
		// Without a strategy executor, cyclistMessages stays null and the private AddMessage skips
		// it, so the message lands only in the shared list.
		List<string> cyclistMessages = team.StrategyExecutor != null && CyclistMessages.ContainsKey(team.StrategyExecutor.AssignedId) ? CyclistMessages[team.StrategyExecutor.AssignedId] : null;
		if(cyclistMessages == null && team.StrategyExecutor != null)
		{
			cyclistMessages = new List<string>();
			CyclistMessages.Add(team.StrategyExecutor.AssignedId, cyclistMessages);
		}
		AddMessage(finalMsg, cyclistMessages);
	}

	private void AddMessage(string msg, List<string> list)
	{
		if(list != null)
		{
			if(list.Count >= MAX_MSGS)
			{
				list.RemoveAt(0);
			}
			list.Add(msg);
		}
	}

	private List<string> GetMessages(int id)
	{
		if(id == 0)
		{
			return Messages;
		}
		List<string> msgs = CyclistMessages.ContainsKey(id) ? CyclistMessages[id] : null;
		if(msgs == null)
		{
			msgs = new List<string>();
			CyclistMessages.Add(id, msgs);
		}
		return msgs;
	}
}
