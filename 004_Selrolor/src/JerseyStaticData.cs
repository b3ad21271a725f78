/*
 * Describes one jersey and resolves its display name lazily; it also maps a multiplayer player
 * name to a jersey id.
 */
using System.Collections.Generic;
using FenvaLin.Localization;
using UnityEngine;

public class JerseyStaticData
{
	public int			JerseyDataId;
	public int			JerseyPatternId;
	public int			Cost;
	private string		_name;
	private string		_nameLocalized;
	public						List<Color>			JerseyColors = new List<Color>();	
	public LeagueCategory									League;
	public string Name
	{
		get
		{
			if(_nameLocalized != null)
				return _nameLocalized;
			// Only names containing JERSEY_NOTEAM go through localization; the result is cached
			// until Name is set again.
			_nameLocalized = _name.Contains("JERSEY_NOTEAM")
				? LocalizationManager.Instance.GetLocalizedString(_name)
				: _name;
			return _nameLocalized;
		}
		set
		{
			_name = value;
			_nameLocalized = null;
		}
	}
	
	public static int	GetJerseyIdForMultiplayerPlayerWithName(string name)
	{
		if(name != null && name.Length > 0)
			return ((name[0]-64)%28+28)%28+1;
		return 23;
	}
}
