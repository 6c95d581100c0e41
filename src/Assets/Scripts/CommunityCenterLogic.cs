/*
 * Handles the community center's player actions. Each Trigger method takes a drop point, restores
 * the non-glow sprite and hides the target circle. It then applies its effect only if the point is
 * inside the center's circle, returning whether the action took. The actions raise an education
 * level, turn on a siren, spawn a seismometer technician, open the observatory monitoring, teach
 * swimming or mark the center as supplied. Several refuse a repeat. The siren methods start a
 * smart evacuation the first time each is sounded. CreateSeisPizza attaches a world-following UI
 * element that links back to this center.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Community Center will inherit this class to give access to
/// its image and unique functions
/// </summary>
public class CommunityCenterLogic : MonoBehaviour
{
    /// <summary>
    /// Education runs from 0 to 4, so StarSpriteList needs at least five sprites, one per level.
    /// </summary>
    public const int MAX_EDUCATION_LEVEL = 4;
    [System.Serializable]
    public class StarSpriteParam
	{
		public SpriteRenderer               StarRenderer;
		public List<Sprite>                 StarSpriteList = new List<Sprite>();
	}
    [System.Serializable]
	public class CCSpriteParam
	{
		public Sprite                       NoGlow;
		public Sprite                       Glow;
	}

    public float                            Radius = 1.0f;
    public Vector3                          Offset;
    public Vector3                          SwimmingOffset;
    public Vector3                          SeismometerOffset;
    public GameObject                       SwimmingIcon;
    public GameObject                       SeismometerPizza;


	public StarSpriteParam                  StarSprite;
	public CCSpriteParam                    CommunityCenterSprites;
    public BuildingTargetScript             BuildingTargetCircle;
    public GameObject                       SirenObject;
    public bool                             SwimmingLearnt = false; //it is bool

    /// <summary>
    /// Filled by InitTechnicianList; TriggerEarlyWarn picks from it at random, so it must hold at
    /// least one prefab before that call.
    /// </summary>
    private List<GameObject>                technicianList_ = new List<GameObject>();

    private int                             educationLevel_ = 0;
    private SpriteRenderer                  renderer_;
    private GameObject                      currTechnician_;
    /// <summary>
    /// Set on the first SoundWarn call, so the warning siren triggers SmartEvacuate only once.
    /// </summary>
    private bool                            hasWarned_;
    /// <summary>
    /// Same as hasWarned_ for the danger siren; together the two sirens can start at most two smart
    /// evacuations.
    /// </summary>
    private bool                            hasDanger_;
    private bool                            isSupplied_;

    public int EducationLevel
    {
        get
        {
            return educationLevel_;
        }
    }

    /// <summary>
    /// public check if the Community Center has fully upgraded
    /// </summary>
    public bool MaxEducation           //public check if the Community Center has fully upgraded
    {
        get
        {
            return (educationLevel_ == MAX_EDUCATION_LEVEL);
        }
    }

    public bool IsSupplied
    {
        get
        {
            return isSupplied_;
        }
    }

    /// <summary>
    /// Keeps only prefabs whose VillagerLogic has a Seismometer assigned; calling this twice adds
    /// duplicates, which raises those prefabs' odds in the random pick.
    /// </summary>
    public void InitTechnicianList(List<MainLevelScript.VillagersWeightParam> villagerList)
    {
        foreach(MainLevelScript.VillagersWeightParam param in villagerList)
        {
            if(param.VillagerPrefab.GetComponent<VillagerLogic>().Seismometer != null)
            {
                technicianList_.Add(param.VillagerPrefab);
            }
        }
    }

    void Awake()
    {
        renderer_ = GetComponent<SpriteRenderer>();
        // Overrides any value set in the inspector, so every center starts without swimming.
        SwimmingLearnt = false;
    }

    void OnDrawGizmos()
    {
        if(Camera.current != Camera.main)
        {
            return;
        }

        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position + Offset, Radius);
    }

    public void SetGlow(bool val) //public
    {
        if(val) //if value is true
        {
            renderer_.sprite = CommunityCenterSprites.Glow; //sprite get the glow sprite
        }
        else
        {
            renderer_.sprite = CommunityCenterSprites.NoGlow; //sprite get the default sprite
        }
    }

    /// <summary>
    /// Hover feedback: the target circle is fully opaque inside the radius and 0.65 alpha outside.
    /// </summary>
    public bool ScanRadius(Vector2 pt)
    {
        if(GameData.RadiusScan(pt, (Vector2)(transform.position + Offset), Radius))
        {
            BuildingTargetCircle.SetAlpha(1.0f);
            return true;
        }

        BuildingTargetCircle.SetAlpha(0.65f);
        return false;
    }

    /// <summary>
    /// The glow and target circle are cleared even when the action fails, so every drop ends the
    /// hover state.
    /// </summary>
    public bool TriggerEducate(Vector2 pt) //public
    {
        renderer_.sprite = CommunityCenterSprites.NoGlow; //sprite get the default sprite
        BuildingTargetCircle.gameObject.SetActive(false); //DisableBuild

        if(MaxEducation) //if MaxEducation is true
        {
            return false;
        }

        if(GameData.RadiusScan(pt, (Vector2)(transform.position + Offset), Radius))
        {
            ++educationLevel_; //Increment educationLevel_
            // The level is incremented first, so the first upgrade shows sprite index 1 and index
            // 0 is the starting star.
            StarSprite.StarRenderer.sprite = StarSprite.StarSpriteList[educationLevel_]; //sprite change according to their education stage

            return true;
        }

        return false;
    }

    public bool TriggerSiren(Vector2 pt) //public
    {
        renderer_.sprite = CommunityCenterSprites.NoGlow; //sprite get the default sprite
        BuildingTargetCircle.gameObject.SetActive(false); //DisableBuild

        // A siren already active refuses the action, so the siren can be placed only once.
        if(SirenObject.activeInHierarchy)
        {
            return false;
        }

        if(GameData.RadiusScan(pt, (Vector2)(transform.position + Offset), Radius))
        {
            SirenObject.SetActive(true);

            return true;
        }

        return false;
    }

    public bool TriggerEarlyWarn(Vector2 pt) //public
    {
        renderer_.sprite = CommunityCenterSprites.NoGlow; //sprite get the default sprite
        BuildingTargetCircle.gameObject.SetActive(false); //DisableBuild

        // Blocked once any early warning is on, including through TriggerObservatory, or while a
        // technician from an earlier call is still referenced.
        if(MainLevelScript.Instance.EarlyWarningEnabled || currTechnician_ != null) //Early warning function
        {
            return false;
        }

        if(GameData.RadiusScan(pt, (Vector2)(transform.position + Offset), Radius))
        {
            // Random.Range with ints excludes the upper bound, so any index in the list can be
            // chosen.
            currTechnician_ = MainLevelScript.Instance.CreateTechnician(technicianList_[Random.Range(0, technicianList_.Count)]);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Turns on the monitoring HUD and the evacuation button, prepares the observatory panel,
    /// enables early warning and activates the siren in one step. After this, TriggerEarlyWarn and
    /// TriggerSiren both refuse.
    /// </summary>
    public bool TriggerObservatory(Vector2 pt) //for long press btn
    {
        renderer_.sprite = CommunityCenterSprites.NoGlow; //sprite get the default sprite
        BuildingTargetCircle.gameObject.SetActive(false); //DisableBuild

        if(MainLevelScript.Instance.DeepMonitorEnabled)
        {
            return false;
        }

        if(GameData.RadiusScan(pt, (Vector2)(transform.position + Offset), Radius))
        {
            MainLevelScript.Instance.HUD.MonitoringHUD.SetActive(true);
            MainLevelScript.Instance.EvacButtons.RedderButton.gameObject.SetActive(true);
            ObservatoryPanelScript.Instance.Initialize();
            ObservatoryPanelScript.Instance.SetWarningLevel();
            MainLevelScript.Instance.EarlyWarningEnabled = true;
            SirenObject.SetActive(true);
            return true;
        }

        return false;
    }

    public bool TriggerSwim(Vector2 pt) //public
    {
        renderer_.sprite = CommunityCenterSprites.NoGlow; //sprite get the default sprite
        BuildingTargetCircle.gameObject.SetActive(false); //DisableBuild

        if(GameData.RadiusScan(pt, (Vector2)(transform.position + Offset), Radius))
        {
            // Any in-range drop counts as success, but the icon is created only the first time, so
            // repeats add no duplicate icons.
            if(!SwimmingLearnt) //check if bool is true
            {
                SwimmingLearnt = true; //bool is true
                GameObject icon = Instantiate(SwimmingIcon);
                // The icon is parented to the game UI and kept at unit scale, then follows this
                // center at SwimmingOffset through the UI camera.
                icon.transform.SetParent(MainLevelScript.Instance.Panels.GamePanel.GameUiParent);

                icon.transform.localScale = Vector2.one;
                WorldUIFollower uiFollower = icon.GetComponent<WorldUIFollower>();
                uiFollower.CameraUI = MainLevelScript.Instance.CameraControl.CameraUI;
                uiFollower.TargetTransform = transform;
                uiFollower.WorldOffset = SwimmingOffset;
                uiFollower.Initialize();
            }

            return true;
        }

        return false;
    }

    public bool TriggerSupply(Vector2 pt) //public
    {
        renderer_.sprite = CommunityCenterSprites.NoGlow; //sprite get the default sprite
        BuildingTargetCircle.gameObject.SetActive(false); //DisableBuild

        if(GameData.RadiusScan(pt, (Vector2)(transform.position + Offset), Radius)) //if mouse is in the range circle
        {
            // Supplying is one-way; repeated in-range drops still return true but change nothing.
            if(!isSupplied_)
            {
                isSupplied_ = true;
            }

            return true;
        }

        return false;
    }

    //sound warn for sirenObject
    public void SoundWarn()
    {
        // Without an active siren the call is silent and does not set the flag, so a later call
        // after the siren appears can still evacuate.
        if (!SirenObject.activeInHierarchy)
		{
			return;
		}
		
        if(!hasWarned_)
        {
            MainLevelScript.Instance.SmartEvacuate();
        }

		// The siren sound plays on every call, even after the evacuation has already been started.
		SoundEmitter.Instance.PlaySound("EG_SFX_Siren", 10);
        hasWarned_ = true;

    }

    //sound Danger siren
    public void SoundDanger()
    {
        if (!SirenObject.activeInHierarchy)
		{
			return;
		}

        if(!hasDanger_)
        {
             MainLevelScript.Instance.SmartEvacuate();
        }
        
		SoundEmitter.Instance.PlaySound("EG_SFX_Siren", 10);
        hasDanger_ = true;
    }

    /// <summary>
    /// The pizza follows this center at SeismometerOffset, and its logic gets a reference back to
    /// this center.
    /// </summary>
    public void CreateSeisPizza()
    {
        GameObject pizza = Instantiate(SeismometerPizza);
        pizza.transform.SetParent(MainLevelScript.Instance.Panels.GamePanel.GameUiParent);

        pizza.transform.localScale = Vector2.one;
        WorldUIFollower uiFollower = pizza.GetComponent<WorldUIFollower>();
        uiFollower.CameraUI = MainLevelScript.Instance.CameraControl.CameraUI;
        uiFollower.TargetTransform = transform;
        uiFollower.WorldOffset = SeismometerOffset;
        uiFollower.Initialize();

        SeismometerPizzaLogic pizzaLogic = pizza.GetComponent<SeismometerPizzaLogic>();
        pizzaLogic.CommunityCenter = this;
    }
}
