/*
 * Builds one square terrain tile. It samples a height map at the tile's world offset and turns it
 * into a mesh with a matching collider. It then fills BiomsSpots with one byte per cell, using the
 * height and two more noise maps for heat and precipitation. Items and DoneSpots are per-cell
 * arrays of the same size that the pickable code reads and writes. A new tile starts hidden, and
 * UpdateTerrainChunk then shows it only while the viewer is within MaxView of its bounds.
 */
using DG.Tweening;
using Maths;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Chunk
{
	GameObject _go;
	Vector2 _pos;
	Bounds _bounds;
	MeshFilter _mf;
	MeshRenderer _mr;
	MeshCollider _mc;
	ChunkCreationData _chunkCreationData;
	int _eligibleVertex;
	bool _hasAllobjectSetUpped;
	int _realSetUppedObjects;
	int _indexOfVertexToPopObject;
	/// <summary>
	/// Indexed [local x, local y], with both in 0..Size-1; a non-null entry is the pickable
	/// standing on that cell.
	/// </summary>
	public PoolableObject[,] Items;
	/// <summary>
	/// 0 marks a cell that gets no pickable; 1 to 4 are the classes assigned in the constructor
	/// loop.
	/// </summary>
	public byte[,] BiomsSpots;
	public byte[,] DoneSpots;
	List<PoolableObject> _allObjects = new(); public List<PoolableObject> AllObjects => _allObjects;
	List<Vector3> _eligibleVertices = new();
	public Chunk(Vector2 coord, Transform parent, ChunkCreationData creationData)
	{
		Items = new PoolableObject[creationData.Size,creationData.Size];
		// Neighbouring tile origins end up Size-1 apart rather than Size apart: coord (2,1) with
		// Size 100 gives (198,99).
		_pos = coord * creationData.Size - coord;
		// creationData is a struct copy, so this offset changes only this chunk's data: it shifts
		// the noise calls below to its world position and is kept for GetCurrentData.
		creationData.Offset = _pos;
		_chunkCreationData = creationData;
		// A Bounds built from a Vector2 lies in the x/y plane, with y holding world z, and
		// UpdateTerrainChunk measures the viewer in that same plane.
		_bounds = new Bounds(_pos, Vector2.one * creationData.Size);
		Vector3 pos = new Vector3(_pos.x, 0f, _pos.y);
		_go = new GameObject("GridElement " + parent.childCount);
		_mf = _go.AddComponent<MeshFilter>();
		_mr = _go.AddComponent<MeshRenderer>();
		_mc = _go.AddComponent<MeshCollider>();
		var heightMap = GeneratedNoise.GenerateNoiseMap(creationData.Size , creationData.Size, creationData.Seed, creationData.Scale, creationData.Octave, creationData.Persistance, creationData.Lacunarity, creationData.Offset);
		_chunkCreationData.Noise = heightMap;
		_mf.mesh = MeshManagement.MeshCreator.GenerateMesh(ref heightMap, creationData.Curve, creationData.HeightMultiplier);

		BiomsSpots = new byte[creationData.Size, creationData.Size]; DoneSpots = new byte[creationData.Size, creationData.Size];
		// Shifted seeds and scales make heat and precipitation vary independently of the height
		// map and of each other.
		var heatMap = GeneratedNoise.GenerateNoiseMap(creationData.Size, creationData.Size, creationData.Seed+10, creationData.Scale*1.5f, creationData.Octave, creationData.Persistance, creationData.Lacunarity, creationData.Offset);
		var precipitationMap = GeneratedNoise.GenerateNoiseMap(creationData.Size, creationData.Size, creationData.Seed + 20, creationData.Scale / 1.5f, creationData.Octave, creationData.Persistance, creationData.Lacunarity, creationData.Offset);
		for (int x = 0; x < creationData.Size; x++)
		{
			for (int y = 0; y < creationData.Size; y++)
			{
				// High ground gets class 1 on a 15% roll and stays 0 otherwise. Lower ground takes
				// the first heat/precipitation band it fits, so heat 0.3 with precipitation 0.6
				// misses bands 1 and 2 and becomes 3.
				if (heightMap[x,y] > 0.2f)
				{
					BiomsSpots[x, y] = UnityEngine.Random.Range(0, 100) < 15 ? (byte)1 : (byte)0;
					continue;
				}
				float heat = heatMap[x, y];
				float precipitaion = precipitationMap[x, y];
				if (heat < 0.2f && precipitaion < 0.2f)
				{ BiomsSpots[x, y] = 1; continue; };
				if (heat < 0.4f && precipitaion < 0.5f)
				{ BiomsSpots[x, y] = 2; continue; };
				if (heat < 0.55f && precipitaion < 0.7f)
				{ BiomsSpots[x, y] = 3; continue; };
				if (heat < 0.72f && precipitaion < 0.8f)
				{ BiomsSpots[x, y] = 4; continue; };
				// Too hot or wet for every band: the same 15% roll as high ground.
				BiomsSpots[x, y] = UnityEngine.Random.Range(0, 100) < 15?  (byte)1: (byte)0;
			}
		}



		_chunkCreationData.Vertex = _mf.mesh.vertices;
		_mr.material = creationData.MeshMaterial;
		_mc.sharedMesh = _mf.mesh;
		_go.transform.position = pos;
		_go.transform.parent = parent;
		_go.layer = parent.gameObject.layer;
		// Hidden at creation, so visibility is first decided by a later UpdateTerrainChunk call.
		SetVisible(false);
	}

	public void UpdateTerrainChunk(int MaxView, Vector2 viewerPosition)
	{
		// SqrDistance is zero inside the bounds, so the tile under the viewer always shows.
		if (Mathf.Sqrt(_bounds.SqrDistance(viewerPosition)) <= MaxView)
		{
			SetVisible(true);
		}
		else
		{
			SetVisible(false);
		}
	}
	/// <summary>
	/// Every object in AllObjects is switched along with the tile.
	/// </summary>
	public void SetVisible(bool visisble) {
		_go.SetActive(visisble);
		for (int i = 0; i < _allObjects.Count; i++)
		{
			_allObjects[i].GameObject.SetActive(visisble);
		}
	}
	public bool IsVisible(){ return _go.activeSelf; }
	public ChunkCreationData GetCurrentData(){return _chunkCreationData; }
	public bool HasAllobjectSetUpped {  get { return _hasAllobjectSetUpped; } set
		{
			_hasAllobjectSetUpped = value;
		}
	}
	public int EligibleVertex
	{ 
		get
		{
			return _eligibleVertex;
		}
	}
	public int RealSetUppedObjects { get { return _realSetUppedObjects; } set { _realSetUppedObjects = value; } }
	
	public int IndexOfVertexToPopObject { get { return _indexOfVertexToPopObject; }set { _indexOfVertexToPopObject = value; } }
	public GameObject GO { get { return _go; } }
	public List<Vector3> EligibleVertices { get { return _eligibleVertices; } }
}

/// <summary>
/// Passed by value, so Chunk's writes to Offset, Noise and Vertex change only its own copy.
/// </summary>
public struct ChunkCreationData
{
	public ChunkCreationData(int size, int seed, float scale, int octave, float persistance, float lacunarity, Vector2 offset, AnimationCurve curve, float heightMultiplier, Material meshMaterial)
	{
		Size = size;
		Seed = seed;
		Scale = scale;
		Octave = octave;
		Persistance = persistance;
		Lacunarity = lacunarity;
		Offset = offset;
		Curve = curve;
		HeightMultiplier = heightMultiplier;
		MeshMaterial = meshMaterial;
		Noise = null;
		Vertex = null;
	}

	public int Size { get;}
	public int Seed { get; }
	public float Scale { get; }
	public int Octave { get; }
	public float Persistance { get; }
	public float Lacunarity { get; }
	public Vector2 Offset { get; set; }
	public AnimationCurve Curve { get; }
	public float HeightMultiplier { get; }
	public Material MeshMaterial { get; }
	public float[,] Noise { get; set; }
	public Vector3[] Vertex { get; set; }
	public override string ToString()
	{
		return $"({Size}, {Seed}, {Scale}, {Octave}, {Persistance}, {Lacunarity}, {Offset})";
	}
}
