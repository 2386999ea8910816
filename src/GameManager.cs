/*
 * At Awake, registers itself, the pool manager and a new competency manager on the static AI hub.
 * It mirrors competency levels onto four UI sliders and runs the end sequence. Ending fires
 * OnEndGame, then a coroutine bends the audio pitch, breaks the grid shader, fades in the Fader
 * with chromatic aberration, types a closing message with sounds and quits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class GameManager : MonoBehaviour
{
    public PoolManager PoolManager;
    public List<CompetencyDataAsset> CompetenciesData;
    public Slider ColorSlider;
    public Slider ShapesSlider;
    public Slider AbilitySlider;
    public Slider AudioSlider;
    public Material GridMaterial;
    public float BrokeGridMaxValue = 1000f;
    public AnimationCurve EndGameBrokGridCurve;
    public Image Fader;
    public TextMeshProUGUI EndText;
    public UnityEngine.Rendering.Volume PPVolume;
    public float EndGameAnimationDuration = 20f;
    [Range(0.01f, 2f)] public float AITypingSpeed = 1f;
    private float _aiSpeakMinDelay = 0.01f, _aiSpeakMaxDelay = 0.2f;
    public GameObject BlinkingCursor;
    public GameObject PixelEffect;
    public GameObject Game;
    public AnimationCurve GameSpeedCurve;
    public float GameSpeed = 1;
    public MainGameAudio Audio;

    private void Awake()
    {
        AI.GameManager = this;
        AI.PoolManager = PoolManager;
        // The competency manager is built here, so anything using AI.CompetencyManager has to run
        // after this Awake.
        AI.CompetencyManager = new AICompetencyManager(CompetenciesData);
        AI.Events.OnCompetencyStateChange += Events_OnCompetencyStateChange;
    }

    private void OnDestroy()
    {
        AI.Events.OnCompetencyStateChange -= Events_OnCompetencyStateChange;
    }

    void Events_OnCompetencyStateChange(AICompetencies competency, int oldState, int newState)
    {
        Slider[] sliders = { ColorSlider, ShapesSlider, AbilitySlider, AudioSlider };
        // The index is the competency value minus one, so value 1 drives ColorSlider and value 4
        // drives AudioSlider.
        sliders[(int)competency - 1].value = newState;
    }

    public void StartGame()
    { 
        GridMaterial.SetFloat("_BrokenEffect", 0);
    }

    public void EndGame()
    {      
       AI.Events.Fire_OnEndGame();
       StartCoroutine(EndGame_Routine(EndGameAnimationDuration));
    }

    IEnumerator EndGame_Routine(float duration)
    {
        float enlapsed = 0f;
        while (enlapsed < duration)
        {
            // Pitch falls linearly from 1 to -1, passing 0 at the midpoint; negative pitch plays
            // the sources backwards.
            float pitch = Mathf.Lerp(1, -1, enlapsed / duration);
            for (int i = 0; i < Audio.Sources.Length; i++)
            {
                Audio.Sources[i].pitch = pitch;
            }

            // The curve output is scaled by BrokeGridMaxValue, so a curve value of 0.5 with the
            // default 1000 gives 500.
            GridMaterial.SetFloat("_BrokenEffect", EndGameBrokGridCurve.Evaluate(enlapsed / duration) * BrokeGridMaxValue);
            yield return null;
            // Time is added after the yield, so the first frame samples progress 0 and the last
            // sample falls just short of 1.
            enlapsed += Time.deltaTime;
        }
        Fader.enabled = true;
        enlapsed = 0f;
        duration = 0.05f;
        PPVolume.profile.TryGet<ChromaticAberration>(out var chromaticAberration);
        while (enlapsed < duration)
        {
            // Over 0.05 s, the aberration intensity and the fader alpha both rise from 0 to 1.
            chromaticAberration.intensity.value = enlapsed / duration;
            Fader.color = new Color(Fader.color.r, Fader.color.g, Fader.color.b, enlapsed / duration);
            yield return null;
            enlapsed += Time.deltaTime;
        }

        BlinkingCursor.SetActive(true);
         

        // Blinks the cursor text twice, one second on and one second off each time.
        EndText.text = "/_";
        yield return new WaitForSeconds(1);

        EndText.text = "";
        yield return new WaitForSeconds(1);

        EndText.text = "/_";
        yield return new WaitForSeconds(1);

        EndText.text = "";
        yield return new WaitForSeconds(1);

        string text = "Human user data gathered.\n Sending to Mother Brain...";
        EndText.text = "";
        for (int i = 0; i < text.Length; i++)
        {
            EndText.text += text[i];
            AI.AudioManager.PlayRandomTypingSound();
            // Each character waits a random 0.01 to 0.2 s times AITypingSpeed, so a value of 2
            // doubles the delay.
            yield return new WaitForSeconds(Random.Range(_aiSpeakMinDelay, _aiSpeakMaxDelay) * AITypingSpeed);
        }

        yield return new WaitForSeconds(4f);
        PixelEffect.SetActive(true);

        yield return new WaitForSeconds(2f);
        Game.SetActive(false);
        // Application.Quit does nothing when running in the editor.
        Application.Quit();

    }

}
