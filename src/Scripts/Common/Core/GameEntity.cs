using UnityEngine;

public class GameEntity : MonoBehaviour
{
    protected GameManager parentGameManager_;
    public GameScene ParentScene = null;
    public bool IsDestroyed = false;
    public bool DisableOnStart = false;
    public bool IsPool = true; //indicate if this object could pool
    public bool PoolEnable = false; //enable pool
    private bool isEnabled_ = false;
    public bool IsEnabled
    {
        get { return isEnabled_; }
        set
        {
            isEnabled_ = value;
        }
    }

    private void Load()
    {
        if (parentGameManager_ == null)
        {
            parentGameManager_ = transform.root.GetComponent<GameManager>();
        }

        if (!ParentScene)
        {
            ParentScene = parentGameManager_.CurrentScene();
        }
    }

    private void OnEnable()
    {
        GameManager.AddLoadFn(0, Load); //make sure it's load after parent gamescene
    }

    // Update is called once per frame
    void Update()
    {

    }
}
