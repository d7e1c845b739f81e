// Stand-in for URP's 2D light: no registry serves it, and lights are not rendered, so it holds its values.
namespace UnityEngine.Rendering.Universal
{
    public class Light2D : Behaviour
    {
        public float intensity = 1f, pointLightOuterRadius = 1f;
    }
}
