// A plain stand-in for the TextMesh Pro package (TMPro), written for this project's scripts from
// what they call; it is not the package, and it draws nothing.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text = "";
        public Color color;
    }
}
