// A plain stand-in for the Unity render pipeline packages (UnityEngine.Rendering and
// UnityEngine.Rendering.Universal), written for this project's scripts from what they call; it is
// not the packages, and it renders nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public class Volume : Behaviour { public VolumeProfile profile; }
    public class VolumeComponent : ScriptableObject { }
    public class FloatParameter { public float value; }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class ChromaticAberration : VolumeComponent { public FloatParameter intensity = new(); }
    public class UniversalRendererData : ScriptableObject { }
}
