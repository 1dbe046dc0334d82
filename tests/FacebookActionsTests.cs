/*
 * Runs each Facebook action through Program.Play against the stub SDK and engine, using a
 * temporary directory per test. That directory holds the account file and the image files the stub
 * WWW can find. The constructor clears the scene and coroutines, marks FB as uninitialized and
 * points FACEBOOK_ACCOUNT and WEB_ROOT at the directory. Tests then edit the account text or
 * delete image files before playing an action, and assert the event sent and the values left in
 * the action's variables. Parallel runs are disabled because the stubs keep static state and the
 * tests set process-wide environment variables.
 */
using System;
using System.IO;
using Facebook.Unity;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FacebookActionsTests
{
	const string Account = """
		{"me": {"id": "1", "name": "Ann Bell", "first_name": "Ann", "last_name": "Bell", "link": "https://fb.com/1", "gender": "female", "locale": "en_GB",
			"timezone": 5.5, "age_range": {"min": 18}, "cover": {"source": "https://img/cover.png"}, "picture": {"data": {"url": "https://img/1.png"}}},
		"friends": [{"id": "2", "name": "Bo", "installed": true, "picture": {"data": {"url": "https://img/2.png"}}},
			{"id": "3", "name": "Cy", "installed": true, "picture": {"data": {"url": "https://img/3.png"}}}, {"id": "4", "name": "Di", "installed": false}],
		"answer": "send"}
		""";

	/// <summary>
	/// xUnit builds a new instance for every test, so each test gets its own fresh directory.
	/// </summary>
	readonly string root = Directory.CreateTempSubdirectory().FullName;

	public FacebookActionsTests()
	{
		Engine.Clear();
		// The setter is private, so reflection is needed; with IsInitialized false,
		// FacebookActionTaskManager.Awake calls FB.Init, which reads this test's account and
		// clears any earlier access token.
		typeof(FB).GetProperty("IsInitialized").SetValue(null, false);
		Environment.SetEnvironmentVariable("FACEBOOK_ACCOUNT", Path.Combine(root, "account.json"));
		Environment.SetEnvironmentVariable("WEB_ROOT", root);
		File.WriteAllText(Path.Combine(root, "account.json"), Account);
		foreach (string file in new[] { "img/cover.png", "img/1.png", "img/2.png", "img/3.png", "flags.fmcdn.net/data/flags/small/gb.png" })
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, file)));
			File.WriteAllText(Path.Combine(root, file), "");
		}
	}

	/// <summary>
	/// Turns texture elements into their names, which the stub WWW sets to the URL, so they compare
	/// with strings; null elements stay null.
	/// </summary>
	static object[] Items(FsmArray array)
	{
		return Array.ConvertAll((object[])array.RawValue, Program.Text);
	}

	[Fact]
	public void PublicProfileFillsTheFieldsAndTextures()
	{
		facebookGetPublicProfile action = new facebookGetPublicProfile();
		Assert.Equal("successEvent", Program.Play(action).Name);
		// The timezone 5.5 is stored as a double by the stub's JSON and is expected back as the
		// string 5.5; the age 18 comes from age_range.min.
		Assert.Equal(new[] { "1", "Ann Bell", "Ann", "Bell", "https://fb.com/1", "female", "5.5", "en_GB", "18" }, new[] { action.userID.Value, action.userName.Value,
			action.firstName.Value, action.lastName.Value, action.userLink.Value, action.userGender.Value, action.timeZone.Value, action.userLocale.Value, action.ageRange.Value });
		// The expected flag image matches the locale en_GB and, like the other textures, is named
		// by its URL.
		Assert.Equal(new[] { "https://img/1.png", "https://img/cover.png", "http://flags.fmcdn.net/data/flags/small/gb.png" },
			new[] { action.profilePhoto.Value.name, action.coverPhoto.Value.name, action.flag.Value.name });
	}

	[Theory]
	[InlineData(false, false)]
	[InlineData(true, false)]
	[InlineData(false, true)]
	public void PublicProfileLeavesMissingPicturesEmpty(bool enteredBefore, bool flagMissing)
	{
		facebookGetPublicProfile action = new facebookGetPublicProfile();
		if (enteredBefore)
		{
			// Playing once beforehand checks that a second run does not keep the cover texture
			// from the first one.
			Program.Play(action);
		}
		if (flagMissing)
		{
			File.Delete(Path.Combine(root, "flags.fmcdn.net/data/flags/small/gb.png"));
		}
		File.WriteAllText(Path.Combine(root, "account.json"), Account.Replace("\"cover\": {\"source\": \"https://img/cover.png\"}, ", ""));
		// Calling FB.Init again makes the stub reread the edited account, which no longer has a
		// cover entry.
		FB.Init();
		Assert.Equal("successEvent", Program.Play(action).Name);
		Assert.Null(action.coverPhoto.Value);
		Assert.Equal(flagMissing, action.flag.Value == null);
		Assert.Equal("https://img/1.png", action.profilePhoto.Value.name);
	}

	[Theory]
	[InlineData(typeof(facebookGetPublicProfile))]
	[InlineData(typeof(facebookChallengeFriend))]
	public void CancelledEndsInUserCancelEvent(Type type)
	{
		// The only occurrence of send is the answer value, so this makes the stub's Sends false,
		// and both login and app requests come back cancelled.
		File.WriteAllText(Path.Combine(root, "account.json"), Account.Replace("send", "cancel"));
		Assert.Equal("userCancelEvent", Program.Play((FsmStateAction)Activator.CreateInstance(type)).Name);
	}

	[Theory]
	[InlineData(false, false)]
	[InlineData(true, false)]
	[InlineData(false, true)]
	public void FriendsListHasTheFriendsWhoPlay(bool loggedInWithPublicProfileOnly, bool pictureMissing)
	{
		if (pictureMissing)
		{
			File.Delete(Path.Combine(root, "img/3.png"));
		}
		if (loggedInWithPublicProfileOnly)
		{
			Program.Play(new facebookGetPublicProfile());
			// The public profile action logs in without user_friends, so the friends action has to
			// obtain that permission itself.
			Assert.DoesNotContain("user_friends", AccessToken.CurrentAccessToken.Permissions);
		}
		facebookGetFriendsList action = new facebookGetFriendsList();
		Assert.Equal("successEvent", Program.Play(action).Name);
		Assert.Contains("user_friends", AccessToken.CurrentAccessToken.Permissions);
		// Di is left out because the stub lists only installed friends; when img/3.png is deleted,
		// Cy's texture is null but the photo link remains.
		Assert.Equal(new object[] { "2", "3" }, Items(action.friendId));
		Assert.Equal(new object[] { "Bo", "Cy" }, Items(action.friendFullName));
		Assert.Equal(new object[] { "https://img/2.png", "https://img/3.png" }, Items(action.friendPhotoLink));
		Assert.Equal(new object[] { "https://img/2.png", pictureMissing ? null : "https://img/3.png" }, Items(action.friendProfileImg));
	}

	[Theory]
	[InlineData(showUp.theOptions.NoneAppUser, 1)]
	[InlineData(showUp.theOptions.AppUser, 2)]
	public void ChallengeCountsTheFriendsItWasSentTo(showUp.theOptions sendTo, int sent)
	{
		// NoneAppUser should reach the one friend who is not installed (Di), and AppUser the two
		// installed ones (Bo and Cy), which is where the expected counts of 1 and 2 come from.
		facebookChallengeFriend action = new facebookChallengeFriend { sendTo = sendTo };
		Assert.Equal("successEvent", Program.Play(action).Name);
		Assert.Equal(sent, action.invitationsHaveSent.Value);
		Assert.Equal(sent + " challenges have been sent. Stay turned for their respone", action.infoPreview.Value);
	}

	[Theory]
	[InlineData("https://example.org/game")]
	[InlineData("")]
	public void FeedPostsOnTheFriendsWall(string link)
	{
		facebookFeedToFriendsWall action = new facebookFeedToFriendsWall { feedToId = "2", feedLink = link };
		Assert.Equal("successEvent", Program.Play(action).Name);
		// The stub builds post_id as the wall id, an underscore and a running counter, so friend 2
		// gives 2_n.
		Assert.Matches("^Response Success:\n{\"post_id\":\"2_[0-9]+\"}$", action.infoPreview.Value);
	}

	[Fact]
	public void FeedToNoFriendEndsInErrorEvent()
	{
		// Id 9 belongs to neither the user nor any friend, so the stub answers with an error body
		// instead of a post id.
		Assert.Equal("errorEvent", Program.Play(new facebookFeedToFriendsWall { feedToId = "9" }).Name);
	}

	[Fact]
	public void InviteOnAndroidGivesTheResponse()
	{
		// The stub's Application.platform parses this variable, so it reports Android.
		Environment.SetEnvironmentVariable("UNITY_PLATFORM", "Android");
		facebookInviteInstallApp action = new facebookInviteInstallApp();
		Assert.Equal("successEvent", Program.Play(action).Name);
		Assert.Equal("Response:\n{\"didComplete\":true}", action.infoPreview.Value);
	}
}
