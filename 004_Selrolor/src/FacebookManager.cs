/*
 * Wraps the Facebook Unity SDK in a singleton that tracks a private state value and caches the
 * signed-in user's profile, photo and friend list. Init starts the SDK. After login, OnLoggedIn
 * fires two independent requests, one for profile info and one for the profile picture, and
 * whichever callback finishes second reports success. GetFriends fetches the friend list,
 * downloads each friend's picture strictly one after another, then appends the current user and
 * returns the list. Every picture load is a Graph call that returns the image address, followed by
 * a coroutine download, and several public calls refuse to run unless the state is INITIALIZED.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Facebook.Unity;
using Facebook.MiniJSON;

using Selrolor.FenvaLin;
using FenvaLin.Localization;

/// <summary>
/// Holds one friend entry. The constructor takes the name first and the id second, and Photo stays
/// null until that person's picture download succeeds.
/// </summary>
public class FacebookUser
{
	public string ID;
	public string Name;
	public Texture Photo;

	public FacebookUser(string _name, string _id)
	{
		this.Name = _name;
		this.ID = _id;
	}
}

public class FacebookManager : Singleton<FacebookManager>
{
	#region public parts

	public delegate void Callback();
	public delegate void ErrorCallback(string error);
	public delegate void FriendsCallback(List<FacebookUser> friends);
	public delegate void LoadPictureCallback(Texture texture);

	/// <summary>
	/// True once the /me info request has succeeded and profile is stored, even if the profile
	/// picture has not arrived yet. Logout sets it back to false.
	/// </summary>
	public bool IsLoggedIn
	{
		get
		{
			return profile != null;
		}
	}
	
	/// <summary>
	/// Only the first call in NOT_INITIALIZED does anything. Later calls return at once, including
	/// those OnApplicationPause makes while the SDK is still starting. SetInit moves the state to
	/// INITIALIZED when the SDK reports ready.
	/// </summary>
	public void Init()
	{
		if (state != FacebookManagerState.NOT_INITIALIZED)
			return;
		
		state = FacebookManagerState.INITIALIZING;
		
		FB.Init(SetInit, OnHideUnity);
	}

	/// <summary>
	/// Starts both halves of the login fetch in parallel. GetInfoCallback and MyPictureCallback
	/// each set their own flag, and only the one that finds the other flag already set fires the
	/// login callback, if one is set. The picture is requested at 128 by 128.
	/// </summary>
	public void OnLoggedIn()
	{
		state = FacebookManagerState.INITIALIZED;
        
        FB.API("/me?fields=id,name", HttpMethod.GET, GetInfoCallback);

        LoadPicture(GetPictureURL("me", 128, 128, null), MyPictureCallback);
	}

	/// <summary>
	/// Runs synchronously: it clears every cached value, so IsLoggedIn becomes false and the next
	/// GetFriends refetches, then invokes callback before returning. In any state other than
	/// INITIALIZED it returns without calling callback.
	/// </summary>
	public void Logout(Callback callback)
	{
		if (state != FacebookManagerState.INITIALIZED)
			return;
		
		state = FacebookManagerState.LOGGING_OUT;

        FB.LogOut();

		profile = null;
		profileTexture = null;

		hasLoadedProfileInfo = false;
		hasLoadedProfilePhoto = false;

		friends = null;
		friendIds = null;
		
		state = FacebookManagerState.INITIALIZED;
		
		if (callback != null)
			callback();
	}

	/// <summary>
	/// Only one request is tracked, so storing the callbacks replaces those of any earlier caller.
	/// A cached list is returned immediately with no network call. Otherwise LoadFriends sets
	/// RETRIEVING_FRIENDS, so a second call during loading gets the wrong-state error.
	/// </summary>
	public void GetFriends(FriendsCallback callback, ErrorCallback errorCallback)
	{
		if (state != FacebookManagerState.INITIALIZED)
		{
			if (errorCallback != null)
				errorCallback("FacebookManager::GetFriends - Wrong state on FacebookManager " + state);
			
			return;
		}
		
		this.friendsCallback = callback;
		this.friendsErrorCallback = errorCallback;
		
		if (this.friends != null)
		{
			if (this.friendsCallback != null)
				this.friendsCallback(this.friends);
		}
		else
		{
			LoadFriends();
		}
	}

	#region player info
	
	public string GetUserName()
	{
		if (profile == null)
			return string.Empty;
		
		// Reads the name key, the only field DeserializeJSONProfile keeps.
		return profile["name"];
	}
	
	public string GetUserId()
	{
		if (profile == null)
			return string.Empty;
		
		// The id comes from the SDK's current access token, not from the profile; profile only
		// gates whether it is returned.
		return AccessToken.CurrentAccessToken.UserId;
	}

    public string GetAppId()
    {
        if (state != FacebookManagerState.INITIALIZED)
            return string.Empty;

        return FB.AppId;
    }

	public string GetAccessToken()
	{
		if (profile == null)
			return string.Empty;
		
		return AccessToken.CurrentAccessToken.TokenString;
	}
	
	public Texture GetProfilePicture()
	{
		return this.profileTexture;
	}

	#endregion

	#region invite friends

	/// <summary>
	/// When not logged in, callback still runs at once, so the caller cannot tell a skipped invite
	/// from a finished one. Message and title are localized strings, and friendIds is null until a
	/// friend list has been loaded.
	/// </summary>
	public void InviteFriends(Callback callback)
	{
		if (!IsLoggedIn)
		{
			if (callback != null)
				callback();
			
			return;
		}
		
		this.inviteFriendsCallback = callback;

        string message = LocalizationManager.Instance.GetLocalizedString("ID_FB_INVITE_MSG");
        string title = LocalizationManager.Instance.GetLocalizedString("ID_FB_INVITE_TITLE");

        FB.AppRequest(message,
                      null,
                      null,
                      this.friendIds,
                      null,
                      string.Empty,
                      title,
                      FriendCallback);
	}

    /// <summary>
    /// Calls the stored invite callback whatever the result holds, success or error.
    /// </summary>
    private void FriendCallback(IResult result)
    {
        if (inviteFriendsCallback != null)
            inviteFriendsCallback();
    }

	#endregion

	#endregion

	#region private parts
	
	/// <summary>
	/// Decides which public calls may run. INITIALIZED is the idle state that every finished or
	/// failed operation shown here returns to.
	/// </summary>
	private enum FacebookManagerState
	{
		NOT_INITIALIZED,
		INITIALIZING,
		INITIALIZED,
		LOGGING_IN,
		LOGGING_OUT,
		RETRIEVING_FRIENDS,
	}

	private FacebookManagerState state = FacebookManagerState.NOT_INITIALIZED;

    private Dictionary<string, string> profile = null;
    private Texture profileTexture = null;

	private Callback loginCallback = null;
	private ErrorCallback loginErrorCallback = null;

	private FriendsCallback friendsCallback = null;
	private ErrorCallback friendsErrorCallback = null;

    private Callback inviteFriendsCallback = null;

	/// <summary>
	/// Set by the two login callbacks so the later one knows both halves are done; Logout clears
	/// them.
	/// </summary>
	private bool hasLoadedProfileInfo = false;
	private bool hasLoadedProfilePhoto = false;

	private List<FacebookUser> friends;
    /// <summary>
    /// Ids in the same order as friends but without the current user, who is appended to friends
    /// only after this array is filled.
    /// </summary>
    private string[] friendIds;

	/// <summary>
	/// Index of the friend whose picture is being downloaded; pictures are requested one at a time
	/// in list order.
	/// </summary>
	private int friendPhotosRequestControl = 0;
   
    /// <summary>
    /// Called by FB.Init once the SDK is ready. ActivateApp logs an app activation event.
    /// </summary>
    private void SetInit()
    {
        state = FacebookManagerState.INITIALIZED;

        FB.ActivateApp();
    }
	
	private void OnHideUnity(bool isGameShown)
	{
	}
	
	private void LoadFriends()
	{
		state = FacebookManagerState.RETRIEVING_FRIENDS;

        FB.API("/me/friends", HttpMethod.GET, GetFriendsCallback);
	}

	/// <summary>
	/// Parses the raw Graph JSON, expecting a data array of objects with name and id. For example,
	/// two entries give a friends list of 2 and a friendIds array of length 2. A missing data key
	/// reports a format error, and an empty list skips picture loading and finishes at once with
	/// only the current user.
	/// </summary>
	private void GetFriendsCallback(IGraphResult response)
	{
		if (response.Error != null)
		{
			state = FacebookManagerState.INITIALIZED;
			
			if (friendsErrorCallback != null)
				friendsErrorCallback(response.Error);
		}
		else
		{
			Dictionary<string, object> responseDic = Json.Deserialize(response.RawResult) as Dictionary<string, object>;
			
			object obj = new object();
			
			if (responseDic.TryGetValue("data", out obj))
			{
				List<object> dataList = (List<object>) obj;
				
				friends = new List<FacebookUser>();
                friendIds = new string[dataList.Count];
                int cont = 0;
				foreach (Dictionary<string, object> entryDic in dataList)
				{
					FacebookUser user = new FacebookUser((string)entryDic["name"], (string) entryDic["id"]);
					friends.Add(user);

                    friendIds[cont] = user.ID;
                    cont++;
				}

				if(friends.Count > 0)
				{
					friendPhotosRequestControl = 0;

                    // Starts the picture chain at index 0; GetFriendsPictureCallback requests each
                    // next one.
                    LoadPicture(GetPictureURL(friends[0].ID, 128, 128, null), GetFriendsPictureCallback);
				}
				else
				{
					IncludeUserOnFriendList();

					state = FacebookManagerState.INITIALIZED;
					
					if (friendsCallback != null)
						friendsCallback(friends);
				}
			}
			else
			{
				state = FacebookManagerState.INITIALIZED;
				if(friendsErrorCallback != null)
				{
					friendsErrorCallback("Response Wrong Format");
				}
			}
		}
	}

	private void IncludeUserOnFriendList()
	{
		FacebookUser user = new FacebookUser(GetUserName(), GetUserId());
		user.Photo = GetProfilePicture();
		friends.Add(user);
	}

	/// <summary>
	/// With 3 friends the index runs 0, 1, 2. After the third picture it equals Count, so the
	/// current user is appended, giving 4 entries, and the list is returned. Any null texture stops
	/// the chain and reports an error instead.
	/// </summary>
	private void GetFriendsPictureCallback(Texture texture)
	{
		if(texture == null)
		{
			state = FacebookManagerState.INITIALIZED;

			if (friendsErrorCallback != null)
				friendsErrorCallback("Friend picture could not be loaded");
		}
		else
		{
			friends[friendPhotosRequestControl].Photo = texture;
			friendPhotosRequestControl++;

			if(friendPhotosRequestControl < friends.Count)
			{
                LoadPicture(GetPictureURL(friends[friendPhotosRequestControl].ID, 128, 128, null), GetFriendsPictureCallback);
			}
			else
			{
				IncludeUserOnFriendList();

				state = FacebookManagerState.INITIALIZED;

				if (friendsCallback != null)
					friendsCallback(friends);
			}
		}
	}

	/// <summary>
	/// On success the profile keeps only the name. The login callback waits until MyPictureCallback
	/// has also succeeded.
	/// </summary>
	private void GetInfoCallback(IGraphResult result)
	{
		if (result.Error != null)
		{
			state = FacebookManagerState.INITIALIZED;

			if (loginErrorCallback != null)
				loginErrorCallback(result.Error);
		}
		else
		{
            profile = DeserializeJSONProfile(result.RawResult);
			hasLoadedProfileInfo = true;
			
			if (hasLoadedProfilePhoto)
			{
				state = FacebookManagerState.INITIALIZED;
				
				if (loginCallback != null)
					loginCallback();
			}
		}
	}

	/// <summary>
	/// A null texture reports an error even if the info half succeeded. hasLoadedProfilePhoto stays
	/// false, so a later GetInfoCallback will not report success either.
	/// </summary>
	private void MyPictureCallback(Texture texture)
	{
		if (texture == null)
		{
			state = FacebookManagerState.INITIALIZED;

			if (loginErrorCallback != null)
				loginErrorCallback("Profile picture could not be loaded");
		}
		else
		{
			this.profileTexture = texture;
			hasLoadedProfilePhoto = true;

			if (hasLoadedProfileInfo)
			{
				state = FacebookManagerState.INITIALIZED;

				if (loginCallback != null)
					loginCallback();
			}
		}
	}
	
	/// <summary>
	/// Returns an empty dictionary when the response has no name.
	/// </summary>
	private Dictionary<string, string> DeserializeJSONProfile(string response)
	{
		Dictionary<string, string> profile = new Dictionary<string, string>();
		
        Dictionary<string, object> responseObject = Json.Deserialize(response) as Dictionary<string, object>;
		
		object nameH;
		if (responseObject.TryGetValue("name", out nameH))
			profile["name"] = (string)nameH;
		
		return profile;
	}

    /// <summary>
    /// Bypasses the Graph API and downloads the public picture address directly through Coroutiner.
    /// With a null or empty id, or a failed download, callback is never called.
    /// </summary>
    public void LoadProfilePictureWithoutFacebookAPI(string facebookId, LoadPictureCallback callback)
    {
        if (facebookId != null && facebookId.Length > 0)
        {
            string url = "http://graph.facebook.com/" + facebookId + "/picture?type=normal";
            Coroutiner.StartCoroutine(LoadProfilePicture(url, callback));
        }
    }

    /// <summary>
    /// Fetches JSON, walks picture, then data, then url through Hashtable lookups, and downloads
    /// that image. Callback runs only when the url key is found and the second download completes.
    /// </summary>
    IEnumerator LoadProfilePictureData(string dataUrl, LoadPictureCallback callback)
    {
        WWW pictureLink = new WWW(dataUrl);
        yield return pictureLink;
        
        if (pictureLink.isDone)
        {
            object responseObj = MiniJSON.JsonDecode(pictureLink.text);
            
            if (responseObj is Hashtable)
            {
                Hashtable responseHashtable = responseObj as Hashtable;
                Hashtable pictureHashtable = Helpers.GetHashtableValueFromHashtableIfExists(responseHashtable, "picture");
                Hashtable dataHashtable = Helpers.GetHashtableValueFromHashtableIfExists(pictureHashtable, "data");
                
                if (dataHashtable != null && dataHashtable.ContainsKey("url"))
                {
                    WWW pictureItself = new WWW(dataHashtable["url"] as string);
                    yield return pictureItself;
                    
                    if (pictureItself.isDone)
                    {
                        if (callback != null)
                            callback(pictureItself.texture);
                    }
                }
            }
        }
        
        yield return null;
    }

    IEnumerator LoadProfilePicture(string pictureUrl, LoadPictureCallback callback)
    {
        WWW pictureItself = new WWW(pictureUrl);
        yield return pictureItself;
        
        if (pictureItself.isDone && pictureItself.error == null)
        {
            if (callback != null)
                callback(pictureItself.texture);
        }
        
        yield return null;
    }
    
    /// <summary>
    /// Example: GetPictureURL("me", 128, 128, null) gives
    /// "/me/picture?g&amp;width=128&amp;height=128&amp;redirect=false". Because redirect=false is
    /// always appended, query is never empty and the "?g" prefix is always added. With
    /// redirect=false the Graph call returns JSON holding the image address rather than the image.
    /// </summary>
    private string GetPictureURL(string facebookID, int? width = null, int? height = null, string type = null)
    {
        string url = string.Format("/{0}/picture", facebookID);
        string query = width != null ? "&width=" + width : string.Empty;
        query += height != null ? "&height=" + height : string.Empty;
        query += type != null ? "&type=" + type : string.Empty;
        query += "&redirect=false";

        if (query != string.Empty)
        {
            url += "?g" + query;
        }

        return url;
    }

    private IEnumerator LoadPictureEnumerator(string url, LoadPictureCallback callback)
    {
        WWW www = new WWW(url);
        yield return www;

        if (callback != null)
        {
            callback(www.texture);
        }
    }

    /// <summary>
    /// Works in two steps: a Graph call for the picture JSON, then a coroutine on this component to
    /// download the image. A Graph error calls callback with null, which the picture callbacks
    /// treat as failure.
    /// </summary>
    private void LoadPicture(string url, LoadPictureCallback callback)
    {
        FB.API(url, HttpMethod.GET, (IGraphResult result) =>
               {
            if (result.Error != null)
			{
                if (callback != null)
                    callback(null);
                return;
			}

            string imgUrl = DeserializePictureURLString(result.RawResult);
            StartCoroutine(LoadPictureEnumerator(imgUrl, callback));
        });
    }

    private string DeserializePictureURLString(string response)
    {
        return DeserializePictureURLObject(Json.Deserialize(response));
    }

    /// <summary>
    /// Expects {"data": {"url": ...}} and returns null when data has no url.
    /// </summary>
    private string DeserializePictureURLObject(object pictureObj)
    {
        Dictionary<string, object> urlDic = (Dictionary<string, object>)((Dictionary<string,object>) pictureObj)["data"];
        
        object urlH = null;
        if (urlDic.TryGetValue("url", out urlH))
            return (string) urlH;
        
        return null;
    }

    /// <summary>
    /// On resume (pauseStatus false) logs an activation event, or starts the SDK if it is not yet
    /// initialized. Init's state check keeps repeated resumes from starting it twice.
    /// </summary>
    public void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            // Check if FB is initialized
            if (FB.IsInitialized)
            {
                // Signal an app activation App Event
                FB.ActivateApp();
            }
            else
            {
                // Continue with Facebook SDK
                Init();
            }
        }
    }
    #region Analytics manager
    /// <summary>
    /// iapName is added as the IAPName parameter only when it is not null; amount and currency go
    /// straight to FB.LogPurchase.
    /// </summary>
    public void PurchaseMadeAnalytics(float amountSpent, string currencyISO, string iapName)
    {
        Dictionary<string,object> parameters = new Dictionary<string, object>();
        if (iapName != null)
            parameters["IAPName"] = iapName;

        FB.LogPurchase(amountSpent, currencyISO, parameters);
    }
    #endregion

	#endregion
}
