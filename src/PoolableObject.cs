using UnityEngine;

/// <summary>
/// An object of a pool: out while it is handed out, locked while it may not be handed out again.
/// </summary>
public class PoolableObject
{
    public GameObject GameObject;
    public Transform Transform;
    public AudioSource AudioSource;

    public bool IsOut { get; private set; }
    public bool IsLocked { get; private set; }
    public float OutSince { get; private set; }
    public float DeathTime { get; private set; }

    public event System.Action OnPushBacktoPool;

    public PoolableObject(GameObject go)
    {
        GameObject = go;
        Transform = go.transform;
        AudioSource = go.GetComponent<AudioSource>();
    }

    public void HandOut(float lifeTime)
    {
        IsOut = true;
        OutSince = Time.time;
        SetTime(lifeTime);
        GameObject.SetActive(true);
    }

    public void Lock()
    {
        IsLocked = true;
    }

    /// <summary>
    /// Goes back to its pool after that many seconds; float.MaxValue is never.
    /// </summary>
    public void SetTime(float seconds)
    {
        DeathTime = Time.time + seconds;
    }

    public void Kill()
    {
        GameObject.SetActive(false);
        IsOut = false;
        IsLocked = false;
        OnPushBacktoPool?.Invoke();
    }
}
