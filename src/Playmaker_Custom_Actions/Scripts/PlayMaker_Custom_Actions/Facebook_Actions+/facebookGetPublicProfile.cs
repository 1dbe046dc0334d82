/*
 * Logs in with the "public_profile" permission, reads the user's profile from the Graph API into
 * PlayMaker variables, and loads the profile, flag and cover images. A coroutine finds or creates
 * the "FacebookActionTaskManager" object, waits for SDK initialization, and calls
 * getAllPublicProfile. That method logs in and, on success, queries /me with parseUserInfo as the
 * callback. parseUserInfo fills the string fields, starts two or three image downloads, and sets
 * allInfoParsed. OnUpdate fires successEvent once the download counter reaches its target and the
 * parse flag is set.
 */
using System.Collections;
using System.Collections.Generic;

using HutongGames.PlayMaker;

using Facebook.MiniJSON;

using Zillink.JSON;

using Facebook.Unity;

using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Facebook Actions+")]
	[Tooltip("Require User Loggin with permissions")]
	public class facebookGetPublicProfile : FsmStateAction 
	{
		[UIHint(UIHint.Description)]
		public string des1 = "This Action will automatically init Facebook SDK, Logged-In and Asking for 'public_profile' permissions when needed";
		#region PUBLIC PROFILE
		[ActionSection("PUBLIC PROFILE")]
		[UIHint(UIHint.Variable)]
		public FsmString userID;
		
		[UIHint(UIHint.Variable)]
		public FsmString userName;

		[UIHint(UIHint.Variable)]
		public FsmString firstName;

		[UIHint(UIHint.Variable)]
		public FsmString lastName;

		[UIHint(UIHint.Variable)]
		public FsmString userLink;

		[UIHint(UIHint.Variable)]
		public FsmString userGender;

		[UIHint(UIHint.Variable)]
		public FsmString timeZone;

		[UIHint(UIHint.Variable)]
		public FsmString userLocale;

		[UIHint(UIHint.Variable)]
		public FsmString ageRange;

		[UIHint(UIHint.FsmTexture)]
		public FsmTexture profilePhoto;

		[UIHint(UIHint.FsmTexture)]
		public FsmTexture coverPhoto;

		[UIHint(UIHint.FsmTexture)]
		public FsmTexture flag;

		#endregion	PUBLIC PROFILE

		#region RESULT
		[ActionSection("RAW RESULT")]
		[UIHint(UIHint.Variable)]  //for debugging only. If RawResult is too large, recommend to turn off
		public FsmString infoPreview;
		#endregion	RESULT

		#region EVENT
		[ActionSection ("EVENTS")]
		[RequiredField]
		public FsmEvent successEvent;

		[RequiredField]
		public FsmEvent errorEvent;

		[RequiredField]
		public FsmEvent userCancelEvent;
		#endregion EVENT

		GameObject taskMngGo;
		/// <summary>
		/// Only "public_profile" is requested, which is the permission this profile query relies
		/// on.
		/// </summary>
		private static readonly List<string> readPermissions = new List<string>() { "public_profile" };
		/// <summary>
		/// allTextureLoaded and allInfoParsed are the two conditions OnUpdate waits on before
		/// firing success.
		/// </summary>
		bool allTextureLoaded;
		bool allInfoParsed;
		/// <summary>
		/// Decides whether OnUpdate waits for two downloads or for three.
		/// </summary>
		bool hasCover;
		/// <summary>
		/// Incremented by each image callback, whether the load succeeded or not.
		/// </summary>
		int texturesDone;

		public override void Reset()
		{
			#region RESULT
			infoPreview = null;
			#endregion RESULT


		}

		public override void OnEnter()
		{
			// Flags, textures and the counter are reset on each entry so that leftover state from
			// an earlier run cannot trigger success.
			allTextureLoaded = false;
			allInfoParsed = false;
			profilePhoto.Value = null;
			coverPhoto.Value = null;
			flag.Value = null;
			texturesDone = 0;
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

			// When the SDK is already initialized the block below is skipped, so
			// getAllPublicProfile runs exactly once on either path.
			if(FB.IsInitialized){
				getAllPublicProfile();
			}

			if(!FB.IsInitialized){
				Debug.Log("Do init");

				while(!FB.IsInitialized)
				{
					yield return new WaitForEndOfFrame();
				}

				Debug.Log("Did initialized");

				//startLogInSequence
				if (FB.IsLoggedIn)
				{
					if(Application.isEditor){
						Debug.Log("Already Logged in, If you see 2 Errors show up below, just ignore that. It happens in Editor only");
					}

					// Both login branches make the same call, because getAllPublicProfile always
					// shows the login dialog itself.
					getAllPublicProfile();
					
				}
				else
				{

					getAllPublicProfile();
					
				}
			}
		}

		private void getAllPublicProfile()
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
					// Every path runs LogInWithReadPermissions, even when the user is already
					// logged in.
					Debug.Log("Start Logging in");
					
					if (FB.IsLoggedIn)
					{
						Debug.Log("Logged in with ID: " + AccessToken.CurrentAccessToken.UserId + "\nGranted Permissions: " +
						          Facebook.Unity.Utilities.ToCommaSeparateList(AccessToken.CurrentAccessToken.Permissions));
						// The query asks for the cover and a 120x120 picture along with the text
						// fields that parseUserInfo reads.
						string queryString = "/me?fields=id,cover,name,first_name,last_name,age_range,link,gender,locale,timezone,updated_time,verified,picture.width(120).height(120)";
						FB.API(queryString, HttpMethod.GET, parseUserInfo);
						
					}
					else
					{
						// These are two separate ifs, so a result that has both an error and a
						// cancel fires both events.
						if (result.Error != null)
						{
							Debug.LogError(result.Error);

							Fsm.Event (errorEvent);
						}
						if (result.Cancelled)
						{
							Fsm.Event (userCancelEvent);
							Debug.Log("User did Cancelled Logging In");


						}
					}
				});
			
			
		}
		
		public override void OnExit()
		{

		Debug.Log("Did enxit");
		}



		void parseUserInfo(IGraphResult result)
		{
			// The null checks on the events let this callback exit quietly when no event is
			// assigned.
			if (result.Error != null)
			{
				Debug.Log("Error Response:\n" + result.Error);
				if(errorEvent != null){
					Fsm.Event (errorEvent);

				}
				return;
			}
			else if (result.Cancelled)
			{
				Debug.Log("User cancelled login");
				if(userCancelEvent != null){
					Fsm.Event (userCancelEvent);

				}
				return;
			}
			
			Debug.Log(result.RawResult);
			// The response is parsed twice: with JSONObject for the text fields here, and through
			// ResultDictionary for the picture URL.
			JSONObject resultFB = JSONObject.Parse(result.RawResult);

			userID.Value = resultFB.GetString ("id");

			userName.Value = resultFB.GetString ("name");

			firstName.Value = resultFB.GetString ("first_name");
			
			lastName.Value = resultFB.GetString ("last_name");
			
			userLink.Value = resultFB.GetString ("link").Replace("\\", string.Empty);
			
			userGender.Value = resultFB.GetString ("gender");
			
			// The timezone is read as a raw value and turned into a string, because it is not read
			// with GetString.
			timeZone.Value =  resultFB.GetValue ("timezone").ToString();
			
			userLocale.Value = resultFB.GetString ("locale");

			// Only the lower bound of age_range is kept. For example, {"min":21} gives "21".
			ageRange.Value = resultFB.GetObject("age_range").GetValue("min").ToString();

			infoPreview.Value = result.RawResult.Replace("\\", string.Empty);

			//cover and profile photo 
			string prof = GraphHelper.DeserializePictureURL (result.ResultDictionary);
			// Whether the response has a cover decides whether a third image download is started.
			hasCover = resultFB.GetValue ("cover") != null;
			string cover = hasCover ? resultFB.GetObject ("cover").GetString("source") : string.Empty;
			//Remove "\" that come from facebook convention
			cover = cover.Replace("\\", string.Empty);

			//Load photo and add to variables
			GraphHelper.LoadImgFromURL(prof, (pictureTexture) =>
			                           {
				if (pictureTexture != null) 
				{

					profilePhoto.Value = pictureTexture;
				}
				texturesDone ++;
			});


			// The country code is the last two characters of the locale, lower-cased. For example,
			// "en_US" gives "us". A locale shorter than two characters makes Substring throw.
			string flagUrl = "http://flags.fmcdn.net/data/flags/small/" + userLocale.Value.Substring(userLocale.Value.Length - 2).ToLower() + ".png";
			GraphHelper.LoadImgFromURL(flagUrl, (flagTex) =>
			                           {
				if (coverPhoto != null) 
				{
					
					flag.Value = flagTex;
				}
				texturesDone ++;
			});

			// With no cover, only two downloads start, which matches the target of 2 in OnUpdate.
			if(hasCover)
			{
				GraphHelper.LoadImgFromURL(cover, (coverPhotoTex) =>
				                           {
					if (coverPhoto != null) 
					{
						
						coverPhoto.Value = coverPhotoTex;
					}
					texturesDone ++;
				});
			}
			

			Debug.Log("Done Parse Infomation");
			// Set after the downloads have started, so success still has to wait for the counter
			// in OnUpdate.
			allInfoParsed = true;
		}


		public override void OnUpdate()
		{
			// The target is 3 with a cover and 2 without. Because the counter goes up even on
			// failed loads, a missing image still counts.
			if(texturesDone == (hasCover ? 3 : 2)){
				allTextureLoaded = true;
				Debug.Log("Done initialized Textures");
			}
			// Checked every frame, and it stays true once both flags are set.
			if(allTextureLoaded && allInfoParsed){
				Fsm.Event (successEvent);
			}
          
		}


    }
}
