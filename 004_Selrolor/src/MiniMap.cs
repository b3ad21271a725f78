/*
 * Draws the current stage's terrain profile once the minimap becomes active, then answers height
 * and width queries about it. Update fetches the raw integer heights a single time.
 * GenerateTopology runs them through NormalizeData and GeneratePoints and draws the resulting
 * points as a Vectrosity line. The points array is the shared state: GetMinimapHeight and
 * GetHeightByTile find a tile's point by dividing the tile by steps, and both return 0 until
 * generation has run.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

public class MiniMap : MonoBehaviour {

    public Canvas TopologyCanvas;
    public Texture2D TopologyTexture;

    float maxPointsY = 1f;
    int steps = 10;
    const float LINE_WEIGHT = 30f;
    const float MIN_Y = 50f; //minimap fix: minimalna pozycja rysowania
    const float RATIO_HEIGHT = 0.55f; //minimap fix: RATIO DLA WYSOKOSCI
    static float ratio = 1f;

    Vector2[] points;

    float ratioWidth = 1f;
    float minimapWidth;
    float cameraMarkerOffset;

    RectTransform rectTransform;
    /// <summary>
    /// Set before GenerateTopology is called, so generation runs at most once per component, even
    /// if it throws.
    /// </summary>
    bool topologyGenerated = false;

    void Awake() {
        rectTransform = transform.parent.gameObject.GetComponent<RectTransform>();
    }

    void Update() {

        if(!topologyGenerated && gameObject.activeInHierarchy) {
            topologyGenerated = true;
            EtapeData etapData = GameplayController.Instance.GetCorrectEtapeData();
            GenerateTopology(etapData.StaticData.RawData);
        }
    }

    void GenerateTopology(int[] rawData) {

        RectTransform rectangle = GetComponent<RectTransform>();
        minimapWidth = rectangle.rect.width;

        int[] data = rawData;
        ratioWidth = minimapWidth / data.Length;
        points = GeneratePoints(NormalizeData(data, MIN_Y, RATIO_HEIGHT), steps, ratioWidth);//minimap fix

        maxPointsY = 1f;

        for (int i = 0; i < points.Length; i++) {
            if (maxPointsY < points[i].y) maxPointsY = points[i].y;
        }

        VectorLine l = new VectorLine("Line", new List<Vector2>(points), TopologyTexture, LINE_WEIGHT, LineType.Continuous, Joins.Weld);

        l.Draw();
        l.SetColor(Color.yellow);

        l.rectTransform.localScale = Vector3.one;
        l.rectTransform.localPosition = Vector3.zero;
        l.rectTransform.anchoredPosition = Vector3.zero;
        l.rectTransform.anchorMin = Vector2.zero;
        l.rectTransform.anchorMax = Vector2.zero;

        l.color = new Color(0.87f, 0.79f, 0.47f);
    }

    public float GetMinimapHeight(int tile) {
        if (points != null) {
            int i = tile / steps;
            if (i >= 0 && i < points.Length) {
                // Tile 25 reads points[2]; its y has MIN_Y taken off, is scaled by 0.004 and has
                // RATIO_HEIGHT added. Tiles past the last point return 0.
                return ((points[i].y - MIN_Y) * 0.004f + RATIO_HEIGHT);
            }
        }
        return 0;
    }

    /// <summary>
    /// Shrinks the span to Globals.MAX_TOPOLOGY_HEIGHT when it is larger, multiplies each value by
    /// _ratioHeight and adds a correction built from _minY. For a span within the limit, ratio is
    /// 1: data {100, 300} with _minY 50 and _ratioHeight 0.55 gives a correction of -50, so the
    /// outputs are 5 and 115. The array must be non-empty, and the static ratio is overwritten on
    /// each call.
    /// </summary>
    public static float[] NormalizeData(int[] data, float _minY, float _ratioHeight) {
        int min = data[0];
        int max = data[0];

        for (int i = 1; i < data.Length; i++) {
            int val = data[i];

            if (val < min) min = val;
            if (val > max) max = val;
        }

    
        ratio = 1f;
        if ((max-min) > Globals.MAX_TOPOLOGY_HEIGHT/1f) {
            ratio = (Globals.MAX_TOPOLOGY_HEIGHT/ 1f) / (max - min);
        }

        float correction = _minY - min * ratio;

        float[] normalizedData = new float[data.Length];

        for (int i = data.Length - 1; i >= 0; i--) {
            normalizedData[i] = ( (float)data[i] * _ratioHeight) * ratio + correction;
        }

        return normalizedData;
    }

    /// <summary>
    /// Keeps every _steps-th height at x = index * _ratioWidth, then adds two points at the full
    /// width that carry the last sampled height. For 25 heights and steps 10 the array has 4 slots:
    /// indices 0 and 10 fill v[0] and v[1], and v[2] and v[3] sit at x = 25 * _ratioWidth. With
    /// fewer than _steps heights, v[v.Length - 3] falls outside the array.
    /// </summary>
    public static Vector2[] GeneratePoints(float[] heights, int _steps, float _ratioWidth) {
        Vector2[] v = new Vector2[heights.Length / _steps + 2]; //minimap fix :ratiowidth

        for (int i = 0; i <= heights.Length - _steps; i += _steps) {
            v[i / _steps] = new Vector2(i * _ratioWidth, heights[i]);//minimap fix
        }

        //minimap fix
        //ostatni punkt odnosi sie do calej szerokosci minimapy
        v[v.Length - 2] = new Vector2(heights.Length * _ratioWidth, v[v.Length - 3].y);
        //dodatkowy, bo niestety obszary poza ostatnim punktem sa podminiete
        v[v.Length - 1] = new Vector2(heights.Length * _ratioWidth, v[v.Length - 3].y);

        return v;
    }

    float GetHeightByTile(int tileNumber) {
        if (points == null) {
            return 0f;
        }
        int i = tileNumber / steps;
        if (i > points.Length-1) {
            i = points.Length-1;
        } else if (i < 0) {
            i = 0;
        }

        return points[i].y;
    }

    public float GetRatioWidth() {
        return ratioWidth;
    }

    public float GetMinimapWidth() {
        return minimapWidth;
    }

    public Vector2 GetMinimapBounds() {
        return new Vector2(rectTransform.anchorMin.x, rectTransform.anchorMax.x);
    }
}
