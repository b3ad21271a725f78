// Stand-in for Vectrosity's VectorLine (Vectrosity): the line gets its own UI object (a RectTransform named after the
// line) and holds its points, texture, width and color; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType
    {
        Continuous,
        Discrete,
        Points
    }

    public enum Joins
    {
        Fill,
        Weld,
        None
    }

    public class VectorLine
    {
        public List<Vector2> points2 { get; }
        public Texture texture { get; }
        public float lineWidth { get; }
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform { get; }

        public VectorLine(string name, List<Vector2> points, Texture texture, float width, LineType lineType, Joins joins)
        {
            points2 = points;
            this.texture = texture;
            lineWidth = width;
            rectTransform = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        }

        public void Draw()
        {
        }

        public void SetColor(Color lineColor)
        {
            color = lineColor;
        }
    }
}
