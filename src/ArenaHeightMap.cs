/*
 * Samples arena height from the alpha channel of a texture that covers a square of half-width
 * sizeRange centred on the origin. Queries go through static methods backed by the single instance
 * that Awake stores, so Awake must run before any query.
 */
using UnityEngine;

public class ArenaHeightMap : MonoBehaviour {

    static ArenaHeightMap ST;

    public Texture2D heightMap;
    public float heightMin = -1;
    public float heightMax = 6;
    public float sizeRange = 15;

    float pitHeight;
    float heightRange;
    float heightOffset;

    public static float GetHeight(Vector2 position) {
        // A position maps to UV by (p + sizeRange) / (2 * sizeRange); with 15, (-15,-15) becomes
        // (0,0) and (0,0) the texture centre. Alpha 0 to 1 then spans heightMin to heightMax, so
        // with the defaults alpha 0.5 gives 2.5.
        return ST.heightMap.GetPixelBilinear((position.x + ST.sizeRange) / (ST.sizeRange * 2f), (position.y + ST.sizeRange) / (ST.sizeRange * 2f)).a * ST.heightRange + ST.heightOffset - ST.heightRange / 2f;
    }

    public static float GetHeight(Vector2 position, out bool pit) {
        float h = ST.heightMap.GetPixelBilinear((position.x + ST.sizeRange) / (ST.sizeRange * 2f), (position.y + ST.sizeRange) / (ST.sizeRange * 2f)).a * ST.heightRange + ST.heightOffset - ST.heightRange / 2f;
        // Heights above the pit limit count as pit. A height exactly at the limit is neither pit
        // here nor valid in IsValid.
        pit = h > ST.pitHeight;
        return h;
    }

    public static bool IsValid(Vector2 position) {
        float h = ST.heightMap.GetPixelBilinear((position.x + ST.sizeRange) / (ST.sizeRange * 2f), (position.y + ST.sizeRange) / (ST.sizeRange * 2f)).a * ST.heightRange + ST.heightOffset - ST.heightRange / 2f;
        return h < ST.pitHeight;
    }

    private void Awake() {
        ST = this;

        heightRange = heightMax - heightMin;
        heightOffset = (heightMax + heightMin) / 2f;

        // The optional child marks the pit level by its z position and is removed after it is
        // read; without it, pitHeight stays 0.
        Transform pit = transform.Find("Pit Limit");
        if (pit != null) {
            pitHeight = pit.position.z;
            Destroy(pit.gameObject);
        }
    }
}
