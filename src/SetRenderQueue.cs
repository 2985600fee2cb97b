using UnityEngine;
using UnityEngine.UI;

public class SetRenderQueue : MonoBehaviour
{
    public int level;
    // Start is called before the first frame update
    void Start()
    {
        // Higher queue values draw later, so this image renders over lower ones.
        GetComponent<Image>().material.renderQueue = level;
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
