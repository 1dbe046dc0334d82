/*
 * Posts a feed story to one chosen friend's wall from a PlayMaker state, using the link, title,
 * description, picture and media fields. OnEnter always starts a coroutine that finds or creates
 * the shared "FacebookActionTaskManager" object. If the SDK is already initialized, the coroutine
 * calls feedToFriendWall once; otherwise it polls each frame until initialization and then calls
 * it. HandleResult turns the share result into text in infoPreview and fires success, error or
 * cancel.
 */
using Facebook.MiniJSON;
using HutongGames.PlayMaker;
using System.Collections.Generic;
using System.Collections;
using Facebook.Unity;
using UnityEngine;
using System;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Facebook Actions+")]
	public class facebookFeedToFriendsWall : FsmStateAction 
	{
		[UIHint(UIHint.Description)]
		public string des = "Feed to Friends' Wall with link, image, video or media. Pick only 01 friend at a time";

		#region INPUT
		[ActionSection("INPUT INFOMATION")]

		[RequiredField]
		public FsmString feedToId;

		public FsmString feedTitle = "This is the greatest tool ever";

		public FsmString feedLink = "https://www.assetstore.unity3d.com/#!/content/20048";

		[UIHint(UIHint.TextArea)]
		public FsmString feedDescription = "Everything in this asset is creafully crafted in order to achieve Plug n' Play feature";

		public FsmString feedImageUrl = "https://d2ujflorbtfzji.cloudfront.net/key-image/ddcf645c-c584-4d04-bcc6-dcb67a040421.jpg";

		public FsmString feedMediaUrl = "http://youtube.com/yourVideo";
		#endregion INPUT



		#region RESULT
		[UIHint(UIHint.TextArea)]  //for debugging only. If RawResult is too large, recommend to turn off
		public FsmString infoPreview;

		#endregion	RESULT

		[ActionSection ("EVENTS")]
		[RequiredField]
		public FsmEvent successEvent;
		[RequiredField]
		public FsmEvent errorEvent;
		[RequiredField]
		public FsmEvent userCancelEvent;

		string feedTo;
		GameObject taskMngGo;
		private string defaultLink = "https://www.assetstore.unity3d.com/#!/content/20048";
		private string defaultImgUrl = "https://d2ujflorbtfzji.cloudfront.net/key-image/ddcf645c-c584-4d04-bcc6-dcb67a040421.jpg";
		
		public override void OnEnter()
		{
			// Unlike the challenge action, this one does not require a login before sharing.
			base.StartCoroutine(checkForFacebookInit());
		}

		//Check if Facebook Init Finished
		private IEnumerator checkForFacebookInit()
		{
			// The object is found or created by name so that all of these actions share a single
			// instance.
			if(GameObject.Find("FacebookActionTaskManager") == null)
			{
				taskMngGo = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("FacebookActionTaskManager", typeof(GameObject)));
				taskMngGo.name = "FacebookActionTaskManager";
			}
			else
			{
				taskMngGo = GameObject.Find("FacebookActionTaskManager");
			}

			// Both branches need FB.IsInitialized, so exactly one call is made when the SDK is
			// already initialized, whether or not the user is logged in.
			if(FB.IsLoggedIn && FB.IsInitialized)
			{
				feedToFriendWall();
			}

			else if(FB.IsInitialized){
				feedToFriendWall();
			}
			if(!FB.IsInitialized){
				Debug.Log("Do init");
				
				// Waits one frame at a time with no timeout, so the state stays here until the SDK
				// is initialized.
				while(!FB.IsInitialized)
				{
					yield return new WaitForEndOfFrame();
				}
				
				Debug.Log("Did initialized");
				if(Application.isEditor){
					Debug.Log("Already Logged in, If you see 2 Errors show up right below, just ignore that. It happens in Editor only");
				}
				feedToFriendWall();

			}
		}

		private void feedToFriendWall()
		{
			// Empty link or picture strings become null instead of a Uri. A non-empty string that
			// is not a valid absolute URI makes the System.Uri constructor throw. The description
			// is passed both as caption and as description.
			FB.FeedShare(
					toId: feedToId.Value ,
					link: string.IsNullOrEmpty(feedLink.Value) ?null : new System.Uri(feedLink.Value),
					linkName: feedTitle.Value ,
					linkCaption: feedDescription.Value ,
					linkDescription: feedDescription.Value,
					picture: string.IsNullOrEmpty(feedImageUrl.Value) ? null : new System.Uri(feedImageUrl.Value),
					mediaSource: feedMediaUrl.Value,
					callback: HandleResult);
		}


		//Create here so it's not impact your PalyMaker none-blocking function
		protected void HandleResult(IShareResult result){

			// The order of checks matters: an error wins over a cancel, and a cancel wins over an
			// empty response.
			if (!string.IsNullOrEmpty(result.Error))
			{
				// Let the user know there was an issue..
				infoPreview.Value =  "Error Response:\n" + result.Error;
				Fsm.Event(errorEvent);
			}
			else if (result.Cancelled)
			{
				// Let the user know the action stopped early...
				infoPreview.Value =  "Cancelled Response:\n" +  result.RawResult;
				Fsm.Event(userCancelEvent);
			}
			else if (string.IsNullOrEmpty(result.RawResult))
			{
				Fsm.Event(userCancelEvent);
			}
			else
			{
				infoPreview.Value =  "Response Success:\n" + result.RawResult;
				Fsm.Event(successEvent);
			}
			
		}

    }
}
