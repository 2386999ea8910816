// A plain stand-in for the Unity UI package (UnityEngine.UI), written for this project's scripts
// from what they call; it is not the package, and it draws nothing.
namespace UnityEngine.UI
{
    public class Slider : Behaviour { public float value; }
    public class Image : Behaviour { public Color color; }
}
