/*
 * Draws one segment of a segmented mana bar. Each instance shows the segment picked by manaID, but
 * all instances read the same static smoothed mana and tier. UpdateTick refreshes that shared
 * state once per frame, for whichever instance updates first. Update turns it into this segment's
 * width, colour and full/locked animator flags, and empties the segment while there is no
 * simulation.
 */
using UnityEngine;
using Common;
using InGame.Utils;

public class Hud_ManaBar : MonoBehaviour
{
	public UISprite manaBar;	// shared for all instances
	public int manaID;	// 1-Slave, 2-Master, 3-Advanced Master, 4-Elite, 5-Glitch

	Animator animator;
	int paramIsLocked, paramIsFull;
	int maxWidth;

	// mana - live, present, visible on the screen
	static float manaEnergy;
	static int currentTier;

	/// <summary>
	/// Frame number of the last UpdateTick; because it is static, the shared refresh runs once per
	/// frame however many segments exist.
	/// </summary>
	static int frameTime = -1;

	void Awake()
	{
		animator = GetComponent<Animator>();
		paramIsLocked = Animator.StringToHash("isLocked");
		paramIsFull = Animator.StringToHash("isFull");

		if (maxWidth == 0)
			maxWidth = manaBar.width;

		manaEnergy = 0;
	}

	void Update()	
	{
		Simulation sim = GameManager.Instance.GetSimulation();
		Vector3 scale = Vector3.one;
		int displayWidth = maxWidth;

		if (sim != null)
		{
			UpdateTick();
			float mana = manaEnergy;
			int fullSegments = (int)mana;
			int tier = currentTier;
			float fraction;

			// Example: mana 2.4 gives fullSegments 2, so segments 1 and 2 are full, segment 3 gets
			// 0.4 of maxWidth and segments 4 and up are empty.
			if (manaID <= fullSegments)
			{
				displayWidth = maxWidth;
			}
			else if (manaID == fullSegments + 1)
			{
				fraction = mana - fullSegments;
				if (fraction >= 1.0f)
					displayWidth = maxWidth;
				else
				{
					displayWidth = (int)Mathf.Lerp(0, maxWidth, fraction);
				}
			}
			else
			{
				displayWidth = 0;
			}

			Color color = displayWidth < maxWidth ? ViewEffectsData.ColorData.ManaChargingColor.Evaluate((float)(displayWidth) / maxWidth) : ViewEffectsData.ColorData.ManaFullColor;
			manaBar.color = color;

			animator.SetBool(paramIsFull, displayWidth >= maxWidth);
			// A segment is locked when it is more than one above the tier; with tier 1, segments 3
			// and up are locked.
			animator.SetBool(paramIsLocked, manaID > tier + 1);
		}
		else
		{
			// Reset display. Could be eliminated if we always at least have
			// 1 Simulation, e.g. for the tutorial perhaps.
			displayWidth = 0;
			ViewEffectsData.ColorData.ManaChargingColor.Evaluate(0);
		}
		if (displayWidth < manaBar.minWidth)
		{
			scale.x = Mathf.Lerp(0, 1, (float)displayWidth / manaBar.minWidth);
		}
		manaBar.transform.localScale = scale;

		manaBar.width = displayWidth;
	}

	void UpdateTick()
	{
		if (frameTime == Time.frameCount)
			return;
		frameTime = Time.frameCount;

		float playerMana = GameManager.Instance.GetPlayerMana();

		if (manaEnergy < 1 && playerMana >= 1)
		{
			Messenger<Parameters>.Broadcast(MessengerEventsEnum.TUTORIAL_MANA_BAR_PORTION_FILLED, new Parameters());
		}

		// Jumps straight up when the player's mana rises, but eases down with a spring, so
		// spending drains the bar smoothly.
		manaEnergy = manaEnergy < playerMana ? playerMana : NGUIMath.SpringLerp(manaEnergy, playerMana, 1.0f, Time.deltaTime);
		currentTier = GameManager.Instance.GetPlayerTier();
	}
}
