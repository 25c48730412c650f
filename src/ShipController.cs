/*
 * Drives the player ship. It moves up every frame, and a touch sends it diagonally to the far side
 * of the level bounds, where it straightens and waits for the next touch. State flags (_isMoving,
 * _isOnLeftSide, _go, _touchReleased) connect the touch check, the movement step and the boundary
 * check inside Update. LevelManager supplies speed, bounds and play state, and receives the ship's
 * side and its height each frame. Other code calls DestroyMe to play the crash and SetPowerUpState
 * to switch the power-up children.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.EventSystems;

public class ShipController : MonoBehaviour
{
     

    /// <summary>
    /// Overwritten from LevelManager.ShipSpeed in Start and again every frame.
    /// </summary>
    private float _speed = 2f;
    public bool IsShipPoweredUp { get; set; }
    public bool IsBeingDestroyed{get;set;}

    public GameObject ExplosionPrefab;
    public AudioClip ExplosionAudio;
    public AudioClip PowerUpOnAudio;
    public AudioClip PowerUpOffAudio;

    /// <summary>
    /// Added to Vector3.up to form the diagonal; the 10:1 ratio makes the sideways crossing much
    /// faster than the climb.
    /// </summary>
    private Vector3 _moveLeftAngle = new Vector3(-10, 0);
    private Vector3 _moveRightAngle = new Vector3(10, 0);


    private ShipDirection _shipDirection;

    private BoxCollider2D _collider;

    private float _screenWidth;
    private float _screenHeight;

    private float _leftbarrier;
    private float _rightbarrier;
    private bool _isOnLeftSide;
    private bool _isMoving;

    private bool _isResetting;
    private bool _boundaryHit;

    private AudioSource _sfxAudioSource;

    private ParticleSystem _ps;
    /// <summary>
    /// Level bounds are copied once in Start; the ship changes side when it passes min.x or max.x.
    /// </summary>
    protected Bounds _bounds;

    private bool _go;
    /// <summary>
    /// Requires the finger to be lifted between moves, so one held touch cannot start several
    /// crossings.
    /// </summary>
    private bool _touchReleased;
    // Start is called before the first frame update
    void Start()
    {
        // Starts true so that the very first touch counts.
        _touchReleased = true;

        _shipDirection = ShipDirection.Forward;

        _screenWidth = Screen.width;
        _screenHeight = Screen.height;

        _leftbarrier = _screenWidth / 5;
        _rightbarrier = _leftbarrier * 4;

        _collider = GetComponent<BoxCollider2D>();

        if(LevelManager.Instance != null){
            _bounds = LevelManager.Instance.LevelBounds;
        }

        _sfxAudioSource = GetComponent<AudioSource>();
        // LevelManager.Instance must exist at this point, because speed is read from it directly.
        _speed = LevelManager.Instance.ShipSpeed;

        // The child whose name contains "CrashPS" becomes _ps, which DestroyMe plays, so such a
        // child must exist.
        foreach (Transform child in transform)
        { 
            if(child.gameObject.name.Contains("CrashPS"))
            {
                _ps = child.GetComponent<ParticleSystem>();
            }
        }

    }

    // Update is called once per frame
    void Update()
    {
        // Nothing moves and no distance is reported while the level is not playing.
        if(!LevelManager.Instance.IsPlaying){
            return;
        }

        //catch touch input (start movement)
        if (!_isMoving)
        { 
            if(Input.touchCount > 0 && _touchReleased)
            {
                // A touch over a currently selected UI element is treated as a button press and
                // does not start a move. It still counts as the held touch.
                if(EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId) 
                   && EventSystem.current.currentSelectedGameObject != null)
                {
                    print("Touched the Atomic button ");
                    _touchReleased = false;
                }else
                {
                    print("touch input down");
                    _go = true;
                    _touchReleased = false;
                }
            }
            else if(Input.touchCount == 0 && !_touchReleased)
            {
                // Lifting all fingers re-arms the touch check.
                _touchReleased = true;
            }
        }

        _speed = LevelManager.Instance.ShipSpeed;
        //Check what direction we're in and call the relevant movement method
        if (_shipDirection == ShipDirection.Forward)
        {
            this.gameObject.transform.position += Vector3.up * _speed * Time.deltaTime;
        }
        else if (_shipDirection == ShipDirection.Left)
        {
            // Example: a speed of 2 and a frame of 0.02 s move the ship by (-10, 1) × 0.04 =
            // (-0.4, 0.04), ten times more sideways than up.
            this.gameObject.transform.position += (Vector3.up + _moveLeftAngle) * _speed * Time.deltaTime;
        }
        else if (_shipDirection == ShipDirection.Right)
        {

            this.gameObject.transform.position += (Vector3.up + _moveRightAngle) * _speed * Time.deltaTime;
        }

        //Movement has begun : Initialise
        if (!_isMoving && _go)
        {
            print("Move ship");
            _isMoving = true;

            // The ship always heads for the opposite side. _isOnLeftSide starts false, so the
            // first move goes left and tilts to +80 degrees.
            if (_isOnLeftSide)
            {
                _shipDirection = ShipDirection.Right;
                iTween.RotateTo(this.gameObject, new Vector3(0, 0, -80), 0.25f);
            }
            else
            {
                _shipDirection = ShipDirection.Left;
                iTween.RotateTo(this.gameObject, new Vector3(0, 0, 80), 0.25f);

            }
            _go = false;
            
        }
        // Each check also requires the matching heading, so passing a bound while moving the other
        // way does nothing. _isOnLeftSide flips only when the far bound is passed.
        if (transform.position.x > _bounds.max.x && _isMoving && _isOnLeftSide)
        {
            LevelManager.Instance.IsShipOnLeftSide = false;
            _boundaryHit = true;
            _isOnLeftSide = false;
        }

        if (transform.position.x < _bounds.min.x && _isMoving && !_isOnLeftSide)
        {
            _boundaryHit = true;
            _isOnLeftSide = true;
            LevelManager.Instance.IsShipOnLeftSide = true;
        }

        // On arrival the ship faces forward, stops moving sideways and becomes ready for the next
        // touch.
        if (_boundaryHit)
        {
            _boundaryHit = false;
            _shipDirection = ShipDirection.Forward;
            _isMoving = false;

            if (!_isResetting)
            {
                iTween.RotateTo(this.gameObject, new Vector3(0, 0, 0), 0.25f);
            }

        }

        // Passes the current height every frame; LevelManager decides how that becomes distance.
        LevelManager.Instance.AddMiles(this.gameObject.transform.position.y);
    }

    public void DestroyMe() {
        IsBeingDestroyed = true;
        // The explosion prefab appears at the ship's position while the crash particles play on
        // the hidden ship. The ship is destroyed 0.5 seconds later, so sound and particles can run
        // first.
        var explosion = Instantiate<GameObject>(ExplosionPrefab);
        explosion.transform.position = transform.position;

        _ps.Play();

        var sprite = GetComponent<SpriteRenderer>();
        var trail = GetComponent<TrailRenderer>();

        trail.enabled = false;
        sprite.enabled = false;
        
        if(LevelManager.Instance.IsAudioOn){
            _sfxAudioSource.clip = ExplosionAudio;
            _sfxAudioSource.Play();
        }

        StartCoroutine(DestroySelfAfter(.5f));
    }

    /// <summary>
    /// Returns the ship to the given point heading forward, marked as on the right side, so the
    /// next touch sends it left.
    /// </summary>
    public void ResetShip(Vector3 shipInitialPosition)
    {
        _isResetting = true;
        _isOnLeftSide = false;
        transform.position = shipInitialPosition;
        _isMoving = false;
        _shipDirection = ShipDirection.Forward;

        _isResetting = false;
    }

    private IEnumerator DestroySelfAfter(float time)
    {
        yield return new WaitForSeconds(time);
        Destroy(this.gameObject);
    }

    public void SetPowerUpState(bool isOn)
    {
        // Ignored once DestroyMe has begun, so a power-up ending cannot re-show children on a
        // crashing ship.
        if(this.IsBeingDestroyed){
            return;
        }
        this.IsShipPoweredUp = isOn;        
        
        foreach (Transform child in transform)
        { 
            // The crash effect stays on, so _ps.Play() still shows it after a power-up.
            if (!child.gameObject.name.Contains("CrashPS"))
                child.gameObject.SetActive(isOn);
        }

        // Picks the on or off clip, and plays it only when audio is enabled.
        if(LevelManager.Instance.IsAudioOn){
            if(isOn){
                _sfxAudioSource.clip = PowerUpOnAudio;
            }else{
                _sfxAudioSource.clip = PowerUpOffAudio;
            }
            
            _sfxAudioSource.Play();
        }
    }
}
