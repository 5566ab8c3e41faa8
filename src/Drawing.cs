using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Immediate-mode GUI line drawing; GUI calls like these only draw inside OnGUI.
/// </summary>
public class Drawing
{
    /// <summary>
    /// Shared 1x1 texture, created on first use and stretched into each line.
    /// </summary>
    public static Texture2D lineTex;

    /// <summary>
    /// Draws a line in a graph from point A to point B.
    /// </summary>
    /// <param name="rect">Coordinates and dimensions of the line.</param>
    public static void DrawLine(Rect rect)
    {
        DrawLine(rect, GUI.contentColor, 1.0f);
    }
    /// <summary>
    /// Draws a line in a graph from point A to point B.
    /// </summary>
    /// <param name="rect">Coordinates and dimensions of the line.</param>
    /// <param name="color">Color of the line.</param>
    public static void DrawLine(Rect rect, Color color)
    {
        DrawLine(rect, color, 1.0f);
    }
    /// <summary>
    /// Draws a line in a graph from point A to point B.
    /// </summary>
    /// <param name="rect">Coordinates and dimensions of the line.</param>
    /// <param name="width">Width of the line.</param>
    public static void DrawLine(Rect rect, float width)
    {
        DrawLine(rect, GUI.contentColor, width);
    }
    /// <summary>
    /// Draws a line in a graph from point A to point B.
    /// </summary>
    /// <param name="rect">Coordinates and dimensions of the line.</param>
    /// <param name="color">Color of the line.</param>
    /// <param name="width">Width of the line.</param>
    public static void DrawLine(Rect rect, Color color, float width)
    {
        // The rect's width and height are deltas, not a size: Rect(10, 20, 30, 40) draws from (10,
        // 20) to (40, 60). Negative values are allowed.
        DrawLine(new Vector2(rect.x, rect.y), new Vector2(rect.x + rect.width, rect.y + rect.height), color, width);
    }
    /// <summary>
    /// Draws a line in a graph from point A to point B.
    /// </summary>
    /// <param name="pointA">Point A.</param>
    /// <param name="pointB">Point B.</param>
    public static void DrawLine(Vector2 pointA, Vector2 pointB)
    {
        DrawLine(pointA, pointB, GUI.contentColor, 1.0f);
    }
    /// <summary>
    /// Draws a line in a graph from point A to point B.
    /// </summary>
    /// <param name="pointA">Point A.</param>
    /// <param name="pointB">Point B.</param>
    /// <param name="color">Color of the line.</param>
    public static void DrawLine(Vector2 pointA, Vector2 pointB, Color color)
    {
        DrawLine(pointA, pointB, color, 1.0f);
    }
    /// <summary>
    /// Draws a line in a graph from point A to point B.
    /// </summary>
    /// <param name="pointA">Point A.</param>
    /// <param name="pointB">Point B.</param>
    /// <param name="width">Width of the line.</param>
    public static void DrawLine(Vector2 pointA, Vector2 pointB, float width)
    {
        DrawLine(pointA, pointB, GUI.contentColor, width);
    }
    /// <summary>
    /// Draws a line in a graph from point A to point B.
    /// </summary>
    /// <param name="pointA">Point A.</param>
    /// <param name="pointB">Point B.</param>
    /// <param name="color">Color of the line.</param>
    /// <param name="width">Width of the line.</param>
    public static void DrawLine(Vector2 pointA, Vector2 pointB, Color color, float width)
    {
        // Save the current GUI matrix, since we're going to make changes to it.
        Matrix4x4 matrix = GUI.matrix;

        // Generate a single pixel texture if it doesn't exist
        if (!lineTex) { lineTex = new Texture2D(1, 1); }

        // Store current GUI color, so we can switch it back later,
        // and set the GUI color to the color parameter
        Color savedColor = GUI.color;
        // Restored below; leaving it changed would tint every later GUI draw.
        GUI.color = color;

        // Determine the angle of the line.
        float angle = Vector3.Angle(pointB - pointA, Vector2.right);

        // Vector3.Angle always returns a positive number.
        // If pointB is above pointA, then angle needs to be negative.
        if (pointA.y > pointB.y) { angle = -angle; }
        // Scaling the unit texture by (length, width) turns it into the line. For A (0,0) to B
        // (3,4) that is 5 long, then rotated about A by about 53 degrees.
        GUIUtility.ScaleAroundPivot(new Vector2(((pointB - pointA)).magnitude, width), new Vector2(pointA.x, pointA.y + 0.5f));
        GUIUtility.RotateAroundPivot(angle, pointA);

        // Both transforms live in GUI.matrix, so this 1x1 rect comes out as the rotated line.
        GUI.DrawTexture(new Rect(pointA.x, pointA.y, 1, 1), lineTex);

        // Put back everything the way it was.
        GUI.matrix = matrix;
        GUI.color = savedColor;
    }
}
