/*
 * Base scene component that finds its GameManager from the root object through a load callback
 * queued on enable, and tracks temporary GameObjects by instance ID so that disabling the scene
 * destroys whatever is still tracked. Its Update maps Escape to quitting and Return to saving,
 * both virtual so subclasses can override them.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameScene : MonoBehaviour
{
    public GameManager.GameState GameState;
    protected GameManager parentGameManager_;
    
    protected Dictionary<int, GameObject> tempGameObjList_ = new Dictionary<int, GameObject>(); //creating and removing GameObjs quickly. Using Instance.GetInstanceID() as a key is useful when destroying GameOjbs during closure

    protected virtual void Load()
    {
        if (!parentGameManager_)
        {
            parentGameManager_ = transform.root.GetComponent<GameManager>();
        }
    }
    protected virtual void OnEnable()
    {
        // Queued with priority -1, while GameEntity queues its own Load with priority 0.
        GameManager.AddLoadFn(-1, Load);
    }
    protected virtual void Unload()
    {

    }
    void OnDisable()
    {
        GameManager.AddUnloadFn(-1, Unload);

        // Clear empties the list after the destroy loop, so a later disable has nothing left to
        // destroy.
        if (tempGameObjList_ != null)
        {
            //destroy remaining GameObjects
            foreach (KeyValuePair<int, GameObject> temp in tempGameObjList_)
            {
                Destroy(temp.Value);
            }
            tempGameObjList_.Clear();
        }
    }

    // Update is called once per frame
    protected virtual void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            QuitGame();
        }
        if (Input.GetKeyDown(KeyCode.Return))
        {
            SaveData();
        }
    }

    protected virtual void QuitGame()
    {
        Application.Quit();
    }

    protected virtual void SaveData()
    {
        
    }

    public GameObject FindObjectByName(string name)
    {
        return transform.Find(name).gameObject;
    }

    public void AddGameObject(GameObject obj)
    {
        // Dictionary.Add throws if the same object is added again while it is still tracked.
        tempGameObjList_.Add(obj.GetInstanceID(), obj);
    }

    public void RemoveGameObject(GameObject obj)
    {
        tempGameObjList_.Remove(obj.GetInstanceID());
    }
}
