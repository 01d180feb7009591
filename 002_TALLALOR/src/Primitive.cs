using UnityEngine;

/// <summary>
/// Meshes built in code.
/// </summary>
public static class Primitive
{
	/// <summary>
	/// A plane of width by height centred on the origin in the XZ plane, facing up, with segW by
	/// segH quads and UVs from 0 to 1 (v grows with z).
	/// </summary>
	public static Mesh CreatePlaneMesh(float width, float height, int segW, int segH)
	{
		int columns = segW + 1, rows = segH + 1;
		var vertices = new Vector3[columns * rows];
		var uv = new Vector2[columns * rows];

		for (int y = 0; y < rows; y++)
		{
			for (int x = 0; x < columns; x++)
			{
				float u = (float)x / segW, v = (float)y / segH;
				vertices[y * columns + x] = new Vector3((u - 0.5f) * width, 0f, (v - 0.5f) * height);
				uv[y * columns + x] = new Vector2(u, v);
			}
		}

		var triangles = new int[segW * segH * 6];
		int t = 0;
		for (int y = 0; y < segH; y++)
		{
			for (int x = 0; x < segW; x++)
			{
				int i = y * columns + x;
				triangles[t++] = i;
				triangles[t++] = i + columns;
				triangles[t++] = i + 1;
				triangles[t++] = i + 1;
				triangles[t++] = i + columns;
				triangles[t++] = i + columns + 1;
			}
		}

		var mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = triangles;
		mesh.RecalculateBounds();
		mesh.RecalculateNormals();
		return mesh;
	}
}
