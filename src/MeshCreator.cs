using UnityEngine;

namespace Maths
{
    public static class MeshManagement
    {
        public static class MeshCreator
        {
            /// <summary>
            /// One vertex per cell of the height map, centred on the chunk, with the second index
            /// running towards -z as the noise's y offset does, and two triangles per cell.
            /// </summary>
            public static Mesh GenerateMesh(ref float[,] heights, AnimationCurve curve, float heightMultiplier)
            {
                int width = heights.GetLength(0);
                int depth = heights.GetLength(1);
                var vertices = new Vector3[width * depth];
                var triangles = new int[(width - 1) * (depth - 1) * 6];
                int t = 0;
                for (int y = 0; y < depth; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        int i = y * width + x;
                        vertices[i] = new Vector3(x - (width - 1) / 2f, curve.Evaluate(heights[x, y]) * heightMultiplier, (depth - 1) / 2f - y);
                        if (x < width - 1 && y < depth - 1)
                        {
                            triangles[t++] = i;
                            triangles[t++] = i + width + 1;
                            triangles[t++] = i + width;
                            triangles[t++] = i + width + 1;
                            triangles[t++] = i;
                            triangles[t++] = i + 1;
                        }
                    }
                }
                return new Mesh { vertices = vertices, triangles = triangles };
            }
        }
    }
}
