using System.Collections.Generic;
using Common;
using UnityEngine;

/// <summary>
/// A bar of the battle's UI: a fill for a share (0 to 1), coloured for the local side or the
/// enemy, divided every unitsPerDivision of its maximum. Bound to a battle object, it follows
/// that object while it is among the bars on show.
/// </summary>
public abstract class GenericBar : MonoBehaviour
{
    private static readonly List<GenericBar> shown = new List<GenericBar>();

    public UIBasicSprite fill;
    public Color ownColor = Color.green;
    public Color enemyColor = Color.red;
    public float unitsPerDivision = 100f;

    protected Common.GameObject model;
    private int divisions;

    protected abstract float Current(Common.GameObject model);
    protected abstract float Maximum(Common.GameObject model);

    void Awake()
    {
        if (fill == null)
        {
            fill = GetComponent<UIBasicSprite>();
        }
    }

    void OnEnable()
    {
        if (!shown.Contains(this))
        {
            shown.Add(this);
        }
    }

    void OnDisable()
    {
        shown.Remove(this);
    }

    public void Initialize(Common.GameObject model)
    {
        this.model = model;
        if (model != null)
        {
            Initialize(model.team);
        }
    }

    public void Initialize(PlayerTeam team)
    {
        fill.color = team == GameManager.Instance.GetPlayerTeam() ? ownColor : enemyColor;
    }

    public void AdjustCurrentValue(float value)
    {
        fill.fillAmount = value;
    }

    public void AdjustDivisionBars(float maximum)
    {
        divisions = unitsPerDivision > 0 ? (int)(maximum / unitsPerDivision) : 0;
    }

    /// <summary>
    /// Stops following until the bar is shown again.
    /// </summary>
    public void RemoveFromList()
    {
        shown.Remove(this);
    }

    void Update()
    {
        if (model != null && shown.Contains(this))
        {
            float maximum = Maximum(model);
            AdjustCurrentValue(maximum > 0 ? Current(model) / maximum : 0);
            AdjustDivisionBars(maximum);
        }
    }
}
