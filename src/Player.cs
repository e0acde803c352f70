/*
 * Drives one networked player avatar. The owning client reads input each simulation tick to walk,
 * dash, turn and attack, and writes the results into the replicated state. The callbacks
 * registered in Attached then update animation, colours and labels on every copy. Hit detection
 * runs on the attacker's remote copies: when a non-owned player's AttackId changes, a coroutine
 * casts against the local player and calls its GetHit. Knockback and attack lunges are all Dash
 * values that PerformDash installs and ControlMovement integrates. Height sampling in Update
 * raises the model and kills the owner above a threshold.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Player : EntityBehaviour<IPlayerState>
{
	/// <summary>
	/// One forced movement that ControlMovement integrates each tick. speed is in units per second
	/// along direction, acceleration is added per second, and friction is the fraction of speed
	/// lost per second. It stops at endTime (0 means no time limit) or when speed drops below
	/// endAtSpeed. turnSpeed is in degrees per second, and 0 becomes 1500.
	/// </summary>
	struct Dash
	{
		public float speed;
		public float acceleration;
		public float friction;
		public float endTime;
		public float endAtSpeed;
		public float turnSpeed;
		public Vector2 direction;
	}

	[System.Serializable]
	public struct PlayerColor
	{
		public Material material;
		public Color color;
	}

	[System.Serializable]
	public struct ResistanceColor
	{
		/// <summary>
		/// ResistanceChanged blends each entry with the one before it, so percents are expected to
		/// decrease along the array.
		/// </summary>
		[Range(0, 100)] public float percent;
		public Color color;
	}

	/// <summary>
	/// Static, so it is shared by every Player instance. It holds the name of the remote player
	/// whose sweep last hit the local avatar, for kill credit in Die.
	/// </summary>
	private static string lastHitBy;
	
	public ResistanceColor[] resistanceColors;
	public PlayerColor[] playerColors;
	public TMP_Text textNick;
	public TMP_Text textScore;
	public Transform myModel;
	public SpriteRenderer myResistance;
	public GameObject weaponRanged;
	public GameObject weaponMelee;
	public RuntimeAnimatorController animRanged;
	public RuntimeAnimatorController animMelee;
	public ParticleSystem psRangedWeapon;

	private Transform myHolder;
	private Animator myAnim;
	private RuntimeAnimatorController animDefault;
	private CircleCollider2D myCollider;
	private Rigidbody2D myRb;
	private GameObject cameraObject;
	/// <summary>
	/// Last value written to state.PlayerMoving, so the state is written only when walking starts
	/// or stops.
	/// </summary>
	private bool isMoving;
	private bool isDashing;
	private bool lastPunchHand;
	private bool isVerified;
	/// <summary>
	/// Set during the melee lunge. Remote copies read it on GameController.myPlayer in EnemyShoot
	/// to let pellets pass.
	/// </summary>
	private bool immuneToRanged;
	private float facingCurrent;
	private float facingTarget;
	private float facingSpeed;
	/// <summary>
	/// Multiplicative: each hit multiplies it by 1 - damage/1000, so a 20-damage punch takes 1.0 to
	/// 0.98 and then to 0.9604. GetHit derives knockback decay from it: at 0.98 the acceleration is
	/// -75 and friction 0.98, while at 0.5 they are -3 and 0.5, so weaker players fly farther.
	/// </summary>
	private float hitResistance = 1f;
	private float lastHeight;
	/// <summary>
	/// Speed measured from position change, one tick behind. ControlMovement ends a dash when the
	/// smaller of this and the dash speed falls below endAtSpeed.
	/// </summary>
	private float estimatedSpeed;
	private float nextEstimatedSpeed;
	private float lastStunnedTime;
	private int previousItem;
	private Dash currentDash;
	private Vector2 lastPosition;
	/// <summary>
	/// Shared cast buffer; contacts beyond five per cast are dropped.
	/// </summary>
	private RaycastHit2D[] hitsCache = new RaycastHit2D[5];
	/// <summary>
	/// Lets GetHit stop a running attack sequence. Each sequence clears it when it finishes.
	/// </summary>
	private Coroutine routineAttackDash;

	public override void Attached()
	{
		state.SetTransforms(state.PlayerTransform, transform);

		// These fire on every copy whenever the property changes, including on the owner.
		state.AddCallback("PlayerMoving", MovingChanged);
		state.AddCallback("PlayerResistance", ResistanceChanged);
		state.AddCallback("PlayerStunned", StunnedChanged);
		state.AddCallback("ItemId", ItemChanged);
		state.AddCallback("AttackId", Attack);
		state.AddCallback("PlayerScore", ScoreChanged);
		state.AddCallback("PlayerName", NameChanged);
		state.AddCallback("PlayerColor", ColorChanged);
	}

	public void UpdateScore()
	{
		state.PlayerScore = GameController.currentScore;
	}

	void ScoreChanged()
	{
		textScore.SetText(state.PlayerScore.ToString());
	}

	void ColorChanged()
	{
		// Start assigns colour 0 to the server and 1 to 3 to clients, so four entries are needed.
		PlayerColor c = playerColors[state.PlayerColor];

		textScore.color = c.color;
		// A verified name keeps the white colour set by NameChanged.
		if (!isVerified) textNick.color = c.color;

		myModel.Find("Cube.001").GetComponent<SkinnedMeshRenderer>().sharedMaterial = c.material;
	}

	void NameChanged()
	{
		// When Menu.VerifyName returns a non-empty string, that string replaces the raw name and
		// gets a fixed white bold style.
		string vName = Menu.VerifyName(state.PlayerName);
		if (string.IsNullOrEmpty(vName))
		{
			textNick.SetText(state.PlayerName);
			return;
		}

		textNick.SetText(vName);
		textNick.color = Color.white;
		textNick.fontStyle = FontStyles.Bold | FontStyles.Italic | FontStyles.UpperCase;
		isVerified = true;
	}

	/// <summary>
	/// Reacts to an AttackId change; only the change matters, not the value. Only remote copies
	/// start a hit sweep, because the owner runs its own lunge from ControlAttack.
	/// </summary>
	void Attack()
	{
		switch (state.ItemId)
		{
			case 0:
			case 1:
				myAnim.CrossFade(state.ItemId == 0 ? "Punch R" : "Punch L", 0.1f, 0, 0f);
				if (!entity.IsOwner) StartCoroutine(EnemyPunch());
				break;
			
			case 2:
				myAnim.CrossFade("Attack", 0.05f, 0, 0f);
				psRangedWeapon.Play();
				if (!entity.IsOwner) StartCoroutine(EnemyShoot());
				break;
			
			case 3:
				myAnim.CrossFade("Attack", 0.05f, 0, 0f);
				if (!entity.IsOwner) StartCoroutine(EnemyMelee());
				break;
			
		}
	}

	/// <summary>
	/// Adds the new push to the current dash as velocity vectors. For example, (1,0)·10 plus
	/// (0,1)·15 gives speed of about 18.03 along the normalized sum. All other fields come from the
	/// new dash.
	/// </summary>
	void AddDash(Dash dash, float facing = 0f)
	{
		Vector2 d = currentDash.direction * currentDash.speed + dash.direction * dash.speed;
		dash.direction = d.normalized;
		dash.speed = d.magnitude;

		PerformDash(dash, facing);
	}

	/// <summary>
	/// Replaces the current dash outright. Seeding both speed estimates with the dash speed keeps a
	/// stale low measurement from ending it on the first tick.
	/// </summary>
	void PerformDash(Dash dash, float facing = 0f)
	{
		estimatedSpeed = dash.speed;
		nextEstimatedSpeed = estimatedSpeed;
		currentDash = dash;
		isDashing = true;
		// -1 leaves facing alone. Any other value is added to the dash heading: 0 faces along it
		// and 180 faces away, as in the ranged recoil.
		if (facing != -1f)
		{
			if (dash.turnSpeed == 0f) dash.turnSpeed = 1500f;
			SetFacing(AGeometry.DeltaToAngle(dash.direction) - 90f + facing, dash.turnSpeed);
		}
	}

	void ResistanceChanged()
	{
		Color color = Color.white;
		int maxc = resistanceColors.Length;
		// Picks the first entry whose percent is below the current resistance and blends toward
		// the entry before it, or stays white if none qualifies. For example, with percents 100,
		// 50, 0 and resistance 75, i is 1 and t=(75-50)/(100-50)=0.5.
		for (int i = 0; i < maxc; i++)
		{
			if (state.PlayerResistance > resistanceColors[i].percent)
			{
				color = Color.Lerp(
					resistanceColors[i].color,
					resistanceColors[i-1].color,
					(state.PlayerResistance - resistanceColors[i].percent) /
					(resistanceColors[i-1].percent - resistanceColors[i].percent));
				break;
			}
		}

		myResistance.color = color;
	}

	void StunnedChanged()
	{
		if (state.PlayerStunned)
		{
			myAnim.SetBool("Stunned", true);
			// AttackTarget lies along the knockback direction, so this is the angle the player is
			// being pushed toward.
			float toWhere = AGeometry.DeltaToAngle((Vector2)state.AttackTarget - myRb.position) - 90f;
			// Facing within 90° of the push plays the front stun and turns toward it; otherwise
			// the back stun plays and the owner turns away.
			if (Mathf.Abs(Mathf.DeltaAngle(state.PlayerFacing.eulerAngles.z, toWhere)) < 90f)
			{
				if (entity.IsOwner) SetFacing(toWhere, 2500f);
				myAnim.CrossFade("Stun F", 0.05f);
			}
			else
			{
				if (entity.IsOwner) SetFacing(toWhere + 180f, 2500f);
				myAnim.CrossFade("Stun B", 0.05f);
			}
		}
		else
		{
			myAnim.SetBool("Stunned", false);
		}
	}

	/// <summary>
	/// Runs on the local avatar when a remote copy's sweep reaches it. A stunned player's knockback
	/// is added to the current flight; otherwise it replaces any dash.
	/// </summary>
	void GetHit(Vector2 dir, float push = 15f, float damage = 20f)
	{
		hitResistance *= 1f - damage / 1000f;
		state.PlayerResistance = hitResistance * 100f;
		
		// No endTime is set, so the knockback ends only when speed falls below 3.
		Dash dsh = new Dash()
		{
			direction = dir,
			speed = push,
			acceleration = -1.5f * (1f / (1f - hitResistance)),
			friction = hitResistance,
			endAtSpeed = 3f,
		};
		if (state.PlayerStunned) AddDash(dsh);
		else PerformDash(dsh);
		// A pending attack dash would overwrite the knockback with its next step, so it is
		// cancelled, and with it the melee lunge's immunity to pellets.
		if (routineAttackDash != null)
		{
			StopCoroutine(routineAttackDash);
			routineAttackDash = null;
			immuneToRanged = false;
		}
		// Written before PlayerStunned so the knockback point is already in state when
		// StunnedChanged reads it.
		state.AttackTarget = myRb.position + dir * 5f;
		state.PlayerStunned = true;
	}

	/// <summary>
	/// Aims along the direction captured at the start. After a 0.1 s wind-up it casts a 0.25-radius
	/// circle 1 unit ahead every frame for 0.3 s, applying at most one hit.
	/// </summary>
	IEnumerator EnemyPunch()
	{
		if (GameController.myPlayer == null) yield break;
		Vector2 dir = ((Vector2)state.AttackTarget - myRb.position).normalized;

		yield return new WaitForSeconds(0.1f);

		float end = BoltNetwork.Time + 0.3f;
		while (BoltNetwork.Time < end)
		{
			int count = Physics2D.CircleCastNonAlloc(transform.position, 0.25f, dir, hitsCache, 1f);
			for (int i = 0; i < count; i++)
			{
				// Each client judges hits only against its own avatar.
				if (hitsCache[i].collider.gameObject == GameController.myPlayer.gameObject)
				{
					lastHitBy = state.PlayerName;
					GameController.myPlayer.GetHit(dir);
					yield break;
				}
			}
			yield return null;
		}
	}

	/// <summary>
	/// After 0.35 s, the cast direction swings from ang-40 to ang+60 over 0.35 s, reaching 2 units.
	/// For example, halfway (pos 0.175) the cast points at ang+10.
	/// </summary>
	IEnumerator EnemyMelee()
	{
		if (GameController.myPlayer == null) yield break;
		float ang = AGeometry.DeltaToAngle(((Vector2)state.AttackTarget - myRb.position).normalized);

		yield return new WaitForSeconds(0.35f);

		float start = BoltNetwork.Time;
		float pos;
		while ((pos = BoltNetwork.Time - start) < 0.35f)
		{
			Vector2 dir = AGeometry.AngularToCartesian(ang - 40f + pos / 0.35f * 100f);

			int count = Physics2D.CircleCastNonAlloc(transform.position, 0.2f, dir, hitsCache, 2f);
			for (int i = 0; i < count; i++)
			{
				if (hitsCache[i].collider.gameObject == GameController.myPlayer.gameObject)
				{
					lastHitBy = state.PlayerName;
					GameController.myPlayer.GetHit(dir, push: 22f, damage: 30f);
					yield break;
				}
			}
			yield return null;
		}
	}

	/// <summary>
	/// Simulates four pellets at 24 units per second in a 30° fan from the weapon's orientation.
	/// Each frame, every live pellet casts the distance it moves that frame. A pellet dies on its
	/// first contact or after 2.2 s.
	/// </summary>
	IEnumerator EnemyShoot()
	{
		yield return new WaitForSeconds(0.2f);
		if (GameController.myPlayer == null) yield break;

		Vector2 pos = psRangedWeapon.transform.position;
		float ang = psRangedWeapon.transform.eulerAngles.z + 90f;

		int bullets = 4;
		float spr = 30f;

		Vector2[] bdir = new Vector2[bullets];
		Vector2[] bpos = new Vector2[bullets];

		for (int i = 0; i < bullets; i++)
		{
			// With four pellets and a 30° spread the offsets are -15, -5, +5 and +15 degrees.
			float di = ang - spr / 2f + i * spr / (bullets - 1);
			bdir[i] = AGeometry.AngularToCartesian(di) * 24f;
			bpos[i] = pos;
		}

		float end = BoltNetwork.Time + 2.2f;
		while (BoltNetwork.Time < end)
		{
			for (int i = 0; i < bullets; i++)
			{
				if (bdir[i] != Vector2.zero)
				{
					Vector2 step = bdir[i] * BoltNetwork.FrameDeltaTime;
					int count = Physics2D.CircleCastNonAlloc(bpos[i], 0.15f, bdir[i].normalized, hitsCache, step.magnitude);
					for (int t = 0; t < count; t++)
					{
						if (hitsCache[t].collider.gameObject == GameController.myPlayer.gameObject && !GameController.myPlayer.immuneToRanged)
						{
							lastHitBy = state.PlayerName;
							GameController.myPlayer.GetHit(bdir[i].normalized, push: 15f / 4f, damage: 7.5f);
							break;
						}
					}

					// Any contact stops the pellet, whether or not it was the local player.
					if (count == 0)
					{
						bpos[i] += step;
					}
					else
					{
						bdir[i] = Vector2.zero;
					}
				}
			}
			yield return null;
		}
	}

	/// <summary>
	/// Owner's firing sequence: hold for 0.2 s, recoil backward at 5 units/s while facing away for
	/// 0.16 s, then hold until 1.0 s after the start. Each step's endTime outlasts its wait, so the
	/// next step replaces it before it ends. Zero-speed holds keep isDashing true, which blocks
	/// walking, firing and item switching.
	/// </summary>
	IEnumerator RangedAttackDash(Vector2 dir)
	{
		PerformDash(new Dash()
		{
			direction = dir,
			endTime = BoltNetwork.Time + 0.25f,
			speed = 0f,
		});
		yield return new WaitForSeconds(0.2f);
		PerformDash(new Dash()
		{
			direction = -dir,
			endTime = BoltNetwork.Time + 0.18f,
			speed = 5f,
		}, 180f);
		yield return new WaitForSeconds(0.16f);
		PerformDash(new Dash()
		{
			direction = dir,
			endTime = BoltNetwork.Time + 1f - 0.16f - 0.2f,
			speed = 0f,
		});
		routineAttackDash = null;
	}

	/// <summary>
	/// Wind up for 0.4 s, then lunge at 20 units/s decelerating by 50 per second. After 0.3 s the
	/// speed is 5 and the distance about 3.75 units. Pellet immunity covers the first 0.7 s, and
	/// the final hold ends 2.2 s after the start.
	/// </summary>
	IEnumerator MeleeAttackDash(Vector2 dir)
	{
		immuneToRanged = true;
		PerformDash(new Dash()
		{
			direction = dir,
			endTime = BoltNetwork.Time + 0.5f,
			speed = 0f,
		});
		yield return new WaitForSeconds(0.4f);
		PerformDash(new Dash()
		{
			direction = dir,
			endTime = BoltNetwork.Time + 0.35f,
			speed = 20f,
			acceleration = -50f,
		});
		yield return new WaitForSeconds(0.3f);
		immuneToRanged = false;
		PerformDash(new Dash()
		{
			direction = dir,
			endTime = BoltNetwork.Time + 2.2f - 0.7f,
			speed = 0f,
		});
		routineAttackDash = null;
	}
	
	/// <summary>
	/// Wind up for 0.12 s, step 8 units/s for 0.16 s (about 1.28 units), then hold 0.15 s.
	/// </summary>
	IEnumerator PunchAttackDash(Vector2 dir)
	{
		PerformDash(new Dash()
		{
			direction = dir,
			endTime = BoltNetwork.Time + 0.15f,
			speed = 0f,
		});
		yield return new WaitForSeconds(0.12f);
		PerformDash(new Dash()
		{
			direction = dir,
			endTime = BoltNetwork.Time + 0.18f,
			speed = 8f,
		});
		yield return new WaitForSeconds(0.16f);
		PerformDash(new Dash()
		{
			direction = dir,
			endTime = BoltNetwork.Time + 0.15f,
			speed = 0f,
		});
		routineAttackDash = null;
	}

	void ControlAttack()
	{
		Vector2 position = Vector2.zero;
		
		if (Input.GetButtonDown("Fire1") && !isDashing)
		{
			// AttackId cycles 0 to 7, so every press changes it and fires Attack on all copies,
			// even with the same item.
			if (state.AttackId >= 7)
			{
				state.AttackId = 0;
			}
			else
			{
				state.AttackId++;
			}

			bool joystickEquipped = false;
			foreach (string name in Input.GetJoystickNames())
			{
				if (name.Length > 0) joystickEquipped = true;
			}
			
			if (!joystickEquipped)
			{
				RaycastHit hit;
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				// Raycasts 3D colliders under the mouse. The hit point drops its z when stored as
				// a 2D position.
				if (Physics.Raycast(ray, out hit))
				{
					position = hit.point;
				}
				else
				{
					// If we don't know where to fire, ... just find closest player.
					float closestDistance = float.MaxValue;
					foreach (Player p in GameController.otherPlayers)
					{
						// Squared distances rank the same as distances without the square root.
						float p2Distance = (p.myRb.position - myRb.position).sqrMagnitude;
						if (p2Distance < closestDistance)
						{
							position = p.myRb.position;
							closestDistance = p2Distance;
						}
					}
				}
			}
			else
			{
				//joystickEquipped means that it's time for auto-aim. Get axes' value, convert to viable coords, then,
				//if axes don't offer decent input, default to autoaim.
				Vector2 reticlePosition = new Vector2(Input.GetAxis("Target H"), -Input.GetAxis("Target V")) * 5f;
				
				// The stick is scaled to 5 units, so this needs a raw deflection above 0.02.
				if (reticlePosition.magnitude > 0.1f)
				{
					position = reticlePosition + myRb.position;
				}
				else
				{
					// If we don't know where to fire, ... just find closest player.
					float closestDistance = float.MaxValue;
					foreach (Player p in GameController.otherPlayers)
					{
						float p2Distance = (p.myRb.position - myRb.position).sqrMagnitude;
						if (p2Distance < closestDistance)
						{
							position = p.myRb.position;
							closestDistance = p2Distance;
						}
					}
				}
			}

			state.AttackTarget = position;
			Vector2 heading = (position - myRb.position).normalized;
			switch (state.ItemId)
			{
				case 0:
				case 1:
				{
					float f = Mathf.DeltaAngle(facingCurrent, AGeometry.DeltaToAngle(heading) - 90f);
					// A target within 30° of the current facing alternates hands. Otherwise the
					// sign of the angle picks ItemId 1 ("Punch L") or 0.
					if (Mathf.Abs(f) < 30f)
					{
						state.ItemId = lastPunchHand ? 0 : 1;
					}
					else
					{
						state.ItemId = f < 0f ? 1 : 0;
					}
					lastPunchHand = state.ItemId == 1;
					routineAttackDash = StartCoroutine(PunchAttackDash(heading));
					break;
				}

				case 2:
					routineAttackDash = StartCoroutine(RangedAttackDash(heading));
					break;

				case 3:
					routineAttackDash = StartCoroutine(MeleeAttackDash(heading));
					break;
			}
		}
	}

	void CameraFollow()
	{
		// Follows 40% of x and 85% of y with fixed offsets. For example, a player at (10,4) puts
		// the camera at (4, -5.25, -7.25).
		cameraObject.transform.position =
			new Vector3(
				Mathf.Lerp(0f, transform.position.x, 0.4f),
				Mathf.Lerp(0f, transform.position.y, 0.85f) - 8.65f, -7.25f);
	}

	/// <summary>
	/// Only stores the goal; ControlFacing turns toward it over time.
	/// </summary>
	void SetFacing(float angle, float speed = 720f)
	{
		facingTarget = angle;
		facingSpeed = speed;
	}

	void ControlMovement()
	{
		if (isDashing)
		{
			// Moves at the current speed first, then applies acceleration and friction for the
			// next tick.
			myRb.position += currentDash.direction * currentDash.speed * BoltNetwork.FrameDeltaTime;
			if (currentDash.acceleration != 0f)
			{
				currentDash.speed += currentDash.acceleration * BoltNetwork.FrameDeltaTime;
			}

			if (currentDash.friction > 0f)
			{
				// For example, friction 0.98 at a 1/60 s tick multiplies speed by 0.02^(1/60),
				// about 0.937.
				currentDash.speed *= Mathf.Pow(1f - currentDash.friction, BoltNetwork.FrameDeltaTime);
			}

			if (currentDash.endTime > 0f && BoltNetwork.Time > currentDash.endTime)
			{
				isDashing = false;
				if (state.PlayerStunned)
				{
					state.PlayerStunned = false;
					// Die gives the attacker kill credit for one second after this time.
					lastStunnedTime = BoltNetwork.Time;
				}
			}

			// With the default endAtSpeed of 0 this never trips, so zero-speed holds last until
			// endTime.
			if (Mathf.Min(Mathf.Abs(currentDash.speed), estimatedSpeed) < currentDash.endAtSpeed)
			{
				isDashing = false;
				if (state.PlayerStunned)
				{
					state.PlayerStunned = false;
					lastStunnedTime = BoltNetwork.Time;
				}
			}
		}
		else
		{
			float speed = 3f;
			Vector2 movement = Vector2.zero;
			movement.x = Input.GetAxis("Horizontal");
			movement.y = Input.GetAxis("Vertical");

			if (movement != Vector2.zero)
			{
				// Normalizing keeps diagonal walking at 3 units per second.
				myRb.position += movement.normalized * speed * BoltNetwork.FrameDeltaTime;
				SetFacing(AGeometry.DeltaToAngle(movement.x, movement.y) - 90f, 720f);
			}

			if ((movement != Vector2.zero) != isMoving)
			{
				isMoving = !isMoving;
				state.PlayerMoving = isMoving;
			}
		}

		estimatedSpeed = nextEstimatedSpeed;
		nextEstimatedSpeed = (myRb.position - lastPosition).magnitude / BoltNetwork.FrameDeltaTime;
		lastPosition = myRb.position;
	}

	void ControlFacing()
	{
		if (facingTarget != facingCurrent)
		{
			// Turns by at most facingSpeed·dt degrees, such as 12° per 1/60 s tick at 720.
			facingCurrent = Mathf.MoveTowardsAngle(facingCurrent, facingTarget, facingSpeed * BoltNetwork.FrameDeltaTime);
			myHolder.eulerAngles = new Vector3(0, 0, facingCurrent);
		}
		// Written every tick; remote copies apply it in Update.
		state.PlayerFacing = Quaternion.Euler(0, 0, facingCurrent);
	}

	IEnumerator SwitchItemJob(int from, int to)
	{
		// Plays "Store" on layer 1, then swaps weapons after 0.183 s.
		myAnim.CrossFade("Store", 0.2f, 1);
		yield return new WaitForSeconds(0.183f);

		// Read before the controller swap and reapplied after it, because assigning a controller
		// restarts the Animator from its defaults.
		bool mov = myAnim.GetBool("Moving");
		bool stn = myAnim.GetBool("Stunned");

		switch (from)
		{
			case 2:
				weaponRanged.SetActive(false);
				break;

			case 3:
				weaponMelee.SetActive(false);
				break;
		}

		switch (to)
		{
			case 2:
				weaponRanged.SetActive(true);
				myAnim.runtimeAnimatorController = animRanged;
				break;

			case 3:
				weaponMelee.SetActive(true);
				myAnim.runtimeAnimatorController = animMelee;
				break;

			default:
				myAnim.runtimeAnimatorController = animDefault;
				break;
		}

		myAnim.Play("Grab", 1);

		myAnim.SetBool("Moving", mov);
		myAnim.SetBool("Stunned", stn);
	}

	void ItemChanged()
	{
		// previousItem is left as is between fists, which changes nothing since both values mean
		// fists.
		if ((previousItem == 0 || previousItem == 1) && (state.ItemId == 0 || state.ItemId == 1))
		{
			// no animation swap on fist punch
		}
		else
		{
			StartCoroutine(SwitchItemJob(previousItem, state.ItemId));
			previousItem = state.ItemId;
		}
	}

	void SwitchItem(int id)
	{
		// A 0.5 s zero-speed dash with facing -1 locks input during the swap without turning.
		if (isDashing || state.ItemId == id) return;

		PerformDash(new Dash()
		{
			endTime = BoltNetwork.Time + 0.5f
		}, -1f);
		state.ItemId = id;
	}

	public override void SimulateOwner()
	{
		if (!GameController.gameRunning) return;

		// Movement runs before attack, so a dash that ends this tick already allows firing.
		ControlMovement();
		ControlAttack();
		ControlFacing();
		CameraFollow();

		if (Input.GetKeyDown(KeyCode.Alpha1)) SwitchItem(0);
		if (Input.GetKeyDown(KeyCode.Alpha2)) SwitchItem(2);
		if (Input.GetKeyDown(KeyCode.Alpha3)) SwitchItem(3);
	}

	void MovingChanged()
	{
		myAnim.SetBool("Moving", state.PlayerMoving);
	}

	void Die()
	{
		// A fall while stunned, or within 1 s of recovering, credits the last attacker.
		if (state.PlayerStunned || BoltNetwork.Time - lastStunnedTime < 1f)
		{
			if (!string.IsNullOrEmpty(lastHitBy))
			{
				PlayerKill evt = PlayerKill.Create();
				evt.Name = lastHitBy;
				evt.Send();
			}
		}
		else
		{
			if (GameController.currentScore > 0)
			{
				GameController.currentScore--;
				state.PlayerScore = GameController.currentScore;
			}
			else
			{
				// A self-inflicted fall at zero score sends a kill event for every other player.
				foreach (Player p in GameController.otherPlayers)
				{
					PlayerKill evt = PlayerKill.Create();
					evt.Name = p.state.PlayerName;
					evt.Send();
				}
			}
		}

		GameController.SpawnMyself(5f);
		BoltNetwork.Destroy(gameObject);
	}

	void ControlZ()
	{
		float h = ArenaHeightMap.GetHeight(transform.position);
		// Averages the sample with the previous result. For example, samples of 4 after 0 give 2
		// and then 3, so the owner dies on the second tick (3 > 2.5).
		h = (lastHeight + h) / 2f;
		lastHeight = h;

		myHolder.localPosition = new Vector3(0, 0,
			h
		);

		if (entity.IsOwner && h > 2.5f)
		{
			Die();
		}
	}

	private void Update()
	{
		if (!entity.IsOwner)
		{
			// Remote copies take the replicated facing directly; the owner turns through
			// ControlFacing.
			myHolder.rotation = state.PlayerFacing;
		}

		ControlZ();
	}

	private void OnDestroy()
	{
		if (GameController.otherPlayers.Contains(this))
		{
			GameController.otherPlayers.Remove(this);
		}

		if (GameController.gameRunning)
		{
			// only show death explosions during gameplay
			EffectPool.ST.PlaceEffect(0, transform.position, 2f);
		}
	}

	void Start()
	{
		if (!entity.IsOwner)
		{
			GameController.otherPlayers.Add(this);
		}
		else
		{
			foreach (Player p in GameController.otherPlayers)
			{
				string name = p.state.PlayerName;
				// On a name clash the name is cut to 10 characters when it has 11 or more, then
				// gets a random 1 to 99 appended, as in "Player42". Later players are compared
				// against the new name.
				if (name == Menu.playerName)
				{
					if (Menu.playerName.Length >= 11)
					{
						Menu.playerName = Menu.playerName.Substring(0, 10);
					}
					Menu.playerName = Menu.playerName + Random.Range(1, 100);
				}
			}

			state.PlayerName = Menu.playerName;
			if (BoltNetwork.IsClient)
			{
				// For example, ConnectionId 5 gives 1 + 4%3 = 2, so clients cycle colours 1 to 3.
				state.PlayerColor = 1 + (int)(BoltNetwork.Server.ConnectionId - 1u) % 3;
			}
			else
			{
				state.PlayerColor = 0;
			}
			UpdateScore();
			// Cleared so an attacker from a previous life is not credited.
			lastHitBy = null;
		}

		// Paints colour and score at once on every copy, without waiting for a change callback.
		ColorChanged();
		ScoreChanged();
	}
	
	void Awake()
	{
		myAnim = myModel.GetComponent<Animator>();
		// Kept so SwitchItemJob can restore it for fists.
		animDefault = myAnim.runtimeAnimatorController;
		myCollider = GetComponent<CircleCollider2D>();
		myRb = GetComponent<Rigidbody2D>();
		cameraObject = Camera.main.gameObject;
		myHolder = transform.Find("Holder");
	}
}
