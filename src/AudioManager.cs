/*
 * Maps SFX enum values to clips and plays them on pooled audio sources. The typing helpers pick a
 * random SFX value from 0 to 7.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AudioClipData
{
    public SFX SFX;
    public AudioClip Clip;
}

public class AudioManager : MonoBehaviour
{
    public List<AudioClipData> SFXData;

    private Dictionary<SFX, AudioClipData> sFXs = new Dictionary<SFX, AudioClipData>();

    private void Awake()
    {
        foreach (var data in SFXData)
        {
            // Dictionary.Add throws if SFXData lists the same SFX twice.
            sFXs.Add(data.SFX, data);
        }
        AI.AudioManager = this;
    }

    public void PlaySFX(SFX sfx, float duration = 2f, float volume = 1, float pitch = 1, float maxPitch = -1f)
    {
        var source = AI.PoolManager.GetPoolable(PoolName.SFXAudioSource, float.MaxValue);
        source.AudioSource.volume = volume;

        // A maxPitch of -1 turns off randomisation; otherwise pitch is the lower bound, so
        // PlayRandomTypingSound picks a pitch between 0.2 and 0.8.
        source.AudioSource.pitch = maxPitch != -1 ? Random.Range(pitch, maxPitch) : pitch;
        source.AudioSource.PlayOneShot(sFXs[sfx].Clip);

        source.SetTime(duration *10f);
    }

    public void PlayTypingSound(float duration = 2f, float volume = 1, float pitch = 0.9f, float maxPitch = -1f)
    {
        var sfx = (SFX)Random.Range(0, 8);
        PlaySFX(sfx, duration, volume, pitch, maxPitch);
    }

    public void PlayRandomTypingSound()
    {
        PlayTypingSound(5f, Random.Range(0.5f,0.8f),0.2f , 0.8f);
    }
}
