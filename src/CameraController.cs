/*
 * Switches the camera between a fixed top-down view and a Cinemachine free-look orbit, and shrinks
 * the bottom orbit when the game ends.
 */
using Cinemachine;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    [SerializeField] private Camera _camera;
    [SerializeField] private Transform _cameraTransform = null;
    [SerializeField] private Transform _target = null;
    [SerializeField]
    private CinemachineFreeLook _cameraBehaviour;
    private bool _is3d = false;

    private void Start()
    {
        _cameraBehaviour.enabled = _is3d;
        AI.Events.OnEndGame += Handle_OnEndGame;
    }
    private void OnDestroy()
    {
        AI.Events.OnEndGame -= Handle_OnEndGame;
    }
    private void Update()
    {
        // In 2D the rotation is forced every frame to look straight down, overriding any other
        // rotation.
        if (!_is3d)
            _cameraTransform.rotation = Quaternion.Euler(90, 0, 0);
    }

    public void UpdateIs3D(bool enabled)
    {
        _is3d = enabled;
        _cameraBehaviour.enabled = _is3d;
        if (_is3d)
        {
            // Centres the free-look rig vertically when entering 3D.
            _cameraBehaviour.m_YAxis.Value = 0.5f;
        }
        else
        {
            _cameraTransform.localPosition = new Vector3(0, 10, 0);
        }
    }

    void Handle_OnEndGame()
    {
        // Index 2 is the free-look's bottom orbit, set to height 1 and radius 3.
        _cameraBehaviour.m_Orbits[2].m_Height = 1;
        _cameraBehaviour.m_Orbits[2].m_Radius = 3;
    }

}
