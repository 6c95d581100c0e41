/*
 * Holds end-of-game tallies as public integer counters in one lazily created shared object. The
 * counters cover population and causes of death, budget spending, and how many of each item or
 * measure was sent. Game code writes the fields through Instance, and Reset sets them all back to
 * zero.
 */
using UnityEngine;

public class EndGameData {
	public int OriginalVillagers = 0;
    public int VillagersFromNeighbouringTowns = 0;
	public int SavedVillagers = 0;
	public int VolcanoAwarenessLevel = 0;
	public int ReinforcedBuildings = 0;
	public int PeopleDedInBuildings = 0;
	public int VillagersKilledByRock = 0;
	public int VillagersKilledByCollapseRoof = 0;
	public int VillagersKilledByMudflow = 0;
	public int VillagersKilledByPyroflow = 0;
	public int VillagersKilledByLava = 0;
	public int VillagersOutOfOxygen = 0;
	public int StupidVillagers = 0;
	public int OriginalBudget = 0;
	public int BudgetSpentOnInfrastructure = 0;
	public int BudgetSpentOnTechnology = 0;
	public int BudgetSpentOnEducation = 0;
	public int LeaderSent = 0;
	public int SuppliesSent = 0;
	public int SwimmingLesson = 0;
	public int ParamedicSent = 0;
	public int TruckSent = 0;
	public int RoofInspectedSent = 0;
	public int GasSensorSent = 0;
	public int MaskSent = 0;
	public int MotorbikeSent = 0;
	public int EarlyWarningSent = 0;
	public int SeimicSensorSent = 0;
	public int RoadSent = 0;
	public int BridgeSent = 0;
	public int StairsSent = 0;
	public int EscapeSignSent = 0;
	public int SabodamSent = 0;
	public int RoofSent = 0;

    #region Runtime Object
    static EndGameData instance_;
    #endregion

    /// <summary>
    /// The constructor is private, so Instance is the only way to get the object.
    /// </summary>
    private EndGameData() {

    }

    /// <summary>
    /// Creates the object on first access and returns that same object afterward; it is a plain
    /// class, not a MonoBehaviour, so loading a scene does not affect it.
    /// </summary>
    public static EndGameData Instance {
        get {
            if(instance_ == null) {
                instance_ = new EndGameData();
            }

            return instance_;
        }
    }

    /// <summary>
    /// Sets all 34 counters to zero in one chained assignment, evaluated right to left, and going
    /// through Instance creates the object if it does not exist yet. Any field added to the class
    /// must also be added here, or it keeps its value after a reset.
    /// </summary>
    public static void Reset () {
		Instance.OriginalVillagers = 
        Instance.VillagersFromNeighbouringTowns =
        Instance.SavedVillagers = 
		Instance.VolcanoAwarenessLevel = 
		Instance.ReinforcedBuildings = 
		Instance.PeopleDedInBuildings = 
		Instance.VillagersKilledByRock = 
		Instance.VillagersKilledByCollapseRoof = 
		Instance.VillagersKilledByMudflow = 
		Instance.VillagersKilledByPyroflow = 
		Instance.VillagersKilledByLava = 
		Instance.VillagersOutOfOxygen = 
		Instance.StupidVillagers = 
		Instance.OriginalBudget = 
		Instance.BudgetSpentOnInfrastructure = 
		Instance.BudgetSpentOnTechnology = 
		Instance.BudgetSpentOnEducation = 
		Instance.LeaderSent = 
		Instance.SuppliesSent = 
		Instance.SwimmingLesson = 
		Instance.ParamedicSent = 
		Instance.TruckSent = 
		Instance.RoofInspectedSent = 
		Instance.GasSensorSent = 
		Instance.MaskSent = 
		Instance.MotorbikeSent = 
		Instance.EarlyWarningSent = 
		Instance.SeimicSensorSent = 
		Instance.RoadSent = 
		Instance.BridgeSent = 
		Instance.StairsSent = 
		Instance.EscapeSignSent = 
		Instance.SabodamSent = 
		Instance.RoofSent = 0;
	}
}
