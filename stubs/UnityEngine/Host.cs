// Stand-in for the Unity engine (not the engine itself): time, input, the log, and the drawing calls,
// which record what they are given and render nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color yellow { get { return new Color(1f, 0.92f, 0.016f); } }
        public static Color red { get { return new Color(1, 0, 0); } }
        public static Color magenta { get { return new Color(1, 0, 1); } }
        public static Color black { get { return new Color(0, 0, 0); } }
        public static Color green { get { return new Color(0, 1, 0); } }
        public static Color blue { get { return new Color(0, 0, 1); } }
    }

    /// <summary>
    /// deltaTime here is always 0.02 times timeScale, unlike Unity, where it is the time the last
    /// frame took.
    /// </summary>
    public static class Time
    {
        public static float timeScale { get; set; } = 1f;

        /// <summary>The fixed step of 0.02 s, scaled.</summary>
        public static float deltaTime { get { return 0.02f * timeScale; } }
    }

    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>
        /// An axis never set gives 0 here, unlike Unity, which throws for an axis missing from its
        /// input settings. The value is also returned as set, without Unity's smoothing.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            return axes.TryGetValue(axisName, out float value) ? value : 0f;
        }

        /// <summary>The host's part: the keyboard's value for an axis, -1 to 1.</summary>
        public static void SetAxis(string axisName, float value)
        {
            axes[axisName] = Math.Clamp(value, -1f, 1f);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        /// <summary>The lines drawn in this frame's gizmo pass, for the host to show.</summary>
        public static readonly List<(Vector3 from, Vector3 to, Color color)> lines = new List<(Vector3 from, Vector3 to, Color color)>();

        public static void DrawLine(Vector3 from, Vector3 to)
        {
            lines.Add((from, to, color));
        }
    }

    public class Material
    {
        public Color color { get; set; }
    }

    public class LineRenderer : Component
    {
        readonly Vector3[] positions = new Vector3[2];

        public Material material { get; } = new Material();

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return positions[index];
        }
    }

    public struct Rect
    {
        /// <summary>
        /// The arguments are dropped, unlike Unity's Rect, which keeps them as x, y, width and
        /// height.
        /// </summary>
        public Rect(float x, float y, float width, float height)
        {
        }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public static class GUI
    {
        /// <summary>Nobody drags the slider here, so it returns the given value within left..right.</summary>
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            return Math.Clamp(value, Math.Min(leftValue, rightValue), Math.Max(leftValue, rightValue));
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }
}
