using Selrolor.Belvinia.Protocol;

namespace Belvinia
{
	/// <summary>
	/// Labels four values numbered 0 to 3: maintenance date and hours, and minimum Android and iOS
	/// game versions.
	/// </summary>
	internal enum EPrerrequisites
	{
		NEXT_MAINTENANCE_DATE = 0,
		MAINTENANCE_IN_HOURS = 1,
		MINIMAL_ANDROID_GAME_VERSION = 2,
		MINIMAL_IOS_GAME_VERSION = 3
	}
}
