// Stand-in for the Standard Assets image effects (UnityStandardAssets.ImageEffects, FastBloom): plain data, nothing is drawn.
// FastBloom is in the global namespace, where the game's CubeDissolve names it without a using.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class PostEffectsBase : MonoBehaviour { }
}

[BlankPlaceholder]
public class FastBloom : UnityStandardAssets.ImageEffects.PostEffectsBase
{
    public float intensity;
}
