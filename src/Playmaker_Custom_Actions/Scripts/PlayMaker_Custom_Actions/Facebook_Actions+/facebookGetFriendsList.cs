/*
 * Fetches the user's Facebook friends into PlayMaker arrays of ids, names, picture URLs and
 * downloaded textures. A coroutine first finds or creates the "FacebookActionTaskManager" object
 * and waits for the SDK to initialize. It then queries friends directly if "user_friends" is
 * already granted, and otherwise logs in asking for that permission first. GetFriendsCallback
 * parses the Graph response and sizes the four arrays. downloadFriendPhoto then loads the pictures
 * one at a time through the shared downPhotoNum counter and fires successEvent after the last one.
 */
using Facebook.MiniJSON;
using HutongGames.PlayMaker;
using System.Collections.Generic;
using System.Collections;
using Facebook.Unity;
using UnityEngine;
using System.Linq;
using System;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Facebook Actions+")]
	public class facebookGetFriendsList : FsmStateAction 
	{
		[UIHint(UIHint.Description)]
		public string des = "Get friends who are already playing the game. Limit at 100 results. Using native PlayMaker Array";

		#region RESULT
		[ActionSection("RESULT ARRAY")]
		[UIHint(UIHint.Variable)]
		public FsmArray friendId;

		[UIHint(UIHint.Variable)]
		public FsmArray friendFullName;

		[UIHint(UIHint.Variable)]
		public FsmArray friendProfileImg;  

		[UIHint(UIHint.Variable)]
		public FsmArray friendPhotoLink;

		[UIHint(UIHint.Variable)]
		public FsmString infoPreview;

		#endregion	RESULT

		[ActionSection ("EVENTS")]
		[RequiredField]
		public FsmEvent successEvent;
		[RequiredField]
		public FsmEvent errorEvent;
		[RequiredField]
		public FsmEvent userCancelEvent;

		GameObject taskMngGo;
		/// <summary>
		/// Requested together when logging in, so a single login dialog grants both the profile and
		/// the friends list.
		/// </summary>
		private static readonly List<string> readPermissions = new List<string>() { "public_profile", "user_friends" };
		/// <summary>
		/// Index of the next picture to download. It is shared between downloadFriendPhoto and its
		/// callback.
		/// </summary>
		int downPhotoNum;
		public override void OnEnter()
		{
			// Must be reset on every entry, or a second run would begin downloading past the end
			// of the arrays.
			downPhotoNum = 0;
			//this couroutione ensure your call will be done once init is complete
			base.StartCoroutine(checkForFacebookInit());
		}

		//Check if Facebook Init Finished
		private IEnumerator checkForFacebookInit()
		{
			if(GameObject.Find("FacebookActionTaskManager") == null)
			{
				taskMngGo = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("FacebookActionTaskManager", typeof(GameObject)));
				taskMngGo.name = "FacebookActionTaskManager";
			}
			else
			{
				taskMngGo = GameObject.Find("FacebookActionTaskManager");
			}

			if(!FB.IsInitialized){
				Debug.Log("Do init");
				
				while(!FB.IsInitialized)
				{
					yield return new WaitForEndOfFrame();
				}
				
				Debug.Log("Did initialized");
			}


			//startLogInSequence
			if (FB.IsLoggedIn)
			{
				if(Application.isEditor){
					Debug.Log("Already Logged in, If you see 2 Errors show up right below, just ignore that. It happens in Editor only");
				}

				if(checkIfPermissionExist){
					GetFriends();
				}
				else{
					loginAskForFriendPermission();
				}
			}
			else
			{
				loginAskForFriendPermission();
			}
		}




		private bool checkIfPermissionExist{
			get
			{
				// Casts the token's permissions to List<string> so it can call Contains on the
				// granted permission names.
				if(FB.IsLoggedIn && (AccessToken.CurrentAccessToken.Permissions as List<string>).Contains("user_friends")){
					return true;

				}
				return false;
			}
		}

		private void loginAskForFriendPermission()
		{

			// It is generally good behavior to split asking for read and publish
			// permissions rather than ask for them all at once.
			//
			// In your own game, consider postponing this call until the moment
			// you actually need it.
			FB.LogInWithReadPermissions(
				permissions: readPermissions,
				callback: (ILoginResult result) =>
				{
					Debug.Log("LoginCallback");
					// On success the callback only logs, then falls through to GetFriends below.
					if (FB.IsLoggedIn)
					{
						Debug.Log("Logged in with ID: " + AccessToken.CurrentAccessToken.UserId + "\nGranted Permissions: " +
						          Facebook.Unity.Utilities.ToCommaSeparateList(AccessToken.CurrentAccessToken.Permissions));

					}else
					{
						// An error or a cancel returns early. A failed login with neither set
						// still falls through to GetFriends.
						if (result.Error != null)
						{
							Debug.LogError(result.Error);
							Fsm.Event (errorEvent);
							return;
						}
						else if (result.Cancelled)
						{
							Fsm.Event (userCancelEvent);
							Debug.Log("Cancelled");
							return;
						}
					}
					// Shared by the successful login and by a failure that reports neither an
					// error nor a cancel.
					GetFriends();return;
				});
		}




		private void GetFriends()
		{
			// Asks for id, name and a 128x128 picture, capped at 100 friends per call.
			string queryString = "/me/friends?fields=id,name,picture.width(128).height(128)&limit=100";
			FB.API(queryString, HttpMethod.GET, GetFriendsCallback);
		}

		private void GetFriendsCallback(IGraphResult result)
		{
			Debug.Log("GetFriendsCallback");
			
			// Only an error stops here. A cancel fires userCancelEvent, and parsing still
			// continues.
			if (result.Error != null)
			{
				Debug.LogError(result.Error);
				Fsm.Event (errorEvent);
				return;
			}
			else if (result.Cancelled)
			{
				Fsm.Event (userCancelEvent);
			}

			Debug.Log(result.RawResult);
			infoPreview.Value = result.RawResult;
			Dictionary<string, object> dict = Json.Deserialize (result.RawResult) as Dictionary<string, object>;

			// The friends are the objects under "data", one dictionary per friend.
			List<object> resultList = (List<object>) dict["data"];
			int _friendCount = resultList.Count;
			Debug.Log("Found friends on FB, _friendCount ... " + _friendCount);

			// All four arrays are resized to the same count, so index i refers to the same friend
			// in each of them.
			friendId.Resize(_friendCount);
			friendFullName.Resize(_friendCount);
			friendProfileImg.Resize(_friendCount);
			friendPhotoLink.Resize(_friendCount);

			//loop through your _friendCount
			for (int i  = 0; i  < _friendCount ; i++) {

				//add to local array list
				string currentFriendId = getDataValueForKey((Dictionary<string, object>)resultList[i],"id");
				string currentFriendName = getDataValueForKey((Dictionary<string, object>)resultList[i], "name");				
				friendFullName.Set(i, currentFriendName);
				friendId.Set(i, currentFriendId);
				// Stores each friend's picture URL, which downloadFriendPhoto later reads back by
				// index.
				friendPhotoLink.Set (i , GraphHelper.DeserializePictureURL (resultList[i]));

			}
			downloadFriendPhoto();
		}

		private  void downloadFriendPhoto()
		{
			// With zero friends this fires success at once, without starting any download.
			if(downPhotoNum >= friendFullName.Length)
			{
				Fsm.Event(successEvent);
				return;
			}

			Debug.Log("Start Download: " + friendFullName.Get(downPhotoNum));

			// Each download starts the next one from its callback, so pictures load in order, one
			// request at a time.
			GraphHelper.LoadImgFromURL(friendPhotoLink.Get(downPhotoNum).ToString(), (pictureTexture) => 
			                           {
				if (pictureTexture != null) 
				{
					friendProfileImg.Set(downPhotoNum, pictureTexture);
				}
				// The counter advances even when the texture is null, so a failed picture leaves
				// an empty slot and the chain continues.
				downPhotoNum ++;
				if(friendFullName.Length > downPhotoNum)
				{
					downloadFriendPhoto();
					Debug.Log("Finish Download " + downPhotoNum);
				}
				else
				{
					Debug.Log("ALL DONE Download");
					Fsm.Event(successEvent);
				}

			});
		}
		/// <summary>
		/// Returns an empty string when the key is missing. If the value is present but not a
		/// string, the cast throws.
		/// </summary>
		private string getDataValueForKey(Dictionary<string, object> dict, string key)
		{
			object outObject = null;
			if(dict.TryGetValue(key, out outObject))
			{
				return (string)outObject;
			}
			return string.Empty;
		}


    }
}
