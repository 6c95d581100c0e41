using System.Collections.Generic;
using UnityEngine;

public class ObjectPool
{
    static private ObjectPool instance_;
    static public ObjectPool Instance
    {
        get
        {
            if (instance_ == null)
                instance_ = new ObjectPool();
            return instance_;
        }
    }

    Dictionary<GameObject, List<GameObject>> objListDictionary_ = new Dictionary<GameObject, List<GameObject>>();
    Dictionary<GameObject, int> currentIndexDictionary_ = new Dictionary<GameObject, int>();

    bool grow_ = true;

    private ObjectPool()
    {
        GameManager.AddSingletonClear(0, Reset);
    }

    public bool PoolIsExist(GameObject obj)
    {
        return objListDictionary_.ContainsKey(obj);
    }

    public void Reset()
    {
        foreach(var pair in objListDictionary_)
        {
            foreach (var obj in pair.Value)
                GameManager.Instance.DestroyGameObject(obj);
            pair.Value.Clear();
        }
        objListDictionary_.Clear();
        currentIndexDictionary_.Clear();
    }

    /// <summary>
    /// Creates disabled GameObjects to hold, does nothing if a pool for the object already exists
    /// </summary>
    /// <param name="obj">The object to hold</param>
    /// <param name="size">The total size you want there to be</param>
    public void CreateObjectList(GameObject obj, int size)
    {
        if(objListDictionary_.ContainsKey(obj))
            return;

        currentIndexDictionary_.Add(obj, 0);

        objListDictionary_.Add(obj, new List<GameObject>());

        var list = objListDictionary_[obj];

        for (int i = 0; i < size; i++)
        {
            GameObject clone = GameManager.Instance.CreateGameObject(obj, new Vector3(0.0f, 0.0f, -100.0f));
            clone.GetComponent<GameEntity>().IsEnabled = false;
            list.Add(clone);
        }
    }

    /// <summary>
    /// Creates / gives you a pooled object, if one is not found in the pool and growth is enabled, a new one get created assuming its part of the pool
    /// </summary>
    /// <param name="createObj">The object to create</param>
    /// <param name="pos">Spawn position</param>
    /// <param name="rot">Spawn rotation</param>
    /// <returns>Returns a gameobject if found in the pool or has grow enabled, otherwise returns null</returns>
    public GameObject CreateObject(GameObject createObj, Vector3 pos, Quaternion rot)
    {
        List<GameObject> list = objListDictionary_[createObj];

        foreach(GameObject obj in list)
        {
            GameEntity gameEntity = obj.GetComponent<GameEntity>();
            if(!gameEntity.IsEnabled)
            {
                obj.transform.position = pos;
                obj.transform.rotation = rot;
                obj.SetActive(true);
                gameEntity.IsDestroyed = false;
                gameEntity.IsEnabled = true;
                return obj;
            }
        }

        if(grow_)
        {
            GameObject obj = GameManager.Instance.CreateGameObject(createObj, pos);
            GameEntity gameEntity = obj.GetComponent<GameEntity>();
            obj.transform.rotation = rot;
            obj.SetActive(true);
            gameEntity.IsDestroyed = false;
            gameEntity.IsEnabled = true;

            // POOL STUFF
            gameEntity.IsPool = true;
            gameEntity.PoolEnable = true;

            list.Add(obj);

            return obj;
        }

        return null;
    }
}
