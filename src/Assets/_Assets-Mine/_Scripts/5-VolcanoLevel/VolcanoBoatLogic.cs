/*
 * While IsActive, moves the object left at one unit per second. On reaching x of -20 it
 * deactivates itself and calls CreateSeisPizza.
 */
using UnityEngine;

public class VolcanoBoatLogic : MonoBehaviour
{
    private const float SPEED = 1.0f;

    public bool IsActive = false;

    // Update is called once per frame
    private void Update()
    {
        if (!IsActive)
            return;

        Vector3 pos = transform.position;
        pos.x -= SPEED * Time.deltaTime;
        transform.position = pos;

        const float OFFSET = -20.0f;
        if (transform.position.x <= OFFSET)
        {
            // Deactivating stops Update, so the call below runs once per trip.
            gameObject.SetActive(false);

            MainLevelScript.Instance.CommunityCenter.CreateSeisPizza();
        }
    }
}
