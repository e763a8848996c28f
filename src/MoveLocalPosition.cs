using UnityEngine;

/// <summary>
/// Moves a part of a projectile from its place to the projectile's centre over duration seconds.
/// </summary>
public class MoveLocalPosition : MonoBehaviour
{
    public float duration = 1f;

    private Vector3 from;
    private float time;

    void Start()
    {
        from = transform.localPosition;
    }

    void Update()
    {
        time += Time.deltaTime;
        transform.localPosition = Vector3.Lerp(from, Vector3.zero, duration > 0 ? time / duration : 1f);
    }
}
