using Messages;
using UnityEngine;

/// <summary>
/// Marks the spot where the server will drop a bonus, until the bonus shows up there.
/// </summary>
public class PickupAnticipation : MonoBehaviour
{
    /// <summary>
    /// Seconds the mark stays.
    /// </summary>
    public float duration = 3f;

    public void Init(PlayerCommand command, Common.Globals globals)
    {
        transform.position = CoreGame.GameUtils.GetPosition(globals, command.posx, command.laneId);
        Destroy(gameObject, duration);
    }
}
