/*
 * Converts between pixel values and scene units at a fixed 1536 px to 15.36 units (100 px per
 * unit); coordinates also flip downward from Globals.SCREEN_TOP_POS, so pixel 300 maps to
 * SCREEN_TOP_POS − 3.
 */
using UnityEngine;

public static class MapHelpers
{
    public static float PixelCoordToSceneCoord(float pixelCoord)
    {
        return Globals.SCREEN_TOP_POS - pixelCoord / 1536f * 15.36f;
    }

    public static float PixelValueToSceneValue(float pixelValue)
    {
        return pixelValue / 1536f * 15.36f;
    }

    public static float SceneValueToPixelValue(float sceneValue)
    {
        return sceneValue * 1536f / 15.36f;
    }

    public static float GetCameraViewInSceneValue()
    {
        return (float)Screen.width / (float)Screen.height * 15.36f; 
    }
}
