/*
 * Runs one endless ice-breaking session and keeps the saved player progress around it. Start loads
 * the PlayerInfo through PresistenceHelper and copies its totals into live fields. StartGame
 * resets the per-session state, stacks ice sheets with SpawnLevel, places the ship, then sets
 * IsPlaying, so Update begins spawning icebergs on wall-clock timers. Scoring comes in through
 * AddToScoreAndDisplayValue, which also drives level-ups, the daily animal loot goal and
 * power-ups. Distance comes in through AddMiles and raises speed and difficulty as new sheets are
 * stacked. EndGame stops play and, after a delay, updates records and achievements, destroys the
 * ice objects and writes everything back through SaveGame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The public fields below are assigned in the Inspector: sprites, texts, sliders and audio
/// sources. The private fields hold the timers and counters for the current run and the player
/// totals loaded from PlayerInfo.
/// </summary>
public class LevelManager : Singleton<LevelManager>
{
    /// <summary>
    /// Loaded from and saved to PlayerInfo. When true, every banner and interstitial call in this
    /// class is skipped.
    /// </summary>
    public bool NoAds { get; set; }
    /// <summary>
    /// Instantiated once per run by SpawnShip.
    /// </summary>
    public GameObject _shipPrefab;
    /// <summary>
    /// SpawnInitialIceSheet draws indices 0–3 and GetIceSheetIndex draws up to index 4, so this
    /// array needs five entries once the difficulty level reaches 6.
    /// </summary>
    public GameObject[] _mainIcePrebfabs;

    /// <summary>
    /// Indexed by the saved ship index in SpawnShip, so it needs one sprite per selectable ship.
    /// </summary>
    public Sprite[] ShipSprites;
    
    public AudioSource StartMenuAudiosource;
    public AudioSource InGameAudioSource;
    public AudioSource SFXAudioSource;
    public AudioClip[] GameAudioClips;
    public AudioClip LevelUpAudioClip;
    public Text PunchScaleText;
    public Text IcebergPunchScaleText;    
    public Text LevelUpText;
    public Text NauticalMilesText;
    public Text ShipSpeedText;
    public Text PowerUpText;
    public GameObject PlayerMsgPanel;
    public Text PlayerInfoMsgText;
    public Image PlayerInfoSprite;
    public ParticleSystem SnowParticleSys;
    
    /// <summary>
    /// Each size has its own sprite array. GetIceSpriteBySize and GetBadIceSpriteBySize pick a
    /// random element from the array that matches the sheet's size.
    /// </summary>
    public Sprite[] GoodIceSpriteDouble;
    public Sprite[] GoodIceSpriteOneAndHalf;
    public Sprite[] GoodIceSprite;
    public Sprite[] GoodIceSpriteThreeQuaters;
    public Sprite[] GoodIceSpriteHalf;
    public Sprite[] BadIceSpriteDouble;
    public Sprite[] BadIceSpriteOneAndHalf;
    public Sprite[] BadIceSprite;
    public Sprite[] BadIceSpriteThreeQuaters;
    public Sprite[] BadIceSpriteHalf;
    /// <summary>
    /// Random animal draws use indices 0 to Length-2. Index 3 is also used as the picture for the
    /// whale message, so at least four entries are needed.
    /// </summary>
    public Sprite[] AnimalIceSprite;    

    public GameObject _icebergPrefab;
    public Sprite[] BadIceberg;
    public Sprite[] GoodIceberg;

    public Sprite AtomicIcebergSprite;
    public Sprite SpeedSprite;
    public Sprite ResearcherSprite;

    public GameObject PlayerMsgsPanel;

    /// <summary>
    /// Defining the level bounds.  This bounds is used to determine
    /// if the player's ship has hit the sides and destory / restart.
    /// </summary>
    [Header("Level Bounds")]
    public Bounds LevelBounds = new Bounds(Vector3.zero, Vector3.one * 10f);

    /// <summary>
    /// Minimum gap between two researcher icebergs. Each researcher restarts the timer through
    /// UpdateTimeForResearcher.
    /// </summary>
    private int _timeToResearcherSeconds = 15;
    /// <summary>
    /// All spawn timers below are DateTime.Now values, so they keep running at wall-clock speed
    /// while Time.timeScale is lowered during a level-up.
    /// </summary>
    private DateTime _badIcebergSpawnTime;
    /// <summary>
    /// Flips on every bad iceberg, so the spawns alternate between the two x edges.
    /// </summary>
    private bool _badIcebergPutOnShipSide;
    private DateTime _goodIcebergSpawnTime;
    private DateTime _lastIcebergSpawnTime;
    /// <summary>
    /// Replaced in Start by the interval from GameManager. It is used as the number of seconds
    /// between interstitial ads.
    /// </summary>
    private long _interstialSecondsDelay = 45;
    /// <summary>
    /// The highest sheet stacked so far. SpawnIceSheet places each new sheet directly on top of it.
    /// </summary>
    private GameObject _topIceObject;
    private PlayerInfo _playerInfo;
    private PresistenceHelper _presistenceHelper;
    private DateTime _timeToShowInterstial;
    private DateTime _timeToResearcher;
    private DateTime _timeToWhale;
    private DateTime _timeToAnimalIceberg;
    private int _timeToWhaleSeconds = 8;
    private int _timeToAnimalIcebergSeconds = 3;
    private DateTime _timeToAtomicIceberg;
    private int _timeToAtomicIcebergSeconds = 90;
    /// <summary>
    /// Holds the last answer from IsBreakableIce. When it is true, the next call flips it back and
    /// returns false.
    /// </summary>
    private bool isIceBreakable = false;
    private float _startPosition;
    /// <summary>
    /// Written by AddMiles. AdjustGameDifficulty checks it against its distance thresholds.
    /// </summary>
    public float _nauticalMilesTraveled = 0.0f;
    public Slider AnimalSlider;
    private float _screenMiddleX;
    private float _zValue;
    /// <summary>
    /// Chooses the sheet prefab range in GetIceSheetIndex and the bad-iceberg pattern in
    /// SpawnBadIceberg. StartGame sets it to 0, or to 4 from level 10 on, and each speed step adds
    /// 1.
    /// </summary>
    private int _currentDifficultyLevel;
    /// <summary>
    /// Counts unbreakable sheets since the last forced breakable one. AdjustGameDifficulty also
    /// adds to it, which brings the next forced breakable sheet sooner.
    /// </summary>
    private int _unbreakableIceInARow;
    private bool _isAudioOn = true;
    /// <summary>
    /// Counts the speed steps taken this run. AdjustGameDifficulty uses it so the steps happen
    /// strictly in order.
    /// </summary>
    private int _speedIncreaseCounter;
    /// <summary>
    /// Size of the UI canvas, read once in Start. The world-position overload of PunchFadeText uses
    /// it to place text.
    /// </summary>
    private Rect m_canvasRect;
    private GameObject _ship;

    public int ResearcherSessionCount { get; set; }
    public int ResearcherCount { get; set; }
    /// <summary>
    /// Lifetime play time. EndGame adds the session length to it, and SaveGame writes it back.
    /// </summary>
    private System.TimeSpan PlayTime { get; set; }
    public bool IsPlaying { get; set; }
    public int Score { get; set; }

    public GameObject TopIceObject
    {
        get
        {
            return _topIceObject;
        }
        
        set
        {
            _topIceObject = value;
        }
    }
    
    public bool IsAudioOn { get
        {
            return _isAudioOn;
        }
        set
        {
            _isAudioOn = value;
        }
    }
    
    public int HighScore { get
        {
            if (_playerInfo == null)
            {
                return 0;
            }
            return _playerInfo.HighScore;
        }
    }
    
    public int CurrentShip { get
        {
            if (_playerInfo == null)
            {
                return 0;
            }
            return _playerInfo.CurrentShip;
        }
    }
    
    public int MaxAvailableShip { get; set; }
    public bool IsShipOnLeftSide { get; set; }
    public bool IsNewHighScore { get; set; }
    public float ShipSpeed { get; set; }
    public float TotalDistance { get; set; }
    public int TotalIce { get; set; }
    public int TotalResearchersPickup { get; set; }
    public int TotalAnimalsPickedup { get; set; }
    public int TotalWhalesFreed { get; set; }
    public PlayerInfo Player { get { return _playerInfo; } }
    public bool ShowBannerOnGameStart { get; set; }
    public int LastIceBreakFrameNum { get; set; }

    /// <summary>
    /// Sheets broken toward the next level. A level-up fires when it equals _currentLevel.
    /// </summary>
    private int _numberOfIceSheetsToBreak;
    public Text CurrentLevelText;
    public Text NextLevelText;
    public Slider NextLevelSlider;
    /// <summary>
    /// Daily loot progress. LoadPlayerInfo restores it from PlayerInfo, and SaveGame stores it
    /// back.
    /// </summary>
    private int _currentGameAnimalCounter = 0;
    private int _currentGameAnimalTarget = 30;
    public Text AnimalBonusRemainingText;
    public Text ResearcherBonusRemainingText;
    public Slider ResearcherBonusSlider;
    
    public bool ShowLootBoxButton { get; set; }
    public int LootBoxLevel { get; set; }
    
    private int _powerUpsAvailable;
    private DateTime _startPlayTime;
    private string _speedTxt;
    private string _distanceTxt;
    /// <summary>
    /// Never below 5. It is both the shown level and the number of sheets to break for the next
    /// level, so level 7 needs 7 sheets.
    /// </summary>
    private int _currentLevel = 5;
    private bool isMsgShowing;
    /// <summary>
    /// Ship speed before the per-ship bonus in SpawnShip.
    /// </summary>
    private float baseSpeed = 1.2f;
    /// <summary>
    /// Cap on unbreakable sheets in a row, checked in IsBreakableIce.
    /// </summary>
    private int _maxUnbreakableIceInARow= 2;
    /// <summary>
    /// Used only at difficulty level 2. It toggles on each bad iceberg to alternate big spawns with
    /// small, slower ones.
    /// </summary>
    private bool _badIcebergAlternateLane;

    /// <summary>
    /// PresistenceHelper has to exist before LoadPlayerInfo, and SetAudio needs the loaded
    /// _playerInfo, so these first calls must stay in this order. The scene also needs a GameObject
    /// named "UICanvas" with a RectTransform, or the canvas lookup throws.
    /// </summary>
    void Start()
    {
        // A placeholder value. SpawnShip replaces it with the base speed plus the ship bonus when
        // a run starts.
        ShipSpeed = 2.0f;
        _presistenceHelper = new PresistenceHelper();
        LoadPlayerInfo();
        SetAudio(_playerInfo.IsAudioOn);

        // Read before SetTimeToInterstial, so the first interstitial deadline already uses
        // GameManager's interval.
        _interstialSecondsDelay = PersistentSingleton<GameManager>.Instance.InterstialAdTime;
        SetTimeToInterstial();
        if (IsAudioOn)
        {
            StartMenuAudiosource.Play();
        }
        // The banner and achievements load a little after start-up through coroutines instead of
        // on the first frame.
        StartCoroutine(LoadBannerAfter(1f));
        m_canvasRect = GameObject.Find("UICanvas").GetComponent<RectTransform>().rect;
        StartCoroutine(LoadAchievementsAfter(3.1f));
        _speedTxt = TextHelper.GetTranslation("Speed");
        _distanceTxt = TextHelper.GetTranslation("Distance");
        _numberOfIceSheetsToBreak = 0;
        CurrentLevelText.text = _currentLevel.ToString();
        AnimalSlider.value = _currentGameAnimalCounter;
        AnimalSlider.maxValue = _currentGameAnimalTarget;
    }
    
    /// <summary>
    /// Icebergs spawn and the distance label refreshes only while a run is active.
    /// </summary>
    void Update()
    {
        if (!IsPlaying) { return;  }        

        SpawnIceberg();
        // The custom "#.##" format drops leading zeros, so half a mile shows as ".5 NM".
        NauticalMilesText.text = _distanceTxt + ": " + _nauticalMilesTraveled.ToString("#.##") + " NM";
    }

    /// <summary>
    /// Fills the live counters from the saved PlayerInfo. If nothing was saved, it uses a fresh
    /// PlayerInfo(true).
    /// </summary>
    private void LoadPlayerInfo()
    {
        _playerInfo = _presistenceHelper.ReadPlayer();
        if (_playerInfo == null)
        {
            _playerInfo = new PlayerInfo(true);
        }
        else if (_playerInfo.Achievements == null)
        {
            _playerInfo.CreateAchievements();
        }
        // Any achievement list whose length is not 17 is rebuilt, including one just created
        // above.
        if (_playerInfo.Achievements.Count != 17)
        {
            _playerInfo.CreateAchievements();
            print("recreatd Achievements");
        }
        ResearcherCount = _playerInfo.ResearcherCount;
        NoAds = _playerInfo.NoAds;
        MaxAvailableShip = _playerInfo.MaxAvailableShip;
        _powerUpsAvailable = _playerInfo.PowerUpsAvailable;
        PlayTime = _playerInfo.PlayTime;
        TotalDistance = _playerInfo.TotalDistance;
        TotalIce = _playerInfo.TotalIce;
        TotalResearchersPickup = _playerInfo.TotalResearchersPickup;
        TotalAnimalsPickedup = _playerInfo.TotalAnimalsPickedup;
        TotalWhalesFreed = _playerInfo.TotalWhalesFreed;
        _currentLevel = _playerInfo.CurrentLevel;
        // Levels below 5 are raised to 5, so the first level always asks for at least five sheets.
        if (_currentLevel < 5)
        {
            _currentLevel = 5;
        }
        LootBoxLevel = _playerInfo.LootBoxLevel;
        // The loot goal is daily. On the first load of a new calendar day (local time), the target
        // goes back to 30 and the counter and LootBoxLevel to 0. Within the same day, they carry
        // over from the saved player.
        if (_playerInfo.LootDay.Date != DateTime.Now.Date)
        {
            _playerInfo.LootDay = DateTime.Now;
            _playerInfo.LootLevel = 30;
            _playerInfo.CurrentLootCount = 0;
            LootBoxLevel = 0;
        }
        _currentGameAnimalCounter = _playerInfo.CurrentLootCount;
        _currentGameAnimalTarget = _playerInfo.LootLevel;                
    }

    /// <summary>
    /// Adds the points first, then routes by source. A broken sheet counts toward the level-up and
    /// shows "+amount" at the fixed text spot. A researcher iceberg adds its amount to the
    /// researcher counters. Any other iceberg shows "+amount" at its world position.
    /// </summary>
    public void AddToScoreAndDisplayValue(ScoreIceType scoreType, int difficultyBonus, Vector3 position, bool isIceberg)
    {
        int amount = AddToScore(scoreType, difficultyBonus);
        if (!isIceberg)
        {
            // Handle level up
            _numberOfIceSheetsToBreak += 1;
            // The punch text fades over 1 s. SetActiveFalseAfter hides it after 0.51 s, so only
            // the first half of the fade is seen.
            PunchFadeText(PunchScaleText, "+" + amount.ToString(), 1f);
            StartCoroutine(SetActiveFalseAfter(0.51f, PunchScaleText.gameObject));
            // Equality fires once per level. The counter is only reset by NormalTimeAfter, so
            // while that coroutine waits the counter passes the level and never matches again.
            if (_numberOfIceSheetsToBreak == _currentLevel)
            {
                // Slow motion at 0.2 speed. fixedDeltaTime becomes 0.004, so physics still steps
                // every 0.02 s of real time.
                Time.timeScale = 0.2F;
                Time.fixedDeltaTime = 0.02f * Time.timeScale;
                
                // WaitForSeconds counts scaled time, so 0.1 s at a scale of 0.2 lasts about 0.5 s
                // of real time. The level number and the sheet counter only change when that
                // coroutine resumes. Until then, further sheets keep adding to the old counter, past
                // the level, and start no second level-up.
                StartCoroutine(NormalTimeAfter(0.1f));
                // _currentLevel is only raised when NormalTimeAfter resumes, so the next level is
                // shown as current + 1.
                int showLevel = _currentLevel + 1;
                PunchFadeText(LevelUpText, String.Format("Level {0}!", showLevel), 0.5f);
                StartCoroutine(SetActiveFalseAfter(0.51f, LevelUpText.gameObject));
                if (IsAudioOn)
                {
                    this.SFXAudioSource.clip = this.LevelUpAudioClip;
                    this.SFXAudioSource.Play();
                }
            }
            // Shows the raw counter, which can run past the slider maximum during the slow-motion
            // window.
            NextLevelText.text = _numberOfIceSheetsToBreak.ToString();
            NextLevelSlider.value = _numberOfIceSheetsToBreak;
        }
        else if (scoreType == ScoreIceType.ResearchTeam)
        {
            ResearcherCount += amount;
            ResearcherSessionCount += amount;
        }
        else 
        {
            PunchFadeText(IcebergPunchScaleText, position, "+" + amount.ToString(), 0.5f);
            StartCoroutine(SetActiveFalseAfter(0.51f, IcebergPunchScaleText.gameObject));            
        }
    }

    /// <summary>
    /// Works out the points for one broken piece and updates the lifetime totals and loot progress.
    /// It returns the points it added to Score.
    /// </summary>
    private int AddToScore(ScoreIceType scoreType, int difficultyBonus)
    {
        // Unbreakable ice scores nothing and is not counted in any total.
        if (scoreType == ScoreIceType.None)
        {
            return 0;
        }
        

        // Plain ice is worth 1 before the bonuses.
        int score = 1;
        if (scoreType == ScoreIceType.Animal)
        {
            TotalAnimalsPickedup += 1;
            score = 10;
            _currentGameAnimalCounter += 1;
            AnimalSlider.value = _currentGameAnimalCounter;
            // Loot tiers: the first goal of 30 animals becomes 65 with LootBoxLevel 1. After that,
            // the target is 50 × LootBoxLevel before the increment, so the goals run 30, 65, 50,
            // 100, 150… and LootBoxLevel runs 1, 2, 3, 4…
            if (_currentGameAnimalCounter >= _currentGameAnimalTarget)
            {
                _currentGameAnimalCounter = 0;
                // LootBoxLevel is saved with the target, so a restart the same day keeps the steps.
                if (_currentGameAnimalTarget <= 30)
                {
                    _currentGameAnimalTarget = 65;
                    LootBoxLevel = 1;
                }
                else
                {
                    _currentGameAnimalTarget = 50 * LootBoxLevel;
                    ++LootBoxLevel;                                        
                }
                AnimalSlider.maxValue = _currentGameAnimalTarget;
                AnimalSlider.value = _currentGameAnimalCounter;
                ShowLootBoxButton = true;
            }
        }
        else if (scoreType == ScoreIceType.ResearchTeam)
        {
            TotalResearchersPickup += 1;
            // Researchers add only the difficulty bonus to the score and no ship bonus. With the
            // bonus SpawnGoodIceberg sets, the amount returned equals the number of researchers.
            score = 0;
        }
        else if (scoreType == ScoreIceType.Atomic)
        {
            // The counter goes up by one, and PowerUpShip(false) then uses the power-up without
            // taking it back off. This run gets atomic mode right away and also keeps one more
            // stored power-up.
            _powerUpsAvailable += 1;
            PowerUpText.text = _powerUpsAvailable.ToString() + "x";            
            var shipController = _ship.GetComponent<ShipController>();
            // The ShipController lookup assumes SpawnShip has already run this session.
            if (!shipController.IsShipPoweredUp && !shipController.IsBeingDestroyed)
            {
                // Dont show powerup if the ice was dropped when crashing ect..
                ShowPlayerMsg(TextHelper.GetTranslation("AtomicModeEnabled"), AtomicIcebergSprite, 0.85f, false);
            }
            PowerUpShip(false);
        }
        else if (scoreType == ScoreIceType.TrappedWhale)
        {
            // The whale message uses the fourth animal sprite as its picture.
            ShowPlayerMsg(TextHelper.GetTranslation("BlueWhale"), AnimalIceSprite[3], 0.85f, false);
            TotalWhalesFreed += 1;
            score = 50;
        }
        else
        {
            TotalIce += 1;
        }
        // Example: an animal (10) from a sheet with difficulty bonus 1, on ship index 2, gives 10
        // + 1 + 2 = 13.
        score += difficultyBonus;
        if (scoreType != ScoreIceType.ResearchTeam)
        {
            score += CurrentShip;
        }
        Score += score;        
        return score;
    }

    /// <summary>
    /// Distance is the ship's climb in world y since SpawnShip, divided by 100. A start at y = -1.5
    /// and a current y of 48.5 give 0.5 NM.
    /// </summary>
    public void AddMiles(float currentPosition)
    {        
        float traveledDistance = currentPosition - _startPosition;
        _nauticalMilesTraveled = traveledDistance / 100f;
    }

    public void AddResearcher(int amount)
    {
        ResearcherCount += amount;
    }

    /// <summary>
    /// Builds the starting ice column: one base sheet at the bottom of the screen and 30 more
    /// stacked above it.
    /// </summary>
    public void SpawnLevel()
    {
        SpawnInitialIceSheet();
        
        int iceSheetNum = 30;
        for (int i = 0; i < iceSheetNum; i++)
        {
            SpawnIceSheet();
        }        
    }

    /// <summary>
    /// Creates the ship with the player's selected sprite, at the right bounds edge and 1.5 below
    /// the bounds center. It sets ShipSpeed from the ship index.
    /// </summary>
    public void SpawnShip()
    {
        _ship = GameObject.Instantiate(_shipPrefab);
        // The ship stays inactive while its sprite and position are set, and is activated only
        // once both are in place.
        _ship.SetActive(false);
        SpriteRenderer shipSprite = _ship.GetComponent<SpriteRenderer>();
        shipSprite.sprite = ShipSprites[_playerInfo.CurrentShip];
        
        _ship.transform.position = new Vector3(LevelBounds.max.x, LevelBounds.center.y - 1.5f);
        _ship.SetActive(true);

        // Each ship index adds 0.05 knots. Ship 3 starts at 1.2 + 3/20 = 1.35.
        ShipSpeed = baseSpeed + (float)_playerInfo.CurrentShip/ 20;
        // The baseline that AddMiles measures distance from.
        _startPosition = _ship.transform.position.y;
        ShipSpeedText.text = String.Format("{0}: {1:f2} kn", _speedTxt, ShipSpeed);
    }

    /// <summary>
    /// Called from Update while playing. At most one iceberg spawns per call and there is at least
    /// one second between spawns. Bad icebergs win over good ones, and good ones over atomic ones,
    /// when several timers are due together.
    /// </summary>
    public void SpawnIceberg()
    {
        double totalSeconds = (DateTime.Now - _lastIcebergSpawnTime).TotalSeconds;
        bool icebergSpawned = false;
        if (totalSeconds < 1)
        {
            return;
        }
        
        
        if (DateTime.Now > _badIcebergSpawnTime)
        {
            _lastIcebergSpawnTime = DateTime.Now;
            SpawnBadIceberg();
            icebergSpawned = true;

        }
        if (!icebergSpawned && DateTime.Now> _goodIcebergSpawnTime)
        {
            _lastIcebergSpawnTime = DateTime.Now;
            SpawnGoodIceberg();
            icebergSpawned = true;
        }

        if (!icebergSpawned && DateTime.Now > _timeToAtomicIceberg)
        {
            _lastIcebergSpawnTime = DateTime.Now;
            // SpawnAtomicIceberg sets this timer again, to _timeToAtomicIcebergSeconds from now,
            // which replaces the 60 seconds set here.
            _timeToAtomicIceberg = DateTime.Now.AddSeconds(60);
            
            SpawnAtomicIceberg();
        }
    }

    /// <summary>
    /// Places an unbreakable iceberg at the top of the bounds. Its size, the wait until the next
    /// bad iceberg and which x edge it uses depend on the difficulty level and on the alternation
    /// flag.
    /// </summary>
    void SpawnBadIceberg()
    {
        bool putOnShipSide = false;
        float secondsUntilSpawn = UnityEngine.Random.Range(0.9f, 3f);
        
        GameObject newObject = GameObject.Instantiate(_icebergPrefab);
        IcebergController iceController = newObject.GetComponent<IcebergController>();
        
        // Called with breakable false, so GetIcebergSprite returns a bad iceberg sprite with
        // ScoreIceType.None.
        IceInfo iceInfo = GetIcebergSprite(false, false);
        iceController.InitializeObstacle(false, iceInfo);
        
        // The size sets how far the iceberg reaches in from the x edge. The code computes x as
        // max.x + 0.75 − size, so size 1.5 gives max.x − 0.75 and size 0.5 gives max.x + 0.25.
        float oneIceSize = 0.5f;
        
        switch (_currentDifficultyLevel)
        {
            case 0:
                oneIceSize = 1.5f;
                break;
            case 1:
                oneIceSize = 1.5f;
                break;
            case 2:
                // At difficulty 2, big icebergs alternate with small ones, and a small one waits
                // 3–8 s before the next bad iceberg.
                _badIcebergAlternateLane = !_badIcebergAlternateLane;
                if (_badIcebergAlternateLane)
                {
                    oneIceSize = 1.5f;
                }
                else
                {
                    oneIceSize = 0.5f;
                    secondsUntilSpawn = UnityEngine.Random.Range(3f, 8f);
                }
                break;
            case 3:
                oneIceSize = 0.5f;
                secondsUntilSpawn = UnityEngine.Random.Range(4.5f, 7);
                break;
            default:
                secondsUntilSpawn = UnityEngine.Random.Range(4f, 7);
                // Random.Range with ints excludes the upper bound, so sizeRoll is 0–4 and only 4
                // passes. That makes one spawn in five big, with a short 1–3 s follow-up.
                int sizeRoll = UnityEngine.Random.Range(0, 5); // 20% will be big either side
                if (sizeRoll > 3)
                {
                    oneIceSize = 1.5f;
                    secondsUntilSpawn = UnityEngine.Random.Range(1f, 3f);
                }
                break;
        }
        
        // Alternates between two placements. When the flag is set, the iceberg goes to the same x
        // edge a good iceberg would use for the current IsShipOnLeftSide; otherwise it goes to the
        // opposite edge.
        if (_badIcebergPutOnShipSide)
        {
            putOnShipSide = IsShipOnLeftSide;
            _badIcebergPutOnShipSide = false;
        }
        else
        {
            putOnShipSide = !IsShipOnLeftSide;
            _badIcebergPutOnShipSide = true;
        }
        // The wait picked above is converted to a wall-clock deadline checked by SpawnIceberg.
        _badIcebergSpawnTime = DateTime.Now.AddSeconds(secondsUntilSpawn);
        if (putOnShipSide)
        {
            newObject.transform.position = new Vector3(LevelBounds.max.x + .75f - oneIceSize, LevelBounds.max.y);
        }
        else
        {
            newObject.transform.position = new Vector3(LevelBounds.min.x - .75f + oneIceSize, LevelBounds.max.y);
        }
    }

    void SpawnGoodIceberg()
    {
        // Good icebergs come every 0.7–2 s of wall-clock time, unless a bad iceberg is due first.
        float timeUntilNext = UnityEngine.Random.Range(0.7f, 2f);
        // sizeRoll is 0–3, so half of good icebergs are big. Big ones add a difficulty bonus of
        // 1.
        int sizeRoll = UnityEngine.Random.Range(0, 4);
        _goodIcebergSpawnTime = DateTime.Now.AddSeconds(timeUntilNext);

        GameObject newObject = GameObject.Instantiate(_icebergPrefab);
        IcebergController iceController = newObject.GetComponent<IcebergController>();
        bool isAnimal = false;
        // At most one animal iceberg every _timeToAnimalIcebergSeconds. GetIcebergSprite then
        // turns it into a researcher iceberg if the researcher timer has run out.
        if (_timeToAnimalIceberg < DateTime.Now)
        {
            isAnimal = true;
            _timeToAnimalIceberg = DateTime.Now.AddSeconds(_timeToAnimalIcebergSeconds);            
        }
        int addDifficultyBonus = 0;
        float oneIceSize = 0.5f;
        if (sizeRoll >= 2)
        {
            oneIceSize = 1.5f;
            addDifficultyBonus = 1;
        }
        IceInfo iceInfo = GetIcebergSprite(true, isAnimal);
        if (iceInfo.ScoreIceType == ScoreIceType.ResearchTeam)
        {
            //Give more team research with OneAndAHalf + levels
            int min = (int)((addDifficultyBonus+1+CurrentShip) * 0.6);
            int max = (int)((addDifficultyBonus+1+CurrentShip) * 1.4);
            int researchers = UnityEngine.Random.Range(min, max);
            if (researchers <= 0)
            {
                researchers = 1;
            }
            addDifficultyBonus = researchers;
            iceInfo.Points = researchers;
        }
        iceController.InitializeObstacle(true, iceInfo);
        // The bonus stays on the controller, so it can be given with the iceberg's points.
        iceController.DifficultyBonus = addDifficultyBonus;

        
        // Good icebergs sit 1 unit higher than bad ones. They use the max.x edge when
        // IsShipOnLeftSide is true and the min.x edge otherwise.
        if (IsShipOnLeftSide)
        {
            newObject.transform.position = new Vector3(LevelBounds.max.x + 0.75f - oneIceSize, LevelBounds.max.y + 1f);
        }
        else
        {
            newObject.transform.position = new Vector3(LevelBounds.min.x - 0.75f + oneIceSize, LevelBounds.max.y + 1f);
        }
    }

    /// <summary>
    /// Spawns the power-up iceberg on the same edge a good iceberg would use, and resets the atomic
    /// timer to _timeToAtomicIcebergSeconds.
    /// </summary>
    void SpawnAtomicIceberg()
    {
        _timeToAtomicIceberg = DateTime.Now.AddSeconds(_timeToAtomicIcebergSeconds);

        GameObject newObject = GameObject.Instantiate(_icebergPrefab);
        IcebergController iceController = newObject.GetComponent<IcebergController>();
        IceInfo iceInfo = new IceInfo();
        iceInfo.IceSprite = AtomicIcebergSprite;
        iceInfo.ScoreIceType = ScoreIceType.Atomic;
        iceController.InitializeObstacle(true, iceInfo);
        
        float oneIceSize = 0.5f;

        if (IsShipOnLeftSide)
        {
            newObject.transform.position = new Vector3(LevelBounds.max.x + 0.75f - oneIceSize, LevelBounds.max.y);
        }
        else
        {
            newObject.transform.position = new Vector3(LevelBounds.min.x - 0.75f + oneIceSize, LevelBounds.max.y);
        }
    }

    /// <summary>
    /// Places the first sheet at the bottom middle of the screen. It also records the middle x that
    /// every later sheet shares, and makes this sheet the top of the stack.
    /// </summary>
    public void SpawnInitialIceSheet()
    {        
        int screenMiddleX = (int) (Screen.width / 2f);
        // The point at pixel (width/2, 0) is the bottom middle of the screen in world coordinates.
        Vector3 screenMiddle = Camera.main.ScreenToWorldPoint(new Vector3(screenMiddleX, 0, 0));
        _screenMiddleX = screenMiddle.x;
        screenMiddle = new Vector3(screenMiddle.x, screenMiddle.y, 0);

        float screenEdgeY = screenMiddle.y;
           
        // Picks from the first four prefabs, whatever the difficulty level.
        int prefabIndex = UnityEngine.Random.Range(0, 4);
        GameObject newIceSheet = GameObject.Instantiate(_mainIcePrebfabs[prefabIndex]);
        newIceSheet.name = "IceSheet 1";
        IceSheetController iceController = newIceSheet.GetComponent<IceSheetController>();
        float iceHeight = iceController.GetHeight();
        iceController.InitializeObstacle(IsBreakableIce());
        float oneIceOffset = iceHeight / 2;
        
        // The sheet's center is half its height above the screen bottom, so its lower edge sits on
        // the bottom of the screen.
        newIceSheet.transform.position = new Vector3(_screenMiddleX, oneIceOffset + screenEdgeY, _zValue);
        TopIceObject = newIceSheet;
        screenEdgeY = newIceSheet.transform.position.y + oneIceOffset;
    }

    /// <summary>
    /// Stacks one new sheet directly above TopIceObject. The prefab range comes from the difficulty
    /// level, and each size gets its own difficulty bonus. Each call also lets AdjustGameDifficulty
    /// take its next speed step.
    /// </summary>
    public void SpawnIceSheet()
    {
        int prefabIndex = GetIceSheetIndex();
        GameObject newIceSheet = GameObject.Instantiate(_mainIcePrebfabs[prefabIndex]);
        IceSheetController iceSheetController = newIceSheet.GetComponent<IceSheetController>();
        iceSheetController.InitializeObstacle(IsBreakableIce());
        newIceSheet.name = "IceSheet " + iceSheetController.IceSizeType;
        
        // Smaller sheets give more bonus: Half 4, Normal 2, OneAndAHalf 1, Double 0. Sizes not
        // listed keep the controller's own value.
        switch (iceSheetController.IceSizeType)
        {
            case IceSizeType.Normal:
                iceSheetController.DifficultyBonus = 2;
                break;
            case IceSizeType.Half:
                iceSheetController.DifficultyBonus = 4;
                break;
            case IceSizeType.Double:
                iceSheetController.DifficultyBonus = 0;
                break;
            case IceSizeType.OneAndAHalf:
                iceSheetController.DifficultyBonus = 1;
                break;
        }
        
        float oneIceSheetHeight = iceSheetController.GetHeight();
        IceSheetController prevIceSheetController = TopIceObject.GetComponent<IceSheetController>();
        float prevHeight = prevIceSheetController.GetHeight();

        float newOffset = oneIceSheetHeight / 2;
        // Edges touch: a previous sheet at y 3 with height 2, under a new sheet of height 1, puts
        // the new one at 3 + 1 + 0.5 = 4.5.
        float y = TopIceObject.transform.position.y + prevHeight / 2 + oneIceSheetHeight / 2;
        newIceSheet.transform.position = new Vector3(_screenMiddleX, y, _zValue);
        TopIceObject = newIceSheet;
        AdjustGameDifficulty();
    }

    /// <summary>
    /// Decides whether the next sheet is breakable. A breakable sheet is always followed by an
    /// unbreakable one that isn't counted. After that, each sheet is a coin flip until the
    /// unbreakable count reaches the cap, which forces a breakable sheet and resets the count. A
    /// random breakable result leaves the count as it is.
    /// </summary>
    public bool IsBreakableIce()
    {
        if (isIceBreakable)
        {
            isIceBreakable = !isIceBreakable;
            return isIceBreakable;
        }        
        
        if (_unbreakableIceInARow >= _maxUnbreakableIceInARow)
        {
            isIceBreakable = true;
            _unbreakableIceInARow = 0;
        } else {
        
            int randNum = UnityEngine.Random.Range(0, 2);
            if (randNum == 0)
            {
                isIceBreakable = false;
                ++_unbreakableIceInARow;
            }
            else
            {
                isIceBreakable = true;
            }            
        } 
        return isIceBreakable;
    }

    /// <summary>
    /// Resets the per-run state and arms the spawn timers. It builds the ice and the ship, then
    /// sets IsPlaying so Update starts spawning.
    /// </summary>
    public void StartGame()
    {
        // When GameManager asks for no banner in game, the banner is removed here and shown again
        // at the end of EndGameAfter.
        if (PersistentSingleton<GameManager>.Instance.DisableBannerInGame && !NoAds)
        {
            AdManager.Instance.DestroyBanner();
        }
        _numberOfIceSheetsToBreak = 0;
        _speedIncreaseCounter = 0;
        NextLevelSlider.value = _numberOfIceSheetsToBreak;
        NextLevelSlider.maxValue = _currentLevel;
        NextLevelText.text = _numberOfIceSheetsToBreak.ToString();        
        CurrentLevelText.text = _currentLevel.ToString();
        AnimalSlider.value = _currentGameAnimalCounter;
        AnimalSlider.maxValue = _currentGameAnimalTarget;
        Score = 0;
        ResearcherSessionCount = 0;
        // _nauticalMilesTraveled goes back to 0 before SpawnLevel, so the 30 starting sheets
        // trigger no speed step.
        _currentDifficultyLevel = 0;
        _nauticalMilesTraveled = 0.0f;
        IsNewHighScore = false;
        IsShipOnLeftSide = false;
        // First spawns of a normal run: a good iceberg after 1–3 s, an animal after 1 s, a whale
        // sheet after 8 s, a researcher after 15 s, a bad iceberg after 15–20 s and an atomic
        // iceberg after 90 s.
        _timeToResearcher = DateTime.Now.AddSeconds(_timeToResearcherSeconds);
        _timeToWhale = DateTime.Now.AddSeconds(_timeToWhaleSeconds);
        _timeToAnimalIceberg = DateTime.Now.AddSeconds(1);
        _timeToAtomicIceberg = DateTime.Now.AddSeconds(_timeToAtomicIcebergSeconds);
        float timeUntilIceberg = UnityEngine.Random.Range(15f, 20f);
        _badIcebergSpawnTime = DateTime.Now.AddSeconds(timeUntilIceberg);
        timeUntilIceberg = UnityEngine.Random.Range(1f, 3f);
        _goodIcebergSpawnTime = DateTime.Now.AddSeconds(timeUntilIceberg);
        // From level 10 on, the run starts at difficulty 4, with bad icebergs after only 1–3 s and
        // good ones after 0–4 s.
        if (_currentLevel >= 10)
        {
            _currentDifficultyLevel = 4;
            timeUntilIceberg = UnityEngine.Random.Range(1f, 3f);
            _badIcebergSpawnTime = DateTime.Now.AddSeconds(timeUntilIceberg);
            timeUntilIceberg = UnityEngine.Random.Range(0f, 4f);
            _goodIcebergSpawnTime = DateTime.Now.AddSeconds(timeUntilIceberg);
        }
        // SpawnLevel runs before SpawnShip, so the ship's speed and start y are set after the ice
        // exists.
        SpawnLevel();
        SpawnShip();
        IsPlaying = true;
        if (IsAudioOn)
        {
            // Random.Range with ints excludes its upper bound, so every clip in GameAudioClips can
            // be picked.
            int randomAudio = UnityEngine.Random.Range(0, GameAudioClips.Length);
            InGameAudioSource.clip = GameAudioClips[randomAudio];
            InGameAudioSource.Play();
            StartMenuAudiosource.Stop();
        }
        PowerUpText.text = _powerUpsAvailable.ToString() + "x";
        _startPlayTime = DateTime.Now;
        SnowParticleSys.gameObject.SetActive(true);
    }

    /// <summary>
    /// Turns music on or off, plays the track that fits the current state, updates the GUI icon and
    /// saves the player right away. It needs _playerInfo to be loaded.
    /// </summary>
    public void SetAudio(bool isAudioOn)
    {
        IsAudioOn = isAudioOn;
        _playerInfo.IsAudioOn = isAudioOn;
        if (isAudioOn)
        {
            if (IsPlaying)
            {
                InGameAudioSource.Play();
            }
            else 
            {
                StartMenuAudiosource.Play();
            }
        }
        else
        {
            StartMenuAudiosource.Stop();
            InGameAudioSource.Stop();
        }
        GUIManager.Instance.SetAudioIcon(IsAudioOn);
        _presistenceHelper.SavePlayer(_playerInfo);
    }

    /// <summary>
    /// Stops spawning and adds this run's wall-clock time to PlayTime. The rest of the shutdown
    /// waits in EndGameAfter.
    /// </summary>
    public void EndGame()
    {
        IsPlaying = false;
        TimeSpan timePlayed = DateTime.Now - _startPlayTime;
        PlayTime += timePlayed;
        StartCoroutine(EndGameAfter(1.4f));              
    }

    /// <summary>
    /// Public entry point for sheet sprites. It passes straight to GetNormalIceSprite.
    /// </summary>
    public IceInfo GetIceSheetSprite(bool isBreakableIce, IceSizeType iceSizeType)
    {
        return GetNormalIceSprite(isBreakableIce, iceSizeType);
    }

    public DateTime GetTimeForResearcher()
    {
        return _timeToResearcher;
    }

    /// <summary>
    /// Restarts the researcher countdown from now. GetIcebergSprite calls it each time it hands out
    /// a researcher.
    /// </summary>
    public void UpdateTimeForResearcher()
    {
        _timeToResearcher = DateTime.Now.AddSeconds(_timeToResearcherSeconds);
    }
    
    /// <summary>
    /// Picks a sheet's sprite and score type. An unbreakable sheet gets a bad sprite and None. A
    /// breakable one is usually plain. On 3 draws in 14 (boost 11–13), and only when the whale
    /// timer has run out, it carries an animal or whale and restarts that timer.
    /// </summary>
    private IceInfo GetNormalIceSprite(bool isBreakableIce, IceSizeType iceSizeType)
    {
        IceInfo icesheetInfo = new IceInfo();
        
        if (isBreakableIce)
        {
            // With no animal sprites, a breakable sheet is always plain.
            if (AnimalIceSprite.Length == 0)
            {
                icesheetInfo.IceSprite = GetIceSpriteBySize(iceSizeType);
                icesheetInfo.ScoreIceType = ScoreIceType.Normal;
                return icesheetInfo;
            }
            int boost = UnityEngine.Random.Range(0, 14);
            if (boost <= 10)
            {
                icesheetInfo.IceSprite = GetIceSpriteBySize(iceSizeType);
                icesheetInfo.ScoreIceType = ScoreIceType.Normal;
                return icesheetInfo;
            }
            if (_timeToWhale < DateTime.Now)
            {
                
                // Random.Range excludes maxIndex, so indices 0 to Length−2 can be drawn. Drawing 4
                // makes a TrappedWhale and needs at least six sprites. Any other index becomes the
                // animation event id.
                int maxIndex = AnimalIceSprite.Length-1;
                int animalIndex = UnityEngine.Random.Range(0, maxIndex);
                icesheetInfo.IceSprite = GetIceSpriteBySize(iceSizeType);
                icesheetInfo.ScoreIceType = ScoreIceType.Animal;
                _timeToWhale = DateTime.Now.AddSeconds(_timeToWhaleSeconds);
                icesheetInfo.SecondarySprite = AnimalIceSprite[animalIndex];
                if (animalIndex == 4)
                {
                    icesheetInfo.ScoreIceType = ScoreIceType.TrappedWhale;
                }
                else
                {
                    icesheetInfo.AnimEventId = animalIndex;
                }                
            }
            else
            {
                icesheetInfo.IceSprite = GetIceSpriteBySize(iceSizeType);
                icesheetInfo.ScoreIceType = ScoreIceType.Normal;
            }    
            return icesheetInfo;            
        }
        icesheetInfo.IceSprite = GetBadIceSpriteBySize(iceSizeType);
        icesheetInfo.ScoreIceType = ScoreIceType.None;
        
        return icesheetInfo;

    }

    /// <summary>
    /// Returns a random good sprite from the array for the given size. Normal and any size not
    /// listed use GoodIceSprite.
    /// </summary>
    private Sprite GetIceSpriteBySize(IceSizeType iceSizeType)
    {
        int sheetIndex = 0;
        switch (iceSizeType)
        {
            case IceSizeType.Half:
                sheetIndex = UnityEngine.Random.Range(0, GoodIceSpriteHalf.Length);
                return GoodIceSpriteHalf[sheetIndex];
            case IceSizeType.Double:
                sheetIndex = UnityEngine.Random.Range(0, GoodIceSpriteDouble.Length);
                return GoodIceSpriteDouble[sheetIndex];
            case IceSizeType.OneAndAHalf:
                sheetIndex = UnityEngine.Random.Range(0, GoodIceSpriteOneAndHalf.Length);
                return GoodIceSpriteOneAndHalf[sheetIndex];
            case IceSizeType.ThreeQuarter:
                sheetIndex = UnityEngine.Random.Range(0, GoodIceSpriteThreeQuaters.Length);
                return GoodIceSpriteThreeQuaters[sheetIndex];
            default:
                sheetIndex = UnityEngine.Random.Range(0, GoodIceSprite.Length);                
                return GoodIceSprite[sheetIndex];
        }
    }

    /// <summary>
    /// The unbreakable counterpart of GetIceSpriteBySize. It picks from the Bad arrays by the same
    /// size rules.
    /// </summary>
    private Sprite GetBadIceSpriteBySize(IceSizeType iceSizeType)
    {
        int sheetIndex = 0;
        switch (iceSizeType)
        {
            case IceSizeType.Half:
                sheetIndex = UnityEngine.Random.Range(0, BadIceSpriteHalf.Length);
                return BadIceSpriteHalf[sheetIndex];
            case IceSizeType.Double:
                sheetIndex = UnityEngine.Random.Range(0, BadIceSpriteDouble.Length);
                return BadIceSpriteDouble[sheetIndex];
            case IceSizeType.OneAndAHalf:
                sheetIndex = UnityEngine.Random.Range(0, BadIceSpriteOneAndHalf.Length);
                return BadIceSpriteOneAndHalf[sheetIndex];
            case IceSizeType.ThreeQuarter:
                sheetIndex = UnityEngine.Random.Range(0, BadIceSpriteThreeQuaters.Length);
                return BadIceSpriteThreeQuaters[sheetIndex];
            default:
                sheetIndex = UnityEngine.Random.Range(0, BadIceSprite.Length);                
                return BadIceSprite[sheetIndex];
        }
    }

    /// <summary>
    /// Runs the shutdown after the delay: hides the popups, updates the high score and distance
    /// records, reports achievements, maybe shows an interstitial ad, swaps music, destroys all ice
    /// and icebergs, saves, and refreshes the loot and researcher goal texts.
    /// </summary>
    IEnumerator EndGameAfter(float time)
    {        
        // WaitForSeconds uses scaled time, so a level-up slowdown still running at this point
        // would lengthen the wait.
        yield return new WaitForSeconds(time);
        PunchScaleText.gameObject.SetActive(false);
        IcebergPunchScaleText.gameObject.SetActive(false);
        LevelUpText.gameObject.SetActive(false);
        int tScore = TotalScore();
        if (tScore > _playerInfo.HighScore)
        {
            _playerInfo.HighScore = tScore;
            IsNewHighScore = true;
        }
        if (_nauticalMilesTraveled > _playerInfo.FarthestDistance)
        {
            _playerInfo.FarthestDistance = _nauticalMilesTraveled;
        }

        // The finished run's distance is added to the lifetime total before the achievements read
        // the totals.
        TotalDistance += _nauticalMilesTraveled;
        SaveAchievements();
        
        // The ad needs both ads allowed and the interval since the last deadline to have passed.
        // Showing one starts a new interval.
        if (!NoAds && DateTime.Now > _timeToShowInterstial)
        {
            print("Show interstial");
            AdManager.Instance.ShowInterstialAd();
            SetTimeToInterstial();
            if (ShowBannerOnGameStart)
            {
                AdManager.Instance.ShowBanner();
            }

        }
        
        if (IsAudioOn)
        {
            InGameAudioSource.Stop();
            StartMenuAudiosource.Play();
        }

        GUIManager.Instance.EndGame();
        // Every sheet and iceberg in the scene is destroyed, so the next StartGame builds a fresh
        // stack.
        IceSheetController[] iceSheets = FindObjectsOfType<IceSheetController>();
        foreach (var item in iceSheets)
        {
            Destroy(item.gameObject);
        }
        IcebergController[] icebergs = FindObjectsOfType<IcebergController>();
        foreach (var item in icebergs)
        {
            Destroy(item.gameObject);
        }
        // SaveGame runs after SaveAchievements, so the updated achievement progress on _playerInfo
        // is stored with the totals.
        SaveGame();
        SnowParticleSys.gameObject.SetActive(false);
        if (PersistentSingleton<GameManager>.Instance.DisableBannerInGame && !NoAds)
        {
            AdManager.Instance.ShowBanner();            
        }
        // Example: a target of 65 with 40 animals collected shows "25 remaining".
        AnimalBonusRemainingText.text = string.Format("{0} remaining", (_currentGameAnimalTarget - _currentGameAnimalCounter));
        UpdateResearchGoalInfo();
    }

    /// <summary>
    /// Reads the saved ResearcherCount on _playerInfo, not the live property. Example: 37
    /// researchers give a goal of 50, "13 remaining", and a slider at 37 of 50.
    /// </summary>
    public void UpdateResearchGoalInfo()
    {
        int researchGoal = GetNextResearcherGoal(_playerInfo.ResearcherCount);
        ResearcherBonusRemainingText.text = string.Format("{0} remaining", (researchGoal - _playerInfo.ResearcherCount));
        ResearcherBonusSlider.maxValue = researchGoal;
        ResearcherBonusSlider.value = _playerInfo.ResearcherCount;        
    }
    
    /// <summary>
    /// For each of the four achievement kinds, copies the matching lifetime total into every
    /// achievement of that kind and reports its percentage. The first time one reaches 100 % it is
    /// marked complete; if ads are on, the banner is removed, set to return at game start, and the
    /// interstitial timer restarts.
    /// </summary>
    void SaveAchievements()
    {
        var iceAchievements = _playerInfo.Achievements.Where(x => x.AchievementType == AchievementType.Ice);
        if (iceAchievements != null)
        {
            foreach (var item in iceAchievements)
            {
                item.CurrentAmount = TotalIce;
                print(string.Format("Achievement {0}, TotalIce {1}, Needed {2}", item.Id, item.CurrentAmount, item.TotalAmount));
                if (item.GetPercentComplete() >= 100 && !item.IsCompleted)
                {
                    item.IsCompleted = true;
                    if (!NoAds)
                    {
                        AdManager.Instance.DestroyBanner();
                        ShowBannerOnGameStart = true;
                        SetTimeToInterstial();
                    }                    
                }
                AchievementManager.Instance.UpdateProgress(item.Id, item.GetPercentComplete());
            }
        }

        var researcherAchievements = _playerInfo.Achievements.Where(x => x.AchievementType == AchievementType.Researcher);
        if (researcherAchievements != null)
        {
            foreach (var item in researcherAchievements)
            {
                item.CurrentAmount = TotalResearchersPickup;
                print(string.Format("Achievement {0}, TotalResearchers {1}, Needed {2}", item.Id, item.CurrentAmount,
                        item.TotalAmount));
                if (item.GetPercentComplete() >= 100 && !item.IsCompleted)
                {
                    item.IsCompleted = true;
                    if (!NoAds)
                    {
                        AdManager.Instance.DestroyBanner();
                        ShowBannerOnGameStart = true;
                        SetTimeToInterstial();
                    }
                }
                AchievementManager.Instance.UpdateProgress(item.Id, item.GetPercentComplete());
            }
        }

        var animalAchievements = _playerInfo.Achievements.Where(x => x.AchievementType == AchievementType.Animal);
        if (animalAchievements != null)
        {
            foreach (var item in animalAchievements)
            {
                item.CurrentAmount = TotalAnimalsPickedup;
                print(string.Format("Achievement {0}, TotalAnimalsPickedup {1}, Needed {2}",
                    item.Id, item.CurrentAmount, item.TotalAmount));
                if (item.GetPercentComplete() >= 100 && !item.IsCompleted)
                {
                    item.IsCompleted = true;
                    if (!NoAds)
                    {
                        AdManager.Instance.DestroyBanner();
                        ShowBannerOnGameStart = true;
                        SetTimeToInterstial();
                    }
                }
                AchievementManager.Instance.UpdateProgress(item.Id, item.GetPercentComplete());
            }
        }

        var whaleAchievements = _playerInfo.Achievements.Where(x => x.AchievementType == AchievementType.Whale);
        if (whaleAchievements != null)
        {
            foreach (var item in whaleAchievements)
            {
                item.CurrentAmount = TotalWhalesFreed;
                print(string.Format("Achievement {0}, TotalWhalesFreed {1}, Needed {2}",
                    item.Id, item.CurrentAmount, item.TotalAmount));
                if (item.GetPercentComplete() >= 100 && !item.IsCompleted)
                {
                    item.IsCompleted = true;
                    if (!NoAds)
                    {
                        AdManager.Instance.DestroyBanner();
                        ShowBannerOnGameStart = true;
                        SetTimeToInterstial();
                    }
                }
                AchievementManager.Instance.UpdateProgress(item.Id, item.GetPercentComplete());
            }
        }
    }

    /// <summary>
    /// Shows the start-up banner after the given number of scaled seconds, unless ads are off.
    /// </summary>
    IEnumerator LoadBannerAfter(float time)
    {
        yield return new WaitForSeconds(time);
        if (!NoAds)
        {
            AdManager.Instance.ShowBanner();            
        }
    }

    /// <summary>
    /// Loads the platform achievements after a delay instead of during Start.
    /// </summary>
    IEnumerator LoadAchievementsAfter(float time)
    {
        yield return new WaitForSeconds(time);
        AchievementManager.Instance.LoadAchievements();
    }

    /// <summary>
    /// Resets the text to full opacity and normal scale, sets the message, then tweens it to
    /// transparent and double size over the given time.
    /// </summary>
    public void PunchFadeText(Text textobj, string text, float time)
    {
        if (textobj == null) { return; }
        // The object is switched off first and on again after the reset, which restarts the popup
        // even if it is already showing.
        textobj.gameObject.SetActive(false);
        // Color channels are floats where 1 is fully opaque; the fade starts from opaque.
        textobj.color = new Color(textobj.color.r, textobj.color.g, textobj.color.b, 1);
        // Scale z is 0 because only x and y matter for this UI text.
        textobj.rectTransform.localScale = new Vector3(1, 1, 0);
        
        textobj.text = text;
        textobj.gameObject.SetActive(true);
        LeanTween.alphaText(textobj.rectTransform, 0f, time);
        LeanTween.scale(textobj.rectTransform, new Vector3(2, 2, 0), time);
    }

    /// <summary>
    /// Same punch-and-fade, but the text is first moved to the canvas point that matches a world
    /// position.
    /// </summary>
    public void PunchFadeText(Text textobj, Vector3 position, string text, float time)
    {
        if (textobj == null) { return; }
        textobj.gameObject.SetActive(false);
        textobj.color = new Color(textobj.color.r, textobj.color.g, textobj.color.b, 1);
        textobj.rectTransform.localScale = new Vector3(1, 1, 0);
                
        textobj.text = text;

        // translate world position to canvas position
        Vector2 pos = Camera.main.WorldToViewportPoint(position);

        // Viewport coordinates run 0–1, so 0.5 is subtracted to center them. Viewport (0.75, 0.5)
        // on an 800×600 canvas gives an offset of (200, 0).
        Vector2 localPosition = Vector2.right * (pos.x - 0.5f) * m_canvasRect.width + Vector2.up * (pos.y - 0.5f) * m_canvasRect.height;

        textobj.rectTransform.anchoredPosition = localPosition;

        textobj.gameObject.SetActive(true);
        LeanTween.alphaText(textobj.rectTransform, 0f, time);
        LeanTween.scale(textobj.rectTransform, new Vector3(2, 2, 0), time);

    }

    /// <summary>
    /// Sets the earliest time for the next interstitial ad, counted from now.
    /// </summary>
    public void SetTimeToInterstial()
    {
        _timeToShowInterstial = DateTime.Now.AddSeconds(_interstialSecondsDelay);
        print("Interstial Ad Time set to " + _interstialSecondsDelay.ToString());
    }

    /// <summary>
    /// Saves the choice right away. The new index takes effect at the next SpawnShip and in the
    /// ship bonus added to scores.
    /// </summary>
    public void SetCurrentShip(int index)
    {
        _playerInfo.CurrentShip = index;
        _presistenceHelper.SavePlayer(_playerInfo);
    }

    /// <summary>
    /// Maps the difficulty level to a prefab index range. Random.Range with ints excludes the upper
    /// bound, so levels 0–1 use 0–1, level 2 uses 0–2, level 3 uses 1–2, level 4 uses 0–3, level 5
    /// uses 1–3, level 6 uses 0–4, level 7 uses 1–4, and level 8 and above use 2–4.
    /// </summary>
    private int GetIceSheetIndex()
    {
        int sheetIndex = 0;
        
        if (_currentDifficultyLevel == 0)
        {
            sheetIndex = UnityEngine.Random.Range(0, 2);
        }
        else if (_currentDifficultyLevel == 1)
        {
            sheetIndex = UnityEngine.Random.Range(0, 2);
        }
        else if (_currentDifficultyLevel == 2)
        {
            sheetIndex = UnityEngine.Random.Range(0, 3);
        }
        else if (_currentDifficultyLevel == 3)
        {
            sheetIndex = UnityEngine.Random.Range(1, 3);
        } 
        else if (_currentDifficultyLevel == 4)
        {
            sheetIndex = UnityEngine.Random.Range(0, 4);
        } 
        else if (_currentDifficultyLevel == 5)
        {
            sheetIndex = UnityEngine.Random.Range(1, 4);
        }
        else if (_currentDifficultyLevel == 6)
        {
            sheetIndex = UnityEngine.Random.Range(0, 5);
        }
        else if (_currentDifficultyLevel == 7)
        {
            sheetIndex = UnityEngine.Random.Range(1, 5);
        }
        else if (_currentDifficultyLevel == 8)
        {
            sheetIndex = UnityEngine.Random.Range(2, 5);
        }
        else
        {
            sheetIndex = UnityEngine.Random.Range(2, 5);
        }        
        return sheetIndex;
    }

    /// <summary>
    /// Called once per stacked sheet, and takes at most one speed step per call.
    /// _speedIncreaseCounter keeps the steps in order at 0.25, 0.5, 1, 1.5 and 2 NM (+0.05 each),
    /// then at 3, 3.5, 4 and 5 NM (+0.1 each), for +0.65 in all. After the ninth step, nothing
    /// changes.
    /// </summary>
    private void AdjustGameDifficulty()
    {
        if (_speedIncreaseCounter == 0 && _nauticalMilesTraveled >= 0.25)
        {            
            IncreaseDifficulty(0.05f);
            // From level 25 on, the first step adds a second difficulty level on top of the one
            // IncreaseDifficulty adds.
            if (_currentLevel >= 25)
            {
                ++_currentDifficultyLevel;
            }
        } 
        else if (_speedIncreaseCounter == 1 && _nauticalMilesTraveled >= 0.5f)
        {
            IncreaseDifficulty(0.05f);
            // Steps two and four add to the unbreakable counter, so IsBreakableIce reaches its cap
            // and forces a breakable sheet sooner.
            _unbreakableIceInARow += 1;
        }
        else if (_speedIncreaseCounter == 2 && _nauticalMilesTraveled >= 1)
        {
            IncreaseDifficulty(0.05f);
        }
        else if (_speedIncreaseCounter == 3 && _nauticalMilesTraveled >= 1.5)
        {
            IncreaseDifficulty(0.05f);
            _unbreakableIceInARow += 1;
        }
        else if (_speedIncreaseCounter == 4 && _nauticalMilesTraveled >= 2)
        {
            IncreaseDifficulty(0.05f);            
        }
        else if (_speedIncreaseCounter == 5 && _nauticalMilesTraveled >= 3)
        {
            IncreaseDifficulty(0.1f);
        }
        else if (_speedIncreaseCounter == 6 && _nauticalMilesTraveled >= 3.5)
        {
            IncreaseDifficulty(0.1f);
        }
        else if (_speedIncreaseCounter == 7 && _nauticalMilesTraveled >= 4)
        {
            IncreaseDifficulty(0.1f);
        }
        else if (_speedIncreaseCounter == 8 && _nauticalMilesTraveled >= 5)
        {
            IncreaseDifficulty(0.1f);
        }
        // The speed label is refreshed on every call, whether or not a step was taken.
        ShipSpeedText.text = String.Format("{0}: {1:f2} kn", _speedTxt, ShipSpeed);
    }

    /// <summary>
    /// One speed step: raises speed, difficulty level and step counter together, punches the speed
    /// label and announces the new speed.
    /// </summary>
    private void IncreaseDifficulty(float speedIncrease)
    {
        ShipSpeed += speedIncrease;
        _currentDifficultyLevel += 1;
        _speedIncreaseCounter += 1;
        iTween.PunchScale(ShipSpeedText.gameObject, new Vector3(1.25f, 1.25f, 1), 1f);
        // The message is dropped if another one is still showing, because of the guard in
        // ShowPlayerMsg.
        ShowPlayerMsg(String.Format(TextHelper.GetTranslation("SpeedIncrease"), ShipSpeed), SpeedSprite, 1.25f, false);       
    }

    /// <summary>
    /// Sets the particle system's loop flag. It starts playback only when looping is switched on,
    /// and does not stop anything when looping is switched off.
    /// </summary>
    private void SetParticleSysLoopState(ParticleSystem particleSystem, bool loopOn)
    {
        var main = particleSystem.main;
        main.loop = loopOn;
        if (loopOn)
        {
            particleSystem.Play();
        }
    }

    public int TotalScore()
    {
        return Score;
    }
    /// <summary>
    /// Copies every live counter back into _playerInfo and writes it through PresistenceHelper.
    /// </summary>
    public void SaveGame()
    {
        _playerInfo.ResearcherCount = ResearcherCount;
        _playerInfo.NoAds = NoAds;        
        _playerInfo.MaxAvailableShip = MaxAvailableShip;
        _playerInfo.PowerUpsAvailable = _powerUpsAvailable;
        _playerInfo.PlayTime = PlayTime;
        _playerInfo.TotalDistance = TotalDistance;
        _playerInfo.TotalIce = TotalIce;
        _playerInfo.TotalResearchersPickup = TotalResearchersPickup;
        _playerInfo.TotalAnimalsPickedup = TotalAnimalsPickedup;
        _playerInfo.TotalWhalesFreed = TotalWhalesFreed;
        // The loot counter, target and LootBoxLevel are saved along with the level, so the daily
        // loot progress survives restarts within the same day.
        _playerInfo.CurrentLevel = _currentLevel;
        _playerInfo.CurrentLootCount =  _currentGameAnimalCounter;
        _playerInfo.LootLevel = _currentGameAnimalTarget;
        _playerInfo.LootBoxLevel = LootBoxLevel;

        _presistenceHelper.SavePlayer(_playerInfo);        
    }

    /// <summary>
    /// Builds the IceInfo for an iceberg. Unbreakable ones get a bad sprite and None. Breakable,
    /// non-animal ones are plain. Animal requests become a researcher team when the researcher
    /// timer has run out, and otherwise an animal drawn from indices 0 to Length−2.
    /// </summary>
    public IceInfo GetIcebergSprite(bool isBreakableIce, bool isAnimal)
    {
        IceInfo icebergInfo = new IceInfo();
        DateTime researcherTime = GetTimeForResearcher();

        int maxIndex = 1;
        int icebergIndex = 0;

        if (isBreakableIce)
        {
            if (!isAnimal)
            {
                maxIndex = GoodIceberg.Length;
                icebergIndex = UnityEngine.Random.Range(0, maxIndex);
                icebergInfo.IceSprite = GoodIceberg[icebergIndex];
                icebergInfo.ScoreIceType = ScoreIceType.Normal;
            }
            else if (researcherTime < DateTime.Now)
            {
                maxIndex = GoodIceberg.Length;
                icebergIndex = UnityEngine.Random.Range(0, maxIndex);
                icebergInfo.IceSprite = GoodIceberg[icebergIndex];
                icebergInfo.SecondarySprite = ResearcherSprite;
                icebergInfo.ScoreIceType = ScoreIceType.ResearchTeam;
                UpdateTimeForResearcher();
                icebergInfo.AnimEventId = 5;                
            }
            else 
            {
                int animalMaxIndex = AnimalIceSprite.Length - 1;
                int animalRandomIndex = UnityEngine.Random.Range(0, animalMaxIndex);
                maxIndex = GoodIceberg.Length;
                icebergIndex = UnityEngine.Random.Range(0, maxIndex);
                icebergInfo.IceSprite = GoodIceberg[icebergIndex];
                icebergInfo.SecondarySprite = AnimalIceSprite[animalRandomIndex];                
                // The animal's index is added to its points, so higher indices are worth more.
                icebergInfo.Points += animalRandomIndex;
                icebergInfo.ScoreIceType = ScoreIceType.Animal;                
                icebergInfo.AnimEventId = animalRandomIndex;
            }
        }
        else
        { 
            maxIndex = BadIceberg.Length;
            icebergIndex = UnityEngine.Random.Range(0, maxIndex);
            icebergInfo.IceSprite = BadIceberg[icebergIndex];
            icebergInfo.ScoreIceType = ScoreIceType.None;
        }
        return icebergInfo;
    }

    /// <summary>
    /// The argument-free overload spends one stored power-up.
    /// </summary>
    public void PowerUpShip()
    {
        PowerUpShip(true);
    }
    /// <summary>
    /// Puts the ship into power-up mode. It does nothing when there is no ship, no power-ups left,
    /// or the ship is already powered up or being destroyed. The counter only goes down when
    /// decrementPowerUps is true.
    /// </summary>
    public void PowerUpShip(bool decrementPowerUps)
    {
        
        if (_ship == null || _powerUpsAvailable == 0)
        {
            return;
        }

        var shipController = _ship.GetComponent<ShipController>();
        if (shipController.IsShipPoweredUp || shipController.IsBeingDestroyed)
        {
            return;
        }

        shipController.SetPowerUpState(true);
        if (decrementPowerUps)
        {
            _powerUpsAvailable -= 1;
        }
        PowerUpText.text = _powerUpsAvailable.ToString() + "x";
    }

    /// <summary>
    /// Hides an object after a delay in scaled time. The popup texts use it so they disappear
    /// partway through their fade.
    /// </summary>
    private IEnumerator SetActiveFalseAfter(float time, GameObject obj)
    {
        yield return new WaitForSeconds(time);
        obj.SetActive(false);
    }
    
    /// <summary>
    /// Shows the message panel with a text and a picture, then hides it after displayTime in scaled
    /// time.
    /// </summary>
    public void ShowPlayerMsg(string msg, Sprite image, float displayTime, bool slowTime)
    {
        // A message that comes while another is showing is dropped.
        if (isMsgShowing)
        {
            return;
        }
        isMsgShowing = true;
        PlayerInfoMsgText.text = msg;
        PlayerInfoSprite.sprite = image;
        StartCoroutine(ShowAfter(0f));
        StartCoroutine(HideAfter(displayTime));
    }

    private IEnumerator ShowAfter(float time)
    {        
        yield return new WaitForSeconds(time);
        PlayerMsgPanel.SetActive(true);
    }

    private IEnumerator HideAfter(float time)
    {
        yield return new WaitForSeconds(time);
        PlayerMsgPanel.SetActive(false);
        // Clearing the flag after hiding lets the next ShowPlayerMsg call through.
        isMsgShowing = false;
    }

    /// <summary>
    /// Ends the level-up slow motion and advances the level. The counter goes back to 0 and the
    /// slider maximum becomes the new level, so level 6 needs 6 sheets.
    /// </summary>
    private IEnumerator NormalTimeAfter(float time)
    {
        yield return new WaitForSeconds(time);
        Time.timeScale = 1.0f;
        Time.fixedDeltaTime = 0.02f * Time.timeScale;
        _currentLevel += 1;
        _numberOfIceSheetsToBreak = 0;
        CurrentLevelText.text = String.Format("{0}", _currentLevel);
        NextLevelText.text = _numberOfIceSheetsToBreak.ToString();
        NextLevelSlider.value = _numberOfIceSheetsToBreak;
        NextLevelSlider.maxValue = _currentLevel;
    }

    /// <summary>
    /// Sets the level back to 5 and the loot goal back to its first tier of 30. These changes are
    /// saved only at the next SaveGame.
    /// </summary>
    public void ResetLevel()
    {
        _currentLevel = 5;
        _playerInfo.LootLevel = 30;
        _playerInfo.CurrentLootCount = 0;
        LootBoxLevel = 0;
        _currentGameAnimalCounter = _playerInfo.CurrentLootCount;
        _currentGameAnimalTarget = _playerInfo.LootLevel;        
    }

    /// <summary>
    /// Returns the next researcher milestone above the count. Example: 37 gives 50, and 1000 gives
    /// 1600. From 15000 on, the goal stays 15000.
    /// </summary>
    private int GetNextResearcherGoal(int researcherCount)
    {
        if (researcherCount < 10)
        {
            return 10;
        }
        if (researcherCount < 25)
        {
            return 25;
        }
        if (researcherCount < 50)
        {
            return 50;
        }
        if (researcherCount < 100)
        {
            return 100;
        }
        if (researcherCount < 200)
        {
            return 200;
        }
        if (researcherCount < 500)
        {
            return 500;
        }
        if (researcherCount < 1000)
        {
            return 1000;
        }
        if (researcherCount < 1600)
        {
            return 1600;
        }
        if (researcherCount < 2500)
        {
            return 2500;
        }
        if (researcherCount < 5000)
        {
            return 5000;
        }
        if (researcherCount < 7500)
        {
            return 7500;
        }
        if (researcherCount < 11000)
        {
            return 11000;
        }
        if (researcherCount < 15000)
        {
            return 15000;
        }
        if (researcherCount >= 15000)
        {
            return 15000;
        }
        return 10;
    }

    /// <summary>
    /// Adds points directly and records a new high score right away, without waiting for
    /// EndGameAfter.
    /// </summary>
    public void AddToScore(int amount)
    {
        Score += amount;
        int totalScore = TotalScore();
        if (totalScore > _playerInfo.HighScore)
        {
            _playerInfo.HighScore = totalScore;
            IsNewHighScore = true;
        }
    }
}
