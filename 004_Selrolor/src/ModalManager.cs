/*
 * Returns modal controllers by name from two parallel lists filled in the inspector, where index i
 * of modalNames names modals[i]. Instance finds the scene object on first use and caches it.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using Spine.Unity;
using FenvaLin.PlayerProfileModalSystem.RidersList;
using FenvaLin.Monetary;
using DG.Tweening;
using Facebook.Unity;
using static ES2;
using Selrolor.FenvaLin.Catalogues;
using Selrolor.FenvaLin.Catalogs.Products;
using Selrolor.FenvaLin;
using Selrolor.FenvaLin.Catalogs;
using Selrolor.FenvaLin.GameData.Equipment.Bike;

public class ModalManager : MonoBehaviour 
{
	private static ModalManager _Instance = null;
	public static ModalManager Instance 
	{
		get 
		{
			if (_Instance == null)
			{
				_Instance = ModalManager.FindObjectOfType<ModalManager>();
			}

			return _Instance;
		}
	}

	public List<string> modalNames = new List<string>();
	public List<AbstractModalController>modals = new List<AbstractModalController>();

	public T GetModal<T>(string name) where T:class
	{
		// The "Modal" suffix is added if missing, so "Shop" and "ShopModal" both look up
		// "ShopModal".
		name = GetCorrectPopupName(name);
		var popupIndexInList = modalNames.IndexOf(name);
		// Returns null for an unknown name, for a name whose index has no matching controller, and
		// for a controller that is not a T.
		if (popupIndexInList < 0 || popupIndexInList >=modals.Count)
			return null;
		return modals[popupIndexInList] as T;
	}

	private string GetCorrectPopupName(string defaultName)
	{
		if (defaultName.EndsWith("Modal"))
		{
			return defaultName;
		}
		else
		{
			return defaultName + "Modal";
		}
		
	}
}
