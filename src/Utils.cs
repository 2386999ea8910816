/*
 * Maps each competency to a fixed display colour: red for Color, green for Shapes, blue for
 * Ability, and yellow for Audio or any other value.
 */
using UnityEngine;

public static class Utils
{
    public static Color SkillToColor(AICompetencies competency)
    {
        switch (competency)
        {
            case AICompetencies.Color: return new Color(1f, 0.25f, 0.25f, 1f);
            case AICompetencies.Shapes: return new Color(0.25f, 1f, 0.35f, 1f);
            case AICompetencies.Ability: return new Color(0.3f, 0.5f, 1f, 1f);
            default: return new Color(1f, 0.85f, 0.2f, 1f);
        }
    }
}
