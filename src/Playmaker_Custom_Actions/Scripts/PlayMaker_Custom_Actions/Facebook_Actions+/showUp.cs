/*
 * Only a container for the nested two-value theOptions enum.
 */
namespace HutongGames.PlayMaker.Actions
{
	public class showUp
	{
		public enum theOptions
		{
			NoneAppUser,
			AppUser
		}
	}
}
