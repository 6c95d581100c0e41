/*
 * Sends every listed villager to the destination number typed in the input field; text that fails
 * to parse gives 0.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class AStarTest : MonoBehaviour {
    public InputField DestInput;

    public List<VillagerLogic> VillagerList = new List<VillagerLogic>();

	public void TriggerGo () {
		int destInt = 0;
        int.TryParse(DestInput.text, out destInt);

        foreach(VillagerLogic villager in VillagerList) {
            villager.GoToDestination(destInt);
        }
	}
}
