using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Values are shared with the item pools and the biome values, in the order of GameManager's
/// sliders.
/// </summary>
public enum AICompetencies
{
    Color = 1,
    Shapes = 2,
    Ability = 3,
    Audio = 4
}

/// <summary>
/// Counts the pickups of each competency: every PickupsPerState of them raise its state by one,
/// up to its LastState, where it ends. The game ends once every competency has ended.
/// </summary>
public class AICompetencyManager
{
    public class Competency
    {
        public CompetencyDataAsset Data;
        public int State;
        public int Pickups;
        public bool IsEnded;
    }

    public Dictionary<AICompetencies, Competency> Competencies = new Dictionary<AICompetencies, Competency>();

    public AICompetencyManager(List<CompetencyDataAsset> competenciesData)
    {
        foreach (var data in competenciesData)
        {
            Competencies.Add(data.Competency, new Competency { Data = data });
        }
        AI.Events.OnitemPickUp += Events_OnitemPickUp;
    }

    public void Start()
    {
        foreach (var competency in Competencies.Values)
        {
            competency.State = 0;
            competency.Pickups = 0;
            competency.IsEnded = false;
        }
    }

    private void Events_OnitemPickUp(AICompetencies type)
    {
        if (!Competencies.TryGetValue(type, out var competency) || competency.IsEnded) return;

        competency.Pickups++;
        if (competency.Pickups < competency.Data.PickupsPerState) return;

        competency.Pickups = 0;
        int oldState = competency.State;
        competency.State++;
        // Set before the event: PickableManager reads it to close the competency's pool.
        competency.IsEnded = competency.State >= competency.Data.LastState;
        AI.Events.Fire_OnCompetencyStateChange(type, oldState, competency.State);

        if (Competencies.Values.All(c => c.IsEnded))
            AI.EndGame();
    }
}
