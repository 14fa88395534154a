// Stand-in for UnityEngine, the engine: the vector maths, logging, colour and randomness that the mod
// and the stand-in game use.
using System;

namespace UnityEngine;

/// <summary>
/// Vector2 arithmetic, min and clamp, console logging, a colour and random floats.
/// </summary>
public struct Vector2
{
    public float x, y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public static Vector2 zero => new Vector2(0f, 0f);
    public float magnitude => MathF.Sqrt(this.x * this.x + this.y * this.y);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
}

public static class Mathf
{
    public static float Min(float a, float b) => Math.Min(a, b);
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogException(Exception exception) => Console.WriteLine(exception);
}

public struct Color
{
    /// <summary>
    /// Gives the default all-zero colour here, unlike Unity's opaque white.
    /// </summary>
    public static Color white => new Color();
}

public static class Random
{
    public static float value => System.Random.Shared.NextSingle();
}
