using System;
using UnityEngine;

/// <summary>
/// A star won on the result screen: it glows, then flies to its slot, which then shows it held.
/// </summary>
public class BadgeRankingFlying : MonoBehaviour
{
    public GameObject glow;

    private Transform flightPosition;
    private BadgeRanking badge;

    public void Glow()
    {
        glow.SetActive(true);
    }

    public void SetFlightPosition(Transform target)
    {
        flightPosition = target;
    }

    public void SetBadge(BadgeRanking badge)
    {
        this.badge = badge;
    }

    public void Fly(Action arrived)
    {
        transform.position = flightPosition.position;
        badge.Type = BadgeRanking.TypeEnum.Current;
        if (arrived != null)
        {
            arrived();
        }
        Destroy(gameObject);
    }
}
