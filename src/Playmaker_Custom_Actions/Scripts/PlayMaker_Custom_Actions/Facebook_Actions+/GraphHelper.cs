using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	public static class GraphHelper
	{
		//picture.data.url of a user, or null
		public static string DeserializePictureURL(object user)
		{
			object value = user;
			foreach(string key in new string[] { "picture", "data", "url" })
			{
				IDictionary<string, object> dict = value as IDictionary<string, object>;
				// A missing key, or a level that is not a dictionary, gives null instead of
				// throwing.
				if(dict == null || !dict.TryGetValue(key, out value))
				{
					return null;
				}
			}
			return value as string;
		}

		//Download on the task manager, then callback with the texture, or null on an error
		public static void LoadImgFromURL(string url, Action<Texture> callback)
		{
			// An object named exactly FacebookActionTaskManager that carries this component must
			// be live in the scene.
			GameObject.Find("FacebookActionTaskManager").GetComponent<FacebookActionTaskManager>().StartCoroutine(loadImg(url, callback));
		}

		private static IEnumerator loadImg(string url, Action<Texture> callback)
		{
			WWW www = new WWW(url);
			yield return www;
			// A failed download still calls back, with null, so the callback always runs once.
			if(!string.IsNullOrEmpty(www.error))
			{
				Debug.LogError(www.error);
				callback(null);
			}
			else
			{
				callback(www.texture);
			}
		}
	}
}
