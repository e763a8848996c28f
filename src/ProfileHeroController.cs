/*
 * Lets the player spin the 3D hero model with a horizontal drag and play animations by tapping it.
 * OnMouseDown starts a drag and Update turns the drag into a yaw increment that eases to zero.
 * OnMouseUp treats a short press as a tap. Both the drag and the tap require
 * `PanelHeaderManager.instance.bClickableUnit` and no UI object, other than "UI Root", under the
 * pointer. ChangeAnimation chooses which power-up trigger a tap fires.
 */
using UnityEngine;

public class ProfileHeroController : MonoBehaviour
{
	private Vector3 lastPos, clickPos, delta;
	private float incrAng;
	private float mult = 0.01f;
	private float smoothTime = 0.3f;
	private static int idle2State = Animator.StringToHash("Base Layer.idle 2");
	private Animator m_animator;
	private float dist, velX;
	private bool bClicked;

	public Material[] materials;
	private int powerUpTrigger;

	private CapsuleCollider m_collider;

	private void Start()
	{
		m_animator = GetComponent<Animator>();
		m_collider = GetComponent<CapsuleCollider>();
		m_collider.radius = GetColliderRadius();
	}
	/// <summary>
	/// The radius is half-height times Y scale, times 2.5, minus 4, capped at 10. For example,
	/// extents.y 2 at scale 1 gives 2 × 2.5 − 4 = 1.
	/// </summary>
	private float GetColliderRadius()
	{
		var bounds = GetComponentInChildren<SkinnedMeshRenderer>().bounds;
		float colliderRadius = bounds.extents.y;
		colliderRadius *= transform.localScale.y;
		colliderRadius *= 2.5f;
		colliderRadius -= 4;
		colliderRadius = Mathf.Min(colliderRadius, 10);
		return colliderRadius;
	}

	public void SaveMaterialReferences(Material[] _materials)
	{
		materials = _materials;
	}

	/// <summary>
	/// Only the three listed values set the trigger; any other value keeps the previous one. Until
	/// the first call the trigger hash is 0.
	/// </summary>
	public void ChangeAnimation(MinionView.PowerUpParam powerUpParam)
	{
		if (powerUpParam == MinionView.PowerUpParam.PowerUp)
		{
			powerUpTrigger = Animator.StringToHash("PowerUp");
		}
		else if (powerUpParam == MinionView.PowerUpParam.PowerUpB)
		{
			powerUpTrigger = Animator.StringToHash("PowerUpB");
		}
		else if (powerUpParam == MinionView.PowerUpParam.PowerUpC)
		{
			powerUpTrigger = Animator.StringToHash("PowerUpC");
		}
	}

	private void OnMouseDown()
	{		
		if (PanelHeaderManager.instance.bClickableUnit)		
		{
			lastPos = Input.mousePosition;
			clickPos = Input.mousePosition;
			bClicked = true;
		}
	}

	private void Update()
	{
		if (Input.GetMouseButton(0))
		{
			GameObject hovered = Application.isMobilePlatform ? UICamera.activeTouches[0].current : UICamera.hoveredObject;

			if (bClicked)
			{
				if (hovered == null || hovered.name == "UI Root")
				{
					// This turns pixel movement into degrees: dx × 57.29578 × 0.01. A 10-pixel
					// move gives about 5.73, which is then lerped 30% back toward the previous
					// frame's value.
					float ref_incr = incrAng;
					delta = (Input.mousePosition - lastPos);
					incrAng = delta.x * 57.29578f * mult;
					incrAng = Mathf.Lerp(incrAng, ref_incr, smoothTime);
					lastPos = Input.mousePosition;
				}
			}
		}

		// Runs every frame, including after release. It damps the increment toward zero so the
		// model coasts to a stop, subtracting it from the Y rotation.
		incrAng = Mathf.SmoothDamp(incrAng, 0, ref velX, smoothTime);
		transform.eulerAngles -= new Vector3(0, incrAng, 0);
	}

	private void OnMouseUp()
	{
		GameObject hovered = Application.isMobilePlatform ? UICamera.activeTouches[0].current : UICamera.hoveredObject;
		if (PanelHeaderManager.instance.bClickableUnit)
		{
			if (hovered == null || hovered.name == "UI Root")
			{
				dist = Vector3.Distance(clickPos, lastPos);

				// Moving less than 5 pixels between press and release counts as a tap. A tap in
				// the "idle 2" state fires the chosen power-up trigger; any other state advances
				// with "NextAnim".
				if (dist < 5)
				{
					if (m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash == idle2State)
					{
						m_animator.SetTrigger(powerUpTrigger);
					}
					else
					{
						m_animator.SetTrigger("NextAnim");
					}
				}
			}
		}
		// The drag flag is cleared on every release, even when the tap checks fail.
		bClicked = false;
	}

	public void PlayAnimSound(string particleName)
	{
	}

	public void PlayParticle(string particleName)
	{
	}

	public void PlayAnimParticle(string particleName)
	{
	}

	public void StopParticle(string particleName)
	{
	}

	public void OnAttack(string particleName)
	{
	}

	public void EnableGameObjectKeep(string objectName)
	{
	}

	public void EnableGameObject(string objectName)
	{
	}

	public void DisableGameObject(string objectName)
	{
	}

	public void SetMaterialEffect(string effectName)
	{
	}
}
