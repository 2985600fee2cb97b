using UnityEngine;
using UnityEngine.UI;

public class SetRenderQueue : MonoBehaviour
{
    public int level;
    // Start is called before the first frame update
    void Start()
    {
        // Higher queue values draw later, so this image renders over lower ones. The image gets a
        // copy of its material, so the shared (or default UI) material keeps its queue.
        Image image = GetComponent<Image>();
        image.material = new Material(image.material);
        image.material.renderQueue = level;
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
