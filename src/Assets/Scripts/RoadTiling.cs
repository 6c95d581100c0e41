/*
 * Each frame, sets the material's horizontal texture tiling to the object's local X scale and
 * keeps vertical tiling at 0.5.
 */
using UnityEngine;

public class RoadTiling : MonoBehaviour {

	private Renderer renderer_;

	void Awake ()
	{
		renderer_ = GetComponent<Renderer> ();
	}

	void OnEnable ()
	{
		renderer_.material.mainTextureScale = new Vector2 (transform.localScale.x, 0.5f);
	}

	void Update () {
		renderer_.material.mainTextureScale = new Vector2 (transform.localScale.x, 0.5f);
	}
}
