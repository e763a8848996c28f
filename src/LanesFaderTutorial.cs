/*
 * Adds a RageGroup that starts fully transparent, then pulses its opacity between 0.25 and 0.75
 * every half pi seconds.
 */
using UnityEngine;
using InGame.Utils;

public class LanesFaderTutorial : MonoBehaviour 
{
	RageGroup rageGroup;
	
	void Awake() 
	{
        rageGroup = gameObject.AddComponent<RageGroup>();
		rageGroup.OpacityMult = 0;
	}
	
	void Update()
	{
        rageGroup.OpacityMult = 0.25f + 0.5f * Mathf.Abs(Mathf.Sin(Time.timeSinceLevelLoad * 2));
	}
}
