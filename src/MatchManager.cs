/*
 * Runs a 6x6 match board. A drag builds a chain of matching tiles through StartInput and
 * InputMoved. ReleasedInput resolves a chain of three or more: it updates boss progress, reads
 * zone multipliers, passes the match to gameplayManager.MadeMatch and sends particles to a target.
 * WaitToSpawnNewTiles then slides tiles along currentGravity, fills the gaps from a scripted queue
 * or by weighted chance, and moves gravity to the next allowed direction. FindLongestChain ends
 * each pass by finding a hint chain, and reshuffles or reseeds the board when no chain of three
 * exists. Restart must run before Init: it creates the shared lists (allTiles, selectedTiles,
 * highlightedTiles and the rest) and finds the scene objects. Init then builds spawn weights,
 * zones, docks and the first tiles. Board slots are children named "r_c" under "Row_r", and many
 * methods parse that name to get the row and column.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityRemotePackage;

/// <summary>
/// paused and gameOver come from BaseManager. Update reads paused, and match resolution reads
/// gameOver to decide whether to refill.
/// </summary>
public class MatchManager : BaseManager
{
	#region variables

	/// <summary>
	/// Init rebuilds this array for each level: the level's own tiles come first, then an optional
	/// boss slot, then an optional support slot at Length-2, and the player's special tile always
	/// last. SpawnTile depends on the special being at the last index.
	/// </summary>
	[SerializeField]
	private GameObject[] TilePrefabs;

	/// <summary>
	/// Indexed by the player's GameplayPrefab name in Init: "Don" 0, "Leo" 1, "Mikey" 2, "Raph" 3.
	/// It replaces any level tile whose name starts with "Weapon".
	/// </summary>
	[SerializeField]
	private GameObject[] WeaponTiles;

	[SerializeField]
	private GameObject MatchParticle;

	[SerializeField]
	private GameObject ConnectionLine;

	/// <summary>
	/// Added to tile positions for connection lines and dots, putting them 2 units further along -z
	/// than the tiles. Dots get a further -0.1.
	/// </summary>
	private Vector3 connectionLineOffset = new Vector3(0f, 0f, -2f);

	[SerializeField]
	private GameObject ConnectionDot;

	[SerializeField]
	private GameObject SupportCharacterTile;

	[SerializeField]
	private GameObject EmptyTile;

	[SerializeField]
	private GameObject BoostIcon;

	[SerializeField]
	private GameObject ConnectionParticle;

	[SerializeField]
	private GameObject SupportTileParticle;

	private GameplayManager gameplayManager;

	[SerializeField]
	private Sprite FadedConnectionLine;

	[SerializeField]
	private GameObject FlyingParticle;

	[SerializeField]
	private GameObject ZemulakCrate;

	private Transform MatchCamera;

	private Transform playerPosition;

	private Transform MidTileFlyToPoint;

	/// <summary>
	/// Holds three indices into the fixed name order used in Init, sorted by descending weapon
	/// power of the non-player turtles. It is passed to each Tile in Init and DoMatchableRotate.
	/// </summary>
	private int[] supportIndexOrder;

	private TextMeshProUGUI NoMatchesText;

	/// <summary>
	/// Parent of the per-type pools ("Tiles", "Particles", "Lines", "Dots") that InstantiateObject
	/// searches before it creates a new object.
	/// </summary>
	private Transform Pools;

	private int particleCount;

	/// <summary>
	/// Reusable buffer for ParticleSystem.GetParticles. At most 1000 particles per system are read
	/// and steered each frame.
	/// </summary>
	private ParticleSystem.Particle[] particles = new ParticleSystem.Particle[1000];

	[SerializeField]
	private GameObject WeaponTileSpawnParticle;

	private GameObject BlockerTile;

	private Material BlockerMaterial;

	private GameObject BlockerBreakParticle;

	[SerializeField]
	private GameObject ZoneCanvasZonePrefab;

	private GameObject ZoneBoard;

	private Transform ZoneCanvas;

	private TextMeshProUGUI FeedbackText;

	private GameObject FeedbackParticle;

	private TextMeshProUGUI DamageAmount;

	[SerializeField]
	private GameObject DockPrefab;

	[SerializeField]
	private GameObject DockParticlePrefab;

	[SerializeField]
	private GameObject TutorialFinger;

	/// <summary>
	/// Set by ReleasedInput before the flying particles start: the player point, the health bar
	/// point, or a boss prop point.
	/// </summary>
	private Transform flyingParticleTarget;

	private TextMeshProUGUI DockedMultiplierText;

	private Transform TotalZemulaks;

	/// <summary>
	/// Direction in which tiles fall during a refill. WaitToSpawnNewTiles moves it to the next
	/// direction enabled in tileDirections after every refill.
	/// </summary>
	private GravityTypes currentGravity;

	private Tile currentlySelected;

	/// <summary>
	/// Cumulative spawn weights, one entry per TilePrefabs index: entry i holds the sum of the
	/// weights of prefabs 0..i. SpawnTile takes the special's own weight from the difference of the
	/// last two entries.
	/// </summary>
	private float[] totalPercentages;

	/// <summary>
	/// ID that ReleasedInput uses to choose the zone type. StartInput sets it, but FindLongestChain
	/// overwrites it with every tile it scans.
	/// </summary>
	private int selectedID;

	private float blinkTimer;

	private bool startBlink;

	/// <summary>
	/// The four hack fields below come from hackData in Init: the prefab index that was boosted,
	/// its power boost, its extra spawn weight and its level. HackTimeUp subtracts
	/// hackBoostPercentage starting at hackBoostIndex.
	/// </summary>
	private int hackBoostIndex;

	private float hackPowerBoost;

	private float hackTimer;

	private float hackBoostPercentage;

	private int hackLevel;

	/// <summary>
	/// Set by FinishedDissolve. Update runs the tutorial finger timer only once this is true.
	/// </summary>
	private bool finishedDissolve;

	/// <summary>
	/// While true, Update steers every particle in flyingParticles toward flyingParticleTarget.
	/// StopFlyingParticles clears it.
	/// </summary>
	private bool flyFlyingParticles;

	/// <summary>
	/// True from ActivateMikeySpecial until FinishMikeySpecial or the next resolved match. While it
	/// is set, boss progress is not counted and enemy specials are put off.
	/// </summary>
	private bool mikeyTileActivated;

	private GameObject currentWeapon;

	private GameObject currentSpecial;

	/// <summary>
	/// Null on levels without docks. A null value skips dock movement in refills and the dock check
	/// in ShiftIcon.
	/// </summary>
	private BoardDocking boardDocking;

	/// <summary>
	/// Length of tilesToSpawn right after Init. Subtracting the current count gives how many
	/// scripted tiles have already spawned.
	/// </summary>
	private int tilesToSpawnTotal;

	/// <summary>
	/// Index into boardZones of the zone layout now shown. WaitToSwapZone advances it in a cycle.
	/// </summary>
	private int currentZoneIndex;

	private Camera fightCamera;

	private float maxTutorialFinger;

	private float tutorialFingerTimer;

	private bool firstLevel;

	private GameObject tutorialFinger;

	/// <summary>
	/// Short key ("leo", "raph", "donnie", "mikey") appended to localized feedback text keys.
	/// </summary>
	private string currentTurtleName;

	/// <summary>
	/// Number of matched tiles the boss mechanic needs, taken from the boss tile's FullChargeCount.
	/// currentBossTiles adds up matchCount toward it, and most fight types reset it to 0 once it is
	/// reached.
	/// </summary>
	private int bossTilesNeeded;

	private int currentBossTiles;

	/// <summary>
	/// While true and the matched tile has StackType None, ReleasedInput zeroes the match count, so
	/// the match deals no damage. It also suppresses the big-combo feedback.
	/// </summary>
	private bool bossInvincible;

	/// <summary>
	/// Always assigned data.BossTile[0] in Init, even on levels that are not boss levels, so
	/// several null checks on it depend on the level data.
	/// </summary>
	private Tile bossTile;

	/// <summary>
	/// Remaining unlocks in an Unlock fight. Init sets it to 3. At 0 the boss prefab is taken out
	/// of spawning and any boss tiles left are cleared.
	/// </summary>
	private int bossTileMaxAmount;

	/// <summary>
	/// Set by ActivateBossSpecialAbility. When true, FindLongestChain makes a boss chain of three
	/// or more glow whatever the fight type.
	/// </summary>
	private bool bossSpecialActive;

	/// <summary>
	/// Set by ActivateTurboBlasterTile so that ReleasedInput resolves the selection even with fewer
	/// than three tiles, and skips the weapon swap.
	/// </summary>
	private bool doingRaphSpecial;

	/// <summary>
	/// Seconds left before HideBossWeakSpot covers the weak spot again. armaggonTimeActivated
	/// records when that countdown last started, so PauseManager can subtract the elapsed time.
	/// </summary>
	private float armaggonTimeLeft;

	private float armaggonTimeActivated;

	/// <summary>
	/// Set by DeactivateForKO and cleared 0.5 s later by WaitForStrongAttack, or by FinishedKO.
	/// WaitToSpawnNewTiles waits while it is true.
	/// </summary>
	private bool bigHit;

	/// <summary>
	/// Adds up while the finger rests on an earlier tile of the chain. Once it exceeds
	/// undoWaitTime, InputMoved cuts the chain back to that tile. Any other move resets it to 0.
	/// </summary>
	private float timeWaited;

	/// <summary>
	/// Set when a chain starts and cleared at the end of ReleasedInput. While set, StartInput
	/// accepts only a tile that is already selected, and ActivateBossSpecialAbility does not
	/// recompute the hint chain.
	/// </summary>
	private bool alreadyClicking;

	/// <summary>
	/// Recorded by FinishMikeySpecial so that WaitForMikeySpecialToBeOver can compute the time left
	/// in the special.
	/// </summary>
	private float MikeyActivationTime;

	private float MikeyMaxTime;

	/// <summary>
	/// Duration of the InElastic tween that moves tiles into their slots. elasticPeriod below is
	/// that ease's period.
	/// </summary>
	private float fallTime = 0.5f;

	private float elasticPeriod = 0.5f;

	/// <summary>
	/// Seconds of inactivity before the hint chain blinks. Init sets 0.4 for level numbers below 3
	/// and 1.5 otherwise.
	/// </summary>
	private float maxBlinkTime = 1.5f;

	/// <summary>
	/// Indexed by the GravityTypes values. Each entry says whether refills may fall in that
	/// direction. Init fills it from the level's TilesFrom flags.
	/// </summary>
	private bool[] tileDirections = new bool[4];

	private float undoWaitTime = 250f;

	/// <summary>
	/// Makes gameplayManager.FirstTimeCloseDoor run only on the first partial CloseDoor progress.
	/// </summary>
	private bool firstTimeCloseDoor = true;

	/// <summary>
	/// The first ActivateBossSpecialAbility call only clears this flag, without recomputing the
	/// hint chain.
	/// </summary>
	private bool firstTimeLoad = true;

	#endregion
	#region tile lists

	/// <summary>
	/// Every live tile on the board. A blocker-covered tile is represented by its blocker wrapper,
	/// not by the covered tile.
	/// </summary>
	private List<Tile> allTiles;

	/// <summary>
	/// The current chain in drag order. The last element is the tile the chain continues from.
	/// Resolution may append extra tiles so they are removed with the match.
	/// </summary>
	[SerializeField]
	private List<Tile> selectedTiles;

	/// <summary>
	/// Tiles reachable from the chain's end. It also serves as scratch space for FindLongestChain's
	/// flood fills.
	/// </summary>
	[SerializeField]
	private List<Tile> highlightedTiles;

	/// <summary>
	/// The largest connected matching group found by FindLongestChain. It is used for hint blinking
	/// and the tutorial finger.
	/// </summary>
	List<Tile> longestChain;

	/// <summary>
	/// The largest connected group that started from an ID 15 tile. ActivateBossTileGlow lights its
	/// first child.
	/// </summary>
	List<Tile> bossChain;

	List<Tile> blockerTilesToDestroy;

	/// <summary>
	/// Maps each crate next to a matched tile to its slot. Being a dictionary, each crate is
	/// counted once per match even when it touches several matched tiles.
	/// </summary>
	private Dictionary<ZemulakCrateTile, Transform> crateTilesToDestroy;

	private List<LineRenderer> connectionLines;

	private List<GameObject> connectionDots;

	/// <summary>
	/// Empty-space frames made by SetEmptyTile. They take part in big-hit deactivation like the
	/// tiles do.
	/// </summary>
	private List<EmptyTile> emptyTiles;

	private List<GameObject> connectionParticles;

	private List<GameObject> supportConnectionParticles;

	/// <summary>
	/// Scripted queue of prefabs that refills use before any random spawn. Init builds it from the
	/// board layout and the dock schedule.
	/// </summary>
	private List<GameObject> tilesToSpawn;

	/// <summary>
	/// Indices into boardDocking.NextTiles whose dock tiles are still waiting in tilesToSpawn.
	/// </summary>
	private List<int> dockTilesToSpawn;

	private List<GameObject> flyingParticles;

	/// <summary>
	/// Docks that move along a path. Each refill that is not caused by docking advances them one
	/// step.
	/// </summary>
	private List<TileDock> movingDocks;

	private List<BoardZone> boardZones;

	/// <summary>
	/// Zone marker objects on ZoneBoard for the current layout. currentZoneCanvasObjects below
	/// holds their UI counterparts, and both are destroyed on every zone swap.
	/// </summary>
	private List<GameObject> currentZones;

	private List<GameObject> currentZoneCanvasObjects;

	#endregion

	#region Unity functions

	private void Awake()
	{
		// Found in Awake so that Init, Restart and the match handlers can call it. Those calls are
		// assumed to come after Awake.
		gameplayManager = FindObjectOfType<GameplayManager>();
	}

	void Start()
	{
		// Both are siblings under the same parent. MatchCamera converts particle positions to
		// screen space in Update.
		MidTileFlyToPoint = transform.parent.Find("MidTileFlyToPoint");
		MatchCamera = transform.parent.Find("MatchCamera");
	}

	void Update()
	{
		// While paused, the blink, tutorial finger and particle steering timers all freeze.
		if (paused == false)
		{
			// The hint blink fires once after maxBlinkTime of inactivity. BlinkTiles clears
			// startBlink, and releases or neighbor updates set it again.
			if (startBlink == true)
			{
				blinkTimer += Time.deltaTime;
				if (blinkTimer >= maxBlinkTime)
				{
					blinkTimer = 0;
					BlinkTiles();
				}
			}

			// Runs only on tutorial levels once the board is shown.
			if (firstLevel && finishedDissolve)
			{
				tutorialFingerTimer += Time.deltaTime;
				if (tutorialFingerTimer >= maxTutorialFinger)
				{
					tutorialFingerTimer = 0;
					// Creates the finger only on the first expiry. From then on ShowTutorialFinger
					// restarts itself from its fade-out callback, so later expiries do nothing
					// while the object exists.
					if (tutorialFinger == null)
					{
						ShowTutorialFinger();
					}
				}
			}

			if (flyFlyingParticles)
			{
				// Each frame, every live particle's velocity is reset to point at the target.
				for (int i = 0; i < flyingParticles.Count; i++)
				{
					particleCount = flyingParticles[i].GetComponent<ParticleSystem>().GetParticles(particles);
					for (int j = 0; j < particleCount; j++)
					{
						// The direction is the normalized difference between the target's screen
						// point in the fight camera and the particle's screen point in the match
						// camera, times 40. The particle therefore moves at a fixed 40 units per
						// second toward where the target appears on screen.
						particles[j].velocity = Vector3.Normalize(fightCamera.WorldToScreenPoint(flyingParticleTarget.position) - MatchCamera.GetComponent<Camera>().WorldToScreenPoint(particles[j].position)) * 40.0f;
					}

					flyingParticles[i].GetComponent<ParticleSystem>().SetParticles(particles, particleCount);
				}
			}
		}
	}

	#endregion

	#region onscreen match creation/logic

	/// <summary>
	/// Plays one pass of the finger along longestChain and queues the next pass from its fade-out
	/// callback. The loop ends once the chain is empty, its first tile is destroyed or gameOver is
	/// set.
	/// </summary>
	private void ShowTutorialFinger()
	{
		if (longestChain.Count > 0 && !gameOver && longestChain[0] != null)
		{
			if (tutorialFinger == null)
			{
				tutorialFinger = Instantiate(TutorialFinger);
			}
			tutorialFinger.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
			// Each stop is 0.5 below the tile and 1 closer on z.
			tutorialFinger.transform.position = longestChain[0].transform.position + new Vector3(0, -0.5f, -1);
			DOTween.To(() => { return tutorialFinger.GetComponent<SpriteRenderer>().color; },
							x => { tutorialFinger.GetComponent<SpriteRenderer>().color = x; },
							new Color(1, 1, 1, 1), 0.5f);
			// Move i starts after 0.25·i seconds and lasts 0.5 s. For a 4-tile chain the moves
			// start at 0.25, 0.5 and 0.75 s, and the fade-out below starts at 1.0 s.
			for (int i = 1; i < longestChain.Count; i++)
			{
				if (longestChain[i] != null)
				{
					tutorialFinger.transform.DOMove(longestChain[i].transform.position + new Vector3(0, -0.5f, -1), 0.5f, false).SetDelay(0.25f * i);
				}
			}
			DOTween.To(() => { return tutorialFinger.GetComponent<SpriteRenderer>().color; },
					x => { tutorialFinger.GetComponent<SpriteRenderer>().color = x; },
					new Color(1, 1, 1, 0), 0.5f).SetDelay(0.25f * longestChain.Count).OnComplete(() =>
					{
						ShowTutorialFinger();
					});
		}
	}

	IEnumerator PlayFeedbackParticle()
	{
		// Starts the particle 0.5 s after the text begins rising.
		yield return new WaitForSeconds(0.5f);
		FeedbackParticle.GetComponent<ParticleSystem>().Play();
	}

	IEnumerator StopFlyingParticles()
	{
		// The two waits add up to 0.6 s of steering before the particles are removed.
		yield return new WaitForSeconds(0.3f);

		yield return new WaitForSeconds(0.3f);
		flyFlyingParticles = false;
		// Every object added by ReleasedInput or ActivateDockedBossTile is passed to PoolObject,
		// and the list is then emptied.
		foreach (GameObject p in flyingParticles)
		{
			PoolObject(p, "Particles");
		}
		flyingParticles.Clear();
	}

	/// <summary>
	/// Started by name so that PauseManager can stop it with StopCoroutine("HideBossWeakSpot").
	/// When it runs to the end, the boss becomes invincible again and boss progress starts over.
	/// </summary>
	IEnumerator HideBossWeakSpot(float time)
	{
		yield return new WaitForSeconds(time);
		gameplayManager.EnemyWeaknessCovered(true);
		bossInvincible = true;
		currentBossTiles = 0;
	}

	/// <summary>
	/// Starts or resumes a chain from a touch. In order, it rejects: a missing tile; a tile without
	/// a parent; a tile whose parent is itself a Tile (a tile covered by a blocker); a docking
	/// tile; a new tile while a click is already active; and a touch while SaveController reports a
	/// button press.
	/// </summary>
	public void StartInput(Tile touchedTile, Vector3 touchStart)
	{
		startBlink = false;
		blinkTimer = 0;
		if (touchedTile != null)
		{
			if (touchedTile.transform.parent != null)
			{
				if (touchedTile.transform.parent.GetComponent<Tile>() == null)
				{
					if (touchedTile.GetIsDocking() == false)
					{
						if (!alreadyClicking || selectedTiles.Contains(touchedTile))
						{
							if (!SaveController.Instance.IsButtonPressed())
							{
								SaveController.Instance.StartPressButton();
								alreadyClicking = true;
								AudioController.Play("sfx_symbol_match");
								selectedID = touchedTile.GetID();
								// Tap tiles fire their power at once and never join a chain. Every
								// other tile becomes the first chain link.
								if (touchedTile.Activation != Tile.ActivationType.Tap)
								{
									if (!selectedTiles.Contains(touchedTile))
									{
										selectedTiles.Add(touchedTile);
										touchedTile.Activate(true);
										currentlySelected = touchedTile;
									}

									// A TurboBlaster start highlights only its direct neighbors,
									// whatever their kind. Any other tile flood-fills every tile
									// that matches it and is reachable through matching neighbors.
									if (touchedTile.TileType is TurboBlasterTileType == false)
									{
										ActivateMatchingNeighbors(touchedTile.GetMatchingNeighbors());
									}
									else
									{
										ActivateAllNeighbors(touchedTile.GetAllNeighbors());
									}

									// Every tile that is not reachable and not selected is dimmed.
									// This loop runs after the highlight step because it reads the
									// list that step builds.
									for (int i = 0; i < allTiles.Count; i++)
									{
										if (highlightedTiles.Contains(allTiles[i]) == false && selectedTiles.Contains(allTiles[i]) == false)
										{
											allTiles[i].Unhighlight();
										}
									}
									GameObject connectionDotObj = InstantiateObject(ConnectionDot, "Dots");
									connectionDots.Add(connectionDotObj);
									connectionDotObj.transform.position = touchedTile.transform.position + connectionLineOffset + new Vector3(0, 0, -0.1f);
								}
								else
								{
									ScreenManager.Instance.SpecialPowersActivated++;
									touchedTile.TileType.ActivateTilePower(touchedTile, this, null);
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Toggles pause and releases the drag. ReleasedInput commits a chain of three or more, so
	/// pausing mid-drag still resolves it. Only when the boss is vulnerable and LastLevelSelected
	/// is 84 does it also freeze or restart the weak-spot timer.
	/// </summary>
	public override void PauseManager()
	{
		paused = !paused;
		ReleasedInput(Vector3.zero);
		if (paused && !bossInvincible && ScreenManager.Instance.LastLevelSelected == 84)
		{
			StopCoroutine("HideBossWeakSpot");
			// Example: a 10 s window paused 4 s after it started leaves 6 s, and the resume branch
			// restarts HideBossWeakSpot with those 6 s.
			armaggonTimeLeft -= Time.time - armaggonTimeActivated;
		}
		else if (!paused && !bossInvincible && ScreenManager.Instance.LastLevelSelected == 84)
		{
			armaggonTimeActivated = Time.time;
			StartCoroutine("HideBossWeakSpot", armaggonTimeLeft);
		}
	}

	/// <summary>
	/// Ends a drag. A chain of three or more, or a TurboBlaster activation, is resolved in this
	/// order: neighbor blockers and crates, boss progress, weapon swap, feedback, zone bonus,
	/// damage, particles, tile removal and refill. Cleanup of the highlight, lines, dots and
	/// particles runs in every case.
	/// </summary>
	public void ReleasedInput(Vector3 touchEnd)
	{
		// Restarts the hint blink countdown after every release.
		startBlink = true;

		if (selectedTiles.Count > 2 || doingRaphSpecial == true)
		{
			// Only chains longer than 6 count toward this stat.
			if (selectedTiles.Count > 6)
			{
				ScreenManager.Instance.LongCombosChained++;
			}

			if (firstLevel)
			{
				firstLevel = false;
				if (tutorialFinger != null)
				{
					tutorialFinger.SetActive(false);
				}
			}

			SaveController.Instance.TutorialMatch = true;
			if (currentlySelected.GetID() > 5)
			{
				AudioController.Play("sfx_match_particle");
			}
			else
			{
				AudioController.Play("sfx_match_complete");
			}

			List<Transform> emptySpaces = new List<Transform>();
			// Captured before the CloseDoor and Unlock cases can append every ID 15 tile to
			// selectedTiles. Those extra tiles are removed with the match but do not add to damage
			// or boss progress.
			int matchCount = selectedTiles.Count;

			// Gathers blockers and crates orthogonally next to every selected slot. Both
			// collections skip duplicates, so a blocker touching two matched tiles is damaged
			// once.
			for (int i = 0; i < selectedTiles.Count; i++)
			{
				CheckForNeighborBlockers(selectedTiles[i].GetAllNeighbors(), selectedTiles[i].transform.parent);
				CheckForNeighborZemulakCrates(selectedTiles[i].transform.parent);
			}

			if (blockerTilesToDestroy.Count > 0)
			{
				AudioController.Play("sfx_" + gameplayManager.GetCurrentEnemyName().ToLower() + "_special_affected_tiles");
			}

			foreach (KeyValuePair<ZemulakCrateTile, Transform> kvp in crateTilesToDestroy)
			{
				// A crate goes only when UpdateCrateStatus returns true. DestroyZeumlakCrate then
				// removes it after 1 s and refills its slot.
				if (kvp.Key.UpdateCrateStatus())
				{
					StartCoroutine(DestroyZeumlakCrate(kvp.Key, kvp.Value));
				}
			}

			for (int i = 0; i < blockerTilesToDestroy.Count; i++)
			{
				// Blockers take damage only when bossTile is null.
				if (bossTile == null)
				{
					GameObject particleObj = InstantiateObject(BlockerBreakParticle, "Particles");
					particleObj.transform.position = blockerTilesToDestroy[i].transform.position;
					particleObj.transform.rotation = blockerTilesToDestroy[i].transform.rotation;
					StartCoroutine(WaitToPool(particleObj, "Particles", 4));
					blockerTilesToDestroy[i].DamageBlockerTile();
				}
			}

			// Boss progress counts only when a boss tile ends the chain, the Mikey special is off
			// and the counter is not yet full. Example: 10 needed, 6 banked, a 4-tile match gives
			// 10 and takes the threshold branch.
			if (currentlySelected.GetComponent<Tile>().TileType is BossTileType && mikeyTileActivated == false && currentBossTiles < bossTilesNeeded)
			{
				currentBossTiles += matchCount;
				if (currentBossTiles >= bossTilesNeeded)
				{
					switch (((BossTileType)currentlySelected.GetComponent<Tile>().TileType).BossFightType)
					{
						case BossTileType.BossType.NoDamage:
							bossInvincible = false;
							break;
						case BossTileType.BossType.Escape:
							//King Dragon
							Debug.Log("Won Fight");
							StartCoroutine(WinKingDragonFight());
							gameplayManager.SalCommanderShootLaser(matchCount);
							break;
						case BossTileType.BossType.Defuse:
							gameplayManager.DidDeactivateBossObject();
							currentBossTiles = 0;
							break;
						case BossTileType.BossType.ChargeAttack:
							gameplayManager.DidStopBossChargeAttack();
							currentBossTiles = 0;
							break;
						case BossTileType.BossType.CloseDoor:
							gameplayManager.DidCloseDoor();
							// Replaces the first boss prefab with a random prefab from a lower
							// index (Random.Range with an int upper bound excludes i), so boss
							// tiles stop spawning. Then every remaining ID 15 tile is added to the
							// selection so the removal loop clears it.
							for (int i = 0; i < TilePrefabs.Length; i++)
							{
								if (TilePrefabs[i].GetComponent<Tile>().TileType is BossTileType)
								{
									TilePrefabs[i] = TilePrefabs[Random.Range(0, i)];
									break;
								}
							}
							for (int i = 0; i < allTiles.Count; i++)
							{
								if (allTiles[i].GetID() == 15 && selectedTiles.Contains(allTiles[i]) == false)
									selectedTiles.Add(allTiles[i]);
							}
							break;
						case BossTileType.BossType.Unlock:
							// Each completed charge uses up one unlock. Only the last one removes
							// the boss prefab and clears the remaining boss tiles, in the same way
							// as CloseDoor.
							if (bossTileMaxAmount > 0)
							{
								bossTileMaxAmount--;
								SaveController.Instance.TutorialMozar = true;
								SaveController.Instance.PlayVoiceOver(SaveController.Instance.GetCurrentTurtle() + "_boss_rescue", 100, 3, 2);
								gameplayManager.DidUnlockBubble();
								currentBossTiles = 0;
								if (bossTileMaxAmount == 0)
								{
									for (int i = 0; i < TilePrefabs.Length; i++)
									{
										if (TilePrefabs[i].GetComponent<Tile>().TileType is BossTileType)
										{
											TilePrefabs[i] = TilePrefabs[Random.Range(0, i)];
											break;
										}
									}
									for (int i = 0; i < allTiles.Count; i++)
									{
										if (allTiles[i].GetID() == 15 && selectedTiles.Contains(allTiles[i]) == false)
											selectedTiles.Add(allTiles[i]);
									}
								}
							}
							break;
						case BossTileType.BossType.ShowWeakspot:
							// Acts only while the weak spot is covered. It opens the spot for the
							// boss tile's BossSpecialAbilityTime, and then HideBossWeakSpot covers
							// it again.
							if (bossInvincible)
							{
								bossInvincible = false;
								gameplayManager.DidStopUnmask();
								SaveController.Instance.TutorialSalCommander = true;
								gameplayManager.EnemyWeaknessExposed(false);
								armaggonTimeLeft = ((BossTileType)bossTile.TileType).BossSpecialAbilityTime;
                                armaggonTimeActivated = Time.time;
                                StartCoroutine("HideBossWeakSpot", armaggonTimeLeft);
                            }
							break;
						case BossTileType.BossType.OpenHelmet:
							// The helmet opens only when DidStopUnmask returns true. Otherwise the
							// charge is thrown away and must be built again.
							if (gameplayManager.DidStopUnmask())
							{
								bossInvincible = false;
								SaveController.Instance.TutorialArmaggon = true;
                                armaggonTimeLeft = ((BossTileType)bossTile.TileType).BossSpecialAbilityTime;
                                armaggonTimeActivated = Time.time;
                                StartCoroutine("HideBossWeakSpot", armaggonTimeLeft);
							}
							else
							{
								currentBossTiles = 0;
							}
							break;
						case BossTileType.BossType.BearHug:
							gameplayManager.PushedZombieOff();
							currentBossTiles = 0;
							break;
						case BossTileType.BossType.Missiles:
							gameplayManager.DestroyedMissile();
							currentBossTiles = 0;
							break;
					}
				}
				else
				{
					// Below the threshold, only CloseDoor and Escape react to partial progress.
					switch (((BossTileType)currentlySelected.GetComponent<Tile>().TileType).BossFightType)
					{
						case BossTileType.BossType.CloseDoor:
							if (firstTimeCloseDoor)
							{
								firstTimeCloseDoor = false;
								gameplayManager.FirstTimeCloseDoor();
							}
							SaveController.Instance.TutorialZombieHorde = true;
							// Passes the fraction reached so far. Example: 4 of 10 tiles gives
							// 0.4.
							gameplayManager.CloseZombieDoor((float)currentBossTiles / bossTilesNeeded);
							break;
						case BossTileType.BossType.Escape:
							Debug.Log("Knocked down an icicle");
							SaveController.Instance.PlayVoiceOver(SaveController.Instance.GetCurrentTurtle() + "_boss_icicle", 100, 3, 2);
							gameplayManager.SalCommanderShootLaser(matchCount);
							SaveController.Instance.TutorialKingIceDragon = true;
							break;
					}
				}
			}

			Tile swapTile = null;

			// A chain longer than the strong-hit value keeps its last tile and turns it into the
			// current weapon tile, unless a special is running. The removal loop below skips the
			// tile chosen here.
			if (matchCount > gameplayManager.GetStrongHit() && !mikeyTileActivated && !doingRaphSpecial)
			{
				// When a boss dot is active, the swap is skipped only for BearHug fights. The cast
				// assumes bossTile is a boss tile whenever BossDotActive is true.
				if (gameplayManager.BossDotActive() == false || ((BossTileType) bossTile.TileType).BossFightType != BossTileType.BossType.BearHug)
				{
					if (selectedTiles[selectedTiles.Count - 1].GetID() != 15)
					{
						swapTile = selectedTiles[selectedTiles.Count - 1];
					}
				}
			}

			if (doingRaphSpecial == true)
			{
				doingRaphSpecial = false;
			}

			// Zeroes damage while the boss is invincible, unless the matched tile has a stack
			// type. The active-boss-dot check below zeroes it in every case.
			if (bossInvincible && currentlySelected.StackType == Tile.QueueType.None)
			{
				matchCount = 0;
			}

            if (gameplayManager.BossDotActive())
            {
                matchCount = 0;
            }

            if (selectedTiles.Count > 4)
			{
				// A chain of six or more of ID 5 shows the heal text. Every other chain of five or
				// more picks text by length: 5–6, 7–8, 9–10 and 11–12 map to keys 0 to 3, and
				// anything longer maps to key 4.
				if (currentlySelected.GetID() == 5 && selectedTiles.Count > 5)
				{
					SaveController.Instance.PlayVoiceOver(SaveController.Instance.GetCurrentTurtle() + "_heal", 100, 1, 1);
					FeedbackText.text = SaveController.Instance.GetLocalizedText("match_feedback_6");
				}
				else
				{
					switch (selectedTiles.Count)
					{
						case 5:
						case 6:
							FeedbackText.text = SaveController.Instance.GetLocalizedText("match_feedback_0_" + currentTurtleName);
							break;
						case 7:
						case 8:
							FeedbackText.text = SaveController.Instance.GetLocalizedText("match_feedback_1_" + currentTurtleName);
							break;
						case 9:
						case 10:
							FeedbackText.text = SaveController.Instance.GetLocalizedText("match_feedback_2_" + currentTurtleName);
							break;
						case 11:
						case 12:
							FeedbackText.text = SaveController.Instance.GetLocalizedText("match_feedback_3_" + currentTurtleName);
							break;
						default:
							FeedbackText.text = SaveController.Instance.GetLocalizedText("match_feedback_4_" + currentTurtleName);
							break;
					}
				}
				// Resets any running feedback tweens, then plays: text and particle rise 6.4 over
				// 1 s, the text scales to 0.01, fades in over 0.5 s and fades out from 1 s.
				// PlayFeedbackParticle starts the particle 0.5 s in.
				if (bossInvincible == false)
				{
					FeedbackParticle.transform.DOKill();
					FeedbackParticle.GetComponent<ParticleSystem>().Stop();
					FeedbackText.transform.DOKill();
					FeedbackText.transform.localPosition = Vector3.zero;
					FeedbackParticle.transform.localPosition = Vector3.zero;
					FeedbackText.color = new Color(FeedbackText.color.r, FeedbackText.color.g, FeedbackText.color.b, 0);
					FeedbackText.transform.localScale = Vector3.zero;
					StartCoroutine(PlayFeedbackParticle());
					FeedbackParticle.transform.DOLocalMoveY(6.4f, 1f);
					FeedbackText.transform.DOLocalMoveY(6.4f, 1f);
					FeedbackText.transform.DOScale(new Vector3(0.01f, 0.01f, 0.01f), 1f);
					DOTween.To(() => { return FeedbackText.color; },
									x => { FeedbackText.color = x; },
									new Color(FeedbackText.color.r, FeedbackText.color.g, FeedbackText.color.b, 1), 0.5f);
					DOTween.To(() => { return FeedbackText.color; },
									x => { FeedbackText.color = x; },
									new Color(FeedbackText.color.r, FeedbackText.color.g, FeedbackText.color.b, 0), 0.5f).SetDelay(1);
				}
			}

			BoardZone.BoardZoneType type = BoardZone.BoardZoneType.NULL;
			// Maps the chain's ID to the zone type that rewards it. An ID not listed leaves NULL,
			// so only Wild zones count for it.
			switch (selectedID)
			{
				case 0:
				case 1:
				case 3:
				case 8:
					type = BoardZone.BoardZoneType.Damage;
					break;
				case 5:
					type = BoardZone.BoardZoneType.Health;
					break;
				case 4:
					type = BoardZone.BoardZoneType.Block;
					break;
			}
			int zoneTiles = 0;
			float zoneMult = 0;

			// Looks up the slot of the same name on ZoneBoard for each matched slot. Tiles on a
			// matching or Wild zone are counted, and zoneMult keeps the multiplier of the last one
			// counted rather than a sum. Zemulaks and Wild zones add one Zemulak for each tile on
			// them.
			for (int i = 0; i < selectedTiles.Count; i++)
			{
				string name = selectedTiles[i].transform.parent.name;
				string row = name.Split('_')[0];
				Transform t = ZoneBoard.transform.Find("Row_" + row + "/" + name);
				if (t.childCount > 0)
				{
					TileZone tile = t.GetChild(0).GetComponent<TileZone>();
					if (tile != null)
					{
						if (tile.ZoneType == type || tile.ZoneType == BoardZone.BoardZoneType.Wild)
						{
							zoneTiles++;
							zoneMult = tile.Multiplier;
						}

						if (tile.ZoneType == BoardZone.BoardZoneType.Zemulaks || tile.ZoneType == BoardZone.BoardZoneType.Wild)
						{
							SaveController.Instance.Zemulaks++;
						}
					}
				}
			}

			float damage = 0;
			bool attackSide;
			// MadeMatch computes the damage from the ID, count, zone tiles and multiplier, and
			// returns it through the out parameter.
			attackSide = gameplayManager.MadeMatch(selectedID, matchCount, currentlySelected, zoneTiles, zoneMult, out damage);

			// Shows a popup only for damage above 1, rounded: 12.6 shows "13". It rises 1 unit
			// over 1 s, fades in over 0.5 s, then fades out.
			if (damage > 1)
			{
				DamageAmount.transform.DOKill();
				DamageAmount.transform.position = selectedTiles[selectedTiles.Count - 1].transform.position;
				DamageAmount.text = Mathf.Round(damage).ToString();
				DamageAmount.color = new Color(DamageAmount.color.r, DamageAmount.color.g, DamageAmount.color.b, 0);
				DamageAmount.transform.localScale = new Vector3(0.02f, 0.02f, 0.02f);
				DamageAmount.transform.DOLocalMoveY(DamageAmount.transform.localPosition.y + 1, 1f);
				DOTween.To(() => { return DamageAmount.color; },
							x => { DamageAmount.color = x; },
							new Color(DamageAmount.color.r, DamageAmount.color.g, DamageAmount.color.b, 1), 0.5f);
				DOTween.To(() => { return DamageAmount.color; },
							x => { DamageAmount.color = x; },
							new Color(DamageAmount.color.r, DamageAmount.color.g, DamageAmount.color.b, 0), 0.5f).SetDelay(0.5f);
			}

			// A scored match of ID 3 freezes the board. WaitToSpawnNewTiles then waits on bigHit
			// until WaitForStrongAttack clears it 0.5 s later.
			if (matchCount > 0 && currentlySelected.GetID() == 3)
			{
				DeactivateForKO();
				StartCoroutine(WaitForStrongAttack());
			}

			// Particles fly to the boss prop for a CloseDoor boss match, to the health bar for ID
			// 5, and to the player point otherwise.
			if (!(currentlySelected.GetComponent<Tile>().TileType is BossTileType) || ((BossTileType)currentlySelected.GetComponent<Tile>().TileType).BossFightType != BossTileType.BossType.CloseDoor)
			{
				if (currentlySelected.GetID() != 5)
				{
					flyingParticleTarget = playerPosition;
				}
				else
				{
					flyingParticleTarget = gameplayManager.GetPlayerHealthBarFlyToPoint();
				}
			}
			else
			{
				flyingParticleTarget = gameplayManager.GetCurrentBossPropFlyToPoint();
			}

			// Each selected tile not covered by a blocker gets a particle and is taken off the
			// board. In the normal branch it goes at once. While a boss dot is active for a tile
			// that is not a boss tile, it blackens and shrinks over 0.3 s before going. The slot
			// is recorded before the parent is cleared, so the refill knows which slots emptied.
			for (int i = 0; i < selectedTiles.Count; i++)
			{
				if (selectedTiles[i] != null)
				{
					Debug.Log(selectedTiles[i].transform);
					Debug.Log(selectedTiles[i].transform.parent);
					Debug.Log(selectedTiles[i].transform.parent.GetComponent<Tile>());
					if (selectedTiles[i].transform.parent.GetComponent<Tile>() == null)
					{
						if (gameplayManager.BossDotActive() == false || currentlySelected.GetComponent<Tile>().TileType is BossTileType)
						{
							GameObject flyingParticleObj = InstantiateObject(FlyingParticle, "Particles");
							flyingParticleObj.transform.position = selectedTiles[i].transform.position;
							ParticleSystem.MainModule flyingMain = flyingParticleObj.GetComponent<ParticleSystem>().main;
							// The particle color depends on the chain's ID. An ID not listed keeps
							// the prefab's color.
							switch (currentlySelected.GetID())
							{
								case 0:
									flyingMain.startColor = Color.green;
									break;
								case 1:
									flyingMain.startColor = Color.yellow;
									break;
								case 3:
									flyingMain.startColor = Color.blue;
									break;
								case 4:
									flyingMain.startColor = Color.magenta;
									break;
								case 5:
									flyingMain.startColor = Color.green;
									break;
								case 8:
									flyingMain.startColor = Color.gray;
									break;
								case 15:
									flyingMain.startColor = Color.black;
									break;
							}
							flyingParticles.Add(flyingParticleObj);

							// The last tile stays when it is the weapon-swap tile.
							if (swapTile == null || i != selectedTiles.Count - 1)
							{
								emptySpaces.Add(selectedTiles[i].transform.parent);
								allTiles.Remove(selectedTiles[i]);
								selectedTiles[i].transform.parent = null;
								// ID 3 tiles are destroyed outright. Other tiles go through
								// PoolObject.
								if (currentlySelected.GetID() != 3)
								{
									PoolObject(selectedTiles[i].gameObject, "Tiles");
								}
								else
								{
									Destroy(selectedTiles[i].gameObject);
								}
							}
						}
						else
						{
							GameObject particleObj = InstantiateObject(captainZombieParticle, "Particles");
							particleObj.transform.position = selectedTiles[i].transform.position;
							StartCoroutine(WaitToPool(particleObj, "Particles", 0.3F));
							selectedTiles[i].BlackenForZombieBoss();
							selectedTiles[i].transform.DOScale(Vector3.zero, 0.3f);
							if (swapTile == null || i != selectedTiles.Count - 1)
							{
								emptySpaces.Add(selectedTiles[i].transform.parent);
								allTiles.Remove(selectedTiles[i]);
								selectedTiles[i].transform.parent = null;
								if (currentlySelected.GetID() != 3)
								{
									StartCoroutine(WaitToPool(selectedTiles[i].gameObject, "Tiles", 0.3F));
								}
								else
								{
									Destroy(selectedTiles[i].gameObject, 0.3F);
								}
							}
						}
					}
				}
			}

			// The kept tile becomes the current weapon tile in place, with a spawn particle that
			// is removed after 0.6 s.
			if (swapTile != null)
			{
				swapTile.gameObject.SetActive(true);
				swapTile.SwapTile(currentWeapon.GetComponent<Tile>());
				GameObject spawnParticleObj = InstantiateObject(WeaponTileSpawnParticle, "Particles");
				spawnParticleObj.transform.position = swapTile.transform.position;
				StartCoroutine(WaitToPool(spawnParticleObj, "Particles", 0.6F));
			}

			if (flyingParticles.Count > 0)
			{
				flyFlyingParticles = true;
				StartCoroutine(StopFlyingParticles());
			}

			// After game over the emptied slots stay empty.
			if (!gameOver)
			{
				StartCoroutine(WaitToSpawnNewTiles(emptySpaces));
			}

			// A resolved match ends the Mikey special early: the pending FinishMikeySpecial is
			// cancelled and every tile is restored and reconnected.
			if (mikeyTileActivated == true)
			{
				mikeyTileActivated = false;
				StopCoroutine("FinishMikeySpecial");
				foreach (Tile tile in allTiles)
				{
					tile.FinishedMikey();
				}
				foreach (Tile tile in allTiles)
				{
					tile.UpdateMatchingNeighbors();
				}
			}
		}
		else
		{
			// Shorter chains are only deselected.
			foreach (Tile tile in selectedTiles)
			{
				tile.Deactivate();
			}
		}

		// Cleanup below runs after every release. It empties all chain state so the next
		// StartInput begins from nothing.
		foreach (Tile tile in highlightedTiles)
		{
			tile.Deactivate();
		}

		for (int i = 0; i < connectionLines.Count; i++)
		{
			if (connectionLines[i] != null)
			{
				PoolObject(connectionLines[i].gameObject, "Lines");
			}
		}
		foreach (GameObject lineObj in connectionDots)
		{
			PoolObject(lineObj, "Dots");
		}
		foreach (GameObject lineObj in connectionParticles)
		{
			PoolObject(lineObj, "Particles");
		}
		foreach (GameObject lineObj in supportConnectionParticles)
		{
			PoolObject(lineObj, "Particles");
		}
		connectionDots.Clear();
		connectionLines.Clear();
		connectionParticles.Clear();
		supportConnectionParticles.Clear();

		highlightedTiles.Clear();
		selectedTiles.Clear();
		blockerTilesToDestroy.Clear();
		crateTilesToDestroy.Clear();

		// Resets every tile's visual state. allTiles no longer contains the removed tiles.
		for (int i = allTiles.Count - 1; i >= 0; i--)
		{
			allTiles[i].Deactivate(true);
		}
		// Allows a new chain to start.
		alreadyClicking = false;
	}

	/// <summary>
	/// Handles a drag over a tile. It starts a chain when none exists, extends it onto a
	/// highlighted tile, hands a TurboBlaster chain to its power, or cuts the chain back when the
	/// finger rests on an earlier link. A move to nothing or to an unrelated tile only resets the
	/// undo timer.
	/// </summary>
	public void InputMoved(Tile touchedTile, Vector3 currentTouch)
	{
		if (touchedTile != null)
		{
			// Dragging onto any tile except IDs 11–14 starts a chain. Those IDs can start a chain
			// only through a direct StartInput.
			if (selectedTiles.Count == 0 && (touchedTile.GetID() < 11 || touchedTile.GetID() > 14))
			{
				Debug.Log("My tile id is: " + touchedTile.GetID());
				StartInput(touchedTile, currentTouch);
			}
			else if (highlightedTiles.Contains(touchedTile))
			{
				if (currentlySelected.TileType is TurboBlasterTileType == false)
				{
					// A tile joins only when it is a matching neighbor of the current end. An ID
					// 14 tile joins from anywhere inside the highlighted set.
					if (touchedTile.GetMatchingNeighbors().Contains(selectedTiles[selectedTiles.Count - 1]) || touchedTile.GetID() == 14)
					{
						timeWaited = 0;
						AudioObject source = AudioController.Play("sfx_symbol_match");
						if (source != null)
							source.pitch += (selectedTiles.Count - 1) * 0.25f;
						// The reachable set is rebuilt from the new end, so tiles reachable only
						// from earlier links are no longer offered.
						foreach (Tile t in highlightedTiles)
						{
							t.Deactivate();
						}
						highlightedTiles.Clear();

						selectedTiles[selectedTiles.Count - 1].Activate(true);
						selectedTiles.Add(touchedTile);
						touchedTile.Activate(true);

						GameObject newConnectionP = null;
						for (int i = 0; i < selectedTiles.Count; i++)
						{
							selectedTiles[i].DoMatchableRotate(selectedTiles.Count, supportIndexOrder, selectedTiles[0].transform);
						}
						// Connection particles appear only from the third tile on. At exactly
						// three, the first two tiles get theirs too, so every link then carries
						// one. Support tiles get an extra particle.
						if (selectedTiles.Count > 2)
						{
							newConnectionP = InstantiateObject(ConnectionParticle, "Particles");
							connectionParticles.Add(newConnectionP);
							newConnectionP.transform.position = touchedTile.transform.position + new Vector3(0, 0, -0.162f);
							if (touchedTile.IsSupportTile())
							{
								newConnectionP = InstantiateObject(SupportTileParticle, "Particles");
								supportConnectionParticles.Add(newConnectionP);
								newConnectionP.transform.position = touchedTile.transform.position + new Vector3(0, 0, 0.1f);
							}

							if (selectedTiles.Count == 3)
							{
								for (int i = 0; i < selectedTiles.Count - 1; i++)
								{
									newConnectionP = InstantiateObject(ConnectionParticle, "Particles");
									connectionParticles.Add(newConnectionP);
									newConnectionP.transform.position = selectedTiles[i].transform.position + new Vector3(0, 0, -0.162f);
									if (selectedTiles[i].IsSupportTile())
									{
										newConnectionP = InstantiateObject(SupportTileParticle, "Particles");
										supportConnectionParticles.Add(newConnectionP);
										newConnectionP.transform.position = selectedTiles[i].transform.position + new Vector3(0, 0, 0.1f);
									}
								}
							}

							// Picks an intensity of 1, or 3 at the strong-hit length. A particle
							// child is enabled when the first character of its name, parsed as a
							// digit, is at most that value. The loop skips the last child.
							// Example: with intensity 3, children "1…", "2…" and "3…" are on.
							int particleN = 1;
							if (selectedTiles.Count >= gameplayManager.GetStrongHit())
							{
								particleN = 3;
							}
							for (int i = 0; i < connectionParticles.Count; i++)
							{
								newConnectionP = connectionParticles[i];
								for (int j = 0; j < newConnectionP.transform.childCount - 1; j++)
								{
									if (int.Parse(newConnectionP.transform.GetChild(j).name.Substring(0, 1)) <= particleN)
									{
										newConnectionP.transform.GetChild(j).gameObject.SetActive(true);
									}
									else
									{
										newConnectionP.transform.GetChild(j).gameObject.SetActive(false);
									}
								}
							}

						}
						currentlySelected = touchedTile;
						ActivateMatchingNeighbors(touchedTile.GetMatchingNeighbors());

						for (int i = 0; i < allTiles.Count; i++)
						{
							if (highlightedTiles.Contains(allTiles[i]) == false && selectedTiles.Contains(allTiles[i]) == false)
							{
								allTiles[i].Unhighlight();
							}
						}

						GameObject connectionDotObj = InstantiateObject(ConnectionDot, "Dots");
						connectionDots.Add(connectionDotObj);
						connectionDotObj.transform.position = touchedTile.transform.position + connectionLineOffset + new Vector3(0, 0, -0.1f);

						// Each new link gets a line from the previous chain tile to this one.
						LineRenderer newLine = InstantiateObject(ConnectionLine, "Lines").GetComponent<LineRenderer>();
						connectionLines.Add(newLine);
						if (selectedTiles.Count - 2 >= 0)
						{
							newLine.SetPosition(0, selectedTiles[selectedTiles.Count - 2].transform.position + connectionLineOffset);
						}
						newLine.SetPosition(1, touchedTile.transform.position + connectionLineOffset);

					}
				}
				else
				{
					// The power selects the special itself, with every tile of touchedTile's kind.
					selectedTiles.Remove(currentlySelected);
					currentlySelected.TileType.ActivateTilePower(currentlySelected, this, touchedTile);
				}
			}
			else if (selectedTiles.Contains(touchedTile) && touchedTile != currentlySelected)
			{
				// The finger must stay on an earlier link until timeWaited passes undoWaitTime
				// before the cut happens.
				if (timeWaited <= undoWaitTime)
				{
					timeWaited += Time.time;
				}
				else
				{
					timeWaited = 0;
					// Pops tiles from the end, together with their line, dot and particles, until
					// touchedTile is the last tile.
					for (int i = selectedTiles.IndexOf(touchedTile), j = selectedTiles.Count - 1; j > i; j--)
					{
						// Each step pops the last link along with its newest line, dot and
						// particles. The count checks are needed because short chains have no
						// particles. Example: chain A,B,C,D,E with the finger on B runs three
						// times, leaving A,B.
						selectedTiles.Remove(currentlySelected);
						currentlySelected.Activate(false);
						currentlySelected = selectedTiles[selectedTiles.Count - 1];
						if (connectionLines.Count > 0)
						{
							PoolObject(connectionLines[connectionLines.Count - 1].gameObject, "Lines");
							connectionLines.RemoveAt(connectionLines.Count - 1);
						}
						if (connectionDots.Count > 0)
						{
							PoolObject(connectionDots[connectionDots.Count - 1].gameObject, "Dots");
							connectionDots.RemoveAt(connectionDots.Count - 1);
						}
						if (connectionParticles.Count > 0)
						{
							PoolObject(connectionParticles[connectionParticles.Count - 1].gameObject, "Particles");
							connectionParticles.RemoveAt(connectionParticles.Count - 1);
						}
						if (supportConnectionParticles.Count > 0)
						{
							PoolObject(supportConnectionParticles[supportConnectionParticles.Count - 1].gameObject, "Particles");
							supportConnectionParticles.RemoveAt(supportConnectionParticles.Count - 1);
						}
					}
					// Highlights the tiles reachable from the new end.
					ActivateMatchingNeighbors(touchedTile.GetMatchingNeighbors());
					int newParticleN = 1;
					// Here the threshold for intensity 3 is a fixed 5 tiles.
					if (selectedTiles.Count >= 5)
					{
						newParticleN = 3;
					}
					for (int i = 0; i < connectionParticles.Count; i++)
					{
						GameObject newConnectionP = connectionParticles[i];
						for (int j = 0; j < newConnectionP.transform.childCount - 1; j++)
						{
							if (int.Parse(newConnectionP.transform.GetChild(j).name.Substring(0, 1)) <= newParticleN)
							{
								newConnectionP.transform.GetChild(j).gameObject.SetActive(true);
							}
							else
							{
								newConnectionP.transform.GetChild(j).gameObject.SetActive(false);
							}
						}
					}

					for (int i = 0; i < selectedTiles.Count; i++)
					{
						selectedTiles[i].DoMatchableRotate(selectedTiles.Count, supportIndexOrder, selectedTiles[0].transform);
					}
					// Below three tiles no connection particles remain, matching the rule that
					// they appear only at three.
					if (selectedTiles.Count < 3)
					{
						for (int i = 0; i < connectionParticles.Count; i++)
						{
							PoolObject(connectionParticles[i], "Particles");
						}
						for (int i = 0; i < supportConnectionParticles.Count; i++)
						{
							PoolObject(supportConnectionParticles[i], "Particles");
						}
						supportConnectionParticles.Clear();
						connectionParticles.Clear();
					}
				}
			}
			else
			{
				timeWaited = 0;
			}
		}
		else
		{
			timeWaited = 0;
		}
	}

	#endregion

	public void ActivatedBooyakasha()
	{
		// Slides the board 10 units down over 0.25 s. FinishedDissolve slides it back up by the
		// same amount.
		transform.DOLocalMoveY(transform.localPosition.y - 10, 0.25f).SetEase(Ease.InQuad);
	}

	/// <summary>
	/// Removes a tile only when it has already been detached from its slot.
	/// </summary>
	private void FinishedFlyingTiles(Tile t)
	{
		if (t != null && t.transform.parent == null)
		{
			PoolObject(t.gameObject, "Tiles");
		}
	}

	/// <summary>
	/// Recursive flood fill: each tile is added before recursing, so a tile is visited once and the
	/// recursion ends within the board's tiles. Selected tiles stop the fill.
	/// </summary>
	void ActivateMatchingNeighbors(List<Tile> neighbors)
	{
		foreach (Tile t in neighbors)
		{
			if (t != null)
			{
				if (!selectedTiles.Contains(t) && !highlightedTiles.Contains(t))
				{
					highlightedTiles.Add(t);
					t.Activate();
					ActivateMatchingNeighbors(t.GetMatchingNeighbors());
				}
			}
		}
	}

	void CheckForNeighborBlockers(List<Tile> neighbors, Transform parent)
	{
		// Slot names are "row_col". A neighbor counts only at Manhattan distance 1 from this slot,
		// so diagonal neighbors are ignored. Example: (2,3) and (3,3) give 1 and count; (3,4)
		// gives 2 and does not.
		int row = int.Parse(parent.name.Split('_')[0]);
		int col = int.Parse(parent.name.Split('_')[1]);
		foreach (Tile t in neighbors)
		{
			if (t != null)
			{
				// Only ID 16 tiles are collected.
				if (t.GetID() == 16 && blockerTilesToDestroy.Contains(t) == false)
				{
					int row2 = int.Parse(t.transform.parent.name.Split('_')[0]);
					int col2 = int.Parse(t.transform.parent.name.Split('_')[1]);
					int dist = Mathf.Abs(row2 - row) + Mathf.Abs(col2 - col);
					if (dist == 1)
					{
						blockerTilesToDestroy.Add(t);
					}
				}
			}
		}
	}

	/// <summary>
	/// Checks the four orthogonal slots, skipping any that would fall outside rows and columns 0–5.
	/// </summary>
	void CheckForNeighborZemulakCrates(Transform parent)
	{
		int row = int.Parse(parent.name.Split('_')[0]);
		int col = int.Parse(parent.name.Split('_')[1]);
		Transform zemTile = null;
		if (row != 5)
		{
			zemTile = transform.Find("Row_" + (row + 1).ToString() + "/" + (row + 1).ToString() + "_" + col.ToString());
			CheckIfTileIsZeumlakCrate(zemTile);
		}
		if (row != 0)
		{
			zemTile = transform.Find("Row_" + (row - 1).ToString() + "/" + (row - 1).ToString() + "_" + col.ToString());
			CheckIfTileIsZeumlakCrate(zemTile);
		}
		if (col != 5)
		{
			zemTile = transform.Find("Row_" + row.ToString() + "/" + row.ToString() + "_" + (col + 1).ToString());
			CheckIfTileIsZeumlakCrate(zemTile);
		}
		if (col != 0)
		{
			zemTile = transform.Find("Row_" + row.ToString() + "/" + row.ToString() + "_" + (col - 1).ToString());
			CheckIfTileIsZeumlakCrate(zemTile);
		}
	}

	/// <summary>
	/// Records the crate in the slot's first child, once per crate.
	/// </summary>
	void CheckIfTileIsZeumlakCrate(Transform parent)
	{
		if (parent.childCount > 0)
		{
			ZemulakCrateTile zct = parent.GetChild(0).GetComponent<ZemulakCrateTile>();
			if (zct != null)
			{
				if (crateTilesToDestroy.ContainsKey(zct) == false)
				{
					crateTilesToDestroy.Add(zct, parent);
				}
			}
		}
	}

	/// <summary>
	/// Bumps the total counter UI: it drops to y 0 over 0.25 s and returns to y 78 after 1.75 s.
	/// After 1 s the crate is destroyed and its slot refilled as a docked refill, so the moving
	/// docks do not advance.
	/// </summary>
	IEnumerator DestroyZeumlakCrate(ZemulakCrateTile zct, Transform parent)
	{
		TotalZemulaks.DOLocalMoveY(0f, 0.25f).SetEase(Ease.InElastic);
		TotalZemulaks.DOLocalMoveY(78f, 0.25f).SetDelay(1.75f);
		yield return new WaitForSeconds(1);
		Destroy(zct.gameObject);
		List<Transform> emptySpaces = new List<Transform>();
		emptySpaces.Add(parent);
		Debug.Log("DestroyZeumlakCrate");
		StartCoroutine(WaitToSpawnNewTiles(emptySpaces, true));
	}

	/// <summary>
	/// Finds each top boss tile that has a bottom boss tile in the slot one row number higher in
	/// the same column. The top tile moves 0.85 units down in local y and then triggers
	/// ActivateDockedBossTile.
	/// </summary>
	void CheckForDockingBossTiles()
	{
		for (int v = 0; v < allTiles.Count; v++)
		{
			Tile tile = allTiles[v];
			if (tile.GetDockBossTile() && tile.GetIsTopBossTile())
			{
				int row = int.Parse(tile.transform.parent.name.Split('_')[0]);
				int col = int.Parse(tile.transform.parent.name.Split('_')[1]);
				if (row != 5)
				{
					Transform t = transform.Find("Row_" + (row + 1).ToString() + "/" + (row + 1).ToString() + "_" + col.ToString());
					if (t.childCount > 0)
					{
						Tile tempTile = t.GetChild(0).GetComponent<Tile>();
						if (tempTile != null)
						{
							if (tempTile.GetDockBossTile() && tempTile.GetIsTopBossTile() == false)
							{
								tile.transform.DOLocalMoveY(tile.transform.localPosition.y - 0.85f, 0.25f).OnComplete(() =>
						{
							ActivateDockedBossTile(tile);
						});
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Applies the fight effect of a docked boss tile without a chain. It then removes that tile
	/// with a black flying particle and refills the slot.
	/// </summary>
	public void ActivateDockedBossTile(Tile t)
	{
		Debug.Log(t);
		startBlink = true;
		List<Transform> emptySpaces = new List<Transform>();
		switch (((BossTileType)t.TileType).BossFightType)
		{
			case BossTileType.BossType.Defuse:
				gameplayManager.DidDeactivateBossObject();
				currentBossTiles = 0;
				break;
			case BossTileType.BossType.ChargeAttack:
				gameplayManager.DidStopBossChargeAttack();
				currentBossTiles = 0;
				break;
			case BossTileType.BossType.Unlock:
				if (bossTileMaxAmount > 0)
				{
					bossTileMaxAmount--;
					SaveController.Instance.TutorialMozar = true;
					gameplayManager.DidUnlockBubble();
					currentBossTiles = 0;
					if (bossTileMaxAmount == 0)
					{
						for (int i = 0; i < TilePrefabs.Length; i++)
						{
							if (TilePrefabs[i].GetComponent<Tile>().TileType is BossTileType)
							{
								TilePrefabs[i] = TilePrefabs[Random.Range(0, i)];
								break;
							}
						}
						// Going backwards keeps indices valid while boss tiles are removed. Each
						// emptied slot is recorded once so it refills.
						for (int i = allTiles.Count - 1; i >= 0; i--)
						{
							if (allTiles[i].TileName == "Boss" && !emptySpaces.Contains(allTiles[i].transform.parent))
							{
								emptySpaces.Add(allTiles[i].transform.parent);
								allTiles[i].transform.parent = null;
								Destroy(allTiles[i].gameObject);
								allTiles.Remove(allTiles[i]);
							}
						}
					}
				}
				break;
			case BossTileType.BossType.OpenHelmet:
				if (bossInvincible)
				{
					bossInvincible = false;
					gameplayManager.DidStopUnmask();
					SaveController.Instance.TutorialArmaggon = true;
                    armaggonTimeLeft = ((BossTileType)bossTile.TileType).BossSpecialAbilityTime;
                    armaggonTimeActivated = Time.time;
                    StartCoroutine("HideBossWeakSpot", armaggonTimeLeft);
                }
				break;
			case BossTileType.BossType.BearHug:
				gameplayManager.PushedZombieOff();
				currentBossTiles = 0;
				break;
		}

		GameObject flyingParticleObj = InstantiateObject(FlyingParticle, "Particles");
		flyingParticleObj.transform.position = t.transform.position;
		ParticleSystem.MainModule flyingMain = flyingParticleObj.GetComponent<ParticleSystem>().main;
		flyingMain.startColor = Color.black;
		flyingParticles.Add(flyingParticleObj);

		// The docked tile is removed whatever the fight type.
		emptySpaces.Add(t.transform.parent);
		allTiles.Remove(t);
		t.transform.parent = null;
		Destroy(t.gameObject);

		if (flyingParticles.Count > 0)
		{
			flyFlyingParticles = true;
			StartCoroutine(StopFlyingParticles());
		}

		if (!gameOver)
		{
			Debug.Log("ActivateDockedBossTile");
			StartCoroutine(WaitToSpawnNewTiles(emptySpaces));
		}
	}

	/// <summary>
	/// Unlike ActivateMatchingNeighbors this does not recurse: only the given neighbors are
	/// highlighted, whatever their kind.
	/// </summary>
	void ActivateAllNeighbors(List<Tile> neighbors)
	{
		foreach (Tile t in neighbors)
		{
			if (t != null && !selectedTiles.Contains(t) && !highlightedTiles.Contains(t))
			{
				highlightedTiles.Add(t);
				t.Activate();
			}
		}
	}

	#region Turtle Swapping

	/// <summary>
	/// Swaps the player's special and weapon tiles for the new turtle's, both in the spawn prefabs
	/// and on the board, then reconnects every tile because matching depends on tile kind.
	/// </summary>
	public void SwapTurtles(Turtle currentTurtle, Turtle newTurtle)
	{
		for (int i = 0; i < TilePrefabs.Length; i++)
		{
			// Both checks compare against the type read before any replacement, so one prefab is
			// replaced at most once per pass.
			TileType type = TilePrefabs[i].GetComponent<Tile>().TileType;
			if (type == currentTurtle.SpecialTile.TileType)
			{
				TilePrefabs[i] = newTurtle.SpecialTile.gameObject;
			}
			if (type == currentTurtle.WeaponTile.TileType)
			{
				TilePrefabs[i] = newTurtle.WeaponTile.gameObject;
			}
		}
		for (int i = allTiles.Count - 1; i >= 0; i--)
		{
			// ID 3 tiles keep their identity and only change art. IDs 11–14 are replaced by the
			// new special tile.
			if (allTiles[i].GetID() == 3)
			{
				allTiles[i].SwapWeaponTileArt(newTurtle.WeaponTile);
			}
			else if (allTiles[i].GetID() == 11 || allTiles[i].GetID() == 12 || allTiles[i].GetID() == 13 || allTiles[i].GetID() == 14)
			{
				allTiles[i].SwapTile(newTurtle.SpecialTile, true);
			}
		}
		currentWeapon = newTurtle.WeaponTile.gameObject;
		currentSpecial = newTurtle.SpecialTile.gameObject;
		switch (newTurtle.TurtleName)
		{
			case "Leonardo":
				currentTurtleName = "leo";
				break;
			case "Raphael":
				currentTurtleName = "raph";
				break;
			case "Donatello":
				currentTurtleName = "donnie";
				break;
			case "Michelangelo":
				currentTurtleName = "mikey";
				break;
		}

		for (int i = allTiles.Count - 1; i >= 0; i--)
		{
			allTiles[i].UpdateMatchingNeighbors();
		}
	}
	#endregion

	#region Match Checks 

	/// <summary>
	/// Scans every eligible tile's connected matching group to find the longest and the longest
	/// boss group. It then counts tile kinds to decide whether the board is playable. A board with
	/// a kind of three or more tiles but no connected chain of three is reshuffled. A board with no
	/// such kind has tiles converted. Both paths call this method again, so it repeats until a
	/// chain of three exists.
	/// </summary>
	public void FindLongestChain()
	{
		// Cancels a pending delayed call so the chain is not recomputed twice.
		StopCoroutine("WaitForNeighborsToUpdate");
		longestChain.Clear();
		bossChain.Clear();
		// Indexed by tile ID, so every ID must be below 20.
		int[] typeCounter = new int[20];
		bool matchPossible = false;
		int minType = -1;
		int minCount = 0;
		Tile randTile = null;
		BossTileType.BossType bossType = BossTileType.BossType.ShowWeakspot;
		if (bossTile != null)
		{
			bossType = ((BossTileType)bossTile.TileType).BossFightType;
		}
		for (int i = 0; i < allTiles.Count; i++)
		{
			typeCounter[allTiles[i].GetID()]++;
			// Boss glow is switched off here and switched on again below only when the boss group
			// qualifies.
			if (allTiles[i].GetID() == 15) allTiles[i].transform.GetChild(0).gameObject.SetActive(false);
			// Dock boss tiles and IDs 11–14, 16 and 17 never start a hint chain.
			if (allTiles[i].GetDockBossTile() == false && allTiles[i].GetID() != 16 &&
				allTiles[i].GetID() != 14 && allTiles[i].GetID() != 13 && allTiles[i].GetID() != 12 &&
					allTiles[i].GetID() != 11 && allTiles[i].GetID() != 17)
			{
				if (longestChain.Contains(allTiles[i]) == false)
				{
					selectedID = allTiles[i].GetID();
					// highlightedTiles serves as scratch space for each flood fill and is cleared
					// after each one. This is why the method must not run while the player holds a
					// chain.
					highlightedTiles.Add(allTiles[i]);

					GetMatchingNeighbors(allTiles[i].GetMatchingNeighbors());

					if (highlightedTiles.Count > longestChain.Count)
					{
						longestChain.Clear();
						foreach (Tile t in highlightedTiles)
						{
							longestChain.Add(t);
						}
					}

					if (allTiles[i].GetID() == 15 && highlightedTiles.Count > bossChain.Count && bossChain.Contains(allTiles[i]) == false)
					{
						bossChain.Clear();
						foreach (Tile t in highlightedTiles)
						{
							bossChain.Add(t);
						}
					}

					highlightedTiles.Clear();
				}
			}
		}

		// If any counted type has 3 or more tiles, a match is possible in principle (matchPossible).
		// Otherwise a type with fewer than 3 tiles is picked at random to be topped up.
		for (int i = 0; i < typeCounter.Length; i++)
		{
			if (i != 16 && i != 11 && typeCounter[i] > 0)
			{
				if (typeCounter[i] > 2)
				{
					matchPossible = true;
					break;
				}
				else if (!matchPossible)
				{
					// Each later small kind replaces the earlier choice when one random value
					// beats another, about half the time. randTile ends as the last tile of the
					// chosen kind in allTiles.
					if (minType == -1 || Random.value > Random.value)
					{
						minType = i;
						minCount = typeCounter[i];
						for (int j = 0; j < allTiles.Count; j++)
						{
							if (allTiles[j].GetID() == minType)
							{
								randTile = allTiles[j];
							}
						}
					}
				}
			}
		}

		// A boss group of three or more glows only in the fight states listed, or while a boss
		// special ability is active.
		if (bossChain.Count > 2)
		{
			if ((bossType == BossTileType.BossType.OpenHelmet && bossInvincible == true)
						|| bossType == BossTileType.BossType.CloseDoor
						|| bossType == BossTileType.BossType.Unlock
						|| bossType == BossTileType.BossType.Escape
						|| bossSpecialActive)
			{
				ActivateBossTileGlow(true);
			}
		}

		if (matchPossible)
		{
			if (longestChain.Count < 3)
			{
				ShuffleAllTiles();
			}
		}
		else
		{
			ChangeTilesForMinMatch(minType, minCount, randTile);
		}
	}

	/// <summary>
	/// Glow and hint blink never run together: glowing stops the blink timer and turning the glow
	/// off restarts it.
	/// </summary>
	public void ActivateBossTileGlow(bool active)
	{
		if (active)
		{
			startBlink = false;
			blinkTimer = 0;
		}
		else
		{
			startBlink = true;
			blinkTimer = 0;
		}
		for (int i = 0; i < bossChain.Count; i++)
		{
			bossChain[i].transform.GetChild(0).gameObject.SetActive(active);
		}
	}

	/// <summary>
	/// Records the boss ability state and recomputes the hint, except on the first call or while
	/// the player holds a chain.
	/// </summary>
	public void ActivateBossSpecialAbility(bool active)
	{
		bossSpecialActive = active;
		if (firstTimeLoad == false && !alreadyClicking)
		{
			FindLongestChain();
		}
		else
		{
			firstTimeLoad = false;
		}
	}

	/// <summary>
	/// Converts 3 - tileCount random tiles of another kind (and not ID 16) into copies of randTile,
	/// so that kind reaches three. randChecked stops an index from being picked twice. Example: a
	/// kind with 1 tile gets 2 conversions.
	/// </summary>
	void ChangeTilesForMinMatch(int tileID, int tileCount, Tile randTile)
	{
		List<int> randChecked = new List<int>();

		for (int i = tileCount; i < 3; i++)
		{
			bool searching = true;
			do
			{
				int rand = UnityEngine.Random.Range(0, allTiles.Count);
				int curID = allTiles[rand].GetID();
				if (!randChecked.Contains(rand))
				{
					randChecked.Add(rand);
					if (tileID != curID && curID != 16)
					{
						allTiles[rand].SwapTile(randTile);
						searching = false;
					}
				}
			} while (searching);
		}

		// The converted tiles need not touch, so the recursive FindLongestChain may go on to
		// shuffle.
		UpdateAllTileNeighbors();
		FindLongestChain();
	}

	/// <summary>
	/// Shows the "no matches" text, which fades in over 0.5 s, fades out after 0.5 s and hides on
	/// completion. It then gives every movable tile a random slot from the set those tiles already
	/// occupy.
	/// </summary>
	void ShuffleAllTiles()
	{
		Debug.Log("ShuffleAllTiles");
		DOTween.Kill(NoMatchesText);
		DOTween.Kill(NoMatchesText.color);
		DOTween.Kill(NoMatchesText.transform.localScale);
		NoMatchesText.color = new Color(1, 1, 1, 0);
		NoMatchesText.transform.localScale = Vector3.zero;
		NoMatchesText.gameObject.SetActive(true);
		DOTween.To(() => { return NoMatchesText.color; },
						x => { NoMatchesText.color = x; },
								new Color(1, 1, 1, 1), 0.5f);
		DOTween.To(() => { return NoMatchesText.color; },
						x => { NoMatchesText.color = x; },
								new Color(1, 1, 1, 0), 0.5f).SetDelay(0.5f).OnComplete(HideNoMatchesText);
		NoMatchesText.transform.DOScale(Vector3.one, 0.5f);

		// Blockers and dock boss tiles keep their slots. Only the slots of the other tiles are
		// shuffled.
		List<Transform> emptySpace = new List<Transform>();
		for (int i = 0; i < allTiles.Count; i++)
		{
			if (allTiles[i].GetID() != 16 && allTiles[i].GetDockBossTile() == false)
			{
				emptySpace.Add(allTiles[i].transform.parent);
			}
		}
		for (int i = 0; i < allTiles.Count; i++)
		{
			if (allTiles[i].GetID() != 16 && allTiles[i].GetDockBossTile() == false)
			{
				// Each slot is drawn once and removed from the pool, so the tiles end in a
				// permutation of their old slots. Each tile slides to its new slot over 0.3 s.
				int rand = Random.Range(0, emptySpace.Count);
				allTiles[i].transform.parent = emptySpace[rand];
				allTiles[i].transform.DOLocalMove(Vector3.zero, 0.3f);
				emptySpace.RemoveAt(rand);
			}
		}
		for (int i = 0; i < allTiles.Count; i++)
		{
			allTiles[i].UpdateMatchingNeighbors();
		}
		// Recomputes the chain and shuffles again if no chain of three came out.
		FindLongestChain();
	}

	void HideNoMatchesText()
	{
		NoMatchesText.gameObject.SetActive(false);
	}

	/// <summary>
	/// Same flood fill as ActivateMatchingNeighbors but without visual activation, for hint search.
	/// </summary>
	void GetMatchingNeighbors(List<Tile> neighbors)
	{
		foreach (Tile t in neighbors)
		{
			if (!selectedTiles.Contains(t) && !highlightedTiles.Contains(t))
			{
				highlightedTiles.Add(t);
				GetMatchingNeighbors(t.GetMatchingNeighbors());
			}
		}
	}

	#endregion

	#region Spawning

	/// <summary>
	/// Refills emptied slots 0.25 s after a removal. It slides tiles along gravity, waits out a big
	/// hit, advances moving docks (unless dockedTile is true), settles boss docking, spawns tiles
	/// into the slots left empty at the far end, rotates gravity and recomputes the hint chain.
	/// </summary>
	IEnumerator WaitToSpawnNewTiles(List<Transform> emptySpaces, bool dockedTile = false)
	{
		yield return new WaitForSeconds(0.25f);
		List<Transform> newEmptySpaces = new List<Transform>();
		int[] emptyCount = new int[7] { 0, 0, 0, 0, 0, 0, 0 };
		for (int i = 0; i < emptySpaces.Count; i++)
		{
			if (emptySpaces[i] != null)
			{
				// A slot already filled by an earlier shift is skipped.
				if (emptySpaces[i].childCount == 0)
				{
					// ShiftEmptyIcons returns the last slot vacated at the far end of the line;
					// that slot receives the new tile.
					newEmptySpaces.Add(ShiftEmptyIcons(emptySpaces[i]));
					switch (currentGravity)
					{
						case GravityTypes.Down:
						case GravityTypes.Up:
							// Counts emptied slots per column for vertical gravity (column digit
							// at index 2 of "r_c") or per row for horizontal gravity. SpawnTile
							// uses these counts to stack falling tiles. Example: two slots emptied
							// in column 3 under Down gravity gives emptyCount[3] = 2.
							emptyCount[int.Parse(newEmptySpaces[newEmptySpaces.Count - 1].name.Substring(2, 1))]++;
							break;
						case GravityTypes.Left:
						case GravityTypes.Right:
							emptyCount[int.Parse(newEmptySpaces[newEmptySpaces.Count - 1].name.Substring(0, 1))]++;
							break;
					}
				}
			}
		}

		while (bigHit)
		{
			yield return new WaitForSeconds(0.25f);
		}

		if (!dockedTile && boardDocking != null)
		{
			// Each moving dock steps once. If its new slot holds a tile, that tile is checked for
			// a dock match right away.
			for (int i = 0; i < movingDocks.Count;)
			{
				if (movingDocks != null)
				{
					movingDocks[i].MoveToNextPosition();
					string parentName = movingDocks[i].transform.parent.name;
					if (transform.Find("Row_" + parentName.Split('_')[0] + "/" + parentName).childCount > 0)
					{
						Tile t = transform.Find("Row_" + parentName.Split('_')[0] + "/" + parentName).GetChild(0).GetComponent<Tile>();

						CheckForTileDock(t.gameObject);
					}
				}
				i++;
			}
		}

		if (bossTile != null)
		{
			CheckForDockingBossTiles();
		}

		for (int i = 0; i < newEmptySpaces.Count; i++)
		{
			if (tilesToSpawn.Count > 0)
			{
				bool didSpawnTile = false;
				int spawnIndex = 0;
				// When the queue head is a dock tile, the method searches the pending dock tiles
				// for one whose scheduled position has been reached and whose row or column
				// matches this slot.
				if (tilesToSpawn[0].GetComponent<Tile>() is DockTile)
				{
					// Number of scripted tiles already spawned.
					int index = tilesToSpawnTotal - tilesToSpawn.Count;

					for (int j = 0; j < dockTilesToSpawn.Count; j++)
					{
						spawnIndex++;
						// NextTilesIndex is 1-based, so entry k becomes eligible after k-1
						// scripted spawns.
						if (boardDocking.NextTilesIndex[dockTilesToSpawn[j]] - 1 <= index)
						{
							if (boardDocking.NextTilesIsCol[dockTilesToSpawn[j]])
							{
								if (boardDocking.NextTilesRowColIndex[dockTilesToSpawn[j]].ToString() == newEmptySpaces[i].name.Split('_')[1])
								{
									SpawnTile(newEmptySpaces[i], emptyCount, false, false, boardDocking.NextTiles[dockTilesToSpawn[j]]);
									tilesToSpawn.Remove(boardDocking.NextTiles[dockTilesToSpawn[j]]);
									dockTilesToSpawn.RemoveAt(j);
									didSpawnTile = true;
									break;
								}
							}
							else
							{
								if (boardDocking.NextTilesRowColIndex[dockTilesToSpawn[j]].ToString() == newEmptySpaces[i].name.Split('_')[0])
								{
									SpawnTile(newEmptySpaces[i], emptyCount, false, false, boardDocking.NextTiles[dockTilesToSpawn[j]]);
									tilesToSpawn.Remove(boardDocking.NextTiles[dockTilesToSpawn[j]]);
									dockTilesToSpawn.RemoveAt(j);
									didSpawnTile = true;
									break;
								}
							}
						}
					}
				}
				// With no fitting dock tile, spawnIndex has counted the dock entries scanned, and
				// the queue entry at that index spawns instead. A name of "Blocker" spawns a
				// covered tile.
				if (!didSpawnTile)
				{
					if (tilesToSpawn[spawnIndex].GetComponent<Tile>().name == "Blocker")
					{
						SpawnTile(newEmptySpaces[i], emptyCount, false, true, tilesToSpawn[spawnIndex]);
					}
					else
					{
						SpawnTile(newEmptySpaces[i], emptyCount, false, false, tilesToSpawn[spawnIndex]);
					}
					tilesToSpawn.RemoveAt(spawnIndex);
				}
			}
			else
			{
				// An empty script falls back to random weighted spawning.
				SpawnTile(newEmptySpaces[i], emptyCount);
			}
		}

		emptySpaces.Clear();

		// Moves gravity to the next enabled direction in GravityTypes order, wrapping from Right
		// to Down. Example: with only Down and Left enabled, refills alternate Down, Left, Down.
		do
		{
			currentGravity++;
			if (currentGravity > GravityTypes.Right)
				currentGravity = GravityTypes.Down;
		} while (tileDirections[(int)currentGravity] == false);

		foreach (Tile tile in allTiles)
		{
			tile.UpdateMatchingNeighbors();
		}
		FindLongestChain();
	}

	/// <summary>
	/// Places one tile in parent: the given spawn prefab, or a weighted random choice. A blocker
	/// choice becomes a covered tile. Outside the initial build, the tile starts off-board and
	/// falls in. An occupied slot is skipped unless initial is true.
	/// </summary>
	void SpawnTile(Transform parent, int[] emptyCount, bool initial = false, bool blockerTile = false, GameObject spawn = null)
	{
		if (parent.childCount > 0 && initial == false)
		{
			return;
		}

		int rand = 0;
		// The difference of the last two cumulative entries is the special tile's own weight. A
		// value below 1 is read as a fraction and turned into a percentage: 0.05 becomes 5.
		float specialPercentage = totalPercentages[TilePrefabs.Length - 1] - totalPercentages[TilePrefabs.Length - 2];
		if (specialPercentage < 1)
		{
			specialPercentage *= 100;
		}
		// The int overload returns 0–99, so a weight of 5 hits on rolls 0–4, 5% of the time.
		float specialRoll = Random.Range(0, 100);
		if (specialRoll < specialPercentage)
		{
			rand = TilePrefabs.Length - 1;
			if (SaveController.Instance.TutorialLeoSpecial == false)
			{
				SaveController.Instance.addSpecialUnused();
			}
		}
		else
		{
			// Draws a point in [0, total normal weight] and takes the first prefab whose
			// cumulative range contains it. Example: cumulative 30, 60, 90 with a draw of 45 picks
			// index 1. A draw that fits no range leaves index 0.
			float totalNormal = totalPercentages[TilePrefabs.Length - 2];
			float curPercent = totalNormal * UnityEngine.Random.value;
			for (int i = 0; i < TilePrefabs.Length - 1; i++)
			{
				if (i != 0)
				{
					if (totalPercentages[i - 1] <= curPercent && totalPercentages[i] > curPercent)
					{
						rand = i;
						break;
					}
				}
				else
				{
					if (totalPercentages[0] > curPercent)
					{
						rand = 0;
						break;
					}
				}
			}
		}
		GameObject randTile = null;
		if (spawn == null)
		{
			randTile = InstantiateObject(TilePrefabs[rand], "Tiles");
		}
		else
		{
			// When bossTile is set, scripted "Weapon" and "Special" entries use the player's
			// current tiles.
			if (bossTile != null)
			{
				string name = spawn.GetComponent<Tile>().TileName.Split('_')[0];
				if (name == "Weapon")
				{
					spawn = currentWeapon;
				}
				else if (name == "Special")
				{
					spawn = currentSpecial;
				}
			}
			randTile = InstantiateObject(spawn, "Tiles");
		}
		// A prefab named "Blocker" is never placed bare. Another non-blocker prefab is drawn at
		// random and wrapped in a blocker below.
		if (randTile.GetComponent<Tile>().TileName == "Blocker")
		{
			blockerTile = true;
			int blockerRand = 0;
			string tileName = "Blocker";
			Tile t = null;
			do
			{
				blockerRand = UnityEngine.Random.Range(0, TilePrefabs.Length);
				t = TilePrefabs[blockerRand].GetComponent<Tile>();
				tileName = t.TileName;
			} while (tileName == "Blocker");
			PoolObject(randTile, "Tiles");
			randTile = InstantiateObject(TilePrefabs[blockerRand], "Tiles");
		}
		randTile.transform.parent = parent;
		randTile.transform.localPosition = Vector3.zero;

		randTile.transform.localEulerAngles = Vector3.zero;
		randTile.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);

		GameObject itemIcon = null;
		// Uncovered tiles go straight into allTiles.
		if (!blockerTile)
		{
			randTile.GetComponent<Tile>().Init(itemIcon, hackLevel, false, supportIndexOrder);
			allTiles.Add(randTile.GetComponent<Tile>());
			randTile.transform.localEulerAngles = Vector3.zero;
		}
		else
		{
			// The chosen tile is nested under a blocker wrapper at z -1 and scale 0.8. Only the
			// wrapper joins allTiles, which is why StartInput rejects tiles whose parent is a
			// Tile.
			randTile.GetComponent<Tile>().Init(itemIcon, hackLevel, true, supportIndexOrder);
			gameplayManager.GetBlockerInfo(out BlockerTile, out BlockerMaterial, out BlockerBreakParticle);
			GameObject newTile = Instantiate(BlockerTile);
			newTile.transform.parent = parent;
			newTile.transform.localPosition = new Vector3(0, 0, -1);
			newTile.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
			randTile.transform.parent = newTile.transform;
			randTile.transform.localScale = Vector3.one;
			newTile.GetComponent<Tile>().Init(itemIcon, hackLevel, false, supportIndexOrder);
			newTile.GetComponent<Tile>().SetBlockerCoveredTile(randTile.GetComponent<Tile>(), BlockerMaterial);
			randTile = newTile;
			allTiles.Add(randTile.GetComponent<Tile>());
		}
		if (initial == false)
		{
			AudioController.Play("sfx_new_tile_drop");
			// Starts the tile beyond the board edge on the gravity side, stacked by how many slots
			// in that line still wait. The count then drops so the next tile starts one step
			// closer. Example with Down: two empty slots in a column give starts at y 2.1 and then
			// 1.4.
			switch (currentGravity)
			{
				case GravityTypes.Down:
					randTile.transform.position = new Vector3(randTile.transform.position.x, 0.7f + 0.7f * emptyCount[int.Parse(parent.name.Substring(2, 1))], randTile.transform.position.z);
					emptyCount[int.Parse(parent.name.Substring(2, 1))]--;
					break;
				case GravityTypes.Left:
					randTile.transform.position = new Vector3(2.1f + 0.7f * emptyCount[int.Parse(parent.name.Substring(0, 1))], randTile.transform.position.y, randTile.transform.position.z);
					emptyCount[int.Parse(parent.name.Substring(0, 1))]--;
					break;
				case GravityTypes.Up:
					randTile.transform.position = new Vector3(randTile.transform.position.x, -3.5f - 0.7f * emptyCount[int.Parse(parent.name.Substring(2, 1))], randTile.transform.position.z);
					emptyCount[int.Parse(parent.name.Substring(2, 1))]--;
					break;
				case GravityTypes.Right:
					randTile.transform.position = new Vector3(-2.1f - 0.7f * emptyCount[int.Parse(parent.name.Substring(0, 1))], randTile.transform.position.y, randTile.transform.position.z);
					emptyCount[int.Parse(parent.name.Substring(0, 1))]--;
					break;
			}
			// After the fall the tile starts floating, unless it is ID 16.
			randTile.transform.DOLocalMove(Vector3.zero, fallTime).SetEase(Ease.InElastic, 0, elasticPeriod).OnComplete(() =>
			{
				StartTileFloat(randTile);
			});
		}
		else if (!blockerTile && randTile.GetComponent<Tile>().GetDockBossTile() == false)
		{
			randTile.GetComponent<Tile>().StartTileFloat();
		}
		randTile.transform.localEulerAngles = Vector3.zero;
	}

	/// <summary>
	/// Reuses a pooled child whose name, with its last seven characters (the "(Clone)" suffix Unity
	/// adds) removed, equals the prefab's name. Otherwise it instantiates a new copy. The reused
	/// object is unparented and activated.
	/// </summary>
	GameObject InstantiateObject(GameObject g, string type)
	{
		for (int i = 0; i < Pools.Find(type).childCount; i++)
		{
			GameObject currentObj = Pools.Find(type).GetChild(i).gameObject;
			if (g.name == currentObj.name.Substring(0, currentObj.name.Length - 7))
			{
				currentObj.transform.parent = null;
				currentObj.SetActive(true);
				return currentObj;
			}
		}
		return Object.Instantiate(g);
	}

	void PoolObject(GameObject g, string type)
	{
		// Passes the object to Destroy; it is not kept for reuse.
		Destroy(g);
	}

	/// <summary>
	/// Covers a live tile with a blocker in place. The wrapper enters allTiles in place of the old
	/// tile, and its neighbors are refreshed by coroutine.
	/// </summary>
	public void ChangeTileToBlocker(Tile oldTile)
	{
		gameplayManager.GetBlockerInfo(out BlockerTile, out BlockerMaterial, out BlockerBreakParticle);

		GameObject newTile = InstantiateObject(BlockerTile, "Tiles");
		newTile.transform.parent = oldTile.transform.parent;
		newTile.transform.localPosition = new Vector3(0, 0, -1);
		newTile.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
		// Every wrapper child is re-enabled, in case a reused wrapper comes back with some of them
		// turned off.
		for (int i = 0; i < newTile.transform.childCount; i++)
		{
			newTile.transform.GetChild(i).gameObject.SetActive(true);
		}
		oldTile.transform.parent = newTile.transform;
		oldTile.transform.localScale = Vector3.one;
		oldTile.KillTweens();

		newTile.GetComponent<Tile>().Init(null, hackLevel, false, supportIndexOrder);
		newTile.GetComponent<Tile>().SetBlockerCoveredTile(oldTile, BlockerMaterial);
		StartCoroutine(newTile.GetComponent<Tile>().UpdateNeighborsNeighbors());
		allTiles.Remove(oldTile);
		allTiles.Add(newTile.GetComponent<Tile>());
	}

	/// <summary>
	/// Builds the border frame for an empty board space. In neighbors, false marks a side or corner
	/// that is also empty space and true marks one that is not. Sides facing empty neighbors are
	/// hidden, and corner pieces are adjusted where sides and diagonals meet. The row and column
	/// come from single digits of the slot name.
	/// </summary>
	void SetEmptyTile(Transform parent, Dictionary<string, bool> neighbors)
	{
		GameObject empty = Object.Instantiate(this.EmptyTile);
		List<string> outsideNeighbors = new List<string>();
		List<string> insideNeighbors = new List<string>();
		empty.transform.parent = parent;
		int row = int.Parse(parent.name.Substring(0, 1));
		int col = int.Parse(parent.name.Substring(2, 1));
		// On the outer rows and columns, the outward side piece is hidden and both flanking pieces
		// use the faded sprite, one of them flipped.
		switch (row)
		{
			case 0:
				empty.transform.Find("Top").gameObject.SetActive(false);
				empty.transform.Find("Left").GetComponent<SpriteRenderer>().sprite = FadedConnectionLine;
				empty.transform.Find("Right").GetComponent<SpriteRenderer>().sprite = FadedConnectionLine;
				empty.transform.Find("Right").localEulerAngles += new Vector3(0, 0, 180);
				empty.transform.Find("Right").localScale = new Vector3(1, -1, 1);
				break;
			case 5:
				empty.transform.Find("Bottom").gameObject.SetActive(false);
				empty.transform.Find("Left").GetComponent<SpriteRenderer>().sprite = FadedConnectionLine;
				empty.transform.Find("Right").GetComponent<SpriteRenderer>().sprite = FadedConnectionLine;
				empty.transform.Find("Left").localEulerAngles += new Vector3(0, 0, 180);
				empty.transform.Find("Left").localScale = new Vector3(1, -1, 1);
				break;
		}
		switch (col)
		{
			case 0:
				empty.transform.Find("Left").gameObject.SetActive(false);
				empty.transform.Find("Top").GetComponent<SpriteRenderer>().sprite = FadedConnectionLine;
				empty.transform.Find("Bottom").GetComponent<SpriteRenderer>().sprite = FadedConnectionLine;
				empty.transform.Find("Top").localEulerAngles += new Vector3(0, 0, 180);
				empty.transform.Find("Top").localScale = new Vector3(1, -1, 1);
				break;
			case 5:
				empty.transform.Find("Right").gameObject.SetActive(false);
				empty.transform.Find("Top").GetComponent<SpriteRenderer>().sprite = FadedConnectionLine;
				empty.transform.Find("Bottom").GetComponent<SpriteRenderer>().sprite = FadedConnectionLine;
				empty.transform.Find("Bottom").localEulerAngles += new Vector3(0, 0, 180);
				empty.transform.Find("Bottom").localScale = new Vector3(1, -1, 1);
				break;
		}
		Debug.Log(parent);
		// Each side or corner piece is shown only when the neighbor there is not empty space.
		foreach (KeyValuePair<string, bool> neighbor in neighbors)
		{
			empty.transform.Find(neighbor.Key).gameObject.SetActive(neighbor.Value);
			if (!neighbor.Value)
			{
				outsideNeighbors.Add(neighbor.Key);
			}
			else
			{
				insideNeighbors.Add(neighbor.Key);
			}
		}

		//clean up the outside neightbors
		string s;
		// Corner pieces next to a side facing empty space are hidden.
		for (int i = 0; i < outsideNeighbors.Count; i++)
		{
			s = outsideNeighbors[i];
			if (s != null)
			{
				switch (s)
				{
					case "Bottom":
						empty.transform.Find("BottomLeft").gameObject.SetActive(false);
						empty.transform.Find("BottomRight").gameObject.SetActive(false);
						break;
					case "Right":
						empty.transform.Find("TopRight").gameObject.SetActive(false);
						empty.transform.Find("BottomRight").gameObject.SetActive(false);
						break;
					case "Top":
						empty.transform.Find("TopRight").gameObject.SetActive(false);
						empty.transform.Find("TopLeft").gameObject.SetActive(false);
						break;
					case "Left":
						empty.transform.Find("TopLeft").gameObject.SetActive(false);
						empty.transform.Find("BottomLeft").gameObject.SetActive(false);
						break;
				}
			}
		}

		// Where a side is shown but the side next to it faces empty space while the diagonal
		// between them does not, that corner is drawn with ShortPiece at a fixed offset and angle.
		for (int i = 0; i < insideNeighbors.Count; i++)
		{
			s = insideNeighbors[i];
			if (s != null)
			{
				switch (s)
				{
					case "Bottom":
						if (!insideNeighbors.Contains("Left") && insideNeighbors.Contains("BottomLeft"))
						{
							Transform corner = empty.transform.Find("BottomLeft");
							corner.GetComponent<SpriteRenderer>().sprite = empty.GetComponent<EmptyTile>().ShortPiece;
							corner.localEulerAngles = Vector3.zero;
							corner.localPosition = new Vector3(-1.692f, -2.105f, 0f);
							corner.gameObject.SetActive(true);
						}
						if (!insideNeighbors.Contains("Right") && insideNeighbors.Contains("BottomRight"))
						{
							Transform corner = empty.transform.Find("BottomRight");
							corner.GetComponent<SpriteRenderer>().sprite = empty.GetComponent<EmptyTile>().ShortPiece;
							corner.localEulerAngles = Vector3.zero;
							corner.localPosition = new Vector3(1.692f, -2.105f, 0f);
							corner.gameObject.SetActive(true);
						}
						break;
					case "Right":
						if (!insideNeighbors.Contains("Top") && insideNeighbors.Contains("TopRight"))
						{
							Transform corner = empty.transform.Find("TopRight");
							corner.GetComponent<SpriteRenderer>().sprite = empty.GetComponent<EmptyTile>().ShortPiece;
							corner.localEulerAngles = new Vector3(0f, 0f, 90f);
							corner.localPosition = new Vector3(2.105f, 1.692f, 0f);
							corner.gameObject.SetActive(true);
						}
						if (!insideNeighbors.Contains("Bottom") && insideNeighbors.Contains("BottomRight"))
						{
							Transform corner = empty.transform.Find("BottomRight");
							corner.GetComponent<SpriteRenderer>().sprite = empty.GetComponent<EmptyTile>().ShortPiece;
							corner.localEulerAngles = new Vector3(0f, 0f, 90f);
							corner.localPosition = new Vector3(2.105f, -1.692f, 0f);
							corner.gameObject.SetActive(true);
						}
						break;
					case "Top":
						if (!insideNeighbors.Contains("Left") && insideNeighbors.Contains("TopLeft"))
						{
							Transform corner = empty.transform.Find("TopLeft");
							corner.GetComponent<SpriteRenderer>().sprite = empty.GetComponent<EmptyTile>().ShortPiece;
							corner.localPosition = new Vector3(-1.692f, 2.105f, 0f);
							corner.localEulerAngles = Vector3.zero;
							corner.gameObject.SetActive(true);
						}
						if (!insideNeighbors.Contains("Right") && insideNeighbors.Contains("TopRight"))
						{
							Transform corner = empty.transform.Find("TopRight");
							corner.GetComponent<SpriteRenderer>().sprite = empty.GetComponent<EmptyTile>().ShortPiece;
							corner.localPosition = new Vector3(1.692f, 2.105f, 0f);
							corner.localEulerAngles = Vector3.zero;
							corner.gameObject.SetActive(true);
						}
						break;
					case "Left":
						if (!insideNeighbors.Contains("Top") && insideNeighbors.Contains("TopLeft"))
						{
							Transform corner = empty.transform.Find("TopLeft");
							corner.GetComponent<SpriteRenderer>().sprite = empty.GetComponent<EmptyTile>().ShortPiece;
							corner.localEulerAngles = new Vector3(0f, 0f, 90f);
							corner.localPosition = new Vector3(-2.105f, 1.692f, 0f);
							corner.gameObject.SetActive(true);
						}
						if (!insideNeighbors.Contains("Bottom") && insideNeighbors.Contains("BottomLeft"))
						{
							Transform corner = empty.transform.Find("BottomLeft");
							corner.GetComponent<SpriteRenderer>().sprite = empty.GetComponent<EmptyTile>().ShortPiece;
							corner.localEulerAngles = new Vector3(0f, 0f, 90f);
							corner.localPosition = new Vector3(-2.105f, -1.692f, 0f);
							corner.gameObject.SetActive(true);
						}
						break;
				}
			}
		}
		//we look at the outside first
		//go backwards since we're removing items from the list itself
		for (int i = outsideNeighbors.Count - 1; i >= 0; i--)
		{
			if (outsideNeighbors[i] == "Top" || outsideNeighbors[i] == "Bottom")
			{
				//grab the top or bottom string
				string vertical = outsideNeighbors[i];
				//remove it, so we don't look for it any more
				outsideNeighbors.RemoveAt(i);
				//go backwards over the rest, since we're gonna remove items from the list itself
				for (int j = outsideNeighbors.Count - 1; j >= 0; j--)
				{
					// For each pair of empty vertical and horizontal sides whose diagonal key is
					// not also marked empty, the corner is re-enabled. It moves 0.589 outward
					// along its own quadrant and turns 180 degrees.
					if (outsideNeighbors[j] == "Left" || outsideNeighbors[j] == "Right")
					{
						//grab the string
						string horiztonal = outsideNeighbors[j];
						//we've found a corner
						if (!outsideNeighbors.Contains(vertical + horiztonal))
						{
							//grab the corner object
							empty.transform.Find(vertical + horiztonal).gameObject.SetActive(true);
							//how many spaces we're gonna move it
							float offset = 0.589f;
							if (empty.transform.Find(vertical + horiztonal).localPosition.x > 0)
							{
								if (empty.transform.Find(vertical + horiztonal).localPosition.y > 0)
								{
									empty.transform.Find(vertical + horiztonal).localPosition += new Vector3(offset, offset, 0);
								}
								else
								{
									empty.transform.Find(vertical + horiztonal).localPosition += new Vector3(offset, -offset, 0);
								}
							}
							else
							{
								if (empty.transform.Find(vertical + horiztonal).localPosition.y > 0)
								{
									empty.transform.Find(vertical + horiztonal).localPosition += new Vector3(-offset, offset, 0);
								}
								else
								{
									empty.transform.Find(vertical + horiztonal).localPosition += new Vector3(-offset, -offset, 0);
								}
							}
							empty.transform.Find(vertical + horiztonal).localEulerAngles += new Vector3(0, 0, 180);
						}
					}
				}
			}
		}

		// Placed 1 unit in front of the slot on z and scaled to fit the slot.
		empty.transform.localPosition = new Vector3(0, 0, -1);
		empty.transform.localScale = new Vector3(0.404f, 0.404f, 1f);
		this.emptyTiles.Add(empty.GetComponent<EmptyTile>());
	}

	void StartTileFloat(GameObject g)
	{
		// ID 16 tiles do not float.
		if (g.GetComponent<Tile>().GetID() != 16)
		{
			g.GetComponent<Tile>().StartTileFloat();
		}
	}

	/// <summary>
	/// Fills the empty slot parent by pulling in the nearest tile from the side gravity comes from,
	/// then repeats for the slot that tile left. It returns the slot where the chain of moves ends.
	/// Slots whose first child is not a Tile, such as empty spaces, are passed over. With Down:
	/// column 2, row 4 empty, tiles in rows 3 and 1: row 3 moves to 4, row 1 moves to 3, and the
	/// method returns row 1 (or higher if more tiles lie above).
	/// </summary>
	Transform ShiftEmptyIcons(Transform parent)
	{
		int row = int.Parse(parent.name.Substring(0, 1));
		int col = int.Parse(parent.name.Substring(2, 1));
		Transform t = parent;
		switch (currentGravity)
		{
			case GravityTypes.Down:
				for (int i = row - 1; i >= 0; i--)
				{
					Transform next = transform.Find("Row_" + i).Find(i + "_" + col);
					if (next.childCount != 0 && next.GetChild(0).GetComponent<Tile>())
					{
						ShiftIcon(next, parent);
						t = ShiftEmptyIcons(next);
						break;
					}
				}
				break;
			case GravityTypes.Left:
				for (int i = col + 1; i < 6; i++)
				{
					Transform next = transform.Find("Row_" + row).Find(row + "_" + i);
					if (next.childCount != 0 && next.GetChild(0).GetComponent<Tile>())
					{
						ShiftIcon(next, parent);
						t = ShiftEmptyIcons(next);
						break;
					}
				}
				break;
			case GravityTypes.Up:
				for (int i = row + 1; i < 6; i++)
				{
					Transform next = transform.Find("Row_" + i).Find(i + "_" + col);
					if (next.childCount != 0 && next.GetChild(0).GetComponent<Tile>())
					{
						ShiftIcon(next, parent);
						t = ShiftEmptyIcons(next);
						break;
					}
				}
				break;
			case GravityTypes.Right:
				for (int i = col - 1; i >= 0; i--)
				{
					Transform next = transform.Find("Row_" + row).Find(row + "_" + i);
					if (next.childCount != 0 && next.GetChild(0).GetComponent<Tile>())
					{
						ShiftIcon(next, parent);
						t = ShiftEmptyIcons(next);
						break;
					}
				}
				break;
		}
		// Returns parent itself when no tile lies upstream.
		return t;
	}

	/// <summary>
	/// Moves the first tile of slot t into parent and tweens it to center, cancelling its older
	/// tweens first. On dock levels the tile is checked against the dock at its new slot after it
	/// lands.
	/// </summary>
	void ShiftIcon(Transform t, Transform parent)
	{
		t.GetChild(0).parent = parent;
		DOTween.Kill(parent.GetChild(0));
		if (boardDocking == null)
		{
			parent.GetChild(0).DOLocalMove(Vector3.zero, fallTime).SetEase(Ease.InElastic, 0, elasticPeriod);
		}
		else if (parent.childCount > 0)
		{
			parent.GetChild(0).DOLocalMove(Vector3.zero, fallTime).SetEase(Ease.InElastic, 0, elasticPeriod).OnComplete(() =>
			{
				CheckForTileDock(parent.GetChild(0).gameObject);
			});
		}
	}

	/// <summary>
	/// Docks the tile g when the ZoneBoard slot under it holds a dock of the matching kind. The
	/// tile is pulled out of any chain, a particle and a multiplier popup play, and gameplayManager
	/// is told. A non-permanent dock is removed. The slot is then refilled without advancing the
	/// moving docks.
	/// </summary>
	void CheckForTileDock(GameObject g)
	{
		string name = g.transform.parent.name;
		string row = name.Split('_')[0];
		Transform t = ZoneBoard.transform.Find("Row_" + row + "/" + name);
		if (t.childCount > 0 && t.GetChild(0).GetComponent<TileDock>() != null)
		{
			// Maps each dock kind to the tile ID it accepts. -1 matches no tile.
			int matchID = -1;
			switch (t.GetChild(0).GetComponent<TileDock>().DockType)
			{
				case BoardDocking.BoardDockingType.Punch:
					matchID = 0;
					break;
				case BoardDocking.BoardDockingType.Kick:
					matchID = 1;
					break;
				case BoardDocking.BoardDockingType.Weapon:
					matchID = 3;
					break;
				case BoardDocking.BoardDockingType.Support:
					matchID = 8;
					break;
				case BoardDocking.BoardDockingType.Health:
					matchID = 5;
					break;
				case BoardDocking.BoardDockingType.Block:
					matchID = 4;
					break;
				case BoardDocking.BoardDockingType.Zemulaks:
					matchID = 17;
					break;
			}
			if (matchID == g.GetComponent<Tile>().GetID())
			{
				// A tile caught mid-chain is dropped from the selection and the chain is released
				// before the tile docks.
				if (selectedTiles.Contains(g.GetComponent<Tile>()))
				{
					selectedTiles.Remove(g.GetComponent<Tile>());
					ReleasedInput(Vector3.zero);
				}
				g.GetComponent<Tile>().SetIsDocking();

				GameObject dockPObj = InstantiateObject(DockParticlePrefab, "Particles");
				dockPObj.transform.position = g.transform.position;
				ParticleSystem.MainModule dockMain = dockPObj.GetComponent<ParticleSystem>().main;
				dockMain.startColor = t.GetChild(0).GetComponent<TileDock>().GetColor();
				ParticleSystem.MainModule dockChildMain = dockPObj.transform.GetChild(0).GetComponent<ParticleSystem>().main;
				dockChildMain.startColor = t.GetChild(0).GetComponent<TileDock>().GetColor();
				StartCoroutine(WaitToPool(dockPObj, "Particles", 1));

				// The popup shows "x" plus the dock's multiplier, scales up over 1 s, fades in
				// over 0.5 s and fades out from 1 s.
				DockedMultiplierText.transform.DOKill();
				DockedMultiplierText.transform.position = g.transform.position;
				DockedMultiplierText.text = "x" + t.GetChild(0).GetComponent<TileDock>().Multiplier;
				DockedMultiplierText.color = new Color(DockedMultiplierText.color.r, DockedMultiplierText.color.g, DockedMultiplierText.color.b, 0);
				DockedMultiplierText.transform.localScale = Vector3.zero;
				DockedMultiplierText.transform.DOScale(new Vector3(0.03f, 0.03f, 0.03f), 1f);
				DOTween.To(() => { return DockedMultiplierText.color; },
								x => { DockedMultiplierText.color = x; },
								new Color(DockedMultiplierText.color.r, DockedMultiplierText.color.g, DockedMultiplierText.color.b, 1), 0.5f);
				DOTween.To(() => { return DockedMultiplierText.color; },
								x => { DockedMultiplierText.color = x; },
								new Color(DockedMultiplierText.color.r, DockedMultiplierText.color.g, DockedMultiplierText.color.b, 0), 0.5f).SetDelay(1);
				gameplayManager.TileDocked(t.GetChild(0).GetComponent<TileDock>().DockType, t.GetChild(0).GetComponent<TileDock>().Multiplier, g.GetComponent<Tile>());
				List<Transform> emptySpaces = new List<Transform>();
				emptySpaces.Add(g.transform.parent);
				allTiles.Remove(g.GetComponent<Tile>());
				if (selectedTiles.Contains(g.GetComponent<Tile>()))
				{
					selectedTiles.Remove(g.GetComponent<Tile>());
					ReleasedInput(Vector3.zero);
				}
				Destroy(g);
				// Non-permanent docks are used once: they leave movingDocks and are destroyed.
				if (!t.GetChild(0).GetComponent<TileDock>().IsPermanent)
				{
					Debug.Log("Before: movingDocks.Count: " + movingDocks.Count);
					if (movingDocks.Contains(t.GetChild(0).GetComponent<TileDock>()))
					{
						movingDocks.Remove(t.GetChild(0).GetComponent<TileDock>());
					}
					Debug.Log("After: movingDocks.Count: " + movingDocks.Count);
					Destroy(t.GetChild(0).gameObject);
				}
				UpdateAllTileNeighbors();
				Debug.Log("CheckForTileDock");
				StartCoroutine(WaitToSpawnNewTiles(emptySpaces, true));
			}
		}
	}

	#endregion

	#region challenge variables

	GameObject captainZombieParticle;

	/// <summary>
	/// Callback for the remote load in Init. It parks the loaded object at -1000 on every axis.
	/// ReleasedInput then instantiates it as a template for boss-dot particles.
	/// </summary>
	void SetCaptainZombieParticle(GameObject obj)
	{
		captainZombieParticle = obj;
		captainZombieParticle.transform.position = new Vector3(-1000, -1000, -1000);
	}

	#endregion

	/// <summary>
	/// Sets up one level. The order is: spawn prefabs, boss state, turtle name, zone layout, docks,
	/// support order, cumulative spawn weights, scripted queue, initial board, gravity, tutorial
	/// settings. Restart must already have created the lists and found the scene objects used here.
	/// </summary>
	public void Init(Turtle playerCharacter, LevelData data, SystemHack hackData)
	{
		paused = false;
		// Only level number 36 loads this remote asset.
		if (data.LevelNumber == 36)
		{
			RemotePackageManager.Load("CaptainZombieParticle").Get<GameObject>(SetCaptainZombieParticle);
		}

		// One extra slot for the special tile, plus one for support characters and one for the
		// boss.
		int otherSpawnCount = 1;
		if (data.UsesSupportCharacters)
		{
			otherSpawnCount++;
		}
		if (data.BossLevel)
		{
			otherSpawnCount++;
		}
		TilePrefabs = new GameObject[data.Tiles.Length + otherSpawnCount];
		for (int i = 0; i < TilePrefabs.Length - otherSpawnCount; i++)
		{
			TilePrefabs[i] = data.Tiles[i].gameObject;
			// Level tiles named "Weapon…" are replaced by the player's own weapon variant.
			if (TilePrefabs[i].GetComponent<Tile>().TileName.Split('_')[0] == "Weapon")
			{
				switch (playerCharacter.GameplayPrefab.name)
				{
					case "Don":
						TilePrefabs[i] = WeaponTiles[0];
						break;
					case "Leo":
						TilePrefabs[i] = WeaponTiles[1];
						break;
					case "Mikey":
						TilePrefabs[i] = WeaponTiles[2];
						break;
					case "Raph":
						TilePrefabs[i] = WeaponTiles[3];
						break;
				}
			}
		}

		int bossIndex = TilePrefabs.Length - otherSpawnCount;
		// Read on every level, so data.BossTile needs at least one element even on levels without
		// a boss.
		bossTile = data.BossTile[0];
		if (data.BossLevel)
		{
			TilePrefabs[bossIndex] = data.BossTile[0].gameObject;
			bossTilesNeeded = data.BossTile[0].FullChargeCount;
			currentBossTiles = 0;
			switch (((BossTileType)data.BossTile[0].TileType).BossFightType)
			{
				case BossTileType.BossType.NoDamage:
				case BossTileType.BossType.Escape:
					break;
				case BossTileType.BossType.CloseDoor:
					break;
				case BossTileType.BossType.Unlock:
					bossTileMaxAmount = 3;
					break;
				// These two fight types start with the boss protected until a charge opens it.
				case BossTileType.BossType.OpenHelmet:
				case BossTileType.BossType.ShowWeakspot:
					bossInvincible = true;
					break;
			}
		}

		currentSpecial = playerCharacter.SpecialTile.gameObject;
		currentWeapon = playerCharacter.WeaponTile.gameObject;
		switch (playerCharacter.TurtleName)
		{
			case "Leonardo":
				currentTurtleName = "leo";
				break;
			case "Raphael":
				currentTurtleName = "raph";
				break;
			case "Donatello":
				currentTurtleName = "donnie";
				break;
			case "Michelangelo":
				currentTurtleName = "mikey";
				break;
		}

		#region Setup Boardzones

		BoardZoneList zoneList = data.boardZone;
		// Stops any zone rotation from a previous level, then destroys that level's zone markers.
		StopCoroutine("WaitToSwapZone");
		currentZoneIndex = 0;
		for (int i = 0; i < currentZones.Count; i++)
		{
			Destroy(currentZones[i]);
		}
		currentZones.Clear();
		for (int i = 0; i < currentZoneCanvasObjects.Count; i++)
		{
			Destroy(currentZoneCanvasObjects[i]);
		}
		currentZoneCanvasObjects.Clear();
		boardZones = new List<BoardZone>();
		List<int> minRow = new List<int>();
		List<int> maxRow = new List<int>();
		List<int> minCol = new List<int>();
		List<int> maxCol = new List<int>();
		if (zoneList != null)
		{
			boardZones = zoneList.BoardZones;

			for (int i = 0; i < boardZones[currentZoneIndex].boardZoneType.Count; i++)
			{
				// The start values 6 and 0 act as sentinels. A zone type with no cells keeps
				// minRow 6 and gets no canvas panel below.
				minRow.Add(6);
				maxRow.Add(0);
				minCol.Add(6);
				maxCol.Add(0);
			}

			for (int i = 0; i < 6; i++)
			{
				for (int j = 0; j < 6; j++)
				{
					Transform spot = ZoneBoard.transform.Find("Row_" + i + "/" + i + "_" + j);
					// Grid data is row-major: cell (i, j) is at index i·6 + j.
					int spaceType = boardZones[currentZoneIndex].SpaceType[(i * 6) + j];
					if (boardZones[currentZoneIndex].FilledSpace[(i * 6) + j] == true)
					{
						GameObject go = new GameObject();
						go.transform.parent = spot;
						go.transform.localPosition = Vector3.zero;
						go.AddComponent<SpriteRenderer>();
						go.AddComponent<TileZone>();
						go.layer = 8;
						go.GetComponent<TileZone>().UpdateTileZone(boardZones[currentZoneIndex].boardZoneType[spaceType],
								boardZones[currentZoneIndex].BoardZoneMultiplier[spaceType], boardZones[currentZoneIndex].LifeTime);
						currentZones.Add(go);

						if (i < minRow[spaceType])
						{
							minRow[spaceType] = i;
						}
						if (i > maxRow[spaceType])
						{
							maxRow[spaceType] = i;
						}
						if (j < minCol[spaceType])
						{
							minCol[spaceType] = j;
						}
						if (j > maxCol[spaceType])
						{
							maxCol[spaceType] = j;
						}
					}
				}
			}

			if (ZoneCanvas.childCount > 0)
			{
				Destroy(ZoneCanvas.GetChild(0).gameObject);
			}
			for (int i = 0; i < minRow.Count; i++)
			{
				if (minRow[i] != 6)
				{
					GameObject zone = Object.Instantiate(ZoneCanvasZonePrefab);
					zone.transform.parent = ZoneCanvas;
					// The panel is centered midway between the bounding box's corner slots and
					// sized 0.9 per cell. Example: columns 1–3 in one row give 2.7 × 0.9.
					float xPos = ZoneBoard.transform.Find("Row_" + minRow[i] + "/" + minRow[i] + "_" + minCol[i]).localPosition.x + (((ZoneBoard.transform.Find("Row_" + maxRow[i] + "/" + maxRow[i] + "_" + maxCol[i]).localPosition.x -
																	ZoneBoard.transform.Find("Row_" + minRow[i] + "/" + minRow[i] + "_" + minCol[i]).localPosition.x)) / 2);
					float yPos = ZoneBoard.transform.Find("Row_" + minRow[i]).localPosition.y + (((ZoneBoard.transform.Find("Row_" + maxRow[i]).localPosition.y -
																	ZoneBoard.transform.Find("Row_" + minRow[i]).localPosition.y)) / 2);
					zone.transform.localPosition = new Vector3(xPos, yPos, 0);
					zone.transform.Find("Empty").GetComponent<RectTransform>().sizeDelta = new Vector3((maxCol[i] - minCol[i] + 1) * 0.9f, (maxRow[i] - minRow[i] + 1) * 0.9f, 1);
					zone.transform.Find("Full").GetComponent<RectTransform>().sizeDelta = new Vector3((maxCol[i] - minCol[i] + 1) * 0.9f, (maxRow[i] - minRow[i] + 1) * 0.9f, 1);
					zone.transform.Find("Full/Number").GetComponent<TextMeshProUGUI>().text = "x" + boardZones[currentZoneIndex].BoardZoneMultiplier[i];
					currentZoneCanvasObjects.Add(zone);
				}
			}
		}
		#endregion

		#region Setup Dockings
		// Removes every dock left from a previous level before building new ones.
		foreach (TileDock dock in ZoneBoard.GetComponentsInChildren<TileDock>())
		{
			Destroy(dock.gameObject);
		}
		movingDocks.Clear();
		boardDocking = data.boardDocking;

		if (boardDocking != null)
		{
			for (int i = 0; i < 6; i++)
			{
				for (int j = 0; j < 6; j++)
				{
					Transform spot = ZoneBoard.transform.Find("Row_" + i + "/" + i + "_" + j);
					int spaceType = boardDocking.SpaceType[(i * 6) + j] % 4;
					if (boardDocking.FilledSpace[(i * 6) + j] == true)
					{
						// Creates a dock for static spaces (SpaceType below 2). A moving dock is
						// created only at the first cell of its path.
						if (boardDocking.SpaceType[(i * 6) + j] < 2 || boardDocking.SetDockMovingPathCount[boardDocking.SetDockMovingIndiciesMap[(i * 6) + j]].list[0] == (i * 6 + j))
						{
							GameObject go = new GameObject();
							go.transform.parent = spot;
							go.transform.localPosition = Vector3.zero;
							go.AddComponent<SpriteRenderer>();
							go.AddComponent<TileDock>();
							go.layer = 8;
							GameObject dockP = Object.Instantiate(DockPrefab);
							dockP.transform.parent = go.transform;
							dockP.transform.localPosition = Vector3.zero;
							// Docks on row 0 turn 180 degrees, and docks on columns 0 and 5
							// (except rows 0 and 5) turn ±90 with the particle's start rotation
							// reset.
							if (i == 0)
							{
								dockP.transform.localEulerAngles = new Vector3(0, 0, 180);
							}
							if (j == 0 && i != 5 && i != 0)
							{
								dockP.transform.localEulerAngles = new Vector3(0, 0, -90);
								ParticleSystem.MainModule dockMain = dockP.transform.GetChild(0).GetChild(0).GetComponent<ParticleSystem>().main;
								dockMain.startRotation = 0f;
							}
							if (j == 5 && i != 5 && i != 0)
							{
								dockP.transform.localEulerAngles = new Vector3(0, 0, 90);
								ParticleSystem.MainModule dockMain = dockP.transform.GetChild(0).GetChild(0).GetComponent<ParticleSystem>().main;
								dockMain.startRotation = 0f;
							}

							List<Transform> emptySpaces = new List<Transform>();

							// A moving dock gets its full path as ZoneBoard slots, decoded from
							// row-major indices (row = index / 6, col = index % 6), and joins
							// movingDocks.
							if (boardDocking.SpaceType[(i * 6) + j] > 1)
							{
								List<int> currentList = boardDocking.SetDockMovingPathCount[boardDocking.SetDockMovingIndiciesMap[(i * 6) + j]].list;

								for (int l = 0; l < currentList.Count; l++)
								{
									int row = currentList[l] / 6;
									int col = currentList[l] % 6;

									emptySpaces.Add(ZoneBoard.transform.Find("Row_" + row + "/" + row + "_" + col));
								}
								movingDocks.Add(go.GetComponent<TileDock>());
							}

							Sprite tileImage = null;
							// The dock's picture is the normal sprite of the prefab whose name
							// equals the dock kind's name.
							for (int k = 0; k < TilePrefabs.Length; k++)
							{
								if (TilePrefabs[k] != null)
								{
									Debug.Log("TilePrefabs[k].name: " + TilePrefabs[k].name);
									Debug.Log("Other: " + boardDocking.boardDockingType[boardDocking.SetDockIndicies.IndexOf((i * 6) + j)].ToString());
									if (TilePrefabs[k].name == boardDocking.boardDockingType[boardDocking.SetDockIndicies.IndexOf((i * 6) + j)].ToString())
									{
										tileImage = TilePrefabs[k].GetComponent<Tile>().GetNormalTileSprite();
										break;
									}
								}
							}

							go.GetComponent<TileDock>().UpdateTileDock(boardDocking.BoardDockingScore[boardDocking.SetDockIndicies.IndexOf((i * 6) + j)],
								boardDocking.SpaceType[(i * 6) + j] % 2 == 0,
								emptySpaces, boardDocking.boardDockingType[boardDocking.SetDockIndicies.IndexOf((i * 6) + j)], tileImage);
						}
					}
				}
			}
		}
		#endregion

		// Ranks the three non-player turtles by weapon power at their current level. Both
		// gameplayManager and the tiles receive this order.
		if (data.UsesSupportCharacters)
		{
			if (supportIndexOrder == null)
			{
				supportIndexOrder = new int[3];
			}
			string[] turtleNames = new string[] { "Leonardo", "Raphael", "Donatello", "Michelangelo" };
			Dictionary<Turtle, float> turtlePowers = new Dictionary<Turtle, float>();
			Turtle[] turtles = gameplayManager.GetAllTurtleData();
			for (int i = 0; i < turtleNames.Length; i++)
			{
				if (playerCharacter.TurtleName != turtleNames[i])
				{
					Turtle t = null;
					switch (turtleNames[i])
					{
						case "Leonardo":
							t = turtles[0];
							break;
						case "Raphael":
							t = turtles[1];
							break;
						case "Donatello":
							t = turtles[2];
							break;
						case "Michelangelo":
							t = turtles[3];
							break;
					}
					float power = t.WeaponPowerPerLevel[t.currentWeaponLevel];
					turtlePowers.Add(t, power);
				}
			}
			List<float> turtlePowerOrder = new List<float>();
			foreach (KeyValuePair<Turtle, float> kvp in turtlePowers)
			{
				// Insertion sort in descending order: each power goes before the first smaller
				// one, so equal powers keep arrival order. Example: 5, 9, 7 become 9, 7, 5.
				if (turtlePowerOrder.Count > 0)
				{
					bool found = false;
					for (int j = 0; j < turtlePowerOrder.Count; j++)
					{
						if (kvp.Value > turtlePowerOrder[j])
						{
							found = true;
							turtlePowerOrder.Insert(j, kvp.Value);
							break;
						}
					}
					if (!found)
					{
						turtlePowerOrder.Add(kvp.Value);
					}
				}
				else
				{
					turtlePowerOrder.Add(kvp.Value);
				}
			}
			List<Turtle> supportTurtleOrder = new List<Turtle>();
			for (int j = 0; j < turtlePowerOrder.Count; j++)
			{
				foreach (KeyValuePair<Turtle, float> kvp in turtlePowers)
				{
					// Maps each ranked power back to a turtle not yet used, so two turtles with
					// equal power each get a place.
					if (kvp.Value == turtlePowerOrder[j] && !supportTurtleOrder.Contains(kvp.Key))
					{
						supportTurtleOrder.Add(kvp.Key);
						int index = -1;
						switch (kvp.Key.TurtleName)
						{
							case "Leonardo":
								index = 0;
								break;
							case "Raphael":
								index = 1;
								break;
							case "Donatello":
								index = 2;
								break;
							case "Michelangelo":
								index = 3;
								break;
						}
						supportIndexOrder[j] = index;
						break;
					}
				}
			}
			gameplayManager.SetSupportTurtlePowerOrder(supportTurtleOrder);
			TilePrefabs[TilePrefabs.Length - 2] = SupportCharacterTile.gameObject;
		}

		// The special tile always takes the last slot. Support takes Length-2 above, and the boss
		// slot comes before them.
		TilePrefabs[TilePrefabs.Length - 1] = playerCharacter.SpecialTile.gameObject;
		totalPercentages = new float[TilePrefabs.Length];

		bool alreadyHackedPercent = false;
		//set up percentages for spawn
		for (int i = 0; i < TilePrefabs.Length - 1; i++)
		{
			alreadyHackedPercent = false;
			for (int j = i; j < TilePrefabs.Length - 1; j++)
			{
				if (i < TilePrefabs.Length - otherSpawnCount)
				{
					if (data.NewTileSpawnPercentage[i] > 0)
					{
						totalPercentages[j] += data.NewTileSpawnPercentage[i];
					}
					else
					{
						totalPercentages[j] += TilePrefabs[i].GetComponent<Tile>().SpawnPercent;
					}
				}
				else if (i == TilePrefabs.Length - otherSpawnCount && data.BossLevel)
				{
					totalPercentages[j] += TilePrefabs[i].GetComponent<Tile>().SpawnPercent;
				}
				else if (data.NewSupportCharactersSpawnPercentage > 0)
				{
					totalPercentages[j] += data.NewSupportCharactersSpawnPercentage;
				}
				else
				{
					totalPercentages[j] += TilePrefabs[i].GetComponent<Tile>().SpawnPercent;
				}
				if (hackData != null)
				{
					// A prefab whose name prefix equals the hack's name gains the hack's extra
					// weight in every entry from its index on, and the boost values are stored.
					// Example: weights 30, 30, 20 with +10 on index 1 give 30, 70, 90.
					if (alreadyHackedPercent || (TilePrefabs[i].GetComponent<Tile>().TileName.Split('_')[0]) == hackData.Name)
					{
						if (!alreadyHackedPercent)
						{
							alreadyHackedPercent = true;

							hackBoostPercentage = hackData.Percentage[hackData.CurrentLevel];
							gameplayManager.SetBoostValues(hackData.Name, hackData.PowerLevels[hackData.CurrentLevel]);
							hackLevel = hackData.CurrentLevel;
							hackPowerBoost = hackData.PowerLevels[hackData.CurrentLevel];
							hackBoostIndex = i;
						}
						totalPercentages[j] += hackData.Percentage[hackData.CurrentLevel];
					}
				}
			}
		}

		// The special entry is its own weight on top of all others, so SpawnTile can recover it as
		// a difference.
		totalPercentages[totalPercentages.Length - 1] = TilePrefabs[TilePrefabs.Length - 1].GetComponent<Tile>().SpawnPercent + totalPercentages[totalPercentages.Length - 2];
		if (hackData != null && TilePrefabs[TilePrefabs.Length - 1].GetComponent<Tile>().TileName.Split('_')[0] == hackData.Name)
		{
			hackBoostPercentage = hackData.Percentage[hackData.CurrentLevel];
			gameplayManager.SetBoostValues(hackData.Name, hackData.PowerLevels[hackData.CurrentLevel]);
			hackPowerBoost = hackData.PowerLevels[hackData.CurrentLevel];
			hackLevel = hackData.CurrentLevel;
			hackBoostIndex = TilePrefabs.Length - 1;
			totalPercentages[totalPercentages.Length - 1] += hackData.Percentage[hackData.CurrentLevel];
		}

		#region Setup Tiles to Spawn for Special Levels
		tilesToSpawn.Clear();
		dockTilesToSpawn.Clear();
		// Builds the scripted spawn queue. Codes 1–10 select a tile by name prefix: 1 is the
		// level's blocker and 10 a random prefab. Any other code finds no prefab and adds nothing.
		for (int i = 0; i < data.boardLayout.NextTiles.Count; i++)
		{
			GameObject tile = null;
			string tileName = string.Empty;
			switch (data.boardLayout.NextTiles[i])
			{
				case 1:
					tileName = "Blocker";
					break;
				case 2:
					tileName = "Kick";
					break;
				case 3:
					tileName = "Punch";
					break;
				case 4:
					tileName = "Weapon";
					break;
				case 5:
					tileName = "Health";
					break;
				case 6:
					tileName = "Block";
					break;
				case 7:
					tileName = "Support";
					break;
				case 8:
					tileName = "Special";
					break;
				case 9:
					tileName = "Boss";
					break;
				case 10:
					tileName = "Random";
					break;
			}

			if (data.boardLayout.NextTiles[i] == 1)
			{
				gameplayManager.GetBlockerInfo(out BlockerTile, out BlockerMaterial, out BlockerBreakParticle);
				tile = BlockerTile;
			}
			else if (data.boardLayout.NextTiles[i] != 10)
			{
				for (int j = 0; j < TilePrefabs.Length; j++)
				{
					if (TilePrefabs[j].name.Split('_')[0] == tileName)
					{
						tile = TilePrefabs[j];
						break;
					}
				}
			}
			else
			{
				tile = TilePrefabs[Random.Range(0, TilePrefabs.Length)];
			}
			if (tile != null)
			{
				tilesToSpawn.Add(tile);
			}
		}

		if (boardDocking != null)
		{
			for (int i = 0; i < boardDocking.NextTiles.Count; i++)
			{
				// Dock tiles are inserted at their 1-based schedule positions, and their indices
				// are recorded so the refill can place them in the right line.
				tilesToSpawn.Insert(boardDocking.NextTilesIndex[i] - 1, boardDocking.NextTiles[i]);
				dockTilesToSpawn.Add(i);
			}
		}

		tilesToSpawnTotal = tilesToSpawn.Count;

		#endregion

		// Builds the first board, row child by slot child. Any old tile in a slot is removed
		// first. Unscripted slots get a random tile and scripted ones follow SpaceType: 0 is an
		// empty-space frame, 10 a crate, other codes a named prefab.
		for (int i = 0; i < transform.childCount; i++)
		{
			for (int j = 0; j < transform.GetChild(i).childCount; j++)
			{
				if (transform.GetChild(i).GetChild(j).childCount > 0)
				{
					PoolObject(transform.GetChild(i).GetChild(j).GetChild(0).gameObject, "Tiles");
				}
				if (data.boardLayout.FilledSpace[i * 6 + j] == false)
				{
					SpawnTile(transform.GetChild(i).GetChild(j), null, true);
				}
				else
				{
					GameObject tile = null;
					string tileName = string.Empty;
					switch (data.boardLayout.SpaceType[i * 6 + j])
					{
						case 0:
							{
								// A neighbor maps to false only when it is scripted as empty space
								// too. Unscripted or otherwise scripted neighbors map to true.
								// Sides off the board are left out.
								Dictionary<string, bool> neighbors = new Dictionary<string, bool>();
								if (i - 1 >= 0)
								{
									if (data.boardLayout.FilledSpace[(i - 1) * 6 + j])
									{
										neighbors.Add("Top", data.boardLayout.SpaceType[(i - 1) * 6 + j] != 0);
									}
									else
									{
										neighbors.Add("Top", true);
									}
									if (j - 1 >= 0)
									{
										if (data.boardLayout.FilledSpace[(i - 1) * 6 + j - 1])
										{
											neighbors.Add("TopLeft", data.boardLayout.SpaceType[(i - 1) * 6 + j - 1] != 0);
										}
										else
										{
											neighbors.Add("TopLeft", true);
										}
									}

									if (j + 1 < transform.childCount)
									{
										if (data.boardLayout.FilledSpace[(i - 1) * 6 + j + 1])
										{
											neighbors.Add("TopRight", data.boardLayout.SpaceType[(i - 1) * 6 + j + 1] != 0);
										}
										else
										{
											neighbors.Add("TopRight", true);
										}
									}
								}
								if (i + 1 < transform.childCount)
								{
									if (data.boardLayout.FilledSpace[(i + 1) * 6 + j])
									{
										neighbors.Add("Bottom", data.boardLayout.SpaceType[(i + 1) * 6 + j] != 0);
									}
									else
									{
										neighbors.Add("Bottom", true);
									}
									if (j - 1 >= 0)
									{
										if (data.boardLayout.FilledSpace[(i + 1) * 6 + j - 1])
										{
											neighbors.Add("BottomLeft", data.boardLayout.SpaceType[(i + 1) * 6 + j - 1] != 0);
										}
										else
										{
											neighbors.Add("BottomLeft", true);
										}
									}

									if (j + 1 < transform.childCount)
									{
										if (data.boardLayout.FilledSpace[(i + 1) * 6 + j + 1])
										{
											neighbors.Add("BottomRight", data.boardLayout.SpaceType[(i + 1) * 6 + j + 1] != 0);
										}
										else
										{
											neighbors.Add("BottomRight", true);
										}
									}
								}
								if (j - 1 >= 0)
								{
									if (data.boardLayout.FilledSpace[i * 6 + j - 1])
									{
										neighbors.Add("Left", data.boardLayout.SpaceType[i * 6 + j - 1] != 0);
									}
									else
									{
										neighbors.Add("Left", true);
									}
								}
								if (j + 1 < transform.childCount)
								{
									if (data.boardLayout.FilledSpace[i * 6 + j + 1])
									{
										neighbors.Add("Right", data.boardLayout.SpaceType[i * 6 + j + 1] != 0);
									}
									else
									{
										neighbors.Add("Right", true);
									}
								}
								SetEmptyTile(transform.GetChild(i).GetChild(j), neighbors);
								break;
							}
						case 1:
							tileName = "Blocker";
							break;
						case 2:
							tileName = "Kick";
							break;
						case 3:
							tileName = "Punch";
							break;
						case 4:
							tileName = "Weapon";
							break;
						case 5:
							tileName = "Health";
							break;
						case 6:
							tileName = "Block";
							break;
						case 7:
							tileName = "Support";
							break;
						case 8:
							tileName = "Special";
							break;
						case 9:
							tileName = "Boss";
							break;
						case 10:
							tileName = "ZemulakCrate";
							break;
						case 11:
							tileName = "Boss";
							break;
						default:
							break;
					}
					if (data.boardLayout.SpaceType[i * 6 + j] > 0 && data.boardLayout.SpaceType[i * 6 + j] != 10)
					{
						for (int k = 0; k < TilePrefabs.Length; k++)
						{
							if (TilePrefabs[k].name.Split('_')[0] == tileName)
							{
								// On levels with more than one boss tile, the first boss tile is
								// used directly.
								if (tileName == "Boss" && data.BossTile.Length > 1)
								{
									tile = data.BossTile[0].gameObject;
								}
								else
								{
									tile = TilePrefabs[k];
								}
								break;
							}
						}

						if (data.boardLayout.SpaceType[i * 6 + j] == 1)
						{
							SpawnTile(transform.GetChild(i).GetChild(j), null, true, true, tile);
						}
						else
						{
							SpawnTile(transform.GetChild(i).GetChild(j), null, true, false, tile);
						}
					}
					else if (data.boardLayout.SpaceType[i * 6 + j] == 10)
					{
						tile = Object.Instantiate(ZemulakCrate);
						tile.transform.parent = transform.GetChild(i).GetChild(j);
						tile.transform.localPosition = Vector3.zero;
						tile.transform.localEulerAngles = Vector3.zero;
					}
				}
			}
		}

		// Each flag lets tiles enter from one edge: from the top means falling Down, from the
		// right means moving Left.
		tileDirections[(int)GravityTypes.Down] = data.TilesFromTop;
		tileDirections[(int)GravityTypes.Left] = data.TilesFromRight;
		tileDirections[(int)GravityTypes.Up] = data.TilesFromBottom;
		tileDirections[(int)GravityTypes.Right] = data.TilesFromLeft;
		bool foundDirection = false;
		// The first enabled direction in enum order becomes the starting gravity.
		for (int k = 0; k < tileDirections.Length; k++)
		{
			if (tileDirections[k] == true)
			{
				currentGravity = (GravityTypes)k;
				foundDirection = true;
				break;
			}
		}
		if (!foundDirection)
		{
			Debug.LogError("SAM YOU DIDN'T SET A TILE DIRECTION FOR THIS LEVEL!!!");
		}
		fightCamera = gameplayManager.GetFightManagerCamera();
		// The particle target follows the object tagged "Shield". Restart moves it back under this
		// manager's parent.
		playerPosition.transform.parent = GameObject.FindGameObjectWithTag("Shield").transform;
		playerPosition.transform.localPosition = Vector3.zero;

		// Level numbers below 3 turn on the tutorial finger and a faster hint blink.
		if (data.LevelNumber < 3)
		{
			firstLevel = true;
			maxBlinkTime = 0.4f;
		}
		else
		{
			firstLevel = false;
			maxBlinkTime = 1.5f;
		}
	}

	/// <summary>
	/// Clears the board for a new round. The first call also creates every collection, looks up the
	/// scene objects by fixed paths and subscribes to Zemulak updates. It then destroys all tiles
	/// and chain visuals and resets the match state. Init must follow before play.
	/// </summary>
	public override void Restart()
	{
		base.Restart();
		paused = false;
		// allTiles stays null only before the first Restart, so the subscription is added once.
		if (allTiles == null)
		{
			selectedTiles = new List<Tile>();
			longestChain = new List<Tile>();
			bossChain = new List<Tile>();
			emptyTiles = new List<EmptyTile>();
			connectionParticles = new List<GameObject>();
			supportConnectionParticles = new List<GameObject>();
			highlightedTiles = new List<Tile>();
			connectionLines = new List<LineRenderer>();
			connectionDots = new List<GameObject>();
			allTiles = new List<Tile>();
			crateTilesToDestroy = new Dictionary<ZemulakCrateTile, Transform>();
			blockerTilesToDestroy = new List<Tile>();
			playerPosition = transform.parent.Find("TileFlyToPoint");
			NoMatchesText = transform.parent.Find("MatchCanvas/NoMatchesText").GetComponent<TextMeshProUGUI>();
			Pools = transform.parent.Find("Pools");
			tilesToSpawn = new List<GameObject>();
			flyingParticles = new List<GameObject>();
			ZoneBoard = transform.parent.Find("ZoneBoard").gameObject;
			ZoneCanvas = transform.parent.Find("ZoneBoardCanvas");
			dockTilesToSpawn = new List<int>();
			movingDocks = new List<TileDock>();
			boardZones = new List<BoardZone>();
			currentZones = new List<GameObject>();
			currentZoneCanvasObjects = new List<GameObject>();
			FeedbackText = transform.parent.Find("FeedbackCanvas/FeedbackText").GetComponent<TextMeshProUGUI>();
			DamageAmount = transform.parent.Find("FeedbackCanvas/DamageAmount").GetComponent<TextMeshProUGUI>();
			FeedbackParticle = transform.parent.Find("FeedbackParticle/WordsFeedback").gameObject;
			DockedMultiplierText = transform.parent.Find("FeedbackCanvas/DockedMultiplierText").GetComponent<TextMeshProUGUI>();
			TotalZemulaks = transform.parent.parent.Find("GameplayCanvas/TotalZemulacks/TotalZemulacks");
			SaveController.Instance.UpdatedZemulaks += UpdatedZemulaks;
			UpdatedZemulaks();
		}

		bossSpecialActive = false;
		bossTileMaxAmount = 0;
		flyingParticles.Clear();
		flyFlyingParticles = false;
		NoMatchesText.gameObject.SetActive(false);
		gameOver = false;
		bossInvincible = false;
		// Tiles may appear in several lists. Unity's Destroy on the same object more than once
		// still removes it once.
		for (int i = 0; i < allTiles.Count; i++)
		{
			Destroy(allTiles[i].gameObject);
		}
		for (int i = 0; i < selectedTiles.Count; i++)
		{
			Destroy(selectedTiles[i].gameObject);
		}
		for (int i = 0; i < highlightedTiles.Count; i++)
		{
			Destroy(highlightedTiles[i].gameObject);
		}
		for (int i = 0; i < longestChain.Count; i++)
		{
			if (longestChain[i] != null)
			{
				Destroy(longestChain[i].gameObject);
			}
		}
		for (int i = 0; i < bossChain.Count; i++)
		{
			if (bossChain[i] != null)
			{
				Destroy(bossChain[i].gameObject);
			}
		}
		for (int i = 0; i < connectionLines.Count; i++)
		{
			Destroy(connectionLines[i].gameObject);
		}
		for (int i = 0; i < connectionDots.Count; i++)
		{
			Destroy(connectionDots[i]);
		}
		for (int i = 0; i < connectionParticles.Count; i++)
		{
			Destroy(connectionParticles[i]);
		}
		for (int i = 0; i < supportConnectionParticles.Count; i++)
		{
			Destroy(supportConnectionParticles[i]);
		}
		for (int i = transform.parent.Find("EnemySpecialParticles").childCount - 1; i >= 0; i--)
		{
			Destroy(transform.parent.Find("EnemySpecialParticles").GetChild(i).gameObject);
		}

		crateTilesToDestroy.Clear();
		blockerTilesToDestroy.Clear();
		allTiles.Clear();
		selectedTiles.Clear();
		highlightedTiles.Clear();
		emptyTiles.Clear();
		connectionParticles.Clear();
		supportConnectionParticles.Clear();
		longestChain.Clear();
		bossChain.Clear();
		connectionLines.Clear();
		connectionDots.Clear();
		currentGravity = GravityTypes.Down;
		currentlySelected = null;
		totalPercentages = null;
		finishedDissolve = false;
		hackTimer = 0;
		startBlink = false;
		blinkTimer = 0;
		hackBoostIndex = -1;
		// Puts the particle target back under this manager's parent, 3 units up, undoing Init's
		// move to the shield.
		playerPosition.transform.parent = transform.parent;
		playerPosition.transform.localPosition = new Vector3(0, 3, 0);
	}

	private void UpdatedZemulaks()
	{
		// Formats with thousands separators: 12345 shows "12,345".
		TotalZemulaks.Find("Text").GetComponent<TextMeshProUGUI>().text = SaveController.Instance.Zemulaks.ToString("#,##0");
	}

	/// <summary>
	/// Unfreezes tiles and empty frames 0.5 s after a scored ID 3 match and clears bigHit, letting
	/// the waiting refill go on.
	/// </summary>
	public IEnumerator WaitForStrongAttack()
	{
		yield return new WaitForSeconds(0.5f);

		for (int i = 0; i < allTiles.Count; i++)
		{
			allTiles[i].FinishedBigHit();
		}

		for (int i = 0; i < emptyTiles.Count; i++)
		{
			emptyTiles[i].FinishedBigHit();
		}

		bigHit = false;
	}

	public void HideForIntro()
	{
		// Moves the board and both zone layers down 10 units with zero duration, so they are
		// hidden at once. FinishedDissolve raises them again.
		transform.DOLocalMoveY(transform.localPosition.y - 10, 0f).SetEase(Ease.InQuad);
		ZoneBoard.transform.DOLocalMoveY(transform.localPosition.y - 10, 0f).SetEase(Ease.InQuad);
		ZoneCanvas.transform.DOLocalMoveY(transform.localPosition.y - 10, 0f).SetEase(Ease.InQuad);
	}

	/// <summary>
	/// Returns the most common tile ID on the board, leaving out IDs 11, 15 and 16. On ties the
	/// lowest ID wins, and -1 means no eligible tile.
	/// </summary>
	public int GetIndexOfLargestTileType()
	{
		int id = -1;
		int count = 0;
		int[] typeCounter = new int[20];

		for (int i = 0; i < allTiles.Count; i++)
		{
			typeCounter[allTiles[i].GetID()]++;
		}

		for (int i = 0; i < typeCounter.Length; i++)
		{
			if (typeCounter[i] > count && i != 16 && i != 11 && i != 15)
			{
				count = typeCounter[i];
				id = i;
			}
		}

		return id;
	}

	public List<Tile> GetTilesByID(int index)
	{
		List<Tile> tempList = new List<Tile>();
		for (int i = 0; i < allTiles.Count; i++)
		{
			if (allTiles[i].GetID() == index)
			{
				tempList.Add(allTiles[i]);
			}
		}

		return tempList;
	}

	/// <summary>
	/// Searches outward from t in random order over all neighbors. Tiles of kind id that are in
	/// desiredTiles are struck from that list (the caller's list is changed). Other tiles that are
	/// not dock boss tiles are collected. It stops when the collected count reaches the remaining
	/// desired count or the search runs out. t itself is never collected. Example: 3 desired tiles,
	/// one found nearby, so 2 others are returned.
	/// </summary>
	public List<Tile> GetTilesToSwap(Tile t, int id, List<Tile> desiredTiles)
	{
		List<Tile> tempList = new List<Tile>();
		List<Tile> queue = new List<Tile>();
		List<Tile> AllSearched = new List<Tile>();
		queue.Add(t);
		AllSearched.Add(t);
		do
		{
			int index = Random.Range(0, queue.Count);
			List<Tile> neighbors = queue[index].GetAllNeighbors();
			queue.RemoveAt(index);
			for (int i = 0; i < neighbors.Count; i++)
			{
				if (!AllSearched.Contains(neighbors[i]) && neighbors[i] != null)
				{
					AllSearched.Add(neighbors[i]);
					queue.Add(neighbors[i]);
					if (id == neighbors[i].GetID())
					{
						for (int j = 0; j < desiredTiles.Count; j++)
						{
							if (neighbors[i] == desiredTiles[j])
							{
								desiredTiles.Remove(neighbors[i]);
								break;
							}
						}
					}
					else if (neighbors[i].GetDockBossTile() == false)
					{
						tempList.Add(neighbors[i]);
					}
				}
			}
		} while (tempList.Count < desiredTiles.Count && queue.Count > 0);

		return tempList;
	}

	/// <summary>
	/// Uses up a special tile. Most types play particles, remove the tile and refill its slot. A
	/// Gravitron is replaced in place by newTile and its neighbors are refreshed 0.5 s later, with
	/// no refill.
	/// </summary>
	public void DestroySpecialTile(Tile t, GameObject newTile = null)
	{
		AudioController.Play("sfx_match_particle");
		List<Transform> emptySpaces = new List<Transform>();
		gameplayManager.ActivatedSpecialTile();
		if (t.TileType is GravitronTileType == false)
		{
			GameObject activationPObj = null;
			if (t.TileType is RowChangerTileType)
			{
				activationPObj = InstantiateObject(((RowChangerTileType)t.TileType).ActivationParticle, "Particles");
				activationPObj.transform.position = t.transform.position;
				StartCoroutine(WaitToPool(activationPObj, "Particles", 1));
			}
			activationPObj = InstantiateObject(MatchParticle, "Particles");
			activationPObj.transform.position = t.transform.position;
			activationPObj.transform.rotation = t.transform.rotation;
			StartCoroutine(WaitToPool(activationPObj, "Particles", 4));
			emptySpaces.Add(t.transform.parent);
			allTiles.Remove(t);
			PoolObject(t.gameObject, "Tiles");
			Debug.Log("DestroySpecialTile");
			StartCoroutine(WaitToSpawnNewTiles(emptySpaces));
		}
		else
		{
			Transform parent = t.transform.parent;
			allTiles.Remove(t);
			Destroy(t.gameObject);
			GameObject tile = InstantiateObject(newTile, "Tiles");
			tile.transform.parent = parent;
			tile.transform.localPosition = Vector3.zero;

			tile.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
			tile.transform.localEulerAngles = Vector3.zero;
			tile.GetComponent<Tile>().Init(null, hackLevel, false, null);
			allTiles.Add(tile.GetComponent<Tile>());
			StartCoroutine(WaitToUpdateNeighbors());
		}
	}

	IEnumerator WaitToUpdateNeighbors()
	{
		yield return new WaitForSeconds(0.5f);
		UpdateAllTileNeighbors();
	}

	/// <summary>
	/// Hands an object to PoolObject after a delay. Short-lived particles in this class are removed
	/// this way.
	/// </summary>
	IEnumerator WaitToPool(GameObject g, string type, float time)
	{
		yield return new WaitForSeconds(time);
		PoolObject(g, type);
	}

	/// <summary>
	/// Resolves a TurboBlaster activation as a match: the special and every tile with the selected
	/// tile's ID (the selected one included) are selected and released at once. doingRaphSpecial
	/// lets ReleasedInput accept the selection whatever its length, and currentlySelected decides
	/// the damage kind.
	/// </summary>
	public void ActivateTurboBlasterTile(Tile special, Tile selected)
	{
		doingRaphSpecial = true;
		AudioController.Play("sfx_raphael_special");
		SaveController.Instance.PlayVoiceOver("raphael_special", 100, 2, 2);
		GameObject particlePrefab = ((TurboBlasterTileType)special.TileType).ActivationParticle;
		int selID = selected.GetID();

		GameObject newActivationP = InstantiateObject(particlePrefab, "Particles");
		newActivationP.transform.position = special.transform.position;
		StartCoroutine(WaitToPool(newActivationP, "Particles", 1));

		newActivationP = InstantiateObject(particlePrefab, "Particles");
		newActivationP.transform.position = selected.transform.position;
		StartCoroutine(WaitToPool(newActivationP, "Particles", 1));

		selectedTiles.Add(special);

		currentlySelected = selected;
		selectedID = selected.GetID();

		for (int i = 0; i < allTiles.Count; i++)
		{
			if (allTiles[i].GetID() == selID)
			{
				selectedTiles.Add(allTiles[i]);

				newActivationP = InstantiateObject(particlePrefab, "Particles");
				newActivationP.transform.position = allTiles[i].transform.position;
				StartCoroutine(WaitToPool(newActivationP, "Particles", 1));
			}
		}

		ReleasedInput(Vector3.zero);
		gameplayManager.ActivatedSpecialTile();
	}

	/// <summary>
	/// Picks one random prefab with StackType None (never "Support_Don") and replaces the first 14
	/// tiles found, scanning rows from Row_0, with fresh copies. If the prefab index is the
	/// hack-boosted one, the copies get the boost icon.
	/// </summary>
	public void ActivateRowChanger(GameObject particle)
	{
		List<GameObject> possibleTiles = new List<GameObject>();
		List<int> possiblePrefab = new List<int>();
		for (int i = 0; i < TilePrefabs.Length; i++)
		{
			if (TilePrefabs[i].GetComponent<Tile>().StackType == Tile.QueueType.None
				&& TilePrefabs[i].GetComponent<Tile>().TileName != "Support_Don")
			{
				possibleTiles.Add(TilePrefabs[i]);
				possiblePrefab.Add(i);
			}
		}
		int rand = Random.Range(0, possibleTiles.Count);
		GameObject picked = possibleTiles[rand];
		Debug.Log("Prefab: " + picked);
		rand = possiblePrefab[rand];
		GameObject boostIcon = null;
		if (rand == hackBoostIndex)
		{
			boostIcon = BoostIcon;
		}

		int count = 14;
		for (int i = 0; i < 6; i++)
		{
			for (int j = 0; j < transform.Find("Row_" + i).childCount; j++)
			{
				Transform slot = transform.Find("Row_" + i).Find(i.ToString() + "_" + j);
				if (slot.childCount > 0 && slot.GetChild(0).GetComponent<Tile>() != null)
				{
					count--;

					GameObject activationPObj = InstantiateObject(particle, "Particles");
					activationPObj.transform.position = slot.GetChild(0).position;
					StartCoroutine(WaitToPool(activationPObj, "Particles", 1));

					allTiles.Remove(slot.GetChild(0).GetComponent<Tile>());
					Destroy(slot.GetChild(0).gameObject);

					//Instantiate new tile
					GameObject tile = InstantiateObject(picked, "Tiles");
					tile.transform.parent = slot;
					tile.transform.localPosition = Vector3.zero;
					tile.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
					tile.transform.localEulerAngles = Vector3.zero;
					tile.GetComponent<Tile>().Init(boostIcon, hackLevel, false, null);
					allTiles.Add(tile.GetComponent<Tile>());

					if (count == 0)
					{
						// Setting i to 6 also ends the outer loop once 14 tiles are replaced.
						i = 6;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Picks a random index into tiles and reskins every tile except IDs 15 and 16 as that entry,
	/// skipping tiles whose ID equals the index. The activating tile is flagged. Neighbors are
	/// rebuilt for the new look and the special ends after time seconds.
	/// </summary>
	public void ActivateMikeySpecial(Tile[] tiles, int time, Tile activatedTile, GameObject particle)
	{
		SaveController.Instance.PlayVoiceOver("michelangelo_special", 100, 2, 3);
		mikeyTileActivated = true;
		int rand = Random.Range(0, tiles.Length);
		for (int i = 0; i < allTiles.Count; i++)
		{
			if (allTiles[i].GetID() != 15 && allTiles[i].GetID() != 16)
			{
				GameObject activationPObj = InstantiateObject(particle, "Particles");
				activationPObj.transform.position = allTiles[i].transform.position;
				StartCoroutine(WaitToPool(activationPObj, "Particles", 4));

				if (allTiles[i].GetID() != rand)
				{
					if (activatedTile != allTiles[i])
					{
						allTiles[i].ActivatedByMikey(tiles[rand].normalTile, tiles[rand].activeTile, rand, false);
					}
					else
					{
						allTiles[i].ActivatedByMikey(tiles[rand].normalTile, tiles[rand].activeTile, rand, true);
					}
				}
			}
		}

		for (int i = 0; i < allTiles.Count; i++)
		{
			allTiles[i].UpdateMatchingNeighbors();
		}

		// Started by name so that ReleasedInput can cancel it when a match ends the special early.
		StartCoroutine("FinishMikeySpecial", time);
	}

	/// <summary>
	/// Records the start and length for WaitForMikeySpecialToBeOver, then after time seconds
	/// releases any chain and restores tiles other than ID 15.
	/// </summary>
	IEnumerator FinishMikeySpecial(int time)
	{
		MikeyMaxTime = time;
		MikeyActivationTime = Time.time;
		yield return new WaitForSeconds(time);
		ReleasedInput(Vector3.zero);
		mikeyTileActivated = false;
		for (int i = 0; i < allTiles.Count; i++)
		{
			if (allTiles[i].GetID() != 15)
				allTiles[i].FinishedMikey();
		}
		for (int i = 0; i < allTiles.Count; i++)
		{
			allTiles[i].UpdateMatchingNeighbors();
		}
	}

	public void UpdateAllTileNeighbors()
	{
		for (int i = 0; i < allTiles.Count; i++)
		{
			allTiles[i].UpdateMatchingNeighbors();
		}
	}
	/// <summary>
	/// Adds a tile to the reachable set from outside the drag flow, with its highlight shown.
	/// </summary>
	public void HighlightTile(Tile t)
	{
		highlightedTiles.Add(t);
		t.Activate();
	}

	/// <summary>
	/// Blinks the hint chain once and stops the timer until something sets startBlink again.
	/// </summary>
	void BlinkTiles()
	{
		foreach (Tile t in longestChain)
		{
			t.Blink();
		}
		startBlink = false;
		blinkTimer = 0;
	}

	public override void GameOver()
	{
		base.GameOver();
		startBlink = false;
		blinkTimer = 0;

		// Counts each special tile left unused at game over into its stat, by IDs 11–14.
		for (int i = 0; i < allTiles.Count; i++)
		{
			switch (allTiles[i].GetID())
			{
				case 11:
					SaveController.Instance.TutorialLeoSpecialTilesNotUsed++;
					break;

				case 12:
					SaveController.Instance.TutorialRaphSpecialTilesNotUsed++;
					break;

				case 13:
					SaveController.Instance.TutorialDonSpecialTilesNotUsed++;
					break;

				case 14:
					SaveController.Instance.TutorialMikeySpecialTilesNotUsed++;
					break;
			}
		}

		foreach (LineRenderer l in connectionLines)
		{
			Destroy(l.gameObject);
		}
		connectionLines.Clear();
		foreach (GameObject g in connectionDots)
		{
			Destroy(g);
		}
		foreach (GameObject g in connectionParticles)
		{
			Destroy(g);
		}
		foreach (GameObject g in supportConnectionParticles)
		{
			Destroy(g);
		}
		connectionParticles.Clear();
		supportConnectionParticles.Clear();
		connectionDots.Clear();
	}

	public override void PlayerRevived()
	{
		base.PlayerRevived();
		startBlink = true;
	}

	/// <summary>
	/// Raises the board and zone layers 10 units over 0.125 s. It then starts hints, the zone
	/// rotation and the boss docking check. finishedDissolve enables the tutorial finger timer.
	/// </summary>
	public void FinishedDissolve()
	{
		transform.DOLocalMoveY(transform.localPosition.y + 10, 0.125f).SetEase(Ease.InQuad);
		ZoneBoard.transform.DOLocalMoveY(transform.localPosition.y + 10, 0.125f).SetEase(Ease.InQuad);
		ZoneCanvas.transform.DOLocalMoveY(transform.localPosition.y + 10, 0.125f).SetEase(Ease.InQuad);
		startBlink = true;
		finishedDissolve = true;
		FindLongestChain();

		if (boardZones.Count > 0)
		{
			for (int i = 0; i < currentZoneCanvasObjects.Count; i++)
			{
				currentZoneCanvasObjects[i].GetComponent<ZoneTimer>().Init(boardZones[currentZoneIndex].LifeTime);
			}
			StartCoroutine("WaitToSwapZone", boardZones[currentZoneIndex].LifeTime);
		}

		if (bossTile != null)
		{
			CheckForDockingBossTiles();
		}
	}

	/// <summary>
	/// After lifeTime seconds, advances to the next zone layout in a cycle (with 3 layouts: 0, 1,
	/// 2, 0), rebuilds markers and panels as Init does, and starts itself again. Only a
	/// StopCoroutine("WaitToSwapZone") ends the cycle.
	/// </summary>
	IEnumerator WaitToSwapZone(float lifeTime)
	{
		yield return new WaitForSeconds(lifeTime);
		currentZoneIndex++;
		if (currentZoneIndex == boardZones.Count)
		{
			currentZoneIndex = 0;
		}
		for (int i = 0; i < currentZones.Count; i++)
		{
			Destroy(currentZones[i]);
		}
		currentZones.Clear();
		for (int i = 0; i < currentZoneCanvasObjects.Count; i++)
		{
			Destroy(currentZoneCanvasObjects[i]);
		}
		currentZoneCanvasObjects.Clear();
		List<int> minRow = new List<int>();
		List<int> maxRow = new List<int>();
		List<int> minCol = new List<int>();
		List<int> maxCol = new List<int>();
		for (int i = 0; i < boardZones[currentZoneIndex].boardZoneType.Count; i++)
		{
			minRow.Add(6);
			maxRow.Add(0);
			minCol.Add(6);
			maxCol.Add(0);
		}
		for (int i = 0; i < 6; i++)
		{
			for (int j = 0; j < 6; j++)
			{
				Transform spot = ZoneBoard.transform.Find("Row_" + i + "/" + i + "_" + j);
				int spaceType = boardZones[currentZoneIndex].SpaceType[(i * 6) + j];
				if (boardZones[currentZoneIndex].FilledSpace[(i * 6) + j] == true)
				{
					GameObject go = new GameObject();
					go.transform.parent = spot;
					go.transform.localPosition = Vector3.zero;
					go.AddComponent<SpriteRenderer>();
					go.AddComponent<TileZone>();
					go.layer = 8;
					go.GetComponent<TileZone>().UpdateTileZone(boardZones[currentZoneIndex].boardZoneType[spaceType],
							boardZones[currentZoneIndex].BoardZoneMultiplier[spaceType], boardZones[currentZoneIndex].LifeTime);
					currentZones.Add(go);

					if (i < minRow[spaceType])
					{
						minRow[spaceType] = i;
					}
					if (i > maxRow[spaceType])
					{
						maxRow[spaceType] = i;
					}
					if (j < minCol[spaceType])
					{
						minCol[spaceType] = j;
					}
					if (j > maxCol[spaceType])
					{
						maxCol[spaceType] = j;
					}
				}
			}
		}

		if (ZoneCanvas.childCount > 0)
		{
			Destroy(ZoneCanvas.GetChild(0).gameObject);
		}
		for (int i = 0; i < minRow.Count; i++)
		{
			if (minRow[i] != 6)
			{
				GameObject zone = Object.Instantiate(ZoneCanvasZonePrefab);
				zone.transform.parent = ZoneCanvas;
				float xPos = ZoneBoard.transform.Find("Row_" + minRow[i] + "/" + minRow[i] + "_" + minCol[i]).localPosition.x + (((ZoneBoard.transform.Find("Row_" + maxRow[i] + "/" + maxRow[i] + "_" + maxCol[i]).localPosition.x -
																ZoneBoard.transform.Find("Row_" + minRow[i] + "/" + minRow[i] + "_" + minCol[i]).localPosition.x)) / 2);
				float yPos = ZoneBoard.transform.Find("Row_" + minRow[i]).localPosition.y + (((ZoneBoard.transform.Find("Row_" + maxRow[i]).localPosition.y -
																ZoneBoard.transform.Find("Row_" + minRow[i]).localPosition.y)) / 2);
				zone.transform.localPosition = new Vector3(xPos, yPos, 0);
				zone.transform.Find("Empty").GetComponent<RectTransform>().sizeDelta = new Vector3((maxCol[i] - minCol[i] + 1) * 0.9f, (maxRow[i] - minRow[i] + 1) * 0.9f, 1);
				zone.transform.Find("Full").GetComponent<RectTransform>().sizeDelta = new Vector3((maxCol[i] - minCol[i] + 1) * 0.9f, (maxRow[i] - minRow[i] + 1) * 0.9f, 1);
				zone.transform.Find("Full/Number").GetComponent<TextMeshProUGUI>().text = "x" + boardZones[currentZoneIndex].BoardZoneMultiplier[i];
				currentZoneCanvasObjects.Add(zone);
			}
		}

		for (int i = 0; i < currentZoneCanvasObjects.Count; i++)
		{
			currentZoneCanvasObjects[i].GetComponent<ZoneTimer>().Init(boardZones[currentZoneIndex].LifeTime);
		}
		StartCoroutine("WaitToSwapZone", boardZones[currentZoneIndex].LifeTime);
	}

	/// <summary>
	/// Removes the hack's extra weight from every cumulative entry from the boosted index on,
	/// undoing what Init added.
	/// </summary>
	private void HackTimeUp()
	{
		for (int i = hackBoostIndex; i < totalPercentages.Length; i++)
		{
			totalPercentages[i] -= hackBoostPercentage;
		}
	}

	/// <summary>
	/// Freezes every tile and empty frame for a strong hit. bigHit holds refills until FinishedKO
	/// or WaitForStrongAttack clears it.
	/// </summary>
	public void DeactivateForKO()
	{
		bigHit = true;
		for (int i = 0; i < allTiles.Count; i++)
		{
			allTiles[i].DeactivateForBigHit();
		}
		for (int i = 0; i < emptyTiles.Count; i++)
		{
			emptyTiles[i].DeactivateForBigHit();
		}
	}

	public void FinishedKO()
	{
		bigHit = false;
		for (int i = 0; i < allTiles.Count; i++)
		{
			allTiles[i].FinishedBigHit();
		}
		for (int i = 0; i < emptyTiles.Count; i++)
		{
			emptyTiles[i].FinishedBigHit();
		}
	}

	/// <summary>
	/// Turns tileCount random tiles into blockers, but always leaves at least 15 non-blockers. Example:
	/// 30 tiles with tileCount 20 is capped at 15. Random picks can repeat or hit a blocker, so fewer
	/// may change. During the Mikey special it waits until that special ends.
	/// </summary>
	public void EnemySpecialActivated(int tileCount)
	{
		if (!mikeyTileActivated)
		{
			Debug.Log("EnemySpecialActivated");
			// Stops the hint blink before the board changes under it.
			for (int i = 0; i < longestChain.Count; i++)
			{
				if (longestChain[i] != null)
				{
					longestChain[i].StopBlink();
				}
			}
			longestChain.Clear();
			int totalTiles = 0;
			for (int i = 0; i < allTiles.Count; i++)
			{
				if (allTiles[i].GetID() != 16)
				{
					totalTiles++;
				}
			}
			// With fewer than 15 non-blockers, tileCount goes negative and the loop below changes
			// nothing.
			if (totalTiles - tileCount < 15)
			{
				tileCount = (totalTiles - 15);
			}
			// Releases any chain first, so tiles do not change while selected.
			ReleasedInput(Vector3.zero);
			for (int i = 0; i < tileCount; i++)
			{
				int randPos = UnityEngine.Random.Range(0, allTiles.Count);
				Tile randTile = allTiles[randPos];
				// A pick that lands on a blocker or a pooled tile is skipped rather than redrawn.
				if (randTile.GetID() != 16 && !randTile.Pooled)
				{
					ChangeTileToBlocker(randTile);
				}
			}
			// Recomputes the hint 0.15 s later, after ChangeTileToBlocker's neighbor coroutines
			// have run.
			StartCoroutine("WaitForNeighborsToUpdate");
		}
		else
		{
			StartCoroutine("WaitForMikeySpecialToBeOver", tileCount);
		}
	}

	/// <summary>
	/// Waits for the rest of the Mikey special, then applies the enemy special. Example: an 8 s
	/// special with 3 s gone waits 5 s.
	/// </summary>
	IEnumerator WaitForMikeySpecialToBeOver(int tileCount)
	{
		float duration = MikeyMaxTime - (Time.time - MikeyActivationTime);
		yield return new WaitForSeconds(duration);
		EnemySpecialActivated(tileCount);
	}

	IEnumerator WaitForNeighborsToUpdate()
	{
		yield return new WaitForSeconds(0.15f);
		FindLongestChain();
		startBlink = true;
	}

	/// <summary>
	/// Reports the takedown at once. The 20 s wait that follows does nothing else.
	/// </summary>
	IEnumerator WinKingDragonFight()
	{
		gameplayManager.TakedownKingDragon();
		yield return new WaitForSeconds(20);
	}
	/// <summary>
	/// Keeps at most one enemy special particle: a new one removes the current child and is itself
	/// removed after 5 s.
	/// </summary>
	public void PlayEnemySpecialParticle(GameObject particle)
	{

		if (particle != null)
		{
			GameObject activateP = InstantiateObject(particle, "Particles");
			Transform parent = transform.parent.Find("EnemySpecialParticles");
			if (parent.childCount > 0)
			{
				PoolObject(parent.GetChild(0).gameObject, "Particles");
			}
			activateP.transform.parent = parent;
			activateP.transform.localPosition = Vector3.zero;
			StartCoroutine(WaitToPool(activateP, "Particles", 5));
		}
	}

	/// <summary>
	/// Turns up to tileCount random tiles into Dregg tiles, capped so 15 non-blockers remain.
	/// Unlike EnemySpecialActivated, it skips selected and highlighted tiles and releases the chain
	/// after the changes.
	/// </summary>
	public void MakeDreggTiles(int tileCount)
	{
		Debug.Log("MakeDreggTiles: " + tileCount);
		for (int i = 0; i < longestChain.Count; i++)
		{
			if (longestChain[i] != null)
			{
				longestChain[i].StopBlink();
			}
		}
		longestChain.Clear();
		int totalTiles = 0;
		for (int i = 0; i < allTiles.Count; i++)
		{
			if (allTiles[i].GetID() != 16)
			{
				totalTiles++;
			}
		}
		if (totalTiles - tileCount < 15)
		{
			tileCount = (totalTiles - 15);
		}
		for (int i = 0; i < tileCount; i++)
		{
			int randPos = Random.Range(0, allTiles.Count);
			Tile randTile = allTiles[randPos];
			if (randTile.GetID() != 16 && !selectedTiles.Contains(randTile) && !highlightedTiles.Contains(randTile))
			{
				Debug.Log(randTile.transform.parent);
				randTile.ChangeToDregg(bossTile, this);
			}
		}
		ReleasedInput(Vector3.zero);
		StartCoroutine("WaitForNeighborsToUpdate");
	}

	/// <summary>
	/// Reports the missile damage, removes the tile and refills its slot.
	/// </summary>
	public void MissileExploded(Tile t, float damage)
	{
		gameplayManager.MissileExploded(damage);

		List<Transform> emptySpaces = new List<Transform>();
		emptySpaces.Add(t.transform.parent);
		allTiles.Remove(t);
		Destroy(t.gameObject);
		Debug.Log("MissileExploded");
		StartCoroutine(WaitToSpawnNewTiles(emptySpaces));
	}

	/// <summary>
	/// The values index tileDirections, and WaitToSpawnNewTiles steps through them in order,
	/// wrapping after Right, so reordering them changes both.
	/// </summary>
	private enum GravityTypes
	{
		Down = 0,
		Left = 1,
		Up = 2,
		Right = 3,
	}
}
