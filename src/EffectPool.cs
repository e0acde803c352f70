/*
 * Pools effect instances per prefab index so effects can be shown again and again without
 * instantiating each time. GetEffect reuses the last inactive instance in that index's list or
 * creates a new child, and the PlaceEffect overloads position it. A positive duration queues an
 * EffectKill, which Update uses to deactivate and return the object once its time passes. Awake
 * must run first to build one list per prefab.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A scheduled return of a pooled object: time is the absolute Time.time deadline and id is the
/// pool the object belongs to.
/// </summary>
public struct EffectKill {
    public float time;
    public int id;
    public GameObject obj;

    public EffectKill(float duration, int i, GameObject o) {
        time = Time.time + duration;
        id = i;
        obj = o;
    }
}

public class EffectPool : MonoBehaviour {

    public static EffectPool ST;

    public GameObject[] effectPrefabs;

    List<GameObject>[] effectPools;

    List<EffectKill> effectKillList = new List<EffectKill>();

    /// <summary>
    /// id indexes both effectPrefabs and effectPools, so it must be below the prefab count. A
    /// duration of 0 or less leaves the return to the caller.
    /// </summary>
    public GameObject GetEffect(int id, float duration = 0f) {     
        int count = effectPools[id].Count;
        GameObject retObj;
        if (count > 0) {
            retObj = effectPools[id][count-1];
            effectPools[id].RemoveAt(count-1);
            retObj.SetActive(true);
        } else {
            retObj = Instantiate(effectPrefabs[id], transform);
        }
        if (duration > 0f) effectKillList.Add(new EffectKill(duration, id, retObj));
        return retObj;
    }

    public GameObject PlaceEffect(int id, Vector3 position, Quaternion rotation, Vector3 scale, Color color, float duration = 0f) {     
        GameObject effect = GetEffect(id, duration);
        effect.transform.position = position;
        effect.transform.rotation = rotation;
        effect.transform.localScale = scale;
        // This overload needs a SpriteRenderer on the effect's own object.
        effect.transform.GetComponent<SpriteRenderer>().color = color;
        return effect;
    }

    public GameObject PlaceEffect(int id, Vector3 position, Quaternion rotation, Vector3 scale, float duration = 0f) {     
        GameObject effect = GetEffect(id, duration);
        effect.transform.position = position;
        effect.transform.rotation = rotation;
        effect.transform.localScale = scale;
        return effect;
    }

    public GameObject PlaceEffect(int id, Vector3 position, Quaternion rotation, float duration = 0f) {     
        GameObject effect = GetEffect(id, duration);
        effect.transform.position = position;
        effect.transform.rotation = rotation;
        effect.transform.localScale = Vector3.one;
        return effect;
    }

    public GameObject PlaceEffect(int id, Vector3 position, float duration = 0f) {     
        GameObject effect = GetEffect(id, duration);
        effect.transform.position = position;
        effect.transform.rotation = Quaternion.identity;
        effect.transform.localScale = Vector3.one;
        return effect;
    }

    /// <summary>
    /// Update returns objects that were given a positive duration. Callers should return only
    /// objects placed without one, so each instance sits in its list once.
    /// </summary>
    public void ReturnEffect(int id, GameObject o) {
        effectPools[id].Add(o);
        o.SetActive(false);
    }

    void Awake() {
        ST = this;

        effectPools = new List<GameObject>[effectPrefabs.Length];
        int l = effectPools.Length;
        for (int i = 0; i < l; i++) {
            effectPools[i] = new List<GameObject>();
        }
    }

    void Update() {
        // Walks backwards so RemoveAt does not shift entries that have not been checked yet.
        for (int i = effectKillList.Count - 1; i >= 0; i--) {
            EffectKill e = effectKillList[i];
            if (Time.time >= e.time) {
                ReturnEffect(e.id, e.obj);
                effectKillList.RemoveAt(i);
            }
        }
    }
}
