/*
 * Sends a Facebook app request that challenges friends from a PlayMaker state, then reports the
 * outcome as one of three FSM events. OnEnter sends the request at once when the SDK is
 * initialized and the user is logged in. Otherwise it starts a coroutine that finds or creates the
 * shared "FacebookActionTaskManager" object, waits for initialization, and then sends the request.
 * HandleResult receives the SDK callback, writes a summary to infoPreview and invitationsHaveSent,
 * and fires the success, error or cancel event.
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
	public class facebookChallengeFriend : FsmStateAction 
	{
		[UIHint(UIHint.Description)]
		public string des = "Build a gameplay loop that allows players to challenge their friends to beat high scores. As well as sending invites to friends who aren't yet playing the game";
		#region SETTING
		[ActionSection("SETTINGS")]
		public FsmString title = "Can you beat me?";

		public FsmString message = "This is an awesome game";

		/// <summary>
		/// Chooses the recipient filter: NoneAppUser sends the filter "app_non_users", and any
		/// other option sends "app_users".
		/// </summary>
		public showUp.theOptions sendTo = showUp.theOptions.NoneAppUser;

		/// <summary>
		/// Passed to the dialog as its maximum number of recipients.
		/// </summary>
		public FsmInt maxSelection = 10;
		#endregion SETTING
		
		#region RESULT
		[ActionSection("RESULT ARRAY")]
		[UIHint(UIHint.Variable)]
		public FsmString infoPreview;

		[UIHint(UIHint.Variable)] 
		public FsmInt invitationsHaveSent;

		#endregion	RESULT

		#region REPORT
		[ActionSection("REPORT")]
		[UIHint(UIHint.Description)]
		public string des1 = "Useful for reward users after sending invitations to friends";
		#endregion REPORT






		[ActionSection ("EVENTS")]
		[RequiredField]
		public FsmEvent successEvent;
		[RequiredField]
		public FsmEvent errorEvent;
		[RequiredField]
		public FsmEvent userCancelEvent;

		GameObject taskMngGo;

		/// <summary>
		/// The fast path skips the coroutine, but it also skips creating the task manager object.
		/// </summary>
		public override void OnEnter()
		{
			if(FB.IsLoggedIn && FB.IsInitialized)
			{
				RequestChallenge();
			}
			else
			{
				base.StartCoroutine(checkForFacebookInit());
			}
		}


		/// <summary>
		/// True only when a user is logged in and the current access token's permissions include
		/// "user_friends".
		/// </summary>
		private bool checkIfPermissionExist{
			get
			{
				if(FB.IsLoggedIn && (AccessToken.CurrentAccessToken.Permissions as List<string>).Contains("user_friends")){
					return true;

				}
				return false;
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

			if(!FB.IsInitialized){
				Debug.Log("Do init");

				// Polls once per frame until the SDK reports it is initialized, with no timeout.
				while(!FB.IsInitialized)
				{
					yield return new WaitForEndOfFrame();
				}
				Debug.Log("Did initialized");

			}

			RequestChallenge();
		}


		private void RequestChallenge()
		{
			Debug.Log("Simply Call");
			// Both branches make the same FB.AppRequest call and differ only in the filter string.
			if(sendTo == showUp.theOptions.NoneAppUser)
			{
				List<object> opts = new List<object>() { "app_non_users" };
				FB.AppRequest(
					message.Value,
					null, opts,
					null,
					maxSelection.Value,
					string.Empty,
					title.Value,
					HandleResult);

			}
			else
			{
				List<object> opts = new List<object>() { "app_users" };
				FB.AppRequest(
					message.Value,
					null, opts,
					null,
					maxSelection.Value,
					string.Empty,
					title.Value,
					HandleResult);
			}

		}

		protected void HandleResult(IResult result)
		{
			// A null RawResult is treated as a dismissed dialog and fires the cancel event before
			// the error and cancel checks run.
			if (result.RawResult == null)
			{
				Debug.Log("Nothing to show up");
				Fsm.Event(userCancelEvent);
				return;
			}
			Debug.Log(result.RawResult);
			// The error check comes before Cancelled, so a result with both set fires only
			// errorEvent.
			if (!String.IsNullOrEmpty(result.Error))
			{
				infoPreview.Value =  "ERROR: " + result.RawResult;
				Fsm.Event(errorEvent);
			}

			else if (result.Cancelled)
			{
				infoPreview.Value = "CANCELLED" + result.RawResult;
				Fsm.Event(userCancelEvent);
			}
			else
			{
				// On success the number of recipients is the length of the "to" list. For example,
				// a "to" list of three ids sets invitationsHaveSent to 3 and infoPreview to "3
				// challenges have been sent...".
				Dictionary<string, object> dict = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
				IEnumerable<object> resultList = dict["to"] as IEnumerable<object>;
				invitationsHaveSent.Value = resultList.Count();
				infoPreview.Value = invitationsHaveSent.Value + " challenges have been sent. Stay turned for their respone"; 
				Fsm.Event(successEvent);

			}
		}


	}
}
