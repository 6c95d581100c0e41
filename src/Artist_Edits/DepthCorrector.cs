using UnityEngine;

public class DepthCorrector : MonoBehaviour
{
  public float Feet;
  public bool IsStatic = true;

  // Use this for initialization
  void Awake()
  {
    if (IsStatic)
      enabled = false;

    UpdateDepth();
  }

  // Update is called once per frame
  void Update()
  {
    UpdateDepth();
  }

  private void UpdateDepth()
  {
    Vector3 position = transform.position;
    position.z = Feet + position.y;
    transform.position = position;
  }
}
