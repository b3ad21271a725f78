/*
 * Lists four currency kinds as an enumeration.
 */
namespace FenvaLin.ResourcesManagement {
	// ----------------------------------------------------------------------
	// CurrencyType ENUMERATOR
	// ----------------------------------------------------------------------
	public enum CurrencyType {
		Soft = 0,
		/// <summary>
		/// Numbered 1 after Soft's explicit 0, so C_SOFT and C_HARD follow as 2 and 3.
		/// </summary>
		Hard,
		C_SOFT,
		C_HARD
	}

}
