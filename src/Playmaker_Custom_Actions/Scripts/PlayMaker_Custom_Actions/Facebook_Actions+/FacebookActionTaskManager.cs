using Facebook.Unity;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	//Carried by the prefab "FacebookActionTaskManager" in a Resources folder. Inits Facebook SDK and runs the downloads
	public class FacebookActionTaskManager : MonoBehaviour
	{
		void Awake()
		{
			// Only the first manager to wake calls Init.
			if(!FB.IsInitialized)
			{
				Debug.Log("Init Facebook SDK");
				FB.Init();
			}
		}
	}
}
