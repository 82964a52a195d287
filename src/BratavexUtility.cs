/*
 * Static helpers for Unity game code: tolerant color comparison, relative file paths, dice-pip
 * layouts, and angle conversions in which 0 degrees points up and positive angles turn toward
 * negative x. It also covers segment and rectangle intersection, point-in-shape tests, and
 * culture-invariant comma-separated text for colors, rects and vectors. The rest are random
 * helpers sharing one System.Random, range remapping, version-string packing and hex colors. The
 * angle helpers build on GetAngle; the rest are independent.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;


public static class BratavexUtility
{
    #region Colors

    public static bool ColorsApproximatelyEqual(Color a, Color b)
    {
        // Each of the four channels, alpha included, may differ by at most 0.001; a difference of
        // 0.002 in any one channel fails.
        return Mathf.Abs(a.r - b.r) <= 0.001f
               && Mathf.Abs(a.g - b.g) <= 0.001f
               && Mathf.Abs(a.b - b.b) <= 0.001f
               && Mathf.Abs(a.a - b.a) <= 0.001f;
    }

    #endregion

    /***** File System *****/
    public static string MakeRelative(string filePath, string referencePath, char separator = '/')
    {
        // Both paths must be absolute for Uri to parse them; the relative URI is unescaped so
        // sequences such as %20 become spaces, then its slashes are swapped for separator.
        var fileUri = new Uri(filePath);
        var referenceUri = new Uri(referencePath);
        return Uri.UnescapeDataString(referenceUri.MakeRelativeUri(fileUri).ToString()).Replace('/', separator);
    }

    /// <summary>
    /// Dice aligned points for drawing pieces
    /// </summary>
    private static readonly Vector2[][] dice =
    {
        new[]{new Vector2( 0.000f,  0.0f ),},
        new[]{new Vector2(-0.250f,  0.0f ),new Vector2( 0.250f,  0.0f ),},
        new[]{new Vector2( 0.000f,  0.25f),new Vector2(-0.250f, -0.25f),new Vector2( 0.250f, -0.25f),},
        new[]{new Vector2(-0.250f,  0.25f),new Vector2( 0.250f,  0.25f),new Vector2(-0.250f, -0.25f),new Vector2( 0.250f, -0.25f),},
        new[]{new Vector2(-0.250f,  0.25f),new Vector2( 0.250f,  0.25f),new Vector2(-0.250f, -0.25f),new Vector2( 0.250f, -0.25f),new Vector2( 0.000f,  0.000f),},
        new[]{new Vector2(-0.250f,  0.33f),new Vector2( 0.250f,  0.33f),new Vector2(-0.250f,  0.00f),new Vector2( 0.250f,  0.00f),new Vector2(-0.250f, -0.33f),new Vector2( 0.250f, -0.33f),},
    };
    
    /// <returns>dice-aligned point</returns>
    /// <param name="number">number of piece</param>
    /// <param name="idx">index of piece</param>
    public static Vector2 GetDiceAlignedPoint(int number, int idx)
    {
        // number selects a row of the dice table (1 to 6 pips) and idx one pip within it, so (3,
        // 0) gives (0, 0.25); any out-of-range pair yields Vector2.zero.
        if (number >= 1 && number <= dice.Length && idx >= 0 && idx < dice[number - 1].Length)
            return dice[number - 1][idx];
		
        return Vector2.zero;
    }

    public static float GetAngle(Vector2 to, Vector2 from)
    {
        // Vector2.Angle is unsigned (0 to 180) from straight up, so the sign comes from the x
        // comparison: to (1,0) from the origin gives 90, negated to -90, while (-1,0) stays 90.
        var angle = Vector2.Angle(to - from, Vector2.up);
        if (to.x > from.x) angle *= -1;
        return angle;
    }

    public static float Ease(float x, float a)
    {
        if(x <= 0)
            return 0;
        else if(x >= 1)
            return 1;
        // Inside (0,1) this S-curve passes through 0.5 at x = 0.5; a = 1 is linear and larger a
        // steepens it, e.g. a = 2, x = 0.25 gives 0.0625 / (0.0625 + 0.5625) = 0.1.
        return Mathf.Pow(x, a) / (Mathf.Pow(x, a) + Mathf.Pow(1 - x, a));
    }

    public static float GetAngleFromVector(Vector2 vector)
    {
        return GetAngle(vector, Vector2.zero);
    }

    public static float GetAngleFromVector(this Vector3 vector)
    {
        return GetAngleFromVector((Vector2)vector);
    }

    public static Vector2 GetVector2FromAngle(float angle)
    {
        Vector2 vector = Vector2.zero;
        // Inverse of GetAngle's convention: 0 degrees gives (0,1), -90 gives (1,0) and 90 gives
        // (-1,0).
        vector.x = -Mathf.Sin(angle * Mathf.Deg2Rad);
        vector.y = Mathf.Cos(angle * Mathf.Deg2Rad);
        return vector;
    }

    public static Vector3 GetVector3FromAngle(this float angle)
    {
        Vector3 vector = Vector3.zero;
        vector.x = -Mathf.Sin(angle * Mathf.Deg2Rad);
        vector.y = Mathf.Cos(angle * Mathf.Deg2Rad);
        return vector;
    }
    
    public static Vector2 GetIntersectionPoint(Rect rect, Vector2 point, Vector2 direction)
    {
        var topLeft = new Vector2(rect.xMin, rect.yMin);
        var topRight = new Vector2(rect.xMax, rect.yMin);
        var bottomRight = new Vector2(rect.xMax, rect.yMax);
        var bottomLeft = new Vector2(rect.xMin, rect.yMax);
        
        // direction is used as the far endpoint of a segment starting at point, not scaled; the
        // four edges are tried in turn and the first non-zero hit wins, with Vector2.zero standing
        // for no hit.
        Vector2 intersectionPoint = GetLineIntersectionPoint(topLeft, topRight, point, direction);
        if (intersectionPoint != Vector2.zero) return intersectionPoint;
        intersectionPoint = GetLineIntersectionPoint(topRight, bottomRight, point, direction);
        if (intersectionPoint != Vector2.zero) return intersectionPoint;
        intersectionPoint = GetLineIntersectionPoint(bottomRight, bottomLeft, point, direction);
        if (intersectionPoint != Vector2.zero) return intersectionPoint;
        intersectionPoint = GetLineIntersectionPoint(bottomLeft, topLeft, point, direction);
        if (intersectionPoint != Vector2.zero) return intersectionPoint;
        
        return Vector2.zero;
    }
    
    private static Vector2 GetLineIntersectionPoint(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4)
    {
        // uA is the fraction along p1-p2 and uB the fraction along p3-p4; a zero denominator means
        // the lines are parallel or a segment is degenerate.
        float denominator = ((p4.y - p3.y) * (p2.x - p1.x) - (p4.x - p3.x) * (p2.y - p1.y));
        if (denominator == 0)
            return Vector2.zero;
        float uA = ((p4.x - p3.x) * (p1.y - p3.y) - (p4.y - p3.y) * (p1.x - p3.x)) / denominator;
        float uB = ((p2.x - p1.x) * (p1.y - p3.y) - (p2.y - p1.y) * (p1.x - p3.x)) / denominator;
        
        // Both fractions in [0,1] put the crossing on both segments, endpoints included; the point
        // is found by walking uA along p1-p2.
        if (uA >= 0 && uA <= 1 && uB >= 0 && uB <= 1)
            return new Vector2(p1.x + uA * (p2.x - p1.x), p1.y + uA * (p2.y - p1.y));
        else
            return Vector2.zero;
    }

    private static float PITSign(Vector2 a, Vector2 b, Vector2 c)
    {
        // 2D cross product of (a-c) and (b-c): its sign tells which side of the line through b and
        // c point a lies on, and zero means collinear.
        return (a.x - c.x) * (b.y - c.y) - (b.x - c.x) * (a.y - c.y);
    }

    public static bool PointInTriangle(Vector2 point, Vector2 a, Vector2 b, Vector2 c)
    {
        float d1 = PITSign(point, a, b);
        float d2 = PITSign(point, b, c);
        float d3 = PITSign(point, c, a);

        bool has_neg = (d1 < 0) || (d2 < 0) || (d3 < 0);
        bool has_pos = (d1 > 0) || (d2 > 0) || (d3 > 0);

        // Inside only if the three edge signs never disagree, which works for either winding
        // order; zero signs are ignored, so points on an edge or vertex count as inside.
        return !(has_neg && has_pos);
    }
    
    public static bool PointInEllipse(Vector3 point, Vector3 ellipsePosition, float ellipseRadiusH)
    {
        Vector3 difference = ellipsePosition - point;
        // Doubling the vertical gap makes the ellipse half as tall as wide: with radius 2, a point
        // 0.9 above the center is inside (1.8 < 2) but 1.0 above is not; z is unscaled and the
        // boundary itself is outside.
        difference.y *= 2f;
        return difference.magnitude < ellipseRadiusH;
    }

    public static bool ArrayContainsValue<T>(T[] array, T value)
    {
        // Null matches null; otherwise Equals is called on the array element, so a null element
        // never calls Equals.
        for (var i = 0; i < array.Length; ++i)
            if ((array[i] == null && value == null) ||
                (array[i] != null && array[i].Equals(value)))
                return true;
        return false;
    }

    public static bool ArrayContainsValue<T>(System.Collections.Generic.List<T> array, T value)
    {
        for (var i = 0; i < array.Count; ++i)
            if ((array[i] == null && value == null) ||
                (array[i] != null && array[i].Equals(value)))
                return true;
        return false;
    }

    /// <param name="rect">color that you want to convert</param>
    /// <returns>color of format "r,g,b,a"</returns>
    public static string ColorToString(Color rect)
    {
        // Invariant culture keeps '.' as the decimal mark, so the commas stay unambiguous and
        // ParseToColor reads the text back in any locale.
        return rect.r.ToString(CultureInfo.InvariantCulture) + "," +
               rect.g.ToString(CultureInfo.InvariantCulture) + "," +
               rect.b.ToString(CultureInfo.InvariantCulture) + "," +
               rect.a.ToString(CultureInfo.InvariantCulture);
    }
    
    /// <param name="rect">rect that you want to convert</param>
    /// <returns>rect of format "x,y,width,height"</returns>
    public static string RectToString(Rect rect)
    {
        return rect.x.ToString(CultureInfo.InvariantCulture) + "," +
               rect.y.ToString(CultureInfo.InvariantCulture) + "," +
               rect.width.ToString(CultureInfo.InvariantCulture) + "," +
               rect.height.ToString(CultureInfo.InvariantCulture);
    }
    
    /// <param name="str">string of format "x,y,width,height" that you want to parse</param>
    /// <returns>parsed rect</returns>
    public static Rect ParseToRect(string str)
    {
        string[] strs = str.Split(',');
        // Expects at least four comma-separated parts; extra parts are ignored, fewer throw
        // IndexOutOfRangeException, and a non-number throws from float.Parse.
        return new Rect(float.Parse(strs[0], CultureInfo.InvariantCulture), float.Parse(strs[1], CultureInfo.InvariantCulture), float.Parse(strs[2], CultureInfo.InvariantCulture), float.Parse(strs[3], CultureInfo.InvariantCulture));
    }

    public static string Vector2IntToString(Vector2Int pos)
    {
        return pos.x.ToString(CultureInfo.InvariantCulture) + "," + pos.y.ToString(CultureInfo.InvariantCulture);
    }

    public static string Vector2ToString(Vector2 pos)
    {
        return pos.x.ToString(CultureInfo.InvariantCulture) + "," + pos.y.ToString(CultureInfo.InvariantCulture);
    }

    public static string Vector3ToString(Vector3 pos)
    {
        return pos.x.ToString(CultureInfo.InvariantCulture) + "," + pos.y.ToString(CultureInfo.InvariantCulture) + "," + pos.z.ToString(CultureInfo.InvariantCulture);
    }
    
    public static Vector2 ParseToVector2(string str)
    {
        string[] strs = str.Split(',');
        return new Vector2(float.Parse(strs[0], CultureInfo.InvariantCulture), float.Parse(strs[1], CultureInfo.InvariantCulture));
    }
    
    public static Vector2Int ParseToVector2Int(string str)
    {
        string[] strs = str.Split(',');
        return new Vector2Int(int.Parse(strs[0]), int.Parse(strs[1]));
    }
    
    public static Vector3 ParseToVector3(string str)
    {
        var strs = str.Split(',');
        return new Vector3(
            float.Parse(strs[0], CultureInfo.InvariantCulture),
            float.Parse(strs[1], CultureInfo.InvariantCulture),
            float.Parse(strs[2], CultureInfo.InvariantCulture)
        );
    }
    
    public static Color ParseToColor(string str)
    {
        var strs = str.Split(',');
        return new Color(
            float.Parse(strs[0], CultureInfo.InvariantCulture),
            float.Parse(strs[1], CultureInfo.InvariantCulture),
            float.Parse(strs[2], CultureInfo.InvariantCulture),
            float.Parse(strs[3], CultureInfo.InvariantCulture)
        );
    }
    
    public static float ParseToFloat(string str)
    {
        return float.Parse(str, CultureInfo.InvariantCulture);
    }

    private static readonly System.Random sharedRandom = new System.Random();

    public static int GetRandomSign(int seed = 0)
    {
        // A seed of 0 or below uses a shared time-seeded generator. A positive seed always returns the same
        // sign. A draw of exactly 0.5 returns -1.
        System.Random rand = seed > 0 ? new System.Random(seed) : sharedRandom;
        return rand.NextDouble() > 0.5 ? 1 : -1;
    }

    public static T GetRandomEnumValue<T>() where T : Enum
    {
        var enumValues = Enum.GetValues(typeof(T));
        var random = sharedRandom;
        // Next(Length) excludes Length, so each entry returned by Enum.GetValues is equally
        // likely.
        return (T)enumValues.GetValue(random.Next(enumValues.Length));
    }

    public static float Remap(this float value, float inMin, float inMax, float outMin, float outMax)
    {
	    // Mathf.InverseLerp clamps t to [0,1], so the output stays within outMin to outMax: 5 on
	    // 0..10 maps to 150 on 100..200, and 15 maps to 200.
	    float t = Mathf.InverseLerp(inMin, inMax, value);
	    return Mathf.Lerp(outMin, outMax, t);
    }

    public static float InverseLerp(this Vector3 point, Vector3 start, Vector3 end)
    {
	    Vector3 line = end - start;
	    // Projection of point onto the line as a fraction of its length, not clamped: start
	    // (0,0,0), end (2,0,0) and point (1,5,0) give 2 / 4 = 0.5; points beyond end exceed 1.
	    return Vector3.Dot(point - start, line) / Vector3.Dot(line, line);
    }

    public static float GetAngle(this Vector2 delta)
    {
	    return GetAngleFromVector(delta.normalized);
    }
    
    public static float GetAngle(this Vector3 delta)
    {
	    return GetAngleFromVector(delta.normalized);
    }

    public static int ParseVersionToInt(string version)
    {
	    try
	    {
		    string[] versionParts = version.Split('.');

		    if (versionParts.Length != 3)
			    return -1;

		    int major = int.Parse(versionParts[0]);
		    int minor = int.Parse(versionParts[1]);
		    int patch = int.Parse(versionParts[2]);

		    // Three decimal digits per field: "1.2.3" packs to 1002003, and a minor or patch above
		    // 999 spills into the next field.
		    return major * 1000000 + minor * 1000 + patch;
	    }
	    catch
	    {
		    return -1;
	    }
    }

    public static string IntToVersionString(int versionInt)
    {
	    if (versionInt < 0)
		    return "Unknown";

	    // Reverses ParseVersionToInt: 1002003 splits into 1, 2 and 3.
	    int major = versionInt / 1000000;
	    int minor = (versionInt % 1000000) / 1000;
	    int patch = versionInt % 1000;

	    return $"{major}.{minor}.{patch}";
    }
    
    public static string ToHex(this Color color)
    {
	    // Implicit conversion to Color32 gives 0-255 channels; alpha is left out of the string.
	    Color32 color32 = color;
	    return $"#{color32.r:X2}{color32.g:X2}{color32.b:X2}"; // R, G, B 순서로 16진수 문자열 생성
    }
}
