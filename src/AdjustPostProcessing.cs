/*
 * Turns post-processing effects on this object's volume on in tiers by the current quality level,
 * once at start.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class AdjustPostProcessing : MonoBehaviour {

    public bool isMenu;

    void Start () {
		PostProcessVolume v = GetComponent<PostProcessVolume>();
        int quality = QualitySettings.GetQualityLevel();
        // Menu scenes get one extra tier. For example, level 2 enables vignette and ambient
        // occlusion in a match, and bloom as well in a menu.
        if (isMenu) quality++;
        v.profile.GetSetting<Vignette>().enabled.value          = quality >= 1;
        v.profile.GetSetting<AmbientOcclusion>().enabled.value  = quality >= 2;
        v.profile.GetSetting<Bloom>().enabled.value             = quality >= 3;
        v.profile.GetSetting<DepthOfField>().enabled.value      = quality >= 4;
    }
}
