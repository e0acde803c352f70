/*
 * Static helpers convert between direction vectors and angles in degrees. Angles are measured
 * counterclockwise from +x, and Atan2 keeps the results in -180..180.
 */
using UnityEngine;

public static class AGeometry {

    public static float DeltaToAngle(Vector2 delta) {
        return Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
    }

    public static float DeltaToAngle(float x, float y) {
        return Mathf.Atan2(y, x) * Mathf.Rad2Deg;
    }

    public static float AngleBetweenPoints(Vector2 p1, Vector2 p2) {
        return Mathf.Atan2(p2.y - p1.y, p2.x - p1.x) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Returns a unit vector; for example, 90 gives (0, 1).
    /// </summary>
    public static Vector2 AngularToCartesian(float ang) {
        float a = ang * Mathf.Deg2Rad;
        return new Vector2(Mathf.Cos(a), Mathf.Sin(a));
    }
}
