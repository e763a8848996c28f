using UnityEngine;

/// <summary>
/// The battle camera: it slides along the field to keep a followed object in the middle, and back
/// to where it started once the follow ends.
/// </summary>
public class CameraController : MonoBehaviour
{
    public float followSpeed = 5f;

    private Vector3 home;
    private Transform target;

    public static CameraController Instance { get; private set; }

    void Awake()
    {
        Instance = this;
        home = transform.position;
    }

    public void StartFollow(GameObject target, bool immediate)
    {
        this.target = target != null ? target.transform : null;
        if (immediate && this.target != null)
        {
            transform.position = new Vector3(this.target.position.x, home.y, home.z);
        }
    }

    public void EndFollow(bool immediate)
    {
        target = null;
        if (immediate)
        {
            transform.position = home;
        }
    }

    void LateUpdate()
    {
        Vector3 goal = target != null && target.gameObject.activeInHierarchy ? new Vector3(target.position.x, home.y, home.z) : home;
        transform.position = NGUIMath.SpringLerp(transform.position, goal, followSpeed, Time.deltaTime);
    }
}
