/// <summary>
/// A first-person gun model. On each frame it sways from recoil, walk bobbing and parent velocity,
/// spins a rotor, and animates a back-button hint and a restart hint. It also cycles the buckle
/// color through unlocked colors. pullTrigger spawns and configures a bullet and feeds the recoil
/// and rotor values that Update decays. The two hint timers are static, so all Gun instances share
/// them.
/// </summary>
[System.Serializable]
public class Gun : UnityEngine.MonoBehaviour
{
	public  float  walkTimer = 0f;

	public  UnityEngine.Vector3  localPos;
	
	public  UnityEngine.Vector3  inertiaDelta;
	
	public  UnityEngine.Vector3  parentVelocity;
	
	private  float  recoil = 0f;
	
	private  float  rotorSpeed = 0f;

	
	/// <summary>
	/// Declared here; no shown member reads it.
	/// </summary>
	private  float  gunReloadPeriod = 2f;

	public  UnityEngine.Transform  rotor1;
	
	public  UnityEngine.ParticleEmitter  shotParticles;

	public  UnityEngine.ParticleEmitter  drainParticles;
	
	public  UnityEngine.ParticleEmitter  killParticles;
	
	public  UnityEngine.TextMesh  senseiText;

	public  UnityEngine.GameObject  suggestRestartButton;

	public  UnityEngine.GameObject  suggestBackButton;

	public  UnityEngine.Transform  buckleFront;

	public  UnityEngine.Material[]  buckleMaterials;
	
	private  float  senseiTimer;
	
	[System.NonSerializedAttribute]
	private static float restartButtonTimer;
	
	[System.NonSerializedAttribute]
	private static float backButtonTimer;
	
	private  UnityEngine.Vector3  buckleFrontLocalPos;
	
	public virtual void  Awake()
	{
		localPos = transform.localPosition;
		buckleFrontLocalPos = buckleFront.localPosition;
		restartButtonTimer = backButtonTimer = -1f;
		suggestRestartButton.SetActive(false);
		recoil = rotorSpeed = 0;
		changeToColor(GameManagerScript.getGunColor());
	}


	
	public virtual bool  backButtonPressed()
	{
		// Back needs two presses. The first sets the timer to 6 and returns false, and a second
		// press returns true while the timer is above 1, which is about 1.25 s.
		if(backButtonTimer > 1)
		{
			return true;
		}
		if(backButtonTimer < 0)
		{
			GameManagerScript.playMenuItemSound();
			backButtonTimer = 6f;
		}
		return false;
	}
	
	public virtual void  suggestRestart()
	{
		if(restartButtonTimer < 0)
		{
			suggestRestartButton.SetActive(true);
			restartButtonTimer = 0.01f;
		}
	}
	
	public virtual void  reset()
	{
		restartButtonTimer = backButtonTimer = -1f;
		suggestRestartButton.SetActive(false);
	}
	
	private  void  changeToColor(int  c)
	{
		// Out-of-range colors are ignored and are not saved.
		if(c < 0 || c >= this.buckleMaterials.Length)
		{
			return;
		}
		buckleFront.GetComponent<UnityEngine.Renderer>().material.SetColor("_Color", buckleMaterials[c].color);
		buckleFront.GetComponent<UnityEngine.Renderer>().material.SetColor("_EmissionColor", buckleMaterials[c].color);
		// Persists the choice, so Awake restores it the next time.
		GameManagerScript.setGunColor(c);
	}
	
	public virtual void  Update()
	{
		// While a prompt is shown, back confirmation is cancelled and all other animation and
		// color input pause.
		if(GameManagerScript.GetIsPromptShown())
		{
			backButtonTimer = -1f;
			return;
		}
		if(backButtonTimer > 0)
		{
			backButtonTimer -= UnityEngine.Time.deltaTime * 4;
		}
		suggestBackButton.transform.localScale = new UnityEngine.Vector3(1f, 1f, 1f) * UnityEngine.Mathf.Clamp(backButtonTimer, 0f, 1f);
		if(restartButtonTimer > 0)
		{
			restartButtonTimer += UnityEngine.Time.deltaTime;
			// The scale follows |sin 2t|, which returns to zero at t ≈ 1.57 (π/2). The hint
			// therefore pops up and shrinks away before it is hidden.
			if(restartButtonTimer > 1.57f)
			{
				restartButtonTimer = -1f;
				suggestRestartButton.SetActive(false);
			}
			else
			{
				suggestRestartButton.transform.localScale = new UnityEngine.Vector3(1f, 1f, 1f) * UnityEngine.Mathf.Clamp(3f * UnityEngine.Mathf.Abs(UnityEngine.Mathf.Sin(2f * restartButtonTimer)), 0f, 1f);
			}
		}
		recoil -= UnityEngine.Time.deltaTime;
		if(recoil < 0)
		{
			recoil = 0;
		}
		// The buckle is pushed back by 3·recoil². A fresh 0.35 recoil gives about 0.37 units,
		// which springs back as recoil decays at 1 per second.
		buckleFront.localPosition = buckleFrontLocalPos + new UnityEngine.Vector3(0f, 0f, -recoil * recoil * 3);
		// Resets to the rest position first, so the offset added below does not build up across
		// frames.
		transform.localPosition = localPos;
		UnityEngine.Vector3 recoilOffset = transform.TransformDirection(new UnityEngine.Vector3(0f, (UnityEngine.Mathf.Sin(recoil)) * 0.2f, (UnityEngine.Mathf.Sin(recoil)) * -1.2f));
		UnityEngine.Vector3 moveOffset = transform.TransformDirection(new UnityEngine.Vector3(UnityEngine.Mathf.Cos(walkTimer * 1.5f) * 0.05f, UnityEngine.Mathf.Abs(UnityEngine.Mathf.Sin(walkTimer * 1.5f)) * 0.1f, 0f));
		// Eases inertiaDelta at rate 10 per second toward a target. The target is the reversed
		// parent velocity scaled by 0.8, plus the recoil and walk offsets times 100. Dividing by
		// 50 below turns it into a small position lag.
		inertiaDelta -= (inertiaDelta - (-(parentVelocity) * 0.8f) - recoilOffset * 100f - moveOffset * 100f) * UnityEngine.Time.deltaTime * 10f;
		transform.localPosition = transform.localPosition + transform.InverseTransformDirection(inertiaDelta) / 50f;
		// Rotor speed in degrees per second is speed²/2, so one shot's speed of 20 gives 200°/s.
		rotor1.Rotate(0f, 0f, UnityEngine.Time.deltaTime * -(rotorSpeed) * rotorSpeed / 2);
		if(UnityEngine.EventSystems.MyStandaloneInputModule.GetNextGunColorDown() || UnityEngine.EventSystems.MyStandaloneInputModule.GetPrevGunColorDown())
		{
			UnityEngine.Debug.Log("Get gun color!");
			System.Collections.Generic.List<int>  colorNumbers = new System.Collections.Generic.List<int>();
			System.String  cnums = "";
			// Color 0 is always available. Each unlocked GUNPART2..5 secret adds colors 1..4.
			colorNumbers.Add(0);
			
			cnums += "0 , ";
			if(GameManagerScript.getSecretUnlocked("GUNPART2"))
			{
				colorNumbers.Add(1);
				cnums += "1 , ";
			}
			if(GameManagerScript.getSecretUnlocked("GUNPART3"))
			{
				colorNumbers.Add(2);
				cnums += "2 , ";
			}
			if(GameManagerScript.getSecretUnlocked("GUNPART4"))
			{
				colorNumbers.Add(3);
				cnums += "3 , ";
			}
			if(GameManagerScript.getSecretUnlocked("GUNPART5"))
			{
				colorNumbers.Add(4);
				cnums += "4 , ";
			}
			UnityEngine.Debug.Log("cnums = " + cnums);
			// If the saved color is not in the list, IndexOf gives -1. Next then picks index 0,
			// and previous wraps to the last entry.
			int  curColorIndex = colorNumbers.IndexOf(GameManagerScript.getGunColor());
			int  newColorIndex = curColorIndex;
			if(UnityEngine.EventSystems.MyStandaloneInputModule.GetNextGunColorDown())
			{
				newColorIndex = curColorIndex + 1;
				if(newColorIndex >= colorNumbers.Count)
				{
					newColorIndex = 0;
				}
			}
			else if(UnityEngine.EventSystems.MyStandaloneInputModule.GetPrevGunColorDown())
			{
				newColorIndex = curColorIndex - 1;
				if(newColorIndex < 0)
				{
					newColorIndex = colorNumbers.Count - 1;
				}
			}
			// With only one available color, next wraps back to the same index and nothing
			// happens.
			if(newColorIndex != curColorIndex)
			{
				changeToColor(colorNumbers[newColorIndex]);
				purge();
				GameManagerScript.playMenuItemSound();
			}
		}
		// Speed decays exponentially at a rate of 1 per second.
		rotorSpeed -= UnityEngine.Time.deltaTime * rotorSpeed;
		if(rotorSpeed < 0)
		{
			rotorSpeed = 0;
		}
	}
	
	public virtual void  mousePotentialChanged()
	{
		// The text flips upside down when the mouse potential is negative.
		senseiText.transform.localRotation = UnityEngine.Quaternion.Euler(0, 0, GameManagerScript.getMousePotential() >= 0 ? 0 : 180);
	}

	
	public virtual void  killIndication()
	{
		killParticles.Emit();
	}
	
	public virtual void  purge()
	{
		drainParticles.Emit();
	}

	
	public virtual void  pullTrigger()
	{
		shotParticles.Emit();
		recoil = 0.35f;
		rotorSpeed += 20;
		// The bullet spawns 2.25 units in front of the muzzle. Below it is widened and heightened
		// by 2.75 with its depth kept, and it is launched at 30 units per second along the gun's
		// forward direction.
		Bullet newInstance = LevelManagerScript.spawnBullet(transform.position + transform.forward * 2.25f, transform.rotation);
		newInstance.refundable = true;
		newInstance.aimable.kill();
		LevelManagerScript.buyBullet();
		newInstance.GetComponent<UnityEngine.Renderer>().material.color = new UnityEngine.Color(0.53f, 0, 0.54f, 1);
		float  scale = newInstance.transform.localScale.x * 2.75f;
		newInstance.transform.localScale = new UnityEngine.Vector3(scale , (newInstance.transform.localScale).y , (newInstance.transform.localScale).z);
		scale = newInstance.transform.localScale.y * 2.75f;
		newInstance.transform.localScale = new UnityEngine.Vector3((newInstance.transform.localScale).x , scale , (newInstance.transform.localScale).z);
		newInstance.speed = 20f;
		newInstance.GetComponent<UnityEngine.Rigidbody>().velocity = transform.TransformDirection(UnityEngine.Vector3.forward * 30);
		// Random.Range with ints excludes the upper bound, so the pitch falls between 1.0 and
		// 1.297.
		GetComponent<UnityEngine.AudioSource>().pitch = 1f + 0.3f * (float)UnityEngine.Random.Range(0, 100) / 100;
		if(!GameManagerScript.classAudio.mute)
			{
			GetComponent<UnityEngine.AudioSource>().Play();
		}
	}
}
