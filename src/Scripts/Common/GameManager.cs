/*
 * Keeps three static queues of callbacks, each sorted by order, which outlive scene loads.
 * ChangeScene runs the singleton clears, which stay queued, resets the time scale and loads the
 * scene. A GameManager in the new scene then runs and empties the unload queue in Awake, and the
 * load queue in Start and every Update. It also creates objects under the current GameScene and
 * removes them, switching pooled entities off instead of destroying them.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

//Root of every scene: changes scenes, creates and destroys the scene's objects and runs the queued load calls
public class GameManager : MonoBehaviour
{
    public enum GameState
    {
        Title,
        Map,
        Market,
        Level,
        Editor,
    }

    public static GameManager Instance;

    public float ParticleTimeScale = 1.0f;

    private class OrderedFn
    {
        public int Order;
        public OddityDelegate.VoidFn Fn;
    }

    static List<OrderedFn> loadFns_ = new List<OrderedFn>();
    static List<OrderedFn> unloadFns_ = new List<OrderedFn>();
    static List<OrderedFn> singletonClears_ = new List<OrderedFn>();

    private GameScene currentScene_;

    #region Queued calls
    public static void AddLoadFn(int order, OddityDelegate.VoidFn fn)
    {
        AddFn(loadFns_, order, fn);
    }

    public static void AddUnloadFn(int order, OddityDelegate.VoidFn fn)
    {
        AddFn(unloadFns_, order, fn);
    }

    public static void AddSingletonClear(int order, OddityDelegate.VoidFn fn)
    {
        AddFn(singletonClears_, order, fn);
    }

    private static void AddFn(List<OrderedFn> list, int order, OddityDelegate.VoidFn fn)
    {
        //after every call of the same or lower order
        int index = list.FindLastIndex(x => x.Order <= order) + 1;
        list.Insert(index, new OrderedFn { Order = order, Fn = fn });
    }

    private static void RunFns(List<OrderedFn> list, bool consume, bool skipDestroyed)
    {
        // Runs a copy, so callbacks added during the run wait for the next run instead of changing
        // the list mid-loop.
        OrderedFn[] fns = list.ToArray();
        if (consume)
        {
            list.Clear();
        }

        foreach (OrderedFn item in fns)
        {
            Object owner = item.Fn.Target as Object;
            // A destroyed Unity object compares equal to null while the plain reference does not,
            // so its callbacks are skipped. Static and non-Unity targets always run.
            if (skipDestroyed && (object)owner != null && !owner)
            {
                continue;
            }
            item.Fn();
        }
    }
    #endregion

    void Awake()
    {
        Instance = this;
        //the previous scene has unloaded
        RunFns(unloadFns_, true, false);
    }

    void Start()
    {
        RunFns(loadFns_, true, true);
    }

    void Update()
    {
        // Load calls queued during the scene run on the next frame.
        RunFns(loadFns_, true, true);
    }

    public GameScene CurrentScene()
    {
        // Unity's null check also catches a destroyed GameScene, which is then looked up again.
        if (!currentScene_)
        {
            currentScene_ = GetComponentInChildren<GameScene>();
        }
        return currentScene_;
    }

    #region Scene
    public void ChangeScene(int sceneIndex)
    {
        RunFns(singletonClears_, false, false);
        Time.timeScale = 1.0f;
        SceneManager.LoadScene(sceneIndex);
    }

    public void RestartScene()
    {
        ChangeScene(SceneManager.GetActiveScene().buildIndex);
    }

    public void QuitGame()
    {
        Application.Quit();
    }
    #endregion

    #region GameObjects
    public GameObject CreateGameObject(GameObject prefab, Vector3 position)
    {
        GameObject obj = Instantiate(prefab, position, prefab.transform.rotation);
        obj.transform.SetParent(CurrentScene().transform);
        CurrentScene().AddGameObject(obj);

        GameEntity entity = obj.GetComponent<GameEntity>();
        if (entity && entity.DisableOnStart)
        {
            obj.SetActive(false);
        }
        return obj;
    }

    public void DestroyGameObject(GameObject obj)
    {
        CurrentScene().RemoveGameObject(obj);
        // Removed at once, unlike Destroy below, which waits for the end of the frame.
        DestroyImmediate(obj);
    }

    public void DeferredDestroy(GameObject obj)
    {
        //a pooled entity is only switched off, so the pool hands it out again
        GameEntity entity = obj.GetComponent<GameEntity>();
        if (entity && entity.IsPool && entity.PoolEnable)
        {
            entity.IsEnabled = false;
            entity.IsDestroyed = true;
            obj.SetActive(false);
            return;
        }

        CurrentScene().RemoveGameObject(obj);
        Destroy(obj);
    }
    #endregion
}
