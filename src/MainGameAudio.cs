/*
 * Layers music sources by audio competency level. Only the first source plays at the start, and
 * each level change fades the sources below the new level in and the rest out.
 */
using DG.Tweening;
using UnityEngine;

public class MainGameAudio : MonoBehaviour
{

	public AudioSource[] Sources;
	public AudioLowPassFilter filter;
	void Awake()
	{
		AI.Events.OnCompetencyStateChange += OnAudioFilter;
		AI.Events.OnitemPickUp += OnPickableSFX;
		
		filter.cutoffFrequency = 200;
		
		for (int i = 0; i <Sources.Length; i++)
		{
			Sources[i].volume = i<1? 1 : 0;
		}
		AI.Events.OnGameStarted += Events_OnGameStarted;
	}

	void OnDestroy()
	{
		AI.Events.OnCompetencyStateChange -= OnAudioFilter;
		AI.Events.OnitemPickUp -= OnPickableSFX;
		AI.Events.OnGameStarted -= Events_OnGameStarted;
	}
	
	

	private void Events_OnGameStarted()
	{
		for (int i = 0; i <Sources.Length; i++)
		{
			Sources[i].volume = i<1? 1 : 0;
		}
	}

	void OnAudioFilter(AICompetencies compt,int lastLvl,int newLvl)
	{
		if(compt == AICompetencies.Audio)
		{
			for (int i = 0; i < Sources.Length; i++)
			{
				// Copied because the lambdas run later, after the shared loop variable has moved
				// on.
				int ii = i;
				// A two-second fade: newLvl 2 brings sources 0 and 1 to full and silences the
				// rest.
				DOTween.To(() =>Sources[ii].volume, x => Sources[ii].volume = x, i<newLvl? 1 : 0, 2);
			}
		}
	}
	void OnPickableSFX(AICompetencies compt)
	{
		SFX r =(SFX) Random.Range(11, 14);
		AI.AudioManager.PlaySFX(r, 2, pitch: 0.9f, maxPitch: 1.1f);
	}
}
