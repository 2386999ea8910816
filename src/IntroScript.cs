/*
 * Runs the opening dialogue as numbered steps: NextStep raises _currentStep and starts a coroutine
 * for that step. AI lines are typed one character at a time, and control characters in the text
 * adjust the typing. On user turns, each letter key shows the next character of a scripted reply,
 * and Return moves on. Step 0 waits for pooling to be ready, and the last step zooms the scaler
 * and fades the audio before activating the game and calling AI.StartGame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class IntroScript : MonoBehaviour
{
    public AudioSource AS;
    public RectTransform Scaler;
    public GameObject PixelsAnimation;
    public AnimationCurve PixelateCurve;
    public float PixelateDuration = 5f;
    public float PixelMaxValue = 10f;
    public UniversalRendererData pixelateFeature;
    [Range(0.01f, 2f)] public float AITypingSpeed = 1f;
    float _aiSpeakMinDelay = 0.01f, _aiSpeakMaxDelay = 0.2f;
    /// <summary>
    /// Starts at -1 so the first NextStep, called from Start, moves to step 0.
    /// </summary>
    [SerializeField] private int _currentStep = -1;
    public TextMeshProUGUI AIText;
    public TextMeshProUGUI UserText;
    public Color DisabledUserColor;
    public Color EnabledUserColor;
    public List<string> AITextList;
    public List<string> UserTextList;
    public GameObject Game;

    private int _currentTypingUserIndex = 0;
    private int _currentUserTextIndex = 0;
    private bool _ready = false;

    private void Awake()
    {
        Scaler.localScale = Vector3.one;
        UserText.enabled = false;
        AIText.text = "";
        UserText.text = "";
        // Inverted here, so a larger inspector value means shorter waits: 2 becomes 0.5 and halves
        // every speed-scaled delay.
        AITypingSpeed = 1 / AITypingSpeed;
    }

    void PoolManager_OnPoolingReady()
    {
        _ready = true;

    }

    void Start()
    {
        // Step 0 waits until this handler sets _ready, so OnPoolingReady must fire after this
        // subscription.
        AI.PoolManager.OnPoolingReady += PoolManager_OnPoolingReady;
        NextStep();
    }


    void Update()
    {
        handleUserInputs();
    }

    void handleUserInputs()
    {
        switch (_currentStep)
        {
            // Only steps 3, 5 and 7 accept typing; input is ignored in every other step.
            case 3:
            case 5:
            case 7:
                // Letter KeyCode values equal lowercase ASCII codes. Whichever letter is pressed,
                // the next scripted character is appended, one per frame at most.
                for (int i = 'a'; i <= 'z'; i++)
                {
                    if (Input.GetKeyDown((KeyCode)i))
                    {
                        // The first keystroke stops the blinking cursor and puts the "you : "
                        // prefix in its place.
                        if (blinking)
                        {
                            blinking = false;
                            UserText.text = "you : ";
                        }
                        // Letters pressed after the scripted reply is complete add nothing.
                        if (UserTextList[_currentUserTextIndex].Length <= _currentTypingUserIndex)
                            break; //no more to type
                        AI.AudioManager.PlayRandomTypingSound();
                        UserText.text += UserTextList[_currentUserTextIndex][_currentTypingUserIndex];
                        _currentTypingUserIndex++;
                        break;
                    }
                }

                //go to NextStep
                if (Input.GetKeyDown(KeyCode.Return) && _currentTypingUserIndex >= UserTextList[_currentUserTextIndex].Length)
                {
                    // Return advances only once the whole reply is shown. The finished user line
                    // moves into the AI transcript and the input line is cleared.
                    _currentUserTextIndex++;
                    AIText.text += UserText.text + System.Environment.NewLine;
                    UserText.text = "";
                    NextStep();
                }
                break;
        }
    }

    /// <summary>
    /// Set by BlinkuserCursor and cleared by the first user keystroke, which ends the blink loop.
    /// </summary>
    private bool blinking;

    IEnumerator BlinkuserCursor()
    {
        blinking = true;
        float enlapsed = 0;
        float duration = 0.8f;
        // Alternates 0.8 s blank with 1.5 s showing the cursor. Every wait checks the flag again,
        // so a keystroke stops the loop within a frame and it no longer writes to UserText.
        while (blinking)
        {
            if (blinking)
                UserText.text = "";
            duration = 0.8f;
            enlapsed = 0;
            while (blinking && enlapsed < duration)
            {
                enlapsed += Time.deltaTime;
                yield return null;
            }

            if (blinking)
                UserText.text = "\\_";
            duration = 1.5f;
            enlapsed = 0;
            while (blinking && enlapsed < duration)
            {
                enlapsed += Time.deltaTime;
                yield return null;
            }
        }

    }

    IEnumerator IASpeak(string text)
    {
        bool ignoreAnimation = false;
        for (int i = 0; i < text.Length; i++)
        {
            if (text[i] == '<')//Back arrow
            {
                // Needs at least one visible character, because removing from empty text throws.
                AIText.text = AIText.text.Remove(AIText.text.Length - 1, 1);
            }
            else if (text[i] == '|')//Pause
            {
                yield return new WaitForSeconds(Random.Range(_aiSpeakMinDelay, _aiSpeakMaxDelay) * AITypingSpeed);
            }
            else if (text[i] == '$')//Toggle animation
            {
                // Text between a pair of '$' marks is added without per-character delays, so it
                // appears at once unless it contains a '|' pause.
                ignoreAnimation = !ignoreAnimation;
            }
            else
            {
                AIText.text += text[i];
                AI.AudioManager.PlayRandomTypingSound();
            }

            // A '|' pause is added on top of this usual per-character delay.
            if (!ignoreAnimation) yield return new WaitForSeconds(Random.Range(_aiSpeakMinDelay, _aiSpeakMaxDelay) * AITypingSpeed);
        }
        AIText.text += System.Environment.NewLine;
        // Each finished AI line moves on to the next step by itself.
        NextStep();
    }

    private void NextStep()
    {
        StartCoroutine(NextStep_Routine());
    }
    IEnumerator NextStep_Routine()
    {
        _currentStep++;
        switch (_currentStep)
        {
            case 0:
                // Checks once per frame until PoolManager_OnPoolingReady has run.
                while (!_ready)
                {
                    yield return null;
                }
                StartCoroutine(IASpeak(AITextList[0]));
                break;
            case 1:
                UserText.enabled = true;
                UserText.color = DisabledUserColor;
                StartCoroutine(BlinkuserCursor());
                // Waits 2 and then 1 speed-scaled seconds, clearing the AI text in between, then
                // moves on by itself.
                yield return new WaitForSeconds(2 * AITypingSpeed);
                AIText.text = "";
                yield return new WaitForSeconds(1 * AITypingSpeed);
                NextStep();
                break;
            case 2:
                StartCoroutine(IASpeak(AITextList[1]));
                break;
            case 3:
                //Start Typing
                UserText.color = EnabledUserColor;
                _currentTypingUserIndex = 0;
                break;
            case 4:
                StartCoroutine(IASpeak(AITextList[2]));
                break;
            case 5:
                StartCoroutine(BlinkuserCursor());
                _currentTypingUserIndex = 0;
                break;
            case 6:
                StartCoroutine(IASpeak(AITextList[3]));
                break;
            case 7:
                StartCoroutine(BlinkuserCursor());
                _currentTypingUserIndex = 0;
                break;
            case 8:
                StartCoroutine(IASpeak(AITextList[4]));
                break;
            case 9:
                UserText.text = "";
                PixelsAnimation.SetActive(true);
                // One long, loud typing sound at a pitch of about -0.5.
                AI.AudioManager.PlayTypingSound(20f, 2f, -0.5f, -0.51f);
                // DOTween lowers the intro audio's pitch to -0.5 over PixelateDuration, while the
                // loop below raises its volume from 0.5 to 1.
                AS.DOPitch(-0.5f, PixelateDuration);
                AI.AudioManager.PlaySFX(SFX.EpicSwoosh);
                float enlapsed = 0f;
                while (enlapsed < PixelateDuration)
                {
                    float sampleCurve = PixelateCurve.Evaluate(enlapsed / PixelateDuration);
                    // The curve value multiplies the linear progress, so halfway with a curve
                    // value of 0.4 gives t = 0.2 and a scale of 10.8 (the range is 1 to 50).
                    Scaler.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 50, (enlapsed / PixelateDuration) * sampleCurve);
                    AS.volume = Mathf.Lerp(0.5f, 1, (enlapsed / PixelateDuration));
                    yield return null;
                    enlapsed += Time.deltaTime;
                }
                enlapsed = 0;
                while (enlapsed < 1f)
                {
                    // Then fades linearly to silence over one second before switching.
                    AS.volume = Mathf.Lerp(1, 0f, enlapsed / 1f);
                    yield return null;
                    enlapsed += Time.deltaTime;
                }
                SwitchToGame();
                break;


        }
    }

    void SwitchToGame()
    {
        // Deactivating this object stops its coroutines, including the one that called this
        // method. The lines below still run because they are plain calls.
        gameObject.SetActive(false);
        Game.SetActive(true);
        AI.StartGame();
    }



}
