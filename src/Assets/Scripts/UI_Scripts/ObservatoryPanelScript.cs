using UnityEngine;
using UnityEngine.UI;

//Deep monitor panel: shows the volcano's warning colours once the observatory is built
public class ObservatoryPanelScript : MonoBehaviour
{
    public static ObservatoryPanelScript Instance;

    public GameObject Panel;
    public Image WarningLight0;
    public Image WarningLight1;

    void Awake()
    {
        Instance = this;
    }

    public void Initialize()
    {
        Panel.SetActive(true);
    }

    public void SetWarningLevel()
    {
        DisasterController.ObservatoryColorParam colors = DisasterController.Instance.CurrentWarningColors;
        WarningLight0.color = colors.Color0;
        WarningLight1.color = colors.Color1;
    }
}
