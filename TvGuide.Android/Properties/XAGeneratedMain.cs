/*
 * Runs once before Resource is first used, updating runtime resource ID values.
 */
using Android.OS;
using Android.Runtime;

namespace TvGuide.Droid
{
	public partial class Resource
	{
		static Resource ()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues ();
		}
	}
}
