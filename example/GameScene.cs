/*
 * Builds a whole scene in code: game objects carrying the game's components, with their serialized
 * fields filled and every button's press recorded in OnClick as a "Component.Method [argument]"
 * string. Build does the work in one pass. Small helpers make RectTransform children, turn objects
 * into wired buttons, make inactive children and prefabs, and make sprites and clips that carry
 * only a name. Order matters where one object needs another. The explosion prefab exists before
 * the ship, sheet and iceberg prefabs that hold it. LevelManager's sliders, message text and image
 * exist before GUIManager and PlayerMsgPanelController are handed the same objects.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the game's scene as the engine would load it: every component of the game placed where
/// it works, with the fields it reads filled in. The art and sounds are blank placeholders.
/// </summary>
public static class GameScene
{
    /// <summary>
    /// Where the game's ship runs: lanes at x = -5 and 5, the sheet column between them.
    /// </summary>
    public static readonly Bounds LevelBounds = new Bounds(new Vector3(0, 2), new Vector3(10, 48));

    /// <summary>
    /// Each button's OnClick as the scene wires it: the press it makes, "Component.Method [argument]".
    /// </summary>
    public static readonly Dictionary<Button, string> OnClick = new Dictionary<Button, string>();

    /// <summary>
    /// Creates every manager, panel, prefab and asset the components read, and assigns them.
    /// Nothing is returned: the result is the scene itself plus the OnClick table.
    /// </summary>
    public static void Build()
    {
        Engine.Reset();
        // Both resets run before anything is created. Without clearing OnClick, a second Build
        // would keep the previous scene's buttons as keys beside the new ones.
        OnClick.Clear();
        new GameObject("GameManager", typeof(GameManager));

        var camera = new GameObject("Main Camera", typeof(Camera), typeof(CameraShake));
        // The camera sits 10 units back from the z = 0 plane, where every other object here is
        // created.
        camera.transform.position = new Vector3(0, 0, -10);

        // The canvas rect covers the whole screen from its origin, and every panel below is its
        // child.
        var canvas = new GameObject("UICanvas", typeof(RectTransform));
        ((RectTransform)canvas.transform).rect = new Rect(0, 0, Screen.width, Screen.height);
        // Only the HUD and the main menu start shown; the other nine panels are created inactive.
        var hud = Ui("Hud", canvas, true);
        var main = Ui("MainUIPanel", canvas, true);
        var endGame = Ui("EndGameUIPanel", canvas, false);
        var ships = Ui("ShipsPanel", canvas, false);
        var newShip = Ui("NewShipPanel", canvas, false);
        var rate = Ui("RateGamePanel", canvas, false);
        var lootBox = Ui("LootBoxPanel", canvas, false);
        var message = Ui("PlayerMsgPanel", canvas, false);
        var purchase = Ui("PurchasePanel", canvas, false);
        var storeMessage = Ui("StoreMessagePanel", canvas, false);
        var debugWindow = Ui("DebugWindow", canvas, false);

        // A plain parent that groups every AudioSource made through Sound.
        var audio = new GameObject("Audio");
        // Made before the three prefabs below, each of which is handed this one explosion prefab.
        var explosion = Prefab("Explosion", typeof(ParticleSystem));

        var level = new GameObject("LevelManager").AddComponent<LevelManager>();
        level.LevelBounds = LevelBounds;
        level._shipPrefab = ShipPrefab(explosion);
        // Select keeps the array order, so index 0 is the Double sheet prefab and index 4 the Half
        // one.
        level._mainIcePrebfabs = new[] { IceSizeType.Double, IceSizeType.OneAndAHalf, IceSizeType.Normal, IceSizeType.ThreeQuarter, IceSizeType.Half }
            .Select(size => SheetPrefab(size, explosion)).ToArray();
        level._icebergPrefab = IcebergPrefab(explosion);
        // Fourteen ship sprites, named ShipSprite0 through ShipSprite13, the same count as the
        // ship buttons and sprites GUIManager gets.
        level.ShipSprites = Art("ShipSprite", 14);
        level.StartMenuAudiosource = Sound("MenuMusic", audio);
        // Only the menu source gets a clip here. The game music source is left without one, and
        // the two game tunes go into GameAudioClips.
        level.StartMenuAudiosource.clip = Clip("MenuTune");
        level.InGameAudioSource = Sound("GameMusic", audio);
        level.SFXAudioSource = Sound("Sfx", audio);
        level.GameAudioClips = new[] { Clip("GameTune1"), Clip("GameTune2") };
        level.LevelUpAudioClip = Clip("LevelUp");
        // These three HUD labels start hidden; the distance, speed and level labels after them
        // start shown.
        level.PunchScaleText = Label("PunchScaleText", hud, false);
        level.IcebergPunchScaleText = Label("IcebergPunchScaleText", hud, false);
        level.LevelUpText = Label("LevelUpText", hud, false);
        level.NauticalMilesText = Label("NauticalMilesText", hud);
        level.ShipSpeedText = Label("ShipSpeedText", hud);
        // Wire returns the button's own object, so the power-up label becomes a child of the
        // button that sends LevelManager.PowerUpShip.
        level.PowerUpText = Label("PowerUpText", Wire(Ui("PowerUpButton", hud), "LevelManager.PowerUpShip"));
        level.CurrentLevelText = Label("CurrentLevelText", hud);
        level.NextLevelText = Label("NextLevelText", hud);
        level.NextLevelSlider = Bar("NextLevelSlider", hud);
        level.AnimalSlider = Bar("AnimalSlider", hud);
        level.PlayerMsgPanel = message;
        level.PlayerInfoMsgText = Label("PlayerInfoMsgText", message);
        level.PlayerInfoSprite = Picture("PlayerInfoSprite", message);
        level.SnowParticleSys = new GameObject("Snow", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        level.SnowParticleSys.gameObject.SetActive(false);
        // Each call makes two sprites with 0 and 1 appended, for example GoodIceDouble0 and
        // GoodIceDouble1.
        level.GoodIceSpriteDouble = Art("GoodIceDouble", 2);
        level.GoodIceSpriteOneAndHalf = Art("GoodIceOneAndHalf", 2);
        level.GoodIceSprite = Art("GoodIce", 2);
        level.GoodIceSpriteThreeQuaters = Art("GoodIceThreeQuarters", 2);
        level.GoodIceSpriteHalf = Art("GoodIceHalf", 2);
        level.BadIceSpriteDouble = Art("BadIceDouble", 2);
        level.BadIceSpriteOneAndHalf = Art("BadIceOneAndHalf", 2);
        level.BadIceSprite = Art("BadIce", 2);
        level.BadIceSpriteThreeQuaters = Art("BadIceThreeQuarters", 2);
        level.BadIceSpriteHalf = Art("BadIceHalf", 2);
        // Single sprites without a number, kept in this order: index 0 is Seal and index 5 is
        // FreedWhale.
        level.AnimalIceSprite = new[] { "Seal", "Penguin", "PolarBear", "BlueWhale", "TrappedWhale", "FreedWhale" }.Select(n => Art(n)).ToArray();
        level.BadIceberg = Art("BadIceberg", 2);
        level.GoodIceberg = Art("GoodIceberg", 2);
        level.AtomicIcebergSprite = Art("AtomicIceberg");
        level.SpeedSprite = Art("Speed");
        level.ResearcherSprite = Art("Researcher");
        level.AnimalBonusRemainingText = Label("AnimalBonusRemainingText", endGame);
        level.ResearcherBonusRemainingText = Label("ResearcherBonusRemainingText", endGame);
        level.ResearcherBonusSlider = Bar("ResearcherBonusSlider", endGame);
        // The controller gets the same Text and Image objects as LevelManager, so both write into
        // one message panel.
        var messagePanel = message.AddComponent<PlayerMsgPanelController>();
        messagePanel.MsgText = level.PlayerInfoMsgText;
        messagePanel.MsgImage = level.PlayerInfoSprite;

        var guiObject = new GameObject("GUIManager");
        var gui = guiObject.AddComponent<GUIManager>();
        // LeaderBoardManager sits on the GUIManager object and is given its board name here.
        guiObject.AddComponent<LeaderBoardManager>().leaderboard = "DailyScoreBoard";
        gui.ScoreText = Label("ScoreText", hud);
        gui.ResearcherCountText = Label("ResearcherCountText", hud);
        // One slider object is shared: GUIManager gets the AnimalSlider made for LevelManager, so
        // this line must stay after it.
        gui.AnimalSlider = level.AnimalSlider;
        gui.MainUIPanel = main;
        gui.TapToPlayText = Label("TapToPlayText", Wire(Ui("PlayButton", main), "GUIManager.PlayNewGame"));
        gui.BestScoreText = Label("BestScoreText", main);
        gui.AudioImage = Picture("AudioImage", main);
        // This audio image and AudioImage2 on the end-game panel both send the same toggle press.
        Wire(gui.AudioImage.gameObject, "GUIManager.ToggleAudio");
        Wire(Ui("ShipsButton", main), "GUIManager.ShowShips");
        Wire(Ui("AchievementsButton", main), "GUIManager.ShowAchievements");
        Wire(Ui("DebugSpot", main), "GUIManager.ToggleDebugWindow");
        gui.SelectedShipImage = Picture("SelectedShipImage", main);
        gui.FlagImage = Picture("FlagImage", main);
        gui.LeaderboardBtn = Wire(Ui("LeaderboardButton", main), "GUIManager.ShowLeaderBoard");
        gui.LeaderboardBtn.AddComponent<Animator>();
        gui.EndGameUIPanel = endGame;
        gui.ScoreLangText = Label("ScoreLangText", endGame);
        gui.EndGameScoreText = Label("EndGameScoreText", endGame);
        gui.ShipScoreMultiplierText = Label("ShipScoreMultiplierText", endGame);
        gui.IcebergScoreText = Label("IcebergScoreText", endGame);
        gui.HighScoreText = Label("HighScoreText", endGame);
        gui.ResearcherScoreCountText = Label("ResearcherScoreCountText", endGame);
        // Starts hidden inside the end-game panel.
        gui.NewHighScoreImage = Ui("NewHighScoreImage", endGame, false);
        gui.ShareButton = Wire(Ui("ShareButton", endGame), "GUIManager.TakeScreenShotAndShare");
        gui.AudioImage2 = Picture("AudioImage2", endGame);
        Wire(gui.AudioImage2.gameObject, "GUIManager.ToggleAudio");
        Wire(Ui("PlayAgainButton", endGame), "GUIManager.PlayNewGame");
        Wire(Ui("MainMenuButton", endGame), "GUIManager.ShowMainMenu");
        gui.ResearcherBonusSlider = level.ResearcherBonusSlider;
        // Both promotional buttons start hidden. Index 0 is the reward-video button, which is why
        // the researcher reward text is placed under element 0.
        gui.EndGamePromotionalButtons = new[]
        {
            Wire(Ui("RewardVideoButton", endGame, false), "GUIManager.PlayRewardVideo"),
            Wire(Ui("OtherGameButton", endGame, false), "GUIManager.BrowseToGame")
        };
        gui.ReseacherRewardVideoText = Label("ReseacherRewardVideoText", gui.EndGamePromotionalButtons[0]);
        // Starts hidden but already carries its text.
        gui.LootBoxCollectText = Label("LootBoxCollectText", endGame, false);
        gui.LootBoxCollectText.text = "Open your loot box!";
        // GetComponent returns the Button that Wire just added. That component is disabled while
        // its object stays active, so the button takes no clicks at start.
        gui.LootBoxButton = Wire(Ui("LootBoxButton", endGame), "GUIManager.OpenTreasureChestPanel").GetComponent<Button>();
        gui.LootBoxButton.enabled = false;
        gui.ShipsPanel = ships;
        gui.Ships = Art("Ship", 14);
        gui.FlagSprites = Art("Flag", 14);
        gui.GhostShip = Art("GhostShip");
        // Fourteen ship buttons, Ship0Button to Ship13Button. Each press carries its index, so the
        // fourth button sends "GUIManager.SelectShip 3".
        gui.ShipsUIElements = Enumerable.Range(0, 14).Select(i =>
        {
            var button = Wire(Ui("Ship" + i + "Button", ships), "GUIManager.SelectShip " + i);
            // Each ship button shows an image and holds a hidden LockImage child carrying the Lock
            // sprite.
            button.AddComponent<Image>();
            Ui("LockImage", button, false).AddComponent<Image>().sprite = Art("Lock");
            return button;
        }).ToArray();
        Wire(Ui("CloseShipsButton", ships), "GUIManager.HideShips");
        gui.NewShipPanel = newShip;
        Wire(Ui("CloseNewShipButton", newShip), "GUIManager.CloseNewShipPanel");
        gui.NewShipImage = Picture("NewShipImage", newShip);
        gui.NewShipUnlockedText = Label("NewShipUnlockedText", newShip);
        gui.RateGamePanel = rate;
        gui.HavingFun = Label("HavingFun", rate);
        gui.RateUsNowText = Label("RateUsNowText", rate);
        Wire(Ui("RateButton", rate), "GUIManager.RateGame");
        Wire(Ui("CloseRateButton", rate), "GUIManager.CloseRateGame");
        gui.LootBoxPanel = lootBox;
        gui.LootboxImage = Picture("LootboxImage", lootBox);
        gui.LootBoxPrizeText = Label("LootBoxPrizeText", lootBox);
        gui.LootboxCoinImage = Ui("LootboxCoinImage", lootBox, false);
        gui.lootBox1PS = Ui("LootBoxParticles", lootBox).AddComponent<ParticleSystem>();
        gui.LootBoxClosedSprite = Art("LootBoxClosed");
        gui.LootBoxOpenSprite = Art("LootBoxOpen");
        Wire(Ui("CloseLootBoxButton", lootBox), "GUIManager.CloseTreasureChestPanel");
        // The hidden debug window panel becomes GUIManager's Screenlogger; the DebugSpot on the
        // main panel sends GUIManager.ToggleDebugWindow.
        gui.Screenlogger = debugWindow;
        gui.AudioOnSprite = Art("AudioOn");
        gui.AudioOffSprite = Art("AudioOff");
        gui.UISFXAudioSource = Sound("UiSfx", audio);
        gui.CoinsAudioClip = Clip("Coins");
        gui.LootboxAudioClip = Clip("Lootbox");
        gui.ScoreCountingUpAudioClip = Clip("ScoreCountingUp");

        // These three managers are created with no fields set.
        new GameObject("SocialInitialization", typeof(SocialInitialization));
        new GameObject("AdManager", typeof(AdManager));
        new GameObject("AchievementManager", typeof(AchievementManager));

        var purchaser = new GameObject("Purchaser").AddComponent<Purchaser>();
        purchaser.purchaseCanvas = purchase;
        // Each product id yields a button with a label inside. For example, no_ads gives
        // Buyno_adsButton, which sends "Purchaser.BuyProductID no_ads", and the label
        // Buyno_adsText. The text array follows the id order.
        purchaser.purchaseButtonsText = new[] { "1000researchers", "4000researchers", "no_ads" }
            .Select(id => Label("Buy" + id + "Text", Wire(Ui("Buy" + id + "Button", purchase), "Purchaser.BuyProductID " + id))).ToArray();
        Wire(Ui("ClosePurchaseButton", purchase), "Purchaser.ClosePurchasingCanvas");
        purchaser.rewardText = Label("RewardText", purchase);
        purchaser.restoreButton = Wire(Ui("RestoreButton", purchase), "Purchaser.RestorePurchases");
        purchaser.msgPanel = storeMessage;
        purchaser.msgText = Label("StoreMessageText", storeMessage);
        Wire(Ui("CloseMessageButton", storeMessage), "Purchaser.CloseMsgPanel");
        // This button lives on the main menu panel but sends its press to Purchaser.
        purchaser.NoAdsOptions = Wire(Ui("NoAdsButton", main), "Purchaser.ShowPurchasingCanvas");

        // RepeatingBackground is handed the camera's GameObject.
        new GameObject("Background").AddComponent<RepeatingBackground>().camera = camera;
        new GameObject("IceFloes", typeof(IceBreakingController));
        var bottom = new GameObject("Bottom", typeof(BoxCollider2D));
        // Centred at y = -7 and sized 40 by 1, the collider spans x from -20 to 20 and y from -7.5
        // to -6.5, far wider than the lanes at x = -5 and 5.
        bottom.transform.position = new Vector3(0, -7);
        bottom.GetComponent<BoxCollider2D>().size = new Vector2(40, 1);
        // ShipFollow goes on the camera last, once the bottom object it points to exists.
        camera.AddComponent<ShipFollow>().Bottom = bottom.transform;
    }

    /// <summary>
    /// Assembles the ship with its controller, sounds and children, then returns what Engine.Prefab
    /// gives for it.
    /// </summary>
    private static GameObject ShipPrefab(GameObject explosion)
    {
        var ship = new GameObject("Ship", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(AudioSource), typeof(TrailRenderer));
        var controller = ship.AddComponent<ShipController>();
        controller.ExplosionPrefab = explosion;
        controller.ExplosionAudio = Clip("Explosion");
        controller.PowerUpOnAudio = Clip("PowerUpOn");
        controller.PowerUpOffAudio = Clip("PowerUpOff");
        // The ship's collider is half a unit square.
        ship.GetComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        // Child leaves both children inactive; the crash particles are switched back on, and the
        // shield stays off.
        Child("Shield", ship, typeof(SpriteRenderer));
        Child("CrashPS", ship, typeof(ParticleSystem)).SetActive(true);
        return Engine.Prefab(ship);
    }

    /// <summary>
    /// Builds one ice sheet prefab for the given size; Build calls it once per size.
    /// </summary>
    private static GameObject SheetPrefab(IceSizeType size, GameObject explosion)
    {
        var sheet = new GameObject("IceSheet", typeof(SpriteRenderer), typeof(BoxCollider2D));
        var controller = sheet.AddComponent<IceSheetController>();
        // The size is assigned before GetHeight is read for the collider below. If GetHeight gave
        // 1.5, the collider would be 2 wide and 1.48 tall.
        controller.IceSizeType = size;
        controller.ExplosionPrefab = explosion;
        // A hair shorter than the sheet, so sheets stacked edge to edge do not touch.
        sheet.GetComponent<BoxCollider2D>().size = new Vector2(2, controller.GetHeight() - 0.02f);
        Child("IcePS", sheet, typeof(ParticleSystem)).SetActive(true);
        // The Animal child stays inactive, as Child leaves it.
        Child("Animal", sheet, typeof(SpriteRenderer), typeof(Animator));
        return Engine.Prefab(sheet);
    }

    private static GameObject IcebergPrefab(GameObject explosion)
    {
        // The iceberg's collider is 1.6 by 0.9. Its particle child is switched on, while the Cargo
        // child and the Score text under it stay inactive.
        var iceberg = new GameObject("Iceberg", typeof(SpriteRenderer), typeof(BoxCollider2D));
        iceberg.AddComponent<IcebergController>().ExplosionPrefab = explosion;
        iceberg.GetComponent<BoxCollider2D>().size = new Vector2(1.6f, 0.9f);
        Child("IcePS", iceberg, typeof(ParticleSystem)).SetActive(true);
        var cargo = Child("Cargo", iceberg, typeof(SpriteRenderer), typeof(Animator));
        Child("Score", cargo, typeof(TextMesh));
        return Engine.Prefab(iceberg);
    }

    /// <summary>
    /// Makes a root object with the given components and returns what Engine.Prefab gives for it.
    /// </summary>
    private static GameObject Prefab(string name, params System.Type[] components)
    {
        return Engine.Prefab(new GameObject(name, components));
    }

    /// <summary>
    /// Every child starts inactive, whatever its components. Callers that want it shown call
    /// SetActive(true) on the returned object.
    /// </summary>
    private static GameObject Child(string name, GameObject parent, params System.Type[] components)
    {
        var child = new GameObject(name, components);
        child.transform.SetParent(parent.transform);
        child.SetActive(false);
        return child;
    }

    /// <summary>
    /// A UI element is an object with a RectTransform under the given parent, shown unless active
    /// is false.
    /// </summary>
    private static GameObject Ui(string name, GameObject parent, bool active = true)
    {
        var ui = new GameObject(name, typeof(RectTransform));
        ui.transform.SetParent(parent.transform);
        ui.SetActive(active);
        return ui;
    }

    /// <summary>
    /// Makes the object a button whose OnClick makes the given press.
    /// </summary>
    private static GameObject Wire(GameObject button, string onClick)
    {
        // Each call adds a new Button and keys OnClick by it. The object is returned so calls can
        // nest, as in Label(name, Wire(button, press)).
        OnClick[button.AddComponent<Button>()] = onClick;
        return button;
    }

    /// <summary>
    /// A Text on a new UI child, shown unless active is false.
    /// </summary>
    private static Text Label(string name, GameObject parent, bool active = true)
    {
        return Ui(name, parent, active).AddComponent<Text>();
    }

    /// <summary>
    /// Unlike Label, Picture and Bar always create their element shown.
    /// </summary>
    private static Image Picture(string name, GameObject parent)
    {
        return Ui(name, parent).AddComponent<Image>();
    }

    private static Slider Bar(string name, GameObject parent)
    {
        return Ui(name, parent).AddComponent<Slider>();
    }

    private static AudioSource Sound(string name, GameObject parent)
    {
        // Audio sources are plain objects, not UI, parented under the given object; the
        // AudioSource component itself is returned.
        var source = new GameObject(name, typeof(AudioSource));
        source.transform.SetParent(parent.transform);
        return source.GetComponent<AudioSource>();
    }

    private static Sprite Art(string name)
    {
        // A sprite with nothing set but its name.
        return new Sprite { name = name };
    }

    private static Sprite[] Art(string name, int count)
    {
        // Each name gets its index appended, so Art("Flag", 14) gives Flag0 to Flag13; a count of
        // 0 gives an empty array.
        return Enumerable.Range(0, count).Select(i => Art(name + i)).ToArray();
    }

    private static AudioClip Clip(string name)
    {
        // A clip with nothing set but its name.
        return new AudioClip { name = name };
    }
}
