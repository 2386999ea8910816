/*
 * Orbits this object around a target about a Perlin-noise axis, keeps its distance from the parent
 * in a noise-driven range, and redraws a line from the target to it every frame.
 */
using UnityEngine;

public class CharacterSkillsBehaviour : MonoBehaviour
{
    private const float RANDOM_NOISE_START_MAX = 50f;

    [SerializeField] private Transform _target = null;
    [SerializeField] private LineRenderer _lineRenderer = null;

    private float _perlinNoiseX = default;
    private float _perlinNoiseY = default;
    void Start()
    {
        // Random starting offsets give each instance its own noise path.
        _perlinNoiseX = Random.Range(-RANDOM_NOISE_START_MAX, RANDOM_NOISE_START_MAX);
        _perlinNoiseY = Random.Range(-RANDOM_NOISE_START_MAX, RANDOM_NOISE_START_MAX);
        transform.position = _target.position + Random.onUnitSphere * Mathf.Lerp(0.5f, 0.8f, Mathf.PerlinNoise(_perlinNoiseX, _perlinNoiseY));
        _lineRenderer.positionCount = 2;
        _lineRenderer.SetPosition(0, _target.position);
        _lineRenderer.SetPosition(1, transform.position);
    }


    void Update()
    {
        var perlinNoiseZ = Mathf.PerlinNoise(_perlinNoiseX, _perlinNoiseY);
        Vector3 axis = Vector3.zero;
        // Each noise sample in 0..1 is mapped to -1..1. The three axis components read shifted
        // noise inputs so that they vary on their own.
        axis.x = perlinNoiseZ * 2 - 1;
        axis.y = Mathf.PerlinNoise(_perlinNoiseX + 3, _perlinNoiseY - 3) * 2 - 1;
        axis.z = Mathf.PerlinNoise(_perlinNoiseX - 4, _perlinNoiseY + 10) * 2 - 1;

        transform.RotateAround(_target.position, axis, 75f * Time.deltaTime * perlinNoiseZ);
        // The local distance is 2.5 times a factor from 0.5 to 0.8, so it stays between 1.25 and
        // 2.0 units.
        transform.localPosition = transform.localPosition.normalized * 2.5f * Mathf.Lerp(0.5f, 0.8f, perlinNoiseZ);

        _lineRenderer.SetPosition(0, _target.position);
        _lineRenderer.SetPosition(1, transform.position);

        // Advancing both inputs by elapsed time makes the noise, and so the axis, speed and
        // radius, drift smoothly.
        _perlinNoiseX += Time.deltaTime;
        _perlinNoiseY += Time.deltaTime;
    }
}
