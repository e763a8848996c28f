using System.Collections;
using UnityEngine;

/// <summary>
/// The result screen's rank flag: it shows a rank and steps one rank up (a lower number) or down.
/// </summary>
public class RankFlagsCtrl : MonoBehaviour
{
    public UILabel rankLabel;
    public float upgradeTime = 0.5f;

    private int rank;

    public void Initialize(int rank)
    {
        this.rank = rank;
        rankLabel.text = rank.ToString();
    }

    public IEnumerator Upgrade()
    {
        yield return new WaitForSeconds(upgradeTime);
        Initialize(rank - 1);
    }

    public void Downgrade()
    {
        Initialize(rank + 1);
    }
}
