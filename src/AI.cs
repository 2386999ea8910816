/*
 * Static hub that holds the shared manager references and the event bus. StartGame resets the
 * grid, starts competency tracking and then fires OnGameStarted, and EndGame hands off to
 * GameManager.
 */
using UnityEngine;

public static class AI
{
    public static GameManager GameManager;
    public static Events Events;
    public static AICompetencyManager CompetencyManager;
    public static PoolManager PoolManager;
    public static AudioManager AudioManager;

    static AI()
    {
        Events = new Events();
    }

    public static void StartGame()
    {
        GameManager.StartGame();
        CompetencyManager.Start();
        Events.Fire_OnGameStarted();
    }

    public static void EndGame()
    {
        Debug.Log("End of Game");
        GameManager.EndGame();
    }
}
