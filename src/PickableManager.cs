/*
 * Places pooled pickables on the terrain grid and removes them. Each grid cell maps to a tile and
 * a local index through CoolGrid.GetChunkFromPos. The tile's BiomsSpots byte decides whether the
 * cell may hold a pickable and which pool supplies it, Items holds the object and DoneSpots marks
 * collected cells. At game start a square around the origin is filled. Each later cell change
 * collects nearby items and, once the player has moved far enough, clears the strips left behind
 * and fills the strips entered.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PickableManager : MonoBehaviour
{
    public CoolGrid CoolGrid;
    public CharacterMovements Character;
    public GameObject Player;
    /// <summary>
    /// Centre of the pickable window as last processed; it starts at (0,0) to match the square
    /// SpawnFirstPickables fills.
    /// </summary>
    private int lastX;
    private int lastY;
    /// <summary>
    /// The window is recentred only once the new cell is more than this far from lastX/lastY.
    /// </summary>
    public float maxDistanceToProcessPickables = 2f;
    public int PickablesRadius = 20;
    public AnimationCurve PickAnimation;
    public float PickAnimationDuration;

    /// <summary>
    /// Markers shared by BiomsSpots and DoneSpots: 0 means nothing there or not yet collected, and
    /// 255 means blocked or already collected.
    /// </summary>
    const byte free = 0;
    const byte forbiden = 255;
    private void Awake()
    {
        AI.Events.OnGameStarted += Events_OnGameStarted;
        AI.Events.OnCompetencyStateChange += Events_OnCompetencyStateChange;
    }
    private void Events_OnCompetencyStateChange(AICompetencies competency, int oldState, int newState)
    {
        // Once a competency has ended, the pool with the same numeric value is closed.
        if (AI.CompetencyManager.Competencies[competency].IsEnded)
        {
            AI.PoolManager.GetPool((PoolName)competency).Close(true, true);
        }
    }

    void Events_OnGameStarted()
    {
        SpawnFirstPickables();
    }
    private void Start()
    {
        AI.Events.OnCellChanged+= Events_OnCellChanged;
    }
    private void OnDestroy()
    {
        AI.Events.OnGameStarted -= Events_OnGameStarted;
        AI.Events.OnCompetencyStateChange -= Events_OnCompetencyStateChange;
        AI.Events.OnCellChanged -= Events_OnCellChanged;
    }


    IEnumerator PickItem(List<PickItemData> data)
    {
        // t = enlapsed / PickAnimationDuration runs from 0 towards 1; a duration of 0 or less goes
        // straight to the final loop.
        for (float enlapsed = 0; enlapsed < PickAnimationDuration; enlapsed += Time.deltaTime)
        {
            for (int i = 0; i < data.Count; i++)
            {
                // The target is read every frame, so items follow the character's first child as
                // it moves, with the curve adding an arc to the height.
                var d = Vector3.Lerp(data[i].StartPos, Character.transform.GetChild(0).position, enlapsed / PickAnimationDuration);
                d.y += PickAnimation.Evaluate(enlapsed / PickAnimationDuration);
                data[i].Item.Transform.position = d;
                data[i].Item.Transform.localScale = Vector3.Lerp(data[i].StartScale, Vector3.zero, enlapsed / PickAnimationDuration);
            }

            yield return null;
        }

        for (int i = 0; i < data.Count; i++)
        {
            // Scale and position are reset before Kill, so the object leaves in its normal state.
            data[i].Item.Transform.localScale = data[i].StartScale;

            data[i].Item.Transform.position = Vector3.zero;
            // One pickup event fires per item, carrying the competency read from the biome byte at
            // collection.
            AI.Events.Fire_OnItemPickup(data[i].Competency);
            data[i].Item.Kill();
        }
    }

    public void SpawnFirstPickables()
    {

        int cx = 0;
        int cy = 0;

        // Upper bounds are exclusive, so radius 20 covers x and y from -20 to 19, a 40 by 40
        // square.
        for (int x = cx - PickablesRadius; x < cx + PickablesRadius; x++)
        {
            for (int y = cy - PickablesRadius; y < cy + PickablesRadius; y++)
            {
                // cPos is the tile's lower corner, so x - cPos is the index into the tile's
                // arrays.
                Chunk chunk = CoolGrid.GetChunkFromPos(x, y, out Vector2 cPos);
                int relChunkX = (int)(x - cPos.x);
                int relChunkY = (int)(y - cPos.y);
                // Any exception in the body, such as an index outside the arrays, is logged and
                // the loop moves on to the next cell.
                try
                {
                    if (chunk.Items[relChunkX, relChunkY] == null && chunk.DoneSpots[relChunkX, relChunkY] == free
                        && chunk.BiomsSpots[relChunkX, relChunkY] != free && chunk.BiomsSpots[relChunkX, relChunkY] != forbiden)
                    {
                        // Only cells with a biome other than 0 or 255 get a pickable, and its type
                        // is rerolled here to 1..4 because the int Range excludes 5.
                        chunk.BiomsSpots[relChunkX, relChunkY] = (byte)UnityEngine.Random.Range(1, 5);
                        // The biome byte is cast to PoolName here and to AICompetencies on
                        // collection, so one value selects both the pool and the competency
                        // credited.
                        var po = AI.PoolManager.GetPoolable((PoolName)chunk.BiomsSpots[relChunkX, relChunkY], float.MaxValue);
                        po.Lock();
                        // Declared first so the lambda can refer to itself. It clears this cell
                        // when the object returns to its pool and then unsubscribes, so a later
                        // reuse elsewhere cannot clear this cell.
                        Action onPushBack = null;
                        onPushBack =() =>
                        {
                            chunk.Items[relChunkX, relChunkY] = null;
                            po.OnPushBacktoPool -= onPushBack;
                        };
                        po.OnPushBacktoPool += onPushBack;
                        Vector3 pos = new Vector3(x, 0, y);
                        po.Transform.position = pos;
                        po.Transform.localEulerAngles = new Vector3(po.Transform.localEulerAngles.x, UnityEngine.Random.Range(0f, 359f), po.Transform.localEulerAngles.z);
                        chunk.Items[relChunkX, relChunkY] = po;
                    }
                }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
    private void Events_OnCellChanged(int x, int y)
    {
        List<PickItemData> itemsToPick = new();
        // The collection square reaches 2*NbHarversCells to each side with inclusive bounds, so 1
        // gives 5 by 5 cells.
        for (int cx = x - Character.NbHarversCells*2; cx <= x + Character.NbHarversCells * 2; cx++)
        {
            for (int cy = y - Character.NbHarversCells*2; cy <= y + Character.NbHarversCells * 2; cy++)
            {
                Chunk chunk = CoolGrid.GetChunkFromPos(cx, cy, out Vector2 cPos);
                int relChunkX = (int)(cx - cPos.x);
                int relChunkY = (int)(cy - cPos.y);
                try 
                {
                    if (chunk.Items[relChunkX, relChunkY] != null)
                    {
                        itemsToPick.Add(new PickItemData
                        {
                            Item = chunk.Items[relChunkX, relChunkY],
                            StartPos = chunk.Items[relChunkX, relChunkY].Transform.position,
                            Competency = (AICompetencies)chunk.BiomsSpots[relChunkX, relChunkY],
                            StartScale = chunk.Items[relChunkX, relChunkY].Transform.localScale
                        });

                        // Clearing Items stops a second collection. Writing 255 to DoneSpots keeps
                        // SpawnFirstPickables off the cell and lets strip refills use it only on a
                        // 20% roll.
                        chunk.Items[relChunkX, relChunkY] = null;
                        chunk.DoneSpots[relChunkX, relChunkY] = forbiden;
                    }
                }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
        if (itemsToPick.Count > 0)
            StartCoroutine(PickItem(itemsToPick));

        // lastX/lastY stay put until the player is beyond the threshold, so small moves add up.
        // From (0,0), steps to (1,0) and (2,0) do nothing, and (3,0) is processed with dx 3.
        if(Vector2.Distance(new Vector2(x,y),new Vector2(lastX, lastY))> maxDistanceToProcessPickables)
        {
            int dx = x - lastX;
            int dy = y - lastY;


            int minX = 0;
            int maxX = 0;
            int minY = 0;
            int maxY = 0;

            int absDx = Mathf.Abs(dx);
            int absDy = Mathf.Abs(dy);

            // Trailing column strip of the old window [lastX-R, lastX+R). Moving right from 0 to 3
            // with R 20 clears columns -20..-18, and x equal to lastX gives an empty range.
            if(x > lastX)
            {
                minX = lastX - PickablesRadius;
                maxX = lastX - PickablesRadius + absDx;
            }
            else
            {
                minX = lastX + PickablesRadius - absDx;
                maxX = lastX + PickablesRadius;
            }
            if(y > lastY)
            {
                minY = lastY - PickablesRadius;
                maxY = lastY - PickablesRadius + absDy;
            }
            else
            {
                minY = lastY + PickablesRadius - absDy;
                maxY = lastY + PickablesRadius;
            }
            for (int cx = minX; cx < maxX; cx++)
            {
                // Rows span the old window, since these cells lay inside it.
                for (int cy = lastY-PickablesRadius; cy < lastY+ PickablesRadius; cy++)
                {
                    Chunk chunk = CoolGrid.GetChunkFromPos(cx, cy, out Vector2 cPos);
                    int relChunkX = (int)(cx - cPos.x);
                    int relChunkY = (int)(cy - cPos.y);
                    try
                    {
                        if (chunk.Items[relChunkX, relChunkY] != null)
                        {
                            chunk.Items[relChunkX, relChunkY].Kill();
                            chunk.Items[relChunkX, relChunkY] = null;
                        }
                    }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
            // In the corner shared with the column strip, Items is already null, so nothing is
            // killed twice.
            for (int cy = minY; cy < maxY; cy++)
            {
                for (int cx = lastX - PickablesRadius; cx < lastX + PickablesRadius; cx++)
                {
                    Chunk chunk = CoolGrid.GetChunkFromPos(cx, cy, out Vector2 cPos);
                    int relChunkX = (int)(cx - cPos.x);
                    int relChunkY = (int)(cy - cPos.y);
                    try
                    {
                        if (chunk.Items[relChunkX, relChunkY] != null)
                        {
                            
                            chunk.Items[relChunkX, relChunkY].Kill();
                            chunk.Items[relChunkX, relChunkY] = null;
                        }
                    }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }

            // Leading strips of the new window [x-R, x+R): moving from 0 to 3 with R 20 fills
            // columns 20..22.
            if (x > lastX)
            {
                minX = lastX + PickablesRadius;
                maxX = lastX + PickablesRadius+absDx;
            }
            else
            {
                minX = lastX - PickablesRadius - absDx;
                maxX = lastX - PickablesRadius;
            }
            if (y > lastY)
            {
                minY = lastY + PickablesRadius;
                maxY = lastY + PickablesRadius + absDy;
            }
            else
            {
                minY = lastY - PickablesRadius - absDy;
                maxY = lastY - PickablesRadius;
            }
            for (int cx = minX; cx < maxX; cx++)
            {
                
                // Rows span the new window, centred on y rather than lastY.
                for (int cy = y - PickablesRadius; cy < y + PickablesRadius; cy++)
                {
                    PoolableObject po;
                    Chunk chunk = CoolGrid.GetChunkFromPos(cx, cy, out Vector2 cPos);
                    int relChunkX = (int)(cx - cPos.x);
                    int relChunkY = (int)(cy - cPos.y);

                    try
                    {
                        if (chunk.Items[relChunkX, relChunkY] == null && chunk.BiomsSpots[relChunkX, relChunkY] != free
                            && chunk.BiomsSpots[relChunkX, relChunkY] != forbiden)
                        {
                            // Collected cells are skipped unless Range(0,10) returns 0 or 1, so
                            // they refill 20% of the time.
                            if (chunk.DoneSpots[relChunkX, relChunkY] != free && UnityEngine.Random.Range(0, 10) > 1)
                            {
                                continue;

                            }
                            po = AI.PoolManager.GetPoolable((PoolName)chunk.BiomsSpots[relChunkX, relChunkY], float.MaxValue);
                            if (po == null)
                            {
                                // If the biome's pool gives nothing, pools 1 to 4 are tried in
                                // order, and the first that gives an object becomes the cell's
                                // biome.
                                for (int iForBiome = 1; iForBiome < 5; iForBiome++)
                                {
                                    po = AI.PoolManager.GetPoolable((PoolName)iForBiome, float.MaxValue);
                                    if (po != null)
                                    {
                                        chunk.BiomsSpots[relChunkX, relChunkY] = (byte)iForBiome;
                                        break;
                                    }
                                }
                            }
                            // When no pool had an object, the cell stays empty.
                            if (po == null)
                                continue;
                            po.Lock();
                            Action onPushBack = null;
                            onPushBack = () =>
                            {
                                chunk.Items[relChunkX, relChunkY] = null;
                                po.OnPushBacktoPool -= onPushBack;
                            };
                            po.OnPushBacktoPool += onPushBack;
                            Vector3 pos = new Vector3(cx, 0, cy);
                            po.Transform.position = pos;
                            po.Transform.localEulerAngles = new Vector3(po.Transform.localEulerAngles.x, UnityEngine.Random.Range(0f, 359f), po.Transform.localEulerAngles.z);
                            chunk.Items[relChunkX, relChunkY] = po;
                        }
                    }
                    catch (Exception e) { Debug.LogException(e); }

                }
            }

            // Corner cells already filled by the column pass are skipped by the Items null check.
            for (int cy = minY; cy < maxY; cy++)
            {

                for (int cx = x - PickablesRadius; cx < x + PickablesRadius; cx++)
                {
                    PoolableObject po;
                    Chunk chunk = CoolGrid.GetChunkFromPos(cx, cy, out Vector2 cPos);
                    int relChunkX = (int)(cx - cPos.x);
                    int relChunkY = (int)(cy - cPos.y);

                    try
                    {
                        if (chunk.Items[relChunkX, relChunkY] == null && chunk.BiomsSpots[relChunkX, relChunkY] != free
                            && chunk.BiomsSpots[relChunkX, relChunkY] != forbiden)
                        {
                            if (chunk.DoneSpots[relChunkX, relChunkY] != free && UnityEngine.Random.Range(0, 10) > 1)
                            {
                                continue;
                                
                            }  
                            po = AI.PoolManager.GetPoolable((PoolName)chunk.BiomsSpots[relChunkX, relChunkY], float.MaxValue);
                            if (po == null)
                            {
                                for (int iForBiome = 1; iForBiome < 5; iForBiome++)
                                {
                                    po = AI.PoolManager.GetPoolable((PoolName)iForBiome, float.MaxValue);
                                    if (po != null)
                                    {
                                        chunk.BiomsSpots[relChunkX, relChunkY] = (byte)iForBiome;
                                        break;
                                    }
                                }
                            }
                            if (po == null)
                                continue;
                            po.Lock();
                            Action onPushBack = null;
                            onPushBack = () =>
                            {
                                chunk.Items[relChunkX, relChunkY] = null;
                                po.OnPushBacktoPool -= onPushBack;
                            };
                            po.OnPushBacktoPool += onPushBack;
                            Vector3 pos = new Vector3(cx, 0, cy);
                            po.Transform.position = pos;
                            po.Transform.localEulerAngles = new Vector3(po.Transform.localEulerAngles.x, UnityEngine.Random.Range(0f, 359f), po.Transform.localEulerAngles.z);
                            chunk.Items[relChunkX, relChunkY] = po;
                        }
                    }
                    catch (Exception e) { Debug.LogException(e); }

                }
            }

            // Recorded only after clearing and filling, because those ranges are computed from the
            // old centre.
            lastX = x;
            lastY = y;
        }



    }

    /// <summary>
    /// Snapshot taken at collection: the animation starts from StartPos, and StartScale is restored
    /// before Kill.
    /// </summary>
    private struct PickItemData
    {
        public Vector3 StartPos;
        public Vector3 StartScale;

        public PoolableObject Item;
        public AICompetencies Competency;
    }
}
