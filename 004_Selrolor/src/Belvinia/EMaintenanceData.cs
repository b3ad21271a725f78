/*
 * Names the date and time parts, year through minutes, numbered one to five.
 */
using Selrolor.Belvinia.Protocol;

namespace Belvinia
{
	internal enum EMaintenanceData
	{
		YEAR = 1,
		MONTH = 2,
		DAY = 3,
		HOUR = 4,
		MINUTES = 5
	}
}
