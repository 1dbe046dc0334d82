/*
 * Opens the mobile App Invite dialog so the user can invite Facebook friends to install the app,
 * then reports the result as a PlayMaker event. OnEnter calls facebookInviteInstall directly when
 * the user is logged in and the SDK is initialized. Otherwise a coroutine finds or creates
 * "FacebookActionTaskManager", waits for initialization, and then calls it. facebookInviteInstall
 * chooses the app link by platform and calls FB.Mobile.AppInvite, and HandleResult fires success,
 * error or cancel.
 */
using Facebook.MiniJSON;
using HutongGames.PlayMaker;
using System.Collections.Generic;
using System.Collections;
using Facebook.Unity;
using UnityEngine;


namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Facebook Actions+")]
	public class facebookInviteInstallApp : FsmStateAction 
	{
		[UIHint(UIHint.Description)]
		public string des = "Presents a App Invite dialog allowing the user to send a personalized invitation to their Facebook friends to install your app. Works on iOS/Android only";

		#region INPUT
		[ActionSection("INPUT INFOMATION")]
		[RequiredField]
		public FsmString appLinkiPhone = "https://fb.me/892708710750483";

		public FsmString appLinkAndroid = "https://fb.me/892708710750483";
		
		public FsmString appImageUrl = "https://d2ujflorbtfzji.cloudfront.net/key-image/ddcf645c-c584-4d04-bcc6-dcb67a040421.jpg";

		#endregion INPUT

		#region RESULT

		[UIHint(UIHint.TextArea)]  //for debugging only. If RawResult is too large, recommend to turn off
		public FsmString infoPreview;
		#endregion RESULT


		[ActionSection ("EVENTS")]
		[RequiredField]
		public FsmEvent successEvent;
		[RequiredField]
		public FsmEvent errorEvent;
		[RequiredField]
		public FsmEvent userCancelEvent;

		GameObject taskMngGo;
		/// <summary>
		/// Set only on Android and iPhone, which are the platforms this dialog targets.
		/// </summary>
		private string sendThisAppUrl;
		
		public override void OnEnter()
		{
			// On the direct path the task manager object is not looked up or created.
			if(FB.IsLoggedIn && FB.IsInitialized)
			{
				facebookInviteInstall();
			}
			else
			{
				base.StartCoroutine(checkForFacebookInit());
			}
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
			
			// When the SDK is already initialized the waiting block below is skipped, so the
			// invite is sent exactly once.
			if(FB.IsInitialized){
				facebookInviteInstall();
			}

			if(!FB.IsInitialized){
				Debug.Log("Do init");
				
				while(!FB.IsInitialized)
				{
					yield return new WaitForEndOfFrame();
				}
				
				Debug.Log("Did initialized");
				if(Application.isEditor){
					Debug.Log("Already Logged in, If you see 2 Errors show up right below, just ignore that. It happens in Editor only");
				}
				facebookInviteInstall();
				
			}
		}
		
		private void facebookInviteInstall()
		{
			// Two separate platform checks: on any other platform sendThisAppUrl keeps its earlier
			// value.
			if(Application.platform == RuntimePlatform.Android)
			{
				sendThisAppUrl = appLinkAndroid.Value;
			}

			if(Application.platform == RuntimePlatform.IPhonePlayer)
			{
					sendThisAppUrl = appLinkiPhone.Value;
			}

			// new System.Uri throws on an empty or invalid string, so both the chosen link and the
			// image URL must be absolute URIs.
			FB.Mobile.AppInvite(
				appLinkUrl: new System.Uri(sendThisAppUrl),
				previewImageUrl: new System.Uri(appImageUrl.Value),
				callback: HandleResult);
		}


		protected void HandleResult(IResult result)
		{
			
			// An error is checked before a cancel, and each branch returns so that only one event
			// fires.
			if (!string.IsNullOrEmpty(result.Error))
			{
				// Let the user know there was an issue..
				
				infoPreview.Value = "Error Response:\n" + result.Error;
				Fsm.Event(errorEvent);
				return;
			}
			else if (result.Cancelled)
			{
				// Let the user know the action stopped early...
				infoPreview.Value = "Cancelled Response:\n" + result.RawResult;
				Fsm.Event(userCancelEvent);
				return;
			}
			
			// Any result without an error or a cancel counts as success, including an empty
			// RawResult.
			infoPreview.Value = "Response:\n" + result.RawResult;
			
			Debug.Log(result.RawResult);
			
			Fsm.Event(successEvent);
		}


    }
}
