using UnityEngine;

/// <summary>
/// Holds hack settings only; its Start and Update are empty, so it acts on nothing itself.
/// </summary>
public class SystemHack : MonoBehaviour
{
    public string Name; //name of system being hacked
    public float[] Percentage; //what percentage each level is out of the total to hack the system. Last one should be 1.0
    public float[] PowerLevels; //representation of heat meter
    public int CurrentLevel; //which power level hack cell is on

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
