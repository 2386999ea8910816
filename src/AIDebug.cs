/*
 * Debug helper that logs game events and fires a random item pickup on a timer. It also starts the
 * game once pooling reports ready, when AutoStartGame is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AIDebug : MonoBehaviour
{
    public bool DebugEvents = true;
    public float AutoFirePickupEventDuration = 0.1f;
    public bool AutoStartGame = true;

    /// <summary>
    /// The game only auto-starts if OnPoolingReady fires after Start has added this handler below.
    /// </summary>
    void PoolManager_OnPoolingReady()
    {
        if (AutoStartGame) AI.StartGame();
    }

    private void Start()
    {
        if (DebugEvents)
        {
            AI.Events.OnCompetencyStateChange += Events_OnCompetencyStateChange;
            AI.Events.OnitemPickUp += Events_OnitemPickUp;
            AI.Events.OnGameStarted += Events_OnGameStarted;
        }

        //auto pickup items
        if (AutoFirePickupEventDuration > 0)
            StartCoroutine(FirePickupEvent());

        AI.PoolManager.OnPoolingReady += PoolManager_OnPoolingReady;
    }

    /// <summary>
    /// Removing handlers that were never added, as happens when DebugEvents is false, is harmless
    /// for C# events.
    /// </summary>
    private void OnDestroy()
    {
        AI.Events.OnCompetencyStateChange -= Events_OnCompetencyStateChange;
        AI.Events.OnitemPickUp -= Events_OnitemPickUp;
        AI.Events.OnGameStarted -= Events_OnGameStarted;
    }

    private IEnumerator FirePickupEvent()
    {
        // The loop checks the duration on each pass, so setting AutoFirePickupEventDuration to
        // zero or less at runtime stops the pickups after the current wait ends.
        while (AutoFirePickupEventDuration > 0)
        {
            // Random.Range with int bounds excludes the max, so this picks competency values 1 to
            // 4.
            AI.Events.Fire_OnItemPickup((AICompetencies)Random.Range(1, 5));
            yield return new WaitForSeconds(AutoFirePickupEventDuration);
        }
    }

    private void Events_OnGameStarted()
    {
        Debug.Log("Game Started !");
    }

    private void Events_OnitemPickUp(AICompetencies competency)
    {
        Debug.Log("Pick an item : " + competency);
    }

    private void Events_OnCompetencyStateChange(AICompetencies competency, int oldState, int newState)
    {
        Debug.Log(competency + " change state : from "+ oldState + " to " + newState);
    }

}
