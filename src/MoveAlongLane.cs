/*
 * Moves a particle effect along a lane at constant speed, lifted 0.25 on Y, and stops emission
 * when it reaches either end. Each frame it rotates the particles to follow the direction of
 * travel. Once stopped, it destroys its object after the particles die out.
 */
using UnityEngine;

public class MoveAlongLane : MonoBehaviour
{
	private Common.Globals globals;
	public float speed; // in +x direction
    public int lane;
    public float position;
		
	private bool finished = false;
	
	private void Start()
	{
		globals = GameManager.Instance.Globals;
		// Calling Update here places the object on the lane before its first rendered frame.
		Update();
	}
	
	private void Update()
	{
		if(finished)
		{
			if(!GetComponent<ParticleSystem>().IsAlive ())
			{
				Destroy(gameObject);
			}
			return;
		}
		
		position += speed * Time.deltaTime;
		transform.position = CoreGame.GameUtils.GetPosition(globals, position, lane) + new Vector3(0,0.25f, 0);

        float pos = Common.GameUtils.GetNormalizedPosition(globals, position);
        if (pos <= 0 || pos >= 1)
        {
            GetComponent<ParticleSystem>().Stop();
            finished = true;
        }
		
		// A point just behind along the lane, plus 90 degrees on the angle to Vector3.back, sets
		// the particle rotation, signed by the direction of travel.
		Vector3 posAhead = CoreGame.GameUtils.GetPosition(globals, position - Mathf.Sign(speed) * 0.01f, lane);
        float angle = (Vector3.Angle(Vector3.back, posAhead - transform.position) + 90) * Mathf.Deg2Rad;
		GetComponent<ParticleSystem>().startRotation = angle * Mathf.Sign(speed);
	}
}
