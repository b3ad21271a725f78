using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Modal information used for inform the user about the lack of free space to download an asset
/// </summary>
public class NoSpaceAvailableModalController : AbstractModalController {

	public TextMeshProUGUI NeedSpaceLabel;

    /// <summary>
    /// Init runs before base.Open so the label is filled when the modal shows.
    /// </summary>
    public void Open(ulong spaceNeeded,ulong spaceAvailable){
		Init(spaceNeeded, spaceAvailable);
		base.Open();
    }
    
	public void Init(ulong spaceNeeded,ulong spaceAvailable){
		// The localized text takes {0} as needed space and {1} as available space, both shown in
		// yellow.
		this.NeedSpaceLabel.text = string.Format(Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_NO_SPACE_POPUP_DESC_2"), "<color=yellow>" + Helpers.FormatFileSize((long)spaceNeeded) + "</color>", "<color=yellow>" + Helpers.FormatFileSize((long)spaceAvailable) + "</color>");
    }

}
