/*
 * Holds a spawn point's population loaded from JSON, spawns its villagers one per frame, and later
 * evacuates them. During active play a countdown runs until it reaches zero and calls Evacuate;
 * after that, each time a timer drains, the next living resident is evacuated and the timer is
 * refilled with the level's spawn interval. Load must run before SpawnPopulace, since spawning
 * uses the loaded total.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpawnerLogic : MonoBehaviour
{

    private float               evacTime_ = 0.0f;
    private int                 totalPopulation_ = 0;
    private int                 population_ = 0;
    private float               outsiderRatio_ = 0.0f;
    private List<VillagerLogic> residents_ = new List<VillagerLogic>();

    private int currEvacIndex_ = 0;
    private float spawnTimer_ = 0.0f;
    private bool isEvac_ = false;

    public int FakePopulation
    {
        get
        {
            // Outsider share of the total, rounded; e.g. ratio 0.4 of 15 gives 6, leaving 9 for
            // TrueBluePopulation.
            return Mathf.RoundToInt(outsiderRatio_ * totalPopulation_);
        }
    }

    public int TrueBluePopulation
    {
        get
        {
            return totalPopulation_ - FakePopulation;
        }
    }

    public void SpawnPopulace()
    {
        StartCoroutine(SpawnPopulaceCoroutine(totalPopulation_));
    }

    public void Load(JSONObject json)
    {
        transform.position = JSONSerializer.LoadPosition(json);
        // Missing fields default to 100 s, 15 people and ratio 1, which counts every person in
        // FakePopulation.
        evacTime_ = (json.HasField("EvacuationTime")) ? json["EvacuationTime"].f : 100.0f;
        totalPopulation_ = population_ = (json.HasField("Population")) ? json["Population"].AsInt : 15;
        outsiderRatio_ = (json.HasField("OutsiderRatio")) ? json["OutsiderRatio"].f : 1.0f;
    }


    private IEnumerator SpawnPopulaceCoroutine(int totalAmount)
    {
        while(totalAmount > 0)
        {
            --totalAmount;
            VillagerLogic villager = MainLevelScript.Instance.CreateVillager(false, transform.position);
            villager.InSpawner = true;
            residents_.Add(villager);
            // Yielding spreads creation over frames, one villager each.
            yield return 0;
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if(TutorialManager.InTutorial || MainLevelScript.Instance.CurrentState != MainLevelScript.GameState.Game)
        {
            return;
        }

        if(isEvac_)
        {
            if(spawnTimer_ <= 0.0f)
            {
                // Adding rather than setting carries any overshoot below zero into the next
                // interval.
                spawnTimer_ += MainLevelScript.Instance.BuildingSpawn;

                // Scanning resumes after the last index handled, skips dead residents and stops
                // after evacuating one; once the list is exhausted, each further tick does
                // nothing.
                for(int i = currEvacIndex_; i < residents_.Count; ++i)
                {
                    currEvacIndex_ = i + 1;

                    if(residents_[i].IsDead)
                    {
                        continue;
                    }

                    population_--;

                    residents_[i].Evacuate();
                    break;
                }
            }
            else
            {
                spawnTimer_ -= Time.deltaTime;
            }
        }
        else
        {
            evacTime_ -= Time.deltaTime;

            if(evacTime_ <= 0.0f)
            {
                Evacuate();
            }
        }

    }

    public void Evacuate()
    {
        isEvac_ = true;
        // Resets the scan so evacuation starts from the first resident.
        currEvacIndex_ = 0;
    }
}
