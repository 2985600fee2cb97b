using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public partial class FightManager : BaseManager
{
    #region Variables

    /// <summary>
    /// Reference to the gameplay manager
    /// </summary>
    GameplayManager gameplayManager;

    #region Timing
    /// <summary>
    /// Attack speed for each of the player's attacks
    /// </summary>
    float[] playerAttackSpeeds = { 0.4f, 0.4f, 0.4f, 0.4f, 0.4f };

    /// <summary>
    /// Setup queued attacks
    /// </summary>
    List<QueuedAttack> queuedAttacks;

    /// <summary>
    /// Temp list of turtles that will be spawned
    /// Also contains the max health for each turtle in the game
    /// </summary>
    [SerializeField]
    Turtle[] TurtleData;

    /// <summary>
    /// Sprites for the turtle weapons
    /// </summary>
    [SerializeField]
    Sprite[] WeaponSprites;

    /// <summary>
    /// The MatchCamera will go here after the animation is played on it before game play                 
    /// If there is no pre-defined target for the matches camera, it will revert to its default position
    /// </summary>
    Transform MatchCamera;

    /// <summary>
    /// The block the player can use to defend against enemy attacks
    /// </summary>
    float currentBlock = 0f;

    /// <summary>
    /// List of enemies that will attack the player
    /// One enemy per level
    /// </summary>
    List<Enemy> enemyList;

    /// <summary>
    /// Dictionary of turtles and their current health throughout the session
    /// Only adds the turtle once the player is attacked
    /// </summary>
    Dictionary<string, float> allTurtleCurrentHealth;
    /// <summary>
    /// Kept alongside the current-health dictionary and keyed by the same turtle name strings, so
    /// both should use the same keys.
    /// </summary>
    Dictionary<string, float> allTurtleMaxHealth;

    /// <summary>
    /// Is player currently attacking
    /// </summary>
    bool playerIsAttacking = false;

    /// <summary>
    /// Tracks time from last attack and allows the enemy to charge up for a set amount of time
    /// </summary>
    float enemyTimer = 0f;

    /// <summary>
    /// Amount of damage the enemy will do to the player.  Changes based on the enemy types.
    /// We decided this would be a dynamic variable in case we might add positional movement like our old game
    /// </summary>
    float[] enemyPower = { 4f, 4f };
    /// <summary>
    /// Damage for the attack in progress, held apart from the per-enemy values in enemyPower.
    /// </summary>
    private float currentEnemyDamage;

    /// <summary>
    /// Attack speed of the enemy when they are attacking the player
    /// </summary>
    float enemyAttackSpeed = 0.4f;

    /// <summary>
    /// Time in seconds that the enemy has to draw up before being able to attack
    /// </summary>
    float[] enemyWaitTime = { 15f, 15f };

    /// <summary>
    /// Gets reset each attack.  Current enemy time they have to draw up before being able to attack
    /// </summary>
    float currentEnemyWaitTime;

    /// <summary>
    /// Gets reset each attack.  Current enemy time they have to draw up before being able to attack
    /// </summary>
    float currentEnemyBoardWaitTime;

    /// <summary>
    /// Current enemy health
    /// </summary>
    float currentEnemyHealth = 100f;

    /// <summary>
    /// Max enemy health
    /// </summary>
    float maxEnemyHealth = 100;

    /// <summary>
    /// Simple check to block attacks for a little while after an attack ends
    /// </summary>
    bool enemyFinishedAttack = true;

    /// <summary>
    /// Can the enemy currently attack
    /// </summary>
    bool enemyCanAttack = false;
    /// <summary>
    /// Set while an enemy attack is playing out, separate from enemyCanAttack, which only says
    /// whether one may start.
    /// </summary>
    bool enemyIsAttacking;

    /// <summary>
    /// The amount of time in seconds the blend hit effect should last
    /// </summary>
    float maxBlendHitTimer = 0.175f;

    /// <summary>
    /// Blend hit effect variables
    /// </summary>
    bool blendSpecialHit;
    /// <summary>
    /// Second stage of the blend hit flag pair, so the effect's wind-down can be told apart from
    /// its start.
    /// </summary>
    bool finishBlendSpecialHit;
    /// <summary>
    /// Counts toward maxBlendHitTimer, which is 0.175 seconds.
    /// </summary>
    float blendHitTimer;
    /// <summary>
    /// Boss charge blend state, kept apart from the normal hit blend so the two can run on their
    /// own timing.
    /// </summary>
    bool doBossChargeBlend;
    float bossBlendTime;
    #endregion


    #region Camera
    /// <summary>
    /// Scene anchors the fight camera moves between: start, close-up, support and takedown views.
    /// </summary>
    Transform fightCameraHolder, fightCamera, fightCameraStartPosition, fightCameraCloseUpPosition, fightCameraSupportPosition, turtleTakeDownCameraPos;
    /// <summary>
    /// Starting offsets of the camera holder, kept so the camera can return to where it began.
    /// </summary>
    float startXDistance, startFightCameraHolderZ, startFightCameraHolderY;
    float cameraStartRotateX;
    /// <summary>
    /// Point the camera turns around during a takedown shot.
    /// </summary>
    Transform takedownRotationPoint;
    #endregion

    #region Fight Scene

    /// <summary>
    /// The enemy height. Will be "Top" or "Bottom"
    /// </summary>
    string currentEnemyHeight;

    /// <summary>
    /// Player turtle object
    /// </summary>
    Turtle playerTurtle;

    /// <summary>
    /// If the turtle is currently swaping
    /// </summary>
    bool turtleSwaping;

    /// <summary>
    /// Animators for the fighters on screen. The player one changes whenever the active turtle is
    /// swapped.
    /// </summary>
    Animator playerAnimator, enemyAnimator;

    /// <summary>
    /// Default positions for the players. 
    /// Used for resetting them between hits
    /// </summary>
    Vector3 playerStartPosition, enemyStartPosition;

    /// <summary>
    /// Starting x position of the enemy
    /// </summary>
    float enemyStartingX;

    /// <summary>
    /// Dash blend tweens for the player and the enemy
    /// </summary>
    Tweener playerDashBlendTween, enemyDashBlendTween;
    /// <summary>
    /// Which dash variant the enemy is playing.
    /// </summary>
    int enemyDashIndex;

    /// <summary>
    /// The board interaction of the current fight
    /// </summary>
    BoardInteraction boardInteraction;
    #endregion

    #region turtle holders
    /// <summary>
    /// Player model holder that will be switched out when an enemy hits
    /// </summary>
    Transform playerHolder;
    /// <summary>
    /// Enemy model holder, to setup multiple enemies one time before fight
    /// </summary>
    Transform enemyHolder;
    /// <summary>
    /// Next enemy model people that should be setup before we move to that fight
    /// </summary>
    Transform nextEnemyHolder;
    /// <summary>
    /// Player model holder that we switch back to after an enemy attack
    /// </summary>
    Transform swapPlayerHolder;
    /// <summary>
    /// Support turtle model holder that we switch back to after the support turtle's attack
    /// </summary>
    Transform supportPlayerHolder;
    #endregion

    #region Weapons
    /// <summary>
    /// Hand and holster anchors for the player's weapons. The offsets, rotations and scale place a
    /// weapon when it is holstered.
    /// </summary>
    GameObject playerLeftHand, playerRightHand;
    GameObject playerLeftWeapon, playerRightWeapon;
    GameObject playerLeftHolster, playerRightHolster;
    Vector3 playerLeftHolsterOffset, playerRightHolsterOffset;
    Vector3 playerLeftHolsterRotation, playerRightHolsterRotation;
    Vector3 playerHolsterScale;
    /// <summary>
    /// Set while the helmet-removal animation is playing.
    /// </summary>
    bool takingHelmetOff;
    #endregion
    
    #region UI Bars
    /// <summary>
    /// Each side has a health bar, a trailing damage bar and a flashing bar. The player also has a
    /// shield bar and its own damage bar.
    /// </summary>
    Image playerHealthBar, enemyHealthBar, playerDamageBar, enemyDamageBar, playerFlashingBar, enemyFlashingBar, playerShieldBar, playerShieldDamageBar;
    TextMeshProUGUI playerNameText, enemyNameText, playerScoreText;
    GameObject koGraphic;
    TextMeshProUGUI comboCountText, damageCountText;
    GameObject comboParticle;
    TextMeshProUGUI playerHealthText, enemyHealthText;
    Image playerCharacterIcon, enemyCharacterIcon;
    /// <summary>
    /// Tween handles are kept so a running strobe, flash or fade can be killed before a new one
    /// starts on the same bar or text.
    /// </summary>
    Tween enemyHealthBarStrobe, enemyHealthBarFlash, playerHealthBarStrobe;
    Tweener playerFlashingBarTween;
    Tweener comboFadeTween, comboHitsFadeTween;
    #endregion

    #region Bar Variables
    /// <summary>
    /// Current player health
    /// </summary>
    float currentPlayerHealth = 100f;

    /// <summary>
    /// Max player health
    /// </summary>
    float maxPlayerHealth = 100f;

    /// <summary>
    /// Simple check to block attacks for a little while after an attack ends
    /// </summary>
    bool playerCanAttack = true;

    /// <summary>
    /// Simple check to block attacks for a little while after an attack ends
    /// </summary>
    bool playerFinishedAttack = true;

    /// <summary>
    /// Current fill of the special attack meter
    /// </summary>
    float currentBooyakashaPercentage;
    #endregion

    #region Particle Effects

    /// <summary>
    /// showing when a turtle using a weapon is dizzy, mainly for vreen gun
    /// </summary>
    GameObject muzzleFlash;
    /// <summary>
    /// Position where each turtle will spawn if its going to spawn its particle hit effect
    /// </summary>
    Transform playerParticleHitParent, enemyParticleHitParent;
    /// <summary>
    /// Displays the current number of turtles the player has beaten
    /// </summary>
    TextMeshProUGUI numberOfEnemiesLeft;
    /// <summary>
    /// Turtle shield particle
    /// </summary>
    [SerializeField]
    GameObject ShieldParticlePrefab;
    /// <summary>
    /// Instance made from ShieldParticlePrefab.
    /// </summary>
    ParticleSystem shieldParticle;
    /// <summary>
    /// How many special attack tiles we need to spawn
    /// </summary>
    int booyakashaTilesNeeded;
    #endregion

    #region enemy management

    /// <summary>
    /// Hits the enemy needs to take before moving to the next level
    /// </summary>
    int enemyDizzyCount = 7;

    /// <summary>
    /// the time during enemy attacks where you get a second to hit them if you did not have perfect timing before the attack
    /// </summary>
    float enemyHitWaitTime = 1.5f;

    /// <summary>
    /// How long to keep enemy stunned for after he's been hit 'dizzyCount' times
    /// </summary>
    float enemyDizzyWaitTime = 6f;

    /// <summary>
    /// If the enemy has been made dizzy
    /// </summary>
    bool didDizzyEnemy;

    /// <summary>
    /// If the enemy has telegraphed its attack
    /// </summary>
    bool enemyDidTelegraph;

    /// <summary>
    /// If the enemy is currently performing a special
    /// </summary>
    bool enemyPerformingSpecial;

    /// <summary>
    /// Enemy counts for the match
    /// </summary>
    int totalEnemyCount;
    /// <summary>
    /// totalEnemyCount and totalEnemies are separate counters. infiniteEnemies marks a match with
    /// no fixed enemy total.
    /// </summary>
    int totalEnemies;
    bool infiniteEnemies;

    /// <summary>
    /// The enemy that is currently dying
    /// </summary>
    GameObject currentlyDyingEnemy;

    /// <summary>
    /// If we should setup the ui text for the enemy
    /// </summary>
    bool gameStarted = false;

    /// <summary>
    /// Tracks the time since the last special move
    /// </summary>
    float timeSinceLastSpecial = 0f;

    /// <summary>
    /// In very last hit of attack
    /// </summary>
    bool enemyOnLastAttack = false;

    /// <summary>
    /// If its time to put on the helmet of the current enemy
    /// </summary>
    bool puttingOnHelmet = false;

    /// <summary>
    /// Don't start the game over again accidentally
    /// </summary>
    bool firstLevel;

    /// <summary>
    /// If the enemy can fly out on last round
    /// </summary>
    bool enemyCanDoBoardInteract;

    /// <summary>
    /// Should we do the grenade kick
    /// </summary>
    bool shouldDoGrenadeKick;

    /// <summary>
    /// handles our timer for the level that requires us to shoot the dregg missiles out of the sky
    /// </summary>
    float dreggMissileTimer;
    /// <summary>
    /// Cap for dreggMissileTimer. dreggMissilesFired stops the volley from launching more than
    /// once.
    /// </summary>
    float dreggMissileMaxTime;
    bool dreggMissilesFired;

    /// <summary>
    /// stopping the push in for the weapon attack
    /// </summary>
    bool pushInForWeaponAttack;

    /// <summary>
    /// this flag tells us whether the next successful hit should be the final takedown hit that will end the boss battle
    /// </summary>
    bool slowForFinalTakeDown;

    /// <summary>
    /// important flags for handling the camera and the game object once the turtle deaths happen in the boss battle
    /// </summary>
    bool helperCameraMove;

    /// <summary>
    /// Where the camera heads while helperCameraMove is set.
    /// </summary>
    Vector3 helperCameraMoveTarget;

    /// <summary>
    /// Camera-move flags for turtle and enemy deaths in the boss battle.
    /// </summary>
    bool turtleDeathCameraMove;

    bool enemyDeathCameraMove;

    /// <summary>
    /// Particle effects for enemy hits and shooting
    /// </summary>
    GameObject enemyBoardHitParticle, enemyShootingParticle, zombieCaptainHitParticle;

    /// <summary>
    /// Prefab for the boss level, which is Sal Commander in the first iteration.
    /// </summary>
    GameObject salCommanderPrefab;

    /// <summary>
    /// can only be set to true in the first half of the game when 2 bosses spawn. otherwise the level just ends after the first boss dies
    /// </summary>
    bool isBossLevel;

    #endregion

    #region Turtle swapping

    /// <summary>
    /// Turtle swap variables
    /// </summary>
    float turtleSwapTimer = 0f;
    /// <summary>
    /// Seconds between turtle swaps. turtleSwapTimer counts up toward this value.
    /// </summary>
    float turtleSwapTime = 20f, TIMETOFIXIMPOSSIBLEBUG = 7f;

    /// <summary>
    /// Should we swap a turtle
    /// </summary>
    bool shouldSwapTurtle = false;
    /// <summary>
    /// The swap target's animator and the names of the turtles that can be picked for a swap.
    /// </summary>
    Animator turtleToSwapTo;
    List<string> swapChoices;
    /// <summary>
    /// The active turtle and the turtle chosen to swap in.
    /// </summary>
    Turtle currentTurtle, swapTurtle;

    /// <summary>
    /// Turtles that are locked
    /// </summary>
    List<string> LockedTurtles;

    /// <summary>
    /// If a turtle has died
    /// </summary>
    bool turtleDidDie;
    #endregion

    #region Supporting turtles variables

    /// <summary>
    /// We can setup multiple support turtles.  This will be control their order
    /// </summary>
    List<Turtle> supportTurtleOrder;
    /// <summary>
    /// How many support attacks are there available for the support 
    /// turle types
    /// </summary>
    int supportTurtleAttacks = 0;
    /// <summary>
    /// This lets us keep up with which support turtle needs to attack
    /// next
    /// </summary>
    int supportTurtleAttacksIndex = 0;
    /// <summary>
    /// Holds the support turtle attack animators that we are currently using
    /// </summary>
    Animator[] supportTurtleAnimator = new Animator[3];

    /// <summary>
    /// A dictionary to store all upgrades the player has equiped for free play and not free play.
    /// </summary>
    Dictionary<string, List<List<GameObject>>> playerUpgrades;

    #endregion

    #region Health Bar Updating

    /// <summary>
    /// How long does the match take place
    /// </summary>
    float fightTime = 0f;

    /// <summary>
    /// Main color for health bar
    /// </summary>
    Color healthBarColorHigh = Color.green, healthBarColorMedium = Color.yellow, healthBarColorLow = Color.red;

    /// <summary>
    /// One health bar colour for each turtle, used in place of the high, medium and low bar
    /// colours.
    /// </summary>
    Color LeoBarColor, RaphBarColor, DonnieBarColor, MikeyBarColor;
    #endregion

    #region Player movement

    /// <summary>
    /// Gates for moving a fighter back on a hit. alreadyMovingCamera stops a second camera move
    /// from starting while one is running.
    /// </summary>
    bool enemyCanShift, playerCanShift, alreadyMovingCamera;

    /// <summary>
    /// Max z position that the camera can zoom out to
    /// </summary>
    float maxCameraZ;

    /// <summary>
    /// Saved so the camera can return here after a shift.
    /// </summary>
    private Vector3 originalCamPosition, originalCamRotation;           // original Camera position/rotation when player didn't shift

    /// <summary>
    /// The default z value the characters should move to on a hit
    /// </summary>
    float playerMaxMovement = -17, enemyMaxMovement = 20;

    /// <summary>
    /// Time of the last damage taken.
    /// </summary>
    private float lastDamageTime = 0f;
    #endregion

    /// <summary>
    /// Is the enemy vulnerable to attack during the attack
    /// </summary>
    bool enemyVulnerable = false;

    /// <summary>
    /// How many hits has the player done
    /// </summary>
    int currentPlayerCombo = 0;

    /// <summary>
    /// Is the player currently comboing the enemy
    /// </summary>
    bool enemyIsComboed = false;

    /// <summary>
    /// Is the enemy currently dizzy
    /// </summary>
    bool enemyIsDizzy = false;

    /// <summary>
    /// For resetting and building the combo timer
    /// </summary>
    float currentEnemyComboedTimer = 0f;

    /// <summary>
    /// For showing the jump in from the enemy
    /// </summary>
    bool enemyJumpingIn = false;
    /// <summary>
    /// One-shot requests picked up later in the fight loop. fingerDown tracks whether a touch is
    /// being held.
    /// </summary>
    bool turtleShouldDoChargeAttackCounter = false;
    bool turtleShouldDoUnmask = false;
    bool fingerDown = false;

    /// <summary>
    /// Should the player stop that turtle's board effect
    /// </summary>
    bool playerShouldStopBoardEffect = false;

    /// <summary>
    /// The special once a turtle flies back into the board empowered
    /// </summary>
    bool shouldDoBoardSpecialAttack = false;

    /// <summary>
    /// Did the player hit with empowered action
    /// </summary>
    bool playerDidStopBoardEffect = false;

    /// <summary>
    /// Timer for the board special attack once shouldDoBoardSpecialAttack is set.
    /// </summary>
    private float boardSpecialAttackTimer;

    #region Turtle Recovering

    /// <summary>
    /// The first half of the turtle dying.  This waits for the player to attack to start up the turtle away animation
    /// </summary>
    bool waitingOnTurtleDeath;

    /// <summary>
    /// When showing how a support turtle attack 
    /// </summary>
    bool doingSupportAttack;

    #endregion
    #region Boss Variables
    /// <summary>
    /// This is a bool that is only set true on bosslevels so that we can tell gamePlayManger that we are currently popping the turtle that is facing us!
    /// </summary>
    bool bossDotActive;

    /// <summary>
    /// Is the boss charging up his special
    /// </summary>
    bool bossChargingSpecial;

    /// <summary>
    /// really a 'fake' prop that is required for this to make sense (bullet indicator)
    /// </summary>
    BossTileType bossTileType;
    /// <summary>
    /// Stops the boss prop from being created again. currentBossProp holds the instance.
    /// </summary>
    bool didMakeBossProp;
    private GameObject currentBossProp;

    /// <summary>
    /// The bosses attack buff
    /// </summary>
    float enemyAttackBoost;

    /// <summary>
    /// Loading up the boss charge hand vfx
    /// </summary>
    GameObject bossChargeParticle, bossChargeFireParticle;

    /// <summary>
    /// All the actual hit bar dimension things for the boss battle
    /// </summary>
    GameObject NormalTopBar, BossTopBar;
    /// <summary>
    /// Boss countdown display, and the damage count kept for the icicle.
    /// </summary>
    TextMeshProUGUI bossCountdownText;
    int damageToIcicle;

    /// <summary>
    /// The list of dregg missile game objects that needs to be taken care of before the boss can finally attack
    /// </summary>
    List<GameObject> dreggMissiles;
    /// <summary>
    /// The spawned boss instance. queuedSalCommanders holds boss entries waiting to appear.
    /// </summary>
    GameObject salCommander;

    List<int> queuedSalCommanders;

    /// <summary>
    /// Launch and target points for the dregg missiles.
    /// </summary>
    Transform DreggMissileSpawn, DreggMissileTarget; 

    /// <summary>
    /// The starting position of the boss charge fx, used to make it reset after a hit happens
    /// </summary>
    Vector3 bossChargeFireParticleStartPos, bossChargeFireParticleStartRot;

    /// <summary>
    /// bool to state whether sal should close his helmet at the end of the animation
    /// </summary>
    bool shouldCloseHelmet;

    /// <summary>
    /// bool to state whether the boss is currently doing his laser attack
    /// </summary>
    bool bossChargingLaser;

    /// <summary>
    /// timer to countdown the time that the boss will be charging the laser
    /// </summary>
    float bossCharingLaserTimer;

    /// <summary>
    /// tells whether the fight has been won or not (only used in the boss battle, since it is a montage at the end not just a slow moving turtle)
    /// </summary>
    bool finalTakedown;

    /// <summary>
    /// tells whether the camera needs to move during a boss battle
    /// </summary>
    bool bossCameraMove;

    /// <summary>
    /// tells whether the boss commander tossed his grenade yet
    /// </summary>
    bool salCommanderTossedGrenade;

    /// <summary>
    /// timer to countdown the time between each grenade throw by Sal
    /// </summary>
    float salGrenadeTimer;
    /// <summary>
    /// Interval that salGrenadeTimer counts down from between grenade throws.
    /// </summary>
    float salGrenadeMaxTimer;

    #endregion
    #region Dim Ko Handler
    /// <summary>
    /// these are hud objects that are only visible immediately before doing a special
    /// </summary>
    SpriteRenderer FadeOutSprite;
    /// <summary>
    /// KO explosion effect, shown with FadeOutSprite before a special.
    /// </summary>
    Transform koExplosion;
    #endregion
    #region Revive
    /// <summary>
    /// Set when the revive popup should be shown.
    /// </summary>
    bool showRevivePopup;

    /// <summary>
    /// Bool for handling our weaponized vereen during the level, because we swap things out from lower parts of the list as the fight goes on
    /// </summary>
    int alienGunCounter;
    /// <summary>
    /// Tracks which alien gun stage is active. isReviving blocks other flow while a revive is
    /// running.
    /// </summary>
    bool alienGun1;
    bool alienGun2;
    bool vreenBlaster;

    bool isReviving;
    bool setup;
    #endregion
    #endregion

    /// <summary>
    /// Initialize reference
    /// </summary>
    void Start()
    {
        // Flags this manager as initialised once the camera anchors and start positions below have
        // been looked up.
        setup = true;
        // The camera anchors are found by name among this object's direct children, so renaming or
        // moving these children in the scene leaves the fields null without an error here.
        fightCameraStartPosition = transform.Find("StartCameraPosition");
        fightCameraCloseUpPosition = transform.Find("CloseUpCameraPosition");
        fightCameraSupportPosition = transform.Find("SupportCameraPosition");

        // PlayerHolder and EnemyHolder are looked up under the "Scene" child. If "Scene" is
        // missing, the chained Find returns null and the next Find throws.
        playerStartPosition = transform.Find("Scene").Find("PlayerHolder").transform.position;
        enemyStartPosition = transform.Find("Scene").Find("EnemyHolder").transform.position;

        // Found the same way as the other camera anchors, so a missing or renamed child leaves
        // this null rather than failing here.
        turtleTakeDownCameraPos = transform.Find("TurtleTakedownCameraPosition");
    }
}
