/*
 * Keeps a list of spawned skill spheres for each competency. Each rise in level adds a coloured
 * sphere, and any other state change destroys that competency's oldest sphere. The spheres'
 * colours come from Utils.SkillToColor.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterVisuals : MonoBehaviour
{
    [SerializeField] private Transform _center = null;
    [SerializeField] private GameObject _skillSpherePrefab = null;
    [SerializeField] private Material _material = null;
    [SerializeField] private Material _linkMaterial = null;

    private Dictionary<AICompetencies, List<GameObject>> _skillSphereDictionnary;
    void Start()
    {
        _skillSphereDictionnary = new Dictionary<AICompetencies, List<GameObject>>();
        // Every enum value gets an empty list up front, so the add and remove lookups always find
        // their key.
        foreach (var field in (AICompetencies[])System.Enum.GetValues(typeof(AICompetencies)))
        {
            _skillSphereDictionnary.Add(field, new List<GameObject>());
        }
        AI.Events.OnCompetencyStateChange += NewSkillModification;
    }

    private void OnDestroy()
    {
        AI.Events.OnCompetencyStateChange -= NewSkillModification;
    }

    public void NewSkillModification(AICompetencies field, int oldState, int newState)
    {
        // Equal old and new states count as a decrease and remove a sphere, if there is one.
        if (newState > oldState)
        {
            AddSkillVisual(field);
        }
        else
        {
            RemoveSkillVisual(field);
        }
    }

    private void AddSkillVisual(AICompetencies field)
    {
        GameObject go = Instantiate(_skillSpherePrefab);
        _skillSphereDictionnary[field].Add(go);
        go.transform.parent = gameObject.transform;

        MeshRenderer renderer = go.GetComponent<MeshRenderer>();
        LineRenderer lineRenderer = go.GetComponent<LineRenderer>();

        // Reading renderer.material after assigning it gives this object its own material
        // instance, so the SetColor calls below don't change the shared asset.
        renderer.material = _material;
        var color = Utils.SkillToColor(field);
        // Colour division scales alpha as well. Only the line colour has its alpha reset to 1,
        // since darkColor was already taken.
        var darkColor = color / 1.5f;
        color.a = 1f; //reset alpha
        renderer.material.SetColor("_Albedo", darkColor);
        renderer.material.SetColor("_EdgeColor", darkColor);
        lineRenderer.material = _linkMaterial;
        lineRenderer.material.SetColor("_Color01", color);
        // Each sphere gets its own random value between -3.14 and 3.14.
        lineRenderer.material.SetFloat("_RandomTiming", Random.Range(-3.14f, 3.14f));

        go.SetActive(true);
    }

    private void RemoveSkillVisual(AICompetencies field)
    {
        // Does nothing when the competency has no sphere; otherwise it destroys the oldest one.
        if (_skillSphereDictionnary[field].Count == 0) return;
        Destroy(_skillSphereDictionnary[field][0]);
        _skillSphereDictionnary[field].RemoveAt(0);
    }

}
