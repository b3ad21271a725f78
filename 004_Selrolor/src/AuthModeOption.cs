/// <summary>
/// Auth mode option.
/// </summary>
public enum AuthModeOption  {
	/// <summary>
	/// Members carry explicit integer values, so reordering them does not change their numbers.
	/// </summary>
	Auth = 0,
	AuthOnce = 1,
	AuthOnceWss = 2,
}
