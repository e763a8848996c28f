using UnityEngine;

/// <summary>
/// The lane picker: one clickable object per lane, as the local player sees them (0 is the upper
/// lane). A click on a lane broadcasts LANE_CLICK with its index.
/// </summary>
public class LaneSelectionController : MonoBehaviour
{
    public GameObject[] lanes;

    void Awake()
    {
        for (int i = 0; i < lanes.Length; i++)
        {
            int lane = i;
            UIEventListener.Get(lanes[i]).onClick = go => Messenger<int>.Broadcast(MessengerEventsEnum.LANE_CLICK, lane);
        }
        Hide();
    }

    public void Show()
    {
        foreach (GameObject lane in lanes)
        {
            lane.SetActive(true);
        }
    }

    public void Hide()
    {
        foreach (GameObject lane in lanes)
        {
            lane.SetActive(false);
        }
    }

    /// <summary>
    /// Leaves only the chosen lane shown; with hide the picker closes.
    /// </summary>
    public void SelectLane(int lane, bool hide = false)
    {
        for (int i = 0; i < lanes.Length; i++)
        {
            lanes[i].SetActive(i == lane);
        }
        if (hide)
        {
            Hide();
        }
    }
}
