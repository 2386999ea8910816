/*
 * Central event bus: each Fire_ method invokes its event only when the event has subscribers, so
 * firing with no listeners does nothing.
 */
using UnityEngine;

public class Events
{

    //Events

    public event System.Action OnGameStarted;
    public event System.Action OnEndGame;
    public event System.Action<int,int> OnCellChanged;
    public event System.Action<AICompetencies> OnitemPickUp;
    public event System.Action<AICompetencies, int, int> OnCompetencyStateChange;

    public void Fire_OnCellChanged(int x, int y) => OnCellChanged?.Invoke(x,y);
    public void Fire_OnGameStarted() => OnGameStarted?.Invoke();
    public void Fire_OnEndGame() => OnEndGame?.Invoke();
    public void Fire_OnItemPickup(AICompetencies competency) => OnitemPickUp?.Invoke(competency);
    /// <summary>
    /// Arguments go out as competency, previous state, new state, and handlers read them in that
    /// order.
    /// </summary>
    public void Fire_OnCompetencyStateChange(AICompetencies competency, int lastState, int newState) 
    => OnCompetencyStateChange?.Invoke(competency, lastState, newState);
}
