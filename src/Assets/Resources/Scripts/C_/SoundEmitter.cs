/*
 * Plays one-shot sounds and timed ambient loops from prefabs loaded by name. Each prefab is cached
 * in a static dictionary and every live object is tracked in a static set. Sounds come from
 * ObjectPool and ambients from GameManager. RemoveSound and RemoveAmbient untrack single objects,
 * and the ClearAll methods destroy whatever is still tracked.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundEmitter : MonoBehaviour {
    private const string AMBIENT_DIR = "Prefab/Audio/Ambient/";
    static Dictionary<string, GameObject> soundDictionary_ = new Dictionary<string, GameObject>();
    static Dictionary<string, GameObject> ambientDictionary_ = new Dictionary<string, GameObject>();
    static HashSet<GameObject> soundSet_ = new HashSet<GameObject>();
    static HashSet<GameObject> ambientSet_ = new HashSet<GameObject>();

    public static SoundEmitter Instance;

    /// <summary>
    /// Resets the sound prefab cache and both sets but keeps cached ambient prefabs, so after a new
    /// emitter wakes, the first PlaySound of each name builds its pool again.
    /// </summary>
    void Awake() {
        Instance = this;
        soundDictionary_.Clear();
        soundSet_.Clear();
        ambientSet_.Clear();
    }

    /// <summary>
    /// poolAmt only matters on the first call for a name, when the pool is created. The prefab must
    /// carry a GameEntity component.
    /// </summary>
    public GameObject PlaySound(string soundName, int poolAmt = 10) {
        GameObject sfxObj;
        if (!soundDictionary_.ContainsKey(soundName)) {
            soundDictionary_.Add(soundName,
                Resources.Load<GameObject>("Prefab/Audio/Sound/" + soundName));

            GameObject soundObj = soundDictionary_[soundName];
            ObjectPool.Instance.CreateObjectList(soundObj, poolAmt);
        }

        sfxObj = soundDictionary_[soundName];

        GameObject ret = ObjectPool.Instance.CreateObject(sfxObj, Vector3.zero, Quaternion.identity);
        soundSet_.Add(ret);
        
        ret.GetComponent<GameEntity>().PoolEnable = true;
        return ret;
    }

    public void PlaySoundEvent(string soundName) {
        PlaySound(soundName, 10);
    }

    public GameObject PlayAmbient(string ambientName, float duration, float fadeInDuration = 0.5f, float fadeOutDuration = 0.5f) {
        if (!ambientDictionary_.ContainsKey(ambientName)) {
            ambientDictionary_.Add(ambientName,
                Resources.Load<GameObject>(AMBIENT_DIR + ambientName));
        }

        GameObject ambientObj = ambientDictionary_[ambientName];
        GameObject ambient = GameManager.Instance.CreateGameObject(ambientObj, Vector3.zero);

        AmbientScript ambientScript = ambient.GetComponent<AmbientScript>();
        ambientScript.Duration = duration;
        ambientScript.FadeProperty.FadeInDuration = fadeInDuration;
        ambientScript.FadeProperty.FadeOutDuration = fadeOutDuration;

        ambientSet_.Add(ambient);
        return ambient;
    }

	public void RemoveSound(GameObject obj)
    {
        soundSet_.Remove(obj);
    }

    public void RemoveAmbient(GameObject obj) {
        ambientSet_.Remove(obj);
    }

	/// <summary>
	/// Each tracked object goes to DeferredDestroy before the set is emptied.
	/// </summary>
	public void ClearAllSound()
    {
        foreach (GameObject obj in soundSet_)
        {
            GameManager.Instance.DeferredDestroy(obj);
        }
        soundSet_.Clear();
    }

    public void ClearAllAmbient() {
        foreach (GameObject obj in ambientSet_) {
            GameManager.Instance.DeferredDestroy(obj);
        }
        ambientSet_.Clear();
    }
}
