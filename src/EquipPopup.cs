using UnityEngine;
using TMPro;

/// <summary>
/// Shows the gear piece chosen on the upgrade screen with its name.
/// </summary>
public class EquipPopup : BasePopup
{
    // Variables
    private GameObject gear;

    // Called every frame
    void Update()
    {
        timeSpentOnScreen += Time.deltaTime;
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseButtonClicked();
        }
    }

    public void Init(GearSelectScreen gearSelect)
    {
        timeSpentOnScreen = 0;

        // The name is looked up under the lowercased key the upgrade screen uses for its labels.
        transform.Find("Canvas/Name").GetComponent<TextMeshProUGUI>().text = SaveController.Instance.GetLocalizedText(gearSelect.GetCurrentGearName().ToLower());

        // A copy of the gear model replaces the one from the previous opening.
        if (gear != null)
        {
            Destroy(gear);
        }
        gear = Instantiate(gearSelect.GetCurrentGear());
        gear.transform.parent = transform.Find("GearPosition");
        gear.transform.localPosition = Vector3.zero;
        gear.transform.localEulerAngles = Vector3.zero;
        gear.transform.localScale = Vector3.one;
    }
}
