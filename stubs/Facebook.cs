// Stand-in for the Facebook SDK for Unity (Facebook.Unity, Facebook.MiniJSON) and Facebook's servers: the account file named by FACEBOOK_ACCOUNT is the server's data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Facebook.MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			// Null or malformed text throws here, whereas the SDK's MiniJSON returns null for null
			// text.
			using (JsonDocument document = JsonDocument.Parse(json))
			{
				return Convert(document.RootElement);
			}
		}

		static object Convert(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					return element.EnumerateObject().ToDictionary(property => property.Name, property => Convert(property.Value));
				case JsonValueKind.Array:
					return element.EnumerateArray().Select(Convert).ToList();
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					return element.TryGetInt64(out long number) ? number : (object)element.GetDouble();
				case JsonValueKind.True:
				case JsonValueKind.False:
					return element.GetBoolean();
				default:
					return null;
			}
		}
	}
}

namespace Facebook.Unity
{
	using Facebook.MiniJSON;

	public delegate void FacebookDelegate<T>(T result);

	public enum HttpMethod
	{
		GET
	}

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IGraphResult : IResult
	{
	}

	public interface IShareResult : IResult
	{
	}

	class Result : ILoginResult, IGraphResult, IShareResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public string RawResult { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string UserId { get; internal set; }
		public IEnumerable<string> Permissions { get; internal set; }
	}

	public static class Utilities
	{
		public static string ToCommaSeparateList(IEnumerable<string> list)
		{
			return string.Join(",", list);
		}
	}

	public static class FB
	{
		static Dictionary<string, object> account;
		static int posts;
		static readonly object cancelled = new { cancelled = true };

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		static Dictionary<string, object> Me
		{
			get { return (Dictionary<string, object>)account["me"]; }
		}

		static IEnumerable<Dictionary<string, object>> Friends
		{
			get { return ((List<object>)account["friends"]).Cast<Dictionary<string, object>>(); }
		}

		static bool Sends
		{
			get { return !account.TryGetValue("answer", out object answer) || (string)answer != "cancel"; }
		}

		public static void Init()
		{
			// Loads the account at once, so the SDK is initialized when this returns; the real
			// FB.Init completes asynchronously.
			account = (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(Environment.GetEnvironmentVariable("FACEBOOK_ACCOUNT") ?? "stubs/Facebook/account.json"));
			AccessToken.CurrentAccessToken = null;
			IsInitialized = true;
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			if (Sends)
			{
				AccessToken.CurrentAccessToken = new AccessToken { UserId = (string)Me["id"], Permissions = permissions.ToList() };
			}
			Answer(callback, Sends ? new { user_id = Me["id"], permissions } : cancelled);
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			string path = query.Split('?')[0];
			Match limit = Regex.Match(query, "[?&]limit=(\\d+)");
			object friends = new { data = Friends.Where(friend => (bool)friend["installed"]).Take(limit.Success ? int.Parse(limit.Groups[1].Value) : int.MaxValue) };
			// Only /me and /me/friends are answered. The method and any requested fields are
			// ignored, and /me returns the whole stored profile.
			Answer(callback, !IsLoggedIn ? new { error = "Not logged in" } : path == "/me" ? Me : path == "/me/friends" ? friends : new { error = "Unknown path " + path });
		}

		public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int maxRecipients, string data, string title, FacebookDelegate<IResult> callback)
		{
			List<object> recipients = Friends.Where(friend => (bool)friend["installed"] == filters.Contains("app_users")).Take(maxRecipients).Select(friend => friend["id"]).ToList();
			Answer(callback, Sends && recipients.Count > 0 ? new { request = ++posts, to = recipients } : cancelled);
		}

		public static void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture, string mediaSource, FacebookDelegate<IShareResult> callback)
		{
			string wall = string.IsNullOrEmpty(toId) ? (string)Me["id"] : toId;
			bool known = wall == (string)Me["id"] || Friends.Any(friend => (string)friend["id"] == wall);
			Answer(callback, !Sends ? cancelled : known ? new { post_id = wall + "_" + ++posts } : new { error = "No wall to post on: " + wall });
		}

		public static class Mobile
		{
			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl, FacebookDelegate<IResult> callback)
			{
				Answer(callback, Sends ? new { didComplete = true } : cancelled);
			}
		}

		static void Answer<T>(FacebookDelegate<T> callback, object body)
		{
			Result result = new Result { RawResult = JsonSerializer.Serialize(body) };
			result.ResultDictionary = (IDictionary<string, object>)Json.Deserialize(result.RawResult);
			result.Cancelled = result.ResultDictionary.ContainsKey("cancelled");
			result.Error = result.ResultDictionary.TryGetValue("error", out object error) ? (string)error : null;
			// Every callback runs synchronously before the SDK call returns, unlike the real SDK,
			// whose callbacks arrive later.
			callback((T)(object)result);
		}
	}
}
