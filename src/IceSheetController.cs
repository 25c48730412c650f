/*
 * Runs a falling ice obstacle that moves down each frame while the level is playing.
 * InitializeObstacle must run after Awake has cached the sprite renderer; it asks LevelManager for
 * the sprite and score type and sets up child sprites and animators for animal or whale sheets. A
 * trigger contact with the ship leads to scoring, losing the power-up or ending the game.
 * DestroyIcesheet hides the sheet and disables its collider, then a coroutine waits, asks
 * LevelManager to spawn another sheet and destroys this object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;

public class IceSheetController : MonoBehaviour
{
    public IceSizeType IceSizeType;
    public ScoreIceType ScoreIceType;

    private SpriteRenderer _spriteRenderer;

    /// <summary>
    /// Downward speed in world units per second; at 60 fps it moves about 0.033 units per frame.
    /// </summary>
    private float _speed = 2;

    private float _size;

    /// <summary>
    /// Heights that GetHeight returns per IceSizeType; any size type it does not match falls back
    /// to IceHeight.
    /// </summary>
    private float HalfIceHeight = 0.496871376037598f;
    private float Ice3QuarterHeight = 0.7470000088214873f;
    private float IceHeight = 0.996901808083789f;
    private float IceOneAndAHalfHeight = 1.490000092983246f;
    private float IceDoubleHeight = 1.99f;
    private bool _isBreakableIce;

    public int DifficultyBonus;

    public GameObject ExplosionPrefab;

    /// <summary>
    /// Found in Start; the collision code calls Play on it for breakable ice, so breakable prefabs
    /// need a child whose name contains "IcePS".
    /// </summary>
    private ParticleSystem _ps;
    
    private void Awake()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
    }

    private void Start()
    {
        // If several children match, the last one checked is kept.
        foreach (Transform tr in transform)
        {
            if (tr.gameObject.name.Contains("IcePS"))
            {
                _ps = tr.GetComponent<ParticleSystem>();
            }
        }
    }

    private void Update()
    {
        if (!LevelManager.Instance.IsPlaying) return;   
        
       gameObject.transform.position += Vector3.down * (_speed * Time.deltaTime);
    }

    public void InitializeObstacle(bool isBreakable)
    {
        _isBreakableIce = isBreakable;

        var iceInfo = LevelManager.Instance.GetIceSheetSprite(_isBreakableIce, IceSizeType);

        ScoreIceType = iceInfo.ScoreIceType;
        _spriteRenderer.sprite = iceInfo.IceSprite;

        // Only animal and trapped-whale sheets change their children; the whale's secondary sprite
        // is drawn at sorting order 0, others at 2.
        if (ScoreIceType == ScoreIceType.Animal || ScoreIceType == ScoreIceType.TrappedWhale)
        {
            foreach (Transform tr in transform)
            {
                var spriteRenderer = tr.gameObject.GetComponent<SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    spriteRenderer.sprite = iceInfo.SecondarySprite;
                    if (iceInfo.ScoreIceType == ScoreIceType.TrappedWhale)
                    {
                        spriteRenderer.sortingOrder = 0;
                    }
                    else
                    {
                        spriteRenderer.sortingOrder = 2;
                    }
                }
                
                // A negative AnimEventId just activates the child, while a non-negative one
                // activates it and drives the Animator's AnimalIndex; children without an Animator
                // are left inactive in that case.
                if (iceInfo.AnimEventId >= 0)
                {
                    var animator = tr.GetComponent<Animator>();
                    if (animator != null)
                    {
                        tr.gameObject.SetActive(true);
                        animator.enabled = true;
                        animator.SetInteger("AnimalIndex", iceInfo.AnimEventId);
                    }
                } else
                {
                    tr.gameObject.SetActive(true);
                }
            }
        }
        _size = GetHeight();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Reaching the collider named "Bottom" removes the sheet without scoring.
        if (other.name == "Bottom")
        {
            DestroyIcesheet();
            return;
        }
        
        var ship = other.GetComponent<ShipController>();

        if (ship == null)
        {
            print("Not Ship");
            return;
        }

        // A powered-up ship scores and shatters breakable ice but loses its power-up on
        // unbreakable ice; either way the sheet is removed.
        if (ship.IsShipPoweredUp)
        {
            if (_isBreakableIce)
            {
                LevelManager.Instance.AddToScoreAndDisplayValue(ScoreIceType, DifficultyBonus, transform.position, false);
                _ps.Play();
                PlayBreakingIceAnim();
            }
            else
            {
                ship.SetPowerUpState(false);
            }
            DestroyIcesheet();
        }
        else
        {
            if (_isBreakableIce)
            {
                // Recording the frame makes unbreakable contacts in the next five frames harmless:
                // after a break at frame 100, a hit at frame 105 is ignored and a hit at 106 ends
                // the game.
                LevelManager.Instance.LastIceBreakFrameNum = Time.frameCount;
                LevelManager.Instance.AddToScoreAndDisplayValue(ScoreIceType, DifficultyBonus, transform.position, false);
                DestroyIcesheet();
                PlayBreakingIceAnim();
                _ps.Play();
            }
            else if (LevelManager.Instance.LastIceBreakFrameNum + 5 < Time.frameCount)
            {
                LevelManager.Instance.EndGame();
                ship.DestroyMe();
            }
        }
    }

    private void PlayBreakingIceAnim()
    {
        // Trapped-whale sheets spawn no explosion; their own animation is started in
        // DestroyIcesheet.
        if (_isBreakableIce && ScoreIceType != ScoreIceType.TrappedWhale)
        {
            var explosion = Instantiate(ExplosionPrefab);
            explosion.transform.position = transform.position;
        }
    }

    public void DestroyIcesheet()
    {
        // Default delay before removal; whale sheets use 1.25 s so the AnimalIndex 4 animation can
        // play.
        var time = 0.99f;

        if (ScoreIceType != ScoreIceType.TrappedWhale)
        {
            foreach (Transform tr in transform)
            {
                var spriteRenderer = tr.gameObject.GetComponent<SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    spriteRenderer.enabled = false;
                }
            }
        }
        else
        {
            foreach (Transform tr in transform)
            {
                var animator = tr.GetComponent<Animator>();
                if (animator != null)
                {
                    tr.gameObject.SetActive(true);
                    animator.enabled = true;
                    animator.SetInteger("AnimalIndex", 4);
                    time = 1.25f;
                }
            }
        }
        
        _spriteRenderer.enabled = false;
        // Disabling the collider stops further triggers during the delay.
        GetComponent<Collider2D>().enabled = false;
        StartCoroutine(DestroySelfAfter(time));
    }

    IEnumerator DestroySelfAfter(float time)
    {
        yield return new WaitForSeconds(time);
        // The next sheet is requested before this object is destroyed.
        LevelManager.Instance.SpawnIceSheet();
        Destroy(gameObject);
    }

    public float GetHeight()
    {
        float size = IceHeight;
        
        if (IceSizeType == IceSizeType.Half)
        {
            size = HalfIceHeight;
        }
        else if (IceSizeType == IceSizeType.OneAndAHalf)
        {
            size = IceOneAndAHalfHeight;
        }
        else if (IceSizeType == IceSizeType.Double)
        {
            size = IceDoubleHeight;
        }
        else if (IceSizeType == IceSizeType.ThreeQuarter)
        {
            size = Ice3QuarterHeight;
        }

        return size;
    }
}
