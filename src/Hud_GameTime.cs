/*
 * Shows the remaining match time as M:SS, counted down from the simulation's frame number and
 * MAX_GAME_DURATION_SECONDS.
 */
using UnityEngine;



public class Hud_GameTime : MonoBehaviour
{
	UILabel label;

    public Hud_GameTime()
    {
        
    }

	#region UNITY METHODS

	//-------------------------------------------------------
	void Awake()
	{
        label = GetComponent<UILabel>();

        label.text = string.Empty;
    }

    //-------------------------------------------------------
    void Update()
	{
		GameManager gameManager = GameManager.Instance;

		if (gameManager != null)
		{
			var simulation = gameManager.GetSimulation();

			if (simulation != null)
			{
	            int frame = simulation.GetFrame();
                
	            float maxSeconds = simulation.globals.Get("MAX_GAME_DURATION_SECONDS");

	            // If the maximum were 300 and FRAME_TIME 0.1, frame 1234 would give 176.6 s, 2
	            // minutes and (int)56.6 = 56 seconds, shown as 2:56.
	            float time = maxSeconds - frame*Common.Simulation.FRAME_TIME;
	            if (time < 0f)
	            {
	            	time = 0;
				}

	            int minutesLeft = ((int)time) / 60;

				this.label.text = minutesLeft + ":" + ((int)(time - minutesLeft*60)).ToString("D2");
			}
		}   
    }

    #endregion
}
