/*
 * Produces a fractal Perlin height map. Each cell sums several octaves, each at a higher frequency
 * and lower amplitude than the last, and the total is then divided by the largest possible sum.
 */
using UnityEngine;


public static class GeneratedNoise
{
    public static float[,] GenerateNoiseMap(int mapWidth, int mapHeight, int seed, float scale, int octaves, float persistance, float lacunarity, Vector2 offset)
    {
        float[,] noiseMap = new float[mapWidth, mapHeight];

        // Octave offsets depend only on seed, so every call with the same seed shares them and the
        // offset argument alone moves the sample window.
        System.Random prng = new System.Random(seed);
        Vector2[] octaveOffsets = new Vector2[octaves];

        float maxPossibleHeight = 0;
        float amplitude = 1;
        float frequency = 1;

        for (int i = 0; i < octaves; i++)
        {
            float offsetX = prng.Next(-100000, 100000) + offset.x;
            float offsetY = prng.Next(-100000, 100000) - offset.y;
            octaveOffsets[i] = new Vector2(offsetX, offsetY);

            // The sum of amplitudes: 3 octaves with persistance 0.5 give 1 + 0.5 + 0.25 = 1.75.
            maxPossibleHeight += amplitude;
            amplitude *= persistance;
        }

        if (scale <= 0)
        {
            // Keeps the division by scale below finite.
            scale = 0.0001f;
        }


        float maxNoiseHeight = float.MinValue;
        float minNoiseHeight = float.MaxValue;

        float halfWidth = mapWidth / 2f;
        float halfHeight = mapHeight / 2f;

        for (int x = 0; x < mapHeight; x++)
        {
            for (int y = 0; y < mapWidth; y++)
            {

                amplitude = 1;
                frequency = 1;
                float noiseHeight = 0;

                for (int i = 0; i < octaves; i++)
                {
                    // Subtracting half the size centres the sampling, so changing scale zooms
                    // about the map centre.
                    float sampleX = (y - halfWidth + octaveOffsets[i].x) / scale * frequency;
                    float sampleY = (x - halfHeight + octaveOffsets[i].y) / scale * frequency;

                    float perlinValue = Mathf.PerlinNoise(sampleX, sampleY) * 2 - 1;
                    noiseHeight += perlinValue * amplitude;

                    amplitude *= persistance;
                    frequency *= lacunarity;
                }

                if (noiseHeight > maxNoiseHeight)
                {
                    maxNoiseHeight = noiseHeight;
                }
                else if (noiseHeight < minNoiseHeight)
                {
                    minNoiseHeight = noiseHeight;
                }
                // The first index runs over width and the second over height.
                noiseMap[y, x] = noiseHeight;
            }
        }
        for (int x = 0; x < mapHeight; x++)
        {
            for (int y = 0; y < mapWidth; y++)
            {
                // With maxPossibleHeight 1.75, a raw 0.75 becomes 1. Only values below 0 are
                // clamped, since int.MaxValue leaves the top open.
                float normalizedHeight = (noiseMap[y, x] + 1) / (maxPossibleHeight);

                noiseMap[y, x] = Mathf.Clamp(normalizedHeight, 0, int.MaxValue);

            }
        }

        return noiseMap;
    }

}
