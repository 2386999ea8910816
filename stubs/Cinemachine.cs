// A plain stand-in for the Cinemachine package (Cinemachine), written for this project's scripts
// from what they call; it is not the package: it holds the free-look rig's settings and moves no
// camera.
using UnityEngine;

namespace Cinemachine
{
    public struct AxisState { public float Value; }

    public class CinemachineFreeLook : Behaviour
    {
        public struct Orbit { public float m_Height, m_Radius; }

        public AxisState m_YAxis;
        public Orbit[] m_Orbits = new Orbit[3];
    }
}
