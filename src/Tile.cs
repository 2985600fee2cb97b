/*
 * Runs one piece on a grid board: its identity, sprites, collider, idle drift and highlight
 * states. Init derives a numeric id from the underscore-separated TileName, adds a renderer and,
 * for most ids, a trigger collider, then after a short delay collects nearby tiles from the parent
 * slot's NeighborChecker. Activate, Deactivate and Unhighlight switch the sprite, collider size
 * and alpha, and end by calling StopBlink; DOTween tweens drive the floating, blinking and fading.
 * SwapTile, SwapWeaponTileArt, ActivatedByMikey, the blocker methods and ChangeToDregg overwrite
 * the tile's settings in place, and FinishedMikey and PoolingTile put saved values back.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine.UI;

public class Tile : MonoBehaviour
{
	public string
	TileName;
	
	public string
	InGameName;

	public enum QueueType
	{
		Attack,
		Block,
		Instant,
		None // a plain piece, which does not stack: its chain deals nothing against an invincible boss
	}
	
	public QueueType
	StackType;
	
	public TileType
	TileType;
	
	public Sprite
	normalTile;

	public Sprite
	activeTile;
	
	public Sprite
	inactiveTile;
	
	
	public enum ActivationType
	{
		Tap,
		Connect,
		ConnectCharge
	}
	
	public ActivationType
	Activation;
	
	
	/// <summary>
	/// Init copies this into currentBlockerHealth, so on a blocker it is the number of
	/// DamageBlockerTile calls needed to break it.
	/// </summary>
	public int
	MiniumumConnection;
	
	public int
	FullChargeCount;
	
	public float
	SpawnPercent;

	/// <summary>
	/// Stays -1 until GetIDFromName matches a name prefix; a name that matches nothing leaves the
	/// previous value in place.
	/// </summary>
	[SerializeField]
	protected int
	id = -1;

	/// <summary>
	/// Supplied to Init; DoMatchableRotate reads elements 0 to 2 for support tiles, so such tiles
	/// need at least three entries.
	/// </summary>
	private int[] supportIndicies;

	//Boss Tile Settings	
	private bool dockBossTile;
	
	/// <summary>
	/// Set only for "Boss" names whose normal sprite name has more than two underscore parts; true
	/// when the third part is "top" in any letter case.
	/// </summary>
	private bool isTopBossTile;

	/// <summary>
	/// Tiles in neighbouring slots whose id equals this tile's id; rebuilt by
	/// UpdateMatchingNeighbors.
	/// </summary>
	[SerializeField]
	private List<Tile>
	matchingNeighbors;

	/// <summary>
	/// Every tile found in a neighbouring slot, except that two id-12 tiles leave each other out.
	/// </summary>
	[SerializeField]
	private List<Tile>
	allNeighbors;

	/// <summary>
	/// Each idle drift target is picked within plus or minus this distance on local x and y.
	/// </summary>
	float
	maxFloatDist = 0.2f;

	/// <summary>
	/// Bounds the idle tilt in degrees, and the swing angle of StartRotateLoop.
	/// </summary>
	float
	maxAngle = 15f;

	/// <summary>
	/// Each idle drift or tilt step lasts a random time between this and maxFloatTime, 1.25 to 6.25
	/// seconds.
	/// </summary>
	float
	minFloatTime = 1.25f;

	float
	maxFloatTime = 6.25f;

	Vector3
	startColliderSize = new Vector3(2f, 2f, 1f);

	/// <summary>
	/// Applied by Activate(false), so a highlighted tile has a larger trigger area than the 2 by 2
	/// default.
	/// </summary>
	Vector3
	highlightColliderSize = new Vector3(2.5f, 2.5f, 1f);

	private SpriteRenderer
	spriteRenderer;

	TweenerCore<Color, Color, ColorOptions>
	blinkTween;

	/// <summary>
	/// Init allocates seven slots; Blink fills one per SpriteRenderer in this object and its
	/// children, and StopBlink walks them in the same order.
	/// </summary>
	TweenerCore<Color, Color, ColorOptions>[]
	helperBlinkTweens;

	private	Tweener
	floatTween;

	private Tweener
	rotateTween;

	private Tweener
	matchRotateTween;

	/// <summary>
	/// The tile hidden under this blocker; DamageBlockerTile copies its settings into this tile and
	/// then destroys it.
	/// </summary>
	private Tile
	blockerCoveredTile;

	/// <summary>
	/// Set true only by GetIDFromName for "Support" names; SwapTile and ChangeToDregg are the only
	/// places that clear it.
	/// </summary>
	private bool
	support;

	private bool
	unchangable;

	/// <summary>
	/// Set by PoolingTile and cleared by Init; WaitForExplosion checks it so a tile that went back
	/// to the pool does not explode.
	/// </summary>
	private bool
	pooled;

	/// <summary>
	/// This and the next three fields hold the settings saved by SwapTile, which PoolingTile puts
	/// back.
	/// </summary>
	private Sprite
	startNormalTile;
	
	private Sprite
	startActiveTile;
	
	private Sprite
	startInactiveTile;
	
	private string
	startTileName;

	private int
	currentBlockerHealth;

	/// <summary>
	/// This and the following mikey fields hold the sprites, id and activation that
	/// ActivatedByMikey replaced, for FinishedMikey and PoolingTile to restore.
	/// </summary>
	private bool
	mikeyActivated;

	private Sprite
	mikeyNormalTile;

	private Sprite
	mikeyActiveTile;

	private int
	mikeyID;

	private ActivationType
	mikeyActivation;

	private bool
	isMikeyTile;

	/// <summary>
	/// The last value of the save setting seen by Update.
	/// </summary>
	private bool
	tileToogled;

	// Use this for initialization
	void Start ()
	{
	
	}

	bool
	isDocking;
	
	/// <summary>
	/// Polls the save setting every frame and calls toogleNewTiles once per change, because the
	/// stored value is updated straight after the call.
	/// </summary>
	void Update()
	{
		if (tileToogled != SaveController.Instance.getNewTiles())
		{
			toogleNewTiles();
			tileToogled = SaveController.Instance.getNewTiles();
		}
	}

	/// <summary>
	/// The id must be set first, because the collider and rotation choices below depend on id and
	/// dockBossTile; spriteRenderer must be assigned before Deactivate, which writes to it.
	/// </summary>
	public void Init(GameObject boostIcon, int boostLevel, bool underBlocker = false, int[] indicies = null)
	{
		// For example, a value of 3 means three DamageBlockerTile calls before the blocker breaks.
		currentBlockerHealth = MiniumumConnection;

		pooled = false;

		supportIndicies = indicies;

		helperBlinkTweens = new TweenerCore<Color, Color, ColorOptions>[7];

		GetIDFromName(this);


		if (gameObject.GetComponent<SpriteRenderer>() == null)
		{
			gameObject.AddComponent<SpriteRenderer>();
		}



		// Ids 16 and 17 and dock boss tiles get no collider; they get a random z rotation from 0
		// to 359.99 degrees instead.
		if (id != 16 && id != 17 && !dockBossTile && gameObject.GetComponent<BoxCollider>() == null)
		{
			gameObject.AddComponent<BoxCollider>();
			GetComponent<BoxCollider>().isTrigger = true;
			GetComponent<BoxCollider>().size = startColliderSize;
		}
		else if (id == 16 || id == 17 || dockBossTile)
		{
			transform.localEulerAngles = new Vector3(0f, 0f, UnityEngine.Random.Range (0f, 359.99f));
		}

		if (id != 16 && id != 17 && !dockBossTile)
		{
			// Re-enables the collider in case it was left disabled, for example by
			// DeactivateForBigHit.
			GetComponent<BoxCollider>().enabled = true;
		}

		if (boostIcon != null && id != 16)
		{
			GameObject boostIconObject = Instantiate(boostIcon);
			
			// The prefab's own position is read before parenting and applied again as the local
			// position, so the icon keeps the same offset from the tile.
			Vector3 offset = boostIconObject.transform.position;

			boostIconObject.transform.parent = gameObject.transform;

			boostIconObject.transform.localPosition = offset;

			// The label shows the level plus two, so boostLevel 0 reads "x2" and 3 reads "x5".
			boostIconObject.transform.Find("BoostText").GetComponent<TextMeshPro>().text = "x" + (boostLevel + 2);
		}

		spriteRenderer = gameObject.GetComponent<SpriteRenderer>();

		Deactivate();

		// A tile made under a blocker skips creating its neighbour lists and the delayed lookup.
		if (!underBlocker)
		{
			matchingNeighbors = new List<Tile>();
			allNeighbors = new List<Tile>();
			
			StartCoroutine(WaitToGetNeighbors());
		}
	}
	
	/// <summary>
	/// Each drift tween schedules the next one in OnComplete, so the tile keeps moving to new
	/// random points, such as (0.13, -0.05, 0) over 3.4 seconds, until the tween is killed.
	/// </summary>
	private void SetNewFloatPosition()
	{
		floatTween = transform.DOLocalMove(new Vector3(UnityEngine.Random.Range(-maxFloatDist, maxFloatDist),
		                                     UnityEngine.Random.Range(-maxFloatDist, maxFloatDist), 0f), UnityEngine.Random.Range(minFloatTime, maxFloatTime)).OnComplete(SetNewFloatPosition).SetEase(Ease.Unset);
	}
	
	
	/// <summary>
	/// Works the same way as the drift loop: each tilt to a random angle within plus or minus 15
	/// degrees starts the next one when it finishes.
	/// </summary>
	private	void SetNewFloatAngle()
	{
		rotateTween = transform.DOLocalRotate(new Vector3(0f, 0f, UnityEngine.Random.Range(-maxAngle, maxAngle)), UnityEngine.Random.Range(minFloatTime, maxFloatTime), true).OnComplete(SetNewFloatAngle).SetEase(Ease.Unset);
	}

	/// <summary>
	/// With fullBrightness the tile shows its active sprite at the default collider size and stops
	/// its idle drift; otherwise it shows the normal sprite with the enlarged collider, ends any
	/// match swing and restarts the drift if it had stopped.
	/// </summary>
	public void Activate(bool fullBrightness = false)
	{	
		if (fullBrightness) {
			GetComponent<BoxCollider>().size = startColliderSize;
			// A Unity object converts to true when it is set, so mikeyActiveTile counts here once
			// ActivatedByMikey has saved an active sprite.
			if (!support || mikeyActiveTile)
			{
				spriteRenderer.sprite = activeTile;
			
			}
			else
			{
				if (mikeyActiveTile)
				{
					//We have an active mikey tile, mikeyActiveTile is our spriteTile
					spriteRenderer.sprite = normalTile;
				}
				else
				{
					//We're just a normal tile
					spriteRenderer.sprite = activeTile;
				}
				
				spriteRenderer.color = new Color(spriteRenderer.color.r ,
				                                 spriteRenderer.color.g,
				                                 spriteRenderer.color.b,
				                                 1f);
				
				foreach (SpriteRenderer sr in transform.GetComponentsInChildren<SpriteRenderer>())
				{
					sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, 1f);
				}
			}
			
			// Nulling both tweens marks the drift as stopped, which the check further down and in
			// Deactivate use to restart it.
			floatTween.Kill();
			rotateTween.Kill();
			
			floatTween = null;
			rotateTween = null;
		}
		else
		{
			if (id != 16 && id != 17 && !dockBossTile)
			{
				GetComponent<BoxCollider>().size = highlightColliderSize;
			}
			if (!support || mikeyActiveTile)
			{
				spriteRenderer.sprite = normalTile;
			}
			else
			{
				if (mikeyActiveTile)
				{
					//We have an active mikey tile, mikeyActiveTile is our spriteTile
					spriteRenderer.sprite = normalTile;
				}
				else
				{
					//We're just a normal tile
					spriteRenderer.sprite = normalTile;
				}
				
				spriteRenderer.color = new Color(spriteRenderer.color.r ,
				                                 spriteRenderer.color.g,
				                                 spriteRenderer.color.b,
				                                 1f);
				
				// Support tiles carry a "Helper" child with at least three children; this goes
				// back to the first one and hides the other two, which DoMatchableRotate may have
				// shown.
				Transform helperTransform = transform.Find("Helper");
				helperTransform.GetChild(0).gameObject.SetActive(true);
				helperTransform.GetChild(1).gameObject.SetActive(false);
				helperTransform.GetChild(2).gameObject.SetActive(false);
				
				foreach (SpriteRenderer sr in transform.GetComponentsInChildren<SpriteRenderer>())
				{
					sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, 1f);
				}
			}
			
			matchRotateTween.Kill();
			
			matchRotateTween = null;
			
			// floatTween is null only after a full-brightness Activate or KillTweens, so this
			// check keeps the tile from running two drift loops at once.
			if (floatTween == null)
			{
				SetNewFloatPosition();
				SetNewFloatAngle();
			}
		}


		// This final opaque white overrides the colour written in either branch above.
		spriteRenderer.color = new Color(1f, 1f, 1f, 1f);

		StopBlink();
	}
	
	public void Deactivate(bool stoppedPressing = false)
	{
		// Unity's overloaded equality makes this false once the object is destroyed, so a call on
		// a destroyed tile does nothing.
		if (this != null)
		{
		
			// A running match swing is ended here, and the drift is restarted if a full-brightness
			// Activate had stopped it.
			if (matchRotateTween != null)
			{
				matchRotateTween.Kill();
				matchRotateTween = null;
				
				if (floatTween == null)
				{
					SetNewFloatPosition();
					SetNewFloatAngle();
				}
			}
			
			if (id != 16 && id != 17 && !dockBossTile)
			{
				// The collider is added when it is missing, so the tile is clickable again after
				// code that removed it.
				if (GetComponent<BoxCollider>() == null)
				{
					BoxCollider box = gameObject.AddComponent<BoxCollider>();
					box.size = startColliderSize;
				}
				else
				{
					GetComponent<BoxCollider>().size = startColliderSize;
				}
			}
			
			if (!support)
			{
				spriteRenderer.sprite = normalTile;
			}
			else if (id != 16)
			{
				if (!mikeyActiveTile)
				{
					spriteRenderer.sprite = normalTile;
				}
				else
				{
					//We have an active mikey tile, mikeyActiveTile is our spriteTile
					spriteRenderer.sprite = normalTile;
				}
				
				
				spriteRenderer.color = new Color(spriteRenderer.color.r ,
				                                 spriteRenderer.color.g,
				                                 spriteRenderer.color.b,
				                                 1f);
				
				foreach (SpriteRenderer sr in transform.GetComponentsInChildren<SpriteRenderer>())
				{
					sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, 1f);
				}
			}





			spriteRenderer.color = new Color(1f, 1f, 1f, 1f);

			StopBlink();
		}
	}
	
	/// <summary>
	/// Dims the tile to half alpha at the default collider size; support tiles also hide their
	/// second and third helper variants.
	/// </summary>
	public void Unhighlight()
	{
		
		if (id != 16 && id != 17 && !dockBossTile)
		{
			GetComponent<BoxCollider>().size = startColliderSize;
		}
		
		if (!support)
		{
			spriteRenderer.sprite = normalTile;
		}
		else
		{
			if (!mikeyActiveTile)
			{
				spriteRenderer.sprite = normalTile;
			}
			else
			{
				//We have an active mikey tile, mikeyActiveTile is our spriteTile
				spriteRenderer.sprite = normalTile;
			}
			
			spriteRenderer.color = new Color(spriteRenderer.color.r, 
			                                 	spriteRenderer.color.g, 
			                                 	spriteRenderer.color.b, 
			                                 	0.5f);
			
			Transform helperTransform = transform.Find("Helper");
			helperTransform.GetChild(1).gameObject.SetActive(false);
			helperTransform.GetChild(2).gameObject.SetActive(false);
			
			foreach (SpriteRenderer sr in transform.GetComponentsInChildren<SpriteRenderer>())
			{
				sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, 0.5f);
			}
		}


		// Overrides the tint above, leaving white at 0.5 alpha.
		spriteRenderer.color = new Color(1f, 1f, 1f, 0.5f);

		StopBlink();
	}
	
	public int GetID()
	{
		return id;
	}

	public bool GetIsDocking()
	{
		return isDocking;
	}

	/// <summary>
	/// Only ever sets the flag to true; nothing in this class clears it.
	/// </summary>
	public void SetIsDocking()
	{
		isDocking = true;
	}
	
	/// <summary>
	/// Returns the list itself rather than a copy, so callers see later Clear and Add calls.
	/// </summary>
	public List<Tile> GetMatchingNeighbors()
	{
		return matchingNeighbors;
	}

	public List<Tile> GetAllNeighbors()
	{
		return allNeighbors;
	}
	
	private IEnumerator WaitToGetNeighbors()
	{
		//The wait helps us get proper matching neighbors because
		//this gets called from Matchmanager's Start
		//and that is called before the grid is actually finished
		//setting itself up...
		yield return new WaitForSeconds(0.1f);
		UpdateMatchingNeighbors();
	}
	
	/// <summary>
	/// The lists are cleared before any check, so a tile with no parent, or with a parent name of
	/// four or more characters, ends up with no neighbours. Each neighbour slot's first child is
	/// the tile read from it. Two id-12 tiles are left out of each other's allNeighbors but are
	/// still added as matching neighbours.
	/// </summary>
	public void UpdateMatchingNeighbors()
	{	
		matchingNeighbors.Clear();
		allNeighbors.Clear();
		
		if (this != null && transform.parent != null && transform.parent.name.Length < 4)
		{
			List<Transform> neighbors = transform.parent.GetComponent<NeighborChecker>().GetNeighbors();
			
			for (int i = 0; i < neighbors.Count; i++)
			{
				Transform neighborPos = neighbors[i];
				
				if (neighborPos.childCount > 0)
				{
					if (neighborPos.GetChild(0).GetComponent<Tile>())
					{	
						Tile t = neighborPos.GetChild(0).GetComponent<Tile>();
						
						if (!(id == 12 && t.GetID() == 12))
						{
							allNeighbors.Add(t);
						}
						
						if (t.GetID() == id)
						{
							matchingNeighbors.Add(t);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Waits t seconds, then tells this tile's TileType that the wait is over.
	/// </summary>
	public void StartWaitForSpecialAbility(float t)
	{
		StartCoroutine(WaitForSpecialAbility(t));
	}
	
	IEnumerator WaitForSpecialAbility(float t)
	{	
		yield return new WaitForSeconds(t);
		this.TileType.FinishedWaitingForPower();
	}
	
	/// <summary>
	/// Adds without checking, so the same tile can appear more than once.
	/// </summary>
	public void AddTileToMatchingNeighbors(Tile t)
	{
		matchingNeighbors.Add(t);
	}
	
	public void ClearMatchingNeighbors()
	{
		matchingNeighbors.Clear();
	}
	
	/// <summary>
	/// Saves the current sprites, id and activation, then takes the given sprites and id and forces
	/// Connect activation. A second call before FinishedMikey overwrites the saved values with
	/// those from the first call.
	/// </summary>
	public void ActivatedByMikey(Sprite normal, Sprite active, int newID, bool isMikey)
	{
		mikeyActivated = true;
		
		mikeyNormalTile = normalTile;
		mikeyActiveTile = activeTile;
		mikeyID = id;
		mikeyActivation = Activation;
		
		Activation = ActivationType.Connect;
		
		normalTile = normal;
		activeTile = active;
		id = newID;
		
		isMikeyTile = isMikey;
		
		// Ids 11 to 14 are the "Special" ids from GetIDFromName; their first child is hidden while
		// the borrowed identity is shown.
		if (mikeyID > 10 && mikeyID < 15)
		{
			transform.GetChild(0).gameObject.SetActive(false);
		}
		
		Deactivate();
	}
	
	/// <summary>
	/// Only a tile that was changed and is not itself marked as the mikey tile gets its own values
	/// back; either way it is then deactivated.
	/// </summary>
	public void FinishedMikey()
	{
		if (!isMikeyTile && mikeyActivated)
		{
			mikeyActivated = false;
			
			normalTile = mikeyNormalTile;
			activeTile = mikeyActiveTile;
			Activation = mikeyActivation;
			
			id = mikeyID;
			
			// Ids 16 and 17 and dock boss tiles lose their collider again, which matches Init,
			// where these ids get none.
			if (id == 16 || id == 17 || dockBossTile)
			{
				Destroy(GetComponent<BoxCollider>());
			}
			
			if (id > 10 && id < 15)
			{
				transform.GetChild(0).gameObject.SetActive(true);
			}
		}
		
		Deactivate(false);
	}
	
	/// <summary>
	/// Marks the tile as pooled and undoes any ActivatedByMikey change and any SwapTile change,
	/// then clears the type's activated flag and rotation. mikeyNormalTile is never cleared, so
	/// once a tile has been changed this restore runs on every pooling.
	/// </summary>
	public void PoolingTile()
	{
		pooled = true;
		
		if (mikeyNormalTile != null)
		{
			mikeyActivated = false;
			
			normalTile = mikeyNormalTile;
			activeTile = mikeyActiveTile;
			Activation = mikeyActivation;
			
			id = mikeyID;
			
			if (id == 16 || id == 17 || dockBossTile)
			{
				Destroy(GetComponent<BoxCollider>());
			}
			
			if (id > 10 && id < 15)
			{
				transform.GetChild(0).gameObject.SetActive(true);
			}
		}
		
		if (startActiveTile != null)
		{
			TileName = startTileName;
			activeTile = startActiveTile;
			inactiveTile = startInactiveTile;
			normalTile = startNormalTile;
		}

		TileType.tileActivated = false;
		
		transform.localEulerAngles = Vector3.zero;
	}

	public bool Pooled
	{
		get
		{
			return pooled;
		}
	}

	public Sprite GetActiveTileSprite()
	{
		return activeTile;
	}
	
	/// <summary>
	/// Loops the main colour back and forth between its current value and a half grey at 0.75 alpha
	/// every 0.5 seconds, with no end. Support tiles also fade each child renderer to 0.6 alpha in
	/// the same way.
	/// </summary>
	public void Blink()
	{
		if (spriteRenderer != null)
		{
			if (!support)
			{
				blinkTween = DOTween.To(()=> spriteRenderer.color, x=> spriteRenderer.color = x, new Color(.5f, .5f, .5f, .75f), 0.5f).SetLoops(-1, LoopType.Yoyo);
			}
			else
			{
				blinkTween = DOTween.To(()=> spriteRenderer.color, x=> spriteRenderer.color = x, new Color(.5f, .5f, .5f, .75f), 0.5f).SetLoops(-1, LoopType.Yoyo);
				
				int i = 0;
				
				foreach (SpriteRenderer sr in transform.GetComponentsInChildren<SpriteRenderer>())
				{
					SpriteRenderer spriteR = sr;
					
					helperBlinkTweens[i] = DOTween.To(() => spriteR.color, x => spriteR.color = x, new Color(spriteR.color.r, spriteR.color.g, spriteR.color.b, 0.6f), 0.5f).SetLoops(-1, LoopType.Yoyo);
					
					i++;
				}
			}
		}
	}
	
	/// <summary>
	/// Kills any blink and resets the colours to full opacity. The helper loop runs only when slot
	/// 0 holds a tween, which is the case after Blink on a support tile.
	/// </summary>
	public void StopBlink()
	{
		if (!support)
		{
			if (blinkTween != null)
			{
				blinkTween.Kill();
				
				blinkTween = null;
				
				spriteRenderer.color = new Color(1f, 1f, 1f, 1f);
			}
		}
		else
		{
			if (blinkTween != null)
			{
				blinkTween.Kill();
				
				blinkTween = null;
				
				spriteRenderer.color = new Color(1f, 1f, 1f, 1f);
			}
			
			if (helperBlinkTweens[0] != null)
			{
				int i = 0;
				
				foreach (SpriteRenderer sr in transform.GetComponentsInChildren<SpriteRenderer>())
				{
					helperBlinkTweens[i].Kill();
					
					helperBlinkTweens[i] = null;

					Debug.Log ("StopBlink");
					
					sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, 1f);
					
					i++;
				}
			}
		}
	}
	
	/// <summary>
	/// The current name and sprites are saved first, so PoolingTile can put the tile back to what
	/// it was before this swap.
	/// </summary>
	public void SwapTile(Tile t, bool isSpecial = false)
	{
		//We use this to change a regular tile into a special tile

		startActiveTile = activeTile;
		startInactiveTile = inactiveTile;
		startNormalTile = normalTile;
		startTileName = TileName;
		
		TileName = t.TileName;
		StackType = t.StackType;
		TileType = t.TileType;
		
		normalTile = t.normalTile;
		activeTile = t.activeTile;
		inactiveTile = t.inactiveTile;
		Activation = t.Activation;
		MiniumumConnection = t.MiniumumConnection;
		FullChargeCount = t.FullChargeCount;
		SpawnPercent = t.SpawnPercent;

		if (support)
		{
			// A support tile's first child is hidden when it turns into another kind of tile.
			transform.GetChild(0).gameObject.SetActive(false);

			if (t.TileName == "Weapon_Mikey" ||
				t.TileName == "Weapon_Don" ||
				t.TileName == "Weapon_Raph" ||
				t.TileName == "Weapon_Leo")
			{
				Destroy(transform.GetChild(0).gameObject);
				// Destroy takes effect only at the end of the frame, so the child is also detached
				// now; that way GetChild(0) below refers to the next child.
				transform.GetChild(0).parent = null;
			}

			support = false;
		}

		// For special swaps, the current first child is removed and a copy of the source tile's
		// first child, if it has one, is placed at the centre of this tile.
		if (isSpecial && this != null)
		{
			Destroy(transform.GetChild(0).gameObject);

			if (t.transform.childCount > 0)
			{
				GameObject child = Instantiate(t.transform.GetChild(0).gameObject);
				child.transform.parent = transform;
				child.transform.localPosition = Vector3.zero;
			}
		}
		
		// The id is worked out again from the new name; support was already cleared above, since
		// GetIDFromName only ever sets it to true.
		GetIDFromName(this);
		
		Deactivate();
		
		StartCoroutine(WaitToGetNeighbors());
	}
	
	/// <summary>
	/// Copies the same settings as SwapTile but saves nothing for PoolingTile, leaves the children
	/// as they are, does not refresh neighbours and keeps the current id.
	/// </summary>
	public void SwapWeaponTileArt(Tile t)
	{
		TileName = t.TileName;
		StackType = t.StackType;
		TileType = t.TileType;
		
		normalTile = t.normalTile;
		activeTile = t.activeTile;
		inactiveTile = t.inactiveTile;
		Activation = t.Activation;
		MiniumumConnection = t.MiniumumConnection;
		FullChargeCount = t.FullChargeCount;
		SpawnPercent = t.SpawnPercent;
		
		Deactivate();
	}
	
	/// <summary>
	/// Maps the first name part to an id, for example "Special_Raph" gives 12 and "Support_Leo"
	/// gives 6 and sets support. "Support" and "Special" names need a second part after an
	/// underscore, or nameParts[1] throws; an unknown second part leaves id unchanged.
	/// </summary>
	private void GetIDFromName(Tile t)
	{	
		string[] nameParts = t.TileName.Split('_');
		
		switch (nameParts[0]) {
		case "Punch":
			t.id = 0;
			break;
		case "Kick":
			t.id = 1;
			break;
		case "Combo":
			t.id = 2;
			break;
		case "Weapon":
			t.id = 3;
			break;
		case "Block":
			t.id = 4;
			break;
		case "Health":
			t.id = 5;
			break;
		case "Support":
			t.support = true;
			switch (nameParts[1]) {
			case "Leo":
				t.id = 6;
				break;
			case "Raph":
				t.id = 7;
				break;
			case "Don":
				t.id = 8;
				break;
			case "Mikey":
				t.id = 9;
				break;
			}
			break;
		case "Booyakasha":
			t.id = 10;
			break;
		case "Special":
			switch (nameParts[1]) {
			case "Leo":
				t.id = 11;
				break;
			case "Raph":
				t.id = 12;
				break;
			case "Don":
				t.id = 13;
				break;
			case "Mikey":
				t.id = 14;
				break;
			}	
			break;
		// The dock boss flags come from the normal sprite's name, not the tile name, so normalTile
		// must be set. For example, a sprite named "a_b_top" makes this a dock boss tile that is
		// also a top tile.
		case "Boss":
			t.id = 15;
			t.dockBossTile = false;
			string[] spriteNameParts = t.normalTile.name.Split('_');

			if (spriteNameParts.Length > 2)
			{
				t.dockBossTile = true;
				if (t.normalTile.name.Split('_')[2].ToLower() == "top")
				{
					t.isTopBossTile = true;
				}
				else
				{
					t.isTopBossTile = false;
				}
			}
			break;
		case "Blocker":
			t.id = 16;
			break;
		case "DockTile":
			t.id = 17;
			break;
		default:
			Debug.Log("We didn't get set: " + nameParts[0]);
			break;
		}
	}

	public bool GetIsTopBossTile()
	{
		return isTopBossTile;
	}
	
	public bool GetDockBossTile()
	{
		return dockBossTile;
	}

	/// <summary>
	/// Id 16 tiles stay still; all others start both endless idle loops.
	/// </summary>
	public void StartTileFloat()
	{	
		if (id != 16)
		{
			SetNewFloatPosition();
			SetNewFloatAngle();
		}
	}

	/// <summary>
	/// For example, with MiniumumConnection 2 the first hit leaves 1 and the second reaches 0 and
	/// breaks the blocker. Every child except the last is destroyed; then this object takes on the
	/// covered tile's settings, material and first child, destroys the covered tile and becomes a
	/// normal floating tile.
	/// </summary>
	public void DamageBlockerTile()
	{
		currentBlockerHealth--;
		
		if (currentBlockerHealth <= 0)
		{	
			for (int i = 0; i < transform.childCount - 1; i++)
			{
				Destroy(transform.GetChild(i).gameObject);
			}
			
			TileName = blockerCoveredTile.TileName;
			StackType = blockerCoveredTile.StackType;
			TileType = blockerCoveredTile.TileType;
			
			normalTile = blockerCoveredTile.normalTile;
			activeTile = blockerCoveredTile.activeTile;
			inactiveTile = blockerCoveredTile.inactiveTile;
			Activation = blockerCoveredTile.Activation;
			MiniumumConnection = blockerCoveredTile.MiniumumConnection;
			FullChargeCount = blockerCoveredTile.FullChargeCount;
			SpawnPercent = blockerCoveredTile.SpawnPercent;
			
			spriteRenderer.material = blockerCoveredTile.spriteRenderer.material;
			
			// Added without a check, since a blocker (id 16) gets no collider in Init.
			gameObject.AddComponent<BoxCollider>();
			GetComponent<BoxCollider>().isTrigger = true;
			GetComponent<BoxCollider>().size = startColliderSize;
			
			if (blockerCoveredTile.transform.childCount > 0)
			{
				Transform child = blockerCoveredTile.transform.GetChild(0);
				// The child's local position is read before reparenting and applied again
				// afterwards, so it keeps the same offset inside its new parent.
				Vector3 pos = child.localPosition;
				child.parent = transform;
				child.localPosition = pos;
			}
			
			Destroy(blockerCoveredTile.gameObject);

			
			// The blocker's random rotation and any offset are cleared so the uncovered tile
			// starts level and centred.
			transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			transform.localPosition = Vector3.zero;
			
			GetIDFromName(this);

			Deactivate();
			
			StartCoroutine(WaitToGetNeighbors());
			StartTileFloat();
		}
	}
	
	/// <summary>
	/// spriteRenderer must already be assigned by Init. The covered tile's local rotation becomes
	/// the negative of this tile's world rotation, so a blocker at z 40 gives it a local z of -40.
	/// </summary>
	public void SetBlockerCoveredTile(Tile t, Material m)
	{
		blockerCoveredTile = t;
		
		spriteRenderer.material = m;
		blockerCoveredTile.transform.localEulerAngles = -transform.eulerAngles;
	}
	
	public Tile GetBlockerCoveredTiled()
	{
		return blockerCoveredTile;
	}
	
	/// <summary>
	/// Changes what is under the blocker without breaking it; the covered tile's sprite is updated
	/// only when this tile is not a support tile.
	/// </summary>
	public void SwapBlockerTile(Tile t)
	{
		Debug.Log("Tile: SwapTile");

		Debug.Log(blockerCoveredTile);
		Debug.Log(t);

		blockerCoveredTile.TileName = t.TileName;
		blockerCoveredTile.StackType = t.StackType;
		blockerCoveredTile.TileType = t.TileType;
		
		blockerCoveredTile.normalTile = t.normalTile;
		blockerCoveredTile.activeTile = t.activeTile;
		blockerCoveredTile.inactiveTile = t.inactiveTile;
		blockerCoveredTile.Activation = t.Activation;
		blockerCoveredTile.MiniumumConnection = t.MiniumumConnection;
		blockerCoveredTile.FullChargeCount = t.FullChargeCount;
		blockerCoveredTile.SpawnPercent = t.SpawnPercent;
		
		GetIDFromName(blockerCoveredTile);
		
		if (!support)
		{
			blockerCoveredTile.spriteRenderer.sprite = blockerCoveredTile.normalTile;
		}
	}
	
	/// <summary>
	/// For support tiles not under the mikey effect, this picks a helper variant by tileCount: more
	/// than 6 uses the third child with three sprites, 5 or 6 uses the second child with two, and 4
	/// or fewer uses the first. For example, tileCount 7 with supportIndicies {1, 0, 2} uses
	/// Three[6], Three[1] and Three[5].
	/// </summary>
	public void DoMatchableRotate(int tileCount, int[] indicies, Transform currentRotationTrans)
	{
		if (support)
		{
			Transform helper = transform.Find("Helper");
			
			if (!mikeyActivated)
			{
				if (tileCount > 6)
				{
					helper.GetChild(0).gameObject.SetActive(false);
					helper.GetChild(1).gameObject.SetActive(false);
					helper.GetChild(2).gameObject.SetActive(true);
					
					helper.GetChild(2).GetChild(0).GetComponent<SpriteRenderer>().sprite =
						helper.GetComponent<HelperTile>().Three[supportIndicies[2]*3];
					helper.GetChild(2).GetChild(1).GetComponent<SpriteRenderer>().sprite =
						helper.GetComponent<HelperTile>().Three[supportIndicies[1]*3+1];
					helper.GetChild(2).GetChild(2).GetComponent<SpriteRenderer>().sprite =
						helper.GetComponent<HelperTile>().Three[supportIndicies[0]*3+2];
				}
				else if (tileCount > 4)
				{
					helper.GetChild(0).gameObject.SetActive(false);
					helper.GetChild(1).gameObject.SetActive(true);
					
					helper.GetChild(1).GetChild(0).GetComponent<SpriteRenderer>().sprite =
						helper.GetComponent<HelperTile>().Two[supportIndicies[2]*2];
					helper.GetChild(1).GetChild(1).GetComponent<SpriteRenderer>().sprite =
						helper.GetComponent<HelperTile>().Two[supportIndicies[1]*2+1];
					
					helper.GetChild(2).gameObject.SetActive(false);
				}
				else
				{
					Debug.Log(helper);
					Debug.Log(helper.GetChild(0));
					Debug.Log(helper.GetChild(0).GetChild(0));
					Debug.Log(helper.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>());
					Debug.Log(helper.GetComponent<HelperTile>());
					Debug.Log(helper.GetComponent<HelperTile>().One);
					Debug.Log(supportIndicies);
					Debug.Log(supportIndicies[2]);
					Debug.Log(helper.GetComponent<HelperTile>().One[supportIndicies[2]]);
					
					helper.GetChild(0).gameObject.SetActive(true);
					helper.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().sprite =
						helper.GetComponent<HelperTile>().One[supportIndicies[2]];
					helper.GetChild(1).gameObject.SetActive(false);
					helper.GetChild(2).gameObject.SetActive(false);
				}
			}
		}
	}
	
	/// <summary>
	/// Swings back and forth every 0.5 seconds toward -15 degrees when the current z is below 180,
	/// otherwise toward +15 degrees.
	/// </summary>
	private void StartRotateLoop()
	{	
		if (transform.localEulerAngles.z < 180f)
		{
			matchRotateTween = transform.DOLocalRotate(new Vector3(0f, 0f, -maxAngle), 0.5f,
				                                     true).SetLoops(-1, LoopType.Yoyo);
		}
		else
		{
			matchRotateTween = transform.DOLocalRotate(new Vector3(0f, 0f, maxAngle), 0.5f,
			                                           true).SetLoops(-1, LoopType.Yoyo);
		}
	}

	/// <summary>
	/// Disables clicking and fades to half alpha over 0.25 seconds; non-support tiles also hide
	/// their first child. These tweens are not stored, so KillTweens cannot stop them.
	/// </summary>
	public void DeactivateForBigHit()
	{
		if (id != 16 && id != 17 && !dockBossTile)
		{
			GetComponent<BoxCollider>().enabled = false;
		}

		if (!support)
		{
			DOTween.To(()=> spriteRenderer.color, x=> spriteRenderer.color = x, new Color(1f, 1f, 1f, 0.5f), 0.25f);
		}
		else
		{
			DOTween.To(()=> spriteRenderer.color, x=> spriteRenderer.color = x, new Color(1f, 1f, 1f, 0.5f), 0.25f);
			
			Transform helper = transform.GetChild(0);
			
			// The children's fade runs only when the first child has exactly four children.
			if (helper.childCount == 4)
			{
				foreach (SpriteRenderer sr in transform.GetComponentsInChildren<SpriteRenderer>())
				{
					DOTween.To(()=> sr.color, x=> sr.color =
				           		x, new Color(sr.color.r, sr.color.g, sr.color.b, 0.5f), 0.25f);
				}
			}
		}


		if(transform.childCount > 0 && !support){
			transform.GetChild(0).gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Reverses DeactivateForBigHit: the collider is enabled again, colours fade back to opaque
	/// over 0.5 seconds, and a non-support tile shows its first child again.
	/// </summary>
	public void FinishedBigHit()
	{
		if (id != 16 && id != 17 && !dockBossTile)
		{
			GetComponent<BoxCollider>().enabled = true;
		}

		if (!support)
		{
			DOTween.To(()=> spriteRenderer.color, x=> spriteRenderer.color = x, Color.white, 0.5f);
		}
		else
		{
			DOTween.To(()=> spriteRenderer.color, x=> spriteRenderer.color = x, Color.white, 0.5f);
			
			foreach (SpriteRenderer sr in transform.GetComponentsInChildren<SpriteRenderer>())
			{
				DOTween.To(()=> sr.color, x=> sr.color =
			           x, new Color(sr.color.r, sr.color.g, sr.color.b, 1f), 0.5f);
			}
		}
		
		if(transform.childCount > 0 && !support){
			transform.GetChild(0).gameObject.SetActive(true);
		}

	}
	
	public void StopMatchableRotate()
	{
	}
	
	public bool IsSupportTile()
	{
		return support;
	}
	
	/// <summary>
	/// Stops every stored tween and empties both neighbour lists; untracked fades from the big-hit
	/// and blacken methods keep running.
	/// </summary>
	public void KillTweens()
	{
		if (blinkTween != null)
		{
			blinkTween.Kill();
			blinkTween = null;
		}
		
		if (helperBlinkTweens != null){
			for (int i = 0; i < helperBlinkTweens.Length; i++)
			{
				if (helperBlinkTweens[i] != null)
				{
					helperBlinkTweens[i].Kill();
					helperBlinkTweens[i] = null;
				}
			}
		}
		
		if (floatTween != null)
		{
			floatTween.Kill();
			floatTween = null;
		}
		if (rotateTween != null)
		{
			rotateTween.Kill();
			rotateTween = null;
		}
		if (matchRotateTween != null)
		{
			matchRotateTween.Kill();
			matchRotateTween = null;
		}

		matchingNeighbors.Clear();
		allNeighbors.Clear();
	}
	
	/// <summary>
	/// The 0.15 second wait is longer than the 0.1 second wait in WaitToGetNeighbors, so when both
	/// are started together this tile's allNeighbors is rebuilt before each neighbour is asked to
	/// rebuild its own lists.
	/// </summary>
	public IEnumerator UpdateNeighborsNeighbors()
	{
		yield return new WaitForSeconds(0.15f);
		
		for (int i = 0; i < allNeighbors.Count; i++)
		{
			allNeighbors[i].UpdateMatchingNeighbors();
		}
	}
	
	/// <summary>
	/// Changes the tile's sprites and sets id 16, so it keeps its collider size and skips drift
	/// like a blocker. It removes the first child for support ids 6 to 9, and starts the explosion
	/// timer and both neighbour refreshes. dreggTile's TileType must be a BossTileType, or the
	/// casts throw.
	/// </summary>
	public void ChangeToDregg(Tile dreggTile, MatchManager mm)
	{
		unchangable = true;
		support = false;
		
		normalTile = dreggTile.normalTile;
		activeTile = dreggTile.activeTile;

		if (id > 5 && id < 10)
			Destroy(transform.GetChild(0).gameObject);
		
		id = 16;
		Deactivate();

		StartCoroutine(WaitForExplosion(((BossTileType)dreggTile.TileType).BossSpecialAbilityTime,
		            ((BossTileType)dreggTile.TileType).BossSpecialAbilityDamage,  mm));
		
		StartCoroutine(WaitToGetNeighbors());

		StartCoroutine(UpdateNeighborsNeighbors());
	}

	/// <summary>
	/// After the timer ends, the tile explodes through the MatchManager only if it has not been
	/// pooled in the meantime.
	/// </summary>
	private IEnumerator WaitForExplosion(float timer, float damage, MatchManager mm)
	{
		yield return new WaitForSeconds(timer);

		if (!pooled)
		{
			mm.MissileExploded(this, damage);
		}
	}
	
	/// <summary>
	/// Fades the main sprite to opaque black over 0.3 seconds; the tween is not stored.
	/// </summary>
	public void BlackenForZombieBoss()
	{
		DOTween.To(() => spriteRenderer.color, x=> spriteRenderer.color = x, new Color(0f, 0f, 0f, 1f), 0.3f);
	}

	public Sprite GetNormalTileSprite()
	{
		return normalTile;
	}

	public void toogleNewTiles()
	{

	}
}
