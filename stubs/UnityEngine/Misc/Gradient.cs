// Stand-in for Unity's Gradient (UnityEngine): colour and alpha keys blended linearly over 0..1.
using System;

namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set { m_ColorKeys = (GradientColorKey[])value.Clone(); Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time)); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set { m_AlphaKeys = (GradientAlphaKey[])value.Clone(); Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time)); }
        }

        public Color Evaluate(float time)
        {
            Color c = Sample(m_ColorKeys.Length, i => m_ColorKeys[i].time, i => m_ColorKeys[i].color, time);
            c.a = Sample(m_AlphaKeys.Length, i => m_AlphaKeys[i].time, i => new Color(m_AlphaKeys[i].alpha, 0f, 0f), time).r;
            return c;
        }

        static Color Sample(int count, Func<int, float> timeAt, Func<int, Color> valueAt, float time)
        {
            if (count == 0) return Color.white;
            if (time <= timeAt(0)) return valueAt(0);
            for (int i = 1; i < count; i++)
            {
                if (time > timeAt(i)) continue;
                float t = (time - timeAt(i - 1)) / (timeAt(i) - timeAt(i - 1));
                return Color.Lerp(valueAt(i - 1), valueAt(i), t);
            }
            return valueAt(count - 1);
        }
    }
}
