/*
 * Places a ground ash sprite from saved JSON, counts down its fall delay during active play, then
 * fades the sprite in and disables itself. Load must run before Update, since it caches the
 * renderer.
 */
using UnityEngine;

public class GroundAshUpdater : MonoBehaviour
{
    private const float         FADE_IN_TIME = 0.2f;

    private float               fallTime_ = 0.0f;
    private SpriteRenderer      spriteRenderer_;
    private float               intpElaspse_ = 0.0f;

    public void Load(JSONObject jsonObj)
    {
        spriteRenderer_ = GetComponent<SpriteRenderer>();
        transform.position = JSONSerializer.LoadPosition(jsonObj);
        fallTime_ = jsonObj["FallTime"].f;
    }

    void Update()
    {
		if(TutorialManager.InTutorial || MainLevelScript.Instance.CurrentState != MainLevelScript.GameState.Game)
		{ 
			return;
		}

        if(fallTime_ <= 0)
        {
            intpElaspse_ += Time.deltaTime;

            Color color = spriteRenderer_.color;
            // Alpha rises linearly after the delay, e.g. 0.1 s elapsed gives 0.5.
            color.a = Mathf.Clamp01(intpElaspse_ / FADE_IN_TIME);
            spriteRenderer_.color = color;

            if(color.a >= 1.0f) //alpha complete
            {
               // Disabling the component stops further Update calls once fully visible.
               enabled = false;
            }
        }
        else
        {
            fallTime_ -= Time.deltaTime;
        }
    }
}
