/*
 * Shows a seismometer being assembled like a pizza. Start spreads MainLevelScript's
 * SeismometerSetupTime evenly over the slices, and Update lights one more slice each time the
 * elapsed time passes another interval. Once the full setup time is reached, the slices and base
 * are hidden, the icon is shown and early warning is enabled. From then on Update returns at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class SeismometerPizzaLogic : MonoBehaviour
{
    public GameObject SeismometerIcon;
    public GameObject PizzaBase;

    public List<GameObject> Slices = new List<GameObject>();

    [HideInInspector]
    public CommunityCenterLogic CommunityCenter;

    private float timeElapse_;
    private float slicesInterval_;
    private float nextInterval_;
    private int currSlice_;

    private void Awake()
    {
        // Turn off all slices
        foreach (var slice in Slices)
            slice.SetActive(false);

        PizzaBase.SetActive(true);
        SeismometerIcon.SetActive(false);

        // Turn on the first slice
        Slices[0].SetActive(true);
    }

    private void Start()
    {
        // Example: a setup time of 10 with 5 slices gives an interval of 2, so slices 1 to 4
        // appear once time passes 2, 4, 6 and 8, and at 10 the icon replaces them.
        slicesInterval_ = MainLevelScript.Instance.SeismometerSetupTime / Slices.Count;
        nextInterval_ = slicesInterval_;
        currSlice_ = 0;
        timeElapse_ = 0;
    }

    private void Update()
    {
        // Setup already finished
        if (timeElapse_ >= MainLevelScript.Instance.SeismometerSetupTime)
            return;

        timeElapse_ += Time.deltaTime;

        // Full-size seismometer: turn off slices
        if (timeElapse_ >= MainLevelScript.Instance.SeismometerSetupTime)
        {
            foreach (var slice in Slices)
                slice.SetActive(false);

            PizzaBase.SetActive(false);
            SeismometerIcon.SetActive(true);
            MainLevelScript.Instance.EarlyWarningEnabled = true;
        }
        else if (timeElapse_ >= nextInterval_)
        {
            // A long frame can span several intervals, so the loop catches up and lights each
            // skipped slice.
            while (nextInterval_ < timeElapse_)
            {
                currSlice_++;
                nextInterval_ += slicesInterval_;

                Slices[currSlice_].SetActive(true);
            }
        }
    }
}
