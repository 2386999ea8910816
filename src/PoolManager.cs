using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The item pools share their values with AICompetencies and with the biome values of
/// Chunk.BiomsSpots.
/// </summary>
public enum PoolName
{
    SFXAudioSource = 0,
    Color = 1,
    Shapes = 2,
    Ability = 3,
    Audio = 4
}

[System.Serializable]
public class Pool
{
    public PoolName Name;
    public GameObject Prefab;
    public int Count;

    public List<PoolableObject> Objects = new List<PoolableObject>();
    private bool _isClosed;

    /// <summary>
    /// Closes the pool so it hands out nothing more; takes back the objects that are out, locked
    /// ones too when evenLocked is set.
    /// </summary>
    public void Close(bool killActives, bool evenLocked)
    {
        _isClosed = true;
        if (!killActives) return;
        foreach (var po in Objects)
        {
            if (po.IsOut && (evenLocked || !po.IsLocked))
                po.Kill();
        }
    }

    public PoolableObject Get(float lifeTime)
    {
        if (_isClosed) return null;
        // An idle object first, else the unlocked one handed out longest ago.
        PoolableObject chosen = Objects.Find(po => !po.IsOut);
        if (chosen == null)
        {
            foreach (var po in Objects)
            {
                if (!po.IsLocked && (chosen == null || po.OutSince < chosen.OutSince))
                    chosen = po;
            }
        }
        chosen?.HandOut(lifeTime);
        return chosen;
    }
}

public class PoolManager : MonoBehaviour
{
    public List<Pool> Pools;

    public event System.Action OnPoolingReady;

    private void Start()
    {
        StartCoroutine(CreatePools());
    }

    /// <summary>
    /// One pool a frame, so listeners that subscribe in their Start hear OnPoolingReady.
    /// </summary>
    IEnumerator CreatePools()
    {
        foreach (var pool in Pools)
        {
            for (int i = 0; i < pool.Count; i++)
            {
                GameObject go = Instantiate(pool.Prefab);
                go.transform.parent = transform;
                go.SetActive(false);
                pool.Objects.Add(new PoolableObject(go));
            }
            yield return null;
        }
        OnPoolingReady?.Invoke();
    }

    private void Update()
    {
        foreach (var pool in Pools)
        {
            foreach (var po in pool.Objects)
            {
                if (po.IsOut && po.DeathTime <= Time.time)
                    po.Kill();
            }
        }
    }

    public Pool GetPool(PoolName name)
    {
        return Pools.Find(pool => pool.Name == name);
    }

    public PoolableObject GetPoolable(PoolName name, float lifeTime)
    {
        return GetPool(name).Get(lifeTime);
    }
}
