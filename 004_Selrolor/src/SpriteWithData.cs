using UnityEngine;

// A sprite and the colour that goes with it, set in the inspector
[System.Serializable]
public class SpriteWithData
{
    public Sprite Sprite;
    public Color Color = Color.white;
}
