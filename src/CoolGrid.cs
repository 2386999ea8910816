/*
 * Streams terrain tiles around the player. Each frame it hides the tiles shown last frame, then
 * walks a square of tile coordinates around the viewer, creating missing tiles and re-showing
 * those within ChunkMaxView. Tiles are kept in a dictionary keyed by tile coordinate, and nothing
 * here removes them. The remaining methods map world positions to tiles for the pickable code.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CoolGrid : MonoBehaviour
{
    public Material MeshMaterial;
    public GameObject GridStorage;
    [Header("Grid Parameters")]
    public int ChunkSize = 100;
    public int ChunkMaxView = 300;
    int _nbrVisibleChunks;
    Dictionary<Vector2, Chunk> _allChunks = new();
    List<Chunk> _lastChunksVisible = new();
    public Transform Player;
    Vector2 _viewerPosition;
    [Header("Noise Parameters")]
    public AnimationCurve noiseCurve;
    public int Seed;
    [Range(0f, 100f)]
    public float Scale;
    [Range(0, 10)]
    public int Octave;
    [Range(0f, 1f)]
    public float Persistance;
    [Range(0f, 10f)]
    public float Lacunarity;
    [Header("Mesh Parameters")]
    public float HeightMultiplier;
    [Header("Pool")]
    public PickableManager PickableManager;
    private void Start()
    {
        // The division is integer division before rounding, so 300/100 gives 3 and so does
        // 350/100.
        _nbrVisibleChunks = Mathf.RoundToInt(ChunkMaxView/ChunkSize);
    }
    private void Update()
    {
        _viewerPosition = new Vector2(Player.position.x, Player.position.z);
        UpdateChunksVisible();
        
    }
    void UpdateChunksVisible()
    {
        
        for (int i = 0; i < _lastChunksVisible.Count; i++)
        {
            _lastChunksVisible[i].SetVisible(false);
        }

        _lastChunksVisible.Clear();
        // Rounded to the nearest tile: with ChunkSize 100, x 149 gives 1 and x 151 gives 2.
        int currentxChunkCoord = Mathf.RoundToInt(_viewerPosition.x / ChunkSize);
        int currentyChunkCoord = Mathf.RoundToInt(_viewerPosition.y / ChunkSize);
        // Covers a (2n+1) by (2n+1) square, so n 3 means 49 tiles.
        for (int yOffset = -_nbrVisibleChunks; yOffset <= _nbrVisibleChunks; yOffset++)
        {
            for (int xOffset = -_nbrVisibleChunks; xOffset <= _nbrVisibleChunks; xOffset++)
            {
                var viewedChunkCoord = new Vector2(currentxChunkCoord + xOffset, currentyChunkCoord + yOffset);
                if (_allChunks.ContainsKey(viewedChunkCoord))
                {
                    _allChunks[viewedChunkCoord].UpdateTerrainChunk(ChunkMaxView, _viewerPosition);
                    if (_allChunks[viewedChunkCoord].IsVisible())
                    {
                        _lastChunksVisible.Add(_allChunks[viewedChunkCoord]);
                    }
                }
                else
                {
                    //load new
                    var data = CreateDataStorage();
                    // The new tile starts hidden and is not added to the visible list, so it can
                    // first appear on the next frame.
                    Chunk chunk = new Chunk(viewedChunkCoord, GridStorage.transform, data);
                    _allChunks.Add(viewedChunkCoord, chunk);
                }
            }
        }
    }


    ChunkCreationData CreateDataStorage()
    {
        return new ChunkCreationData(ChunkSize, Seed, Scale, Octave, Persistance, Lacunarity, Vector2.zero, noiseCurve, HeightMultiplier, MeshMaterial);
    }




    public List<Chunk> GetLastVisibleChunks()
    {
        List<Chunk> toRet =new List<Chunk>();

        if (_allChunks.Count > 0)
        {
            foreach (var kv in _allChunks)
            {
                if (kv.Value.IsVisible())
                {
                    toRet.Add(kv.Value);
                }
            }
        }

        // Nearest first, by 3D distance from the player to each tile's GameObject.
        toRet = toRet.OrderBy(x => Vector3.Distance(Player.transform.position, x.GO.transform.position)).ToList();
        return toRet;
    }

    public Chunk GetChunk(Vector2 pos)
    {
        // Uses the dictionary indexer, so a coordinate with no tile throws KeyNotFoundException.
        return _allChunks[pos];
    }

    public Chunk GetChunkFromPos(float x,float y,out Vector2 wPos)
    {
        // Shifting by half a tile before flooring centres each tile on a multiple of ChunkSize.
        // With size 100, x 120 becomes 170, giving tile 1 and wPos 50, which the caller subtracts
        // to get local index 70.
        x += ChunkSize / 2f;
        y += ChunkSize / 2f;
        Vector2 pos = new Vector2(Mathf.FloorToInt(x / ChunkSize), Mathf.FloorToInt(y / ChunkSize));
        wPos = pos * ChunkSize - new Vector2(ChunkSize,ChunkSize)/2;
        return _allChunks[pos];
    } 
    public Vector2 GetChunkWorldPos(float x,float y)
    {
        // With ChunkSize 100, x 150 gives Round(151/101) = 1, and then 1*100 - 50 = 50.
        Vector2 pos = new Vector2(Mathf.Round((x + 1) / (ChunkSize +1)), Mathf.Round((y + 1) / (ChunkSize + 1)));
        pos.x = (pos.x *ChunkSize-ChunkSize/2f);
        pos.y = (pos.y * ChunkSize - ChunkSize / 2f);
        return pos;
    }
}
