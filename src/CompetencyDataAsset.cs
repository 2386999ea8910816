/*
 * Per-competency settings that AICompetencyManager counts against: a state for every
 * PickupsPerState pickups, ending at LastState.
 */
using UnityEngine;

public class CompetencyDataAsset : ScriptableObject
{
    public AICompetencies Competency;
    public int PickupsPerState = 3;
    public int LastState = 4;
}
