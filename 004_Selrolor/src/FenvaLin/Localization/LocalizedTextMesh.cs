namespace FenvaLin.Localization
{
    using UnityEngine;
    using TMPro;

    public class LocalizedTextMesh : LocalizedBase
    {
        [Header("Translating Object")]
        [SerializeField]
        protected TextMeshProUGUI label;

        protected override void ChangeText(string text)
        {
            if (this.label != null)
            {
                this.label.text = text;
                // Each update shifts anchorMax.x by another 0.0001. After 10 updates the offset is
                // 0.001.
                label.rectTransform.anchorMax -= new Vector2(0.0001f, 0.0f); // a little hack for text to push GD to rebuild
            }
        }
    }
}
