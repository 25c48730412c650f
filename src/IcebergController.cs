/*
 * Moves an ice obstacle down at 1.5 units per second during play and settles what happens when a
 * ship or the collider named Bottom touches it. InitializeObstacle sets it up from an IceInfo:
 * breakable or solid, points, score type, and for animal and research-team ice the child sprites,
 * animations and points label. Contact ends the run, strips a ship's power-up or scores through
 * LevelManager; removal goes through DestroyIceberg, which hides the visuals, plays a child
 * particle system and destroys the object 0.99 s later.
 */
using System;
using System.Collections;
using MoreMountains.Tools;
using UnityEngine;

public class IcebergController : MonoBehaviour
{
    public ScoreIceType ScoreIceType;
    public int DifficultyBonus;
    public GameObject ExplosionPrefab;
    SpriteRenderer _spriteRenderer;
    float _speed = 1.5f;
    bool _isBreakableIce = false;
    ParticleSystem _ps;

    void Start()
    {
        // Fetched here and in InitializeObstacle; whichever runs first sets it.
        if(_spriteRenderer == null)
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }

        // _ps comes from a child whose name contains IcePS and is found only here, so
        // DestroyIceberg needs Start to have run.
        foreach (Transform child in transform)
        {
            if (child.gameObject.name.Contains("IcePS"))
            {
                _ps = child.GetComponent<ParticleSystem>();
            }
        }
    }

    void Update()
    {
        if (!Singleton<LevelManager>.Instance.IsPlaying)
            return;

        transform.position += Vector3.down * _speed * Time.deltaTime;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.name == "Bottom")
        {
            DestroyIceberg();
            return;
        }

        ShipController player = other.GetComponent<ShipController>();
        if (player == null)
            return;

        // Without power-up, solid ice destroys the ship and ends the game, leaving the iceberg in
        // place, while breakable ice scores. With power-up, solid ice removes the power-up,
        // breakable ice scores and keeps it, and the iceberg is removed either way.
        if (!player.IsShipPoweredUp)
        {
            if (!_isBreakableIce)
            {
                player.DestroyMe();
                Singleton<LevelManager>.Instance.EndGame();
            }
            else
            {
                Singleton<LevelManager>.Instance.AddToScoreAndDisplayValue(this.ScoreIceType, DifficultyBonus, transform.position, true);
                PlayBreakingIceAnim();
                DestroyIceberg();
            }
        } else
        {
            if (!_isBreakableIce)
            {
                player.SetPowerUpState(false);
            } else
            {
                Singleton<LevelManager>.Instance.AddToScoreAndDisplayValue(this.ScoreIceType, DifficultyBonus, transform.position, true);
                PlayBreakingIceAnim();
            }
            DestroyIceberg();
        }
    }

    public void DestroyIceberg()
    {
        // Child sprites are hidden and grandchildren, such as the points label, deactivated; the
        // object lives another 0.99 s for the particle effect.
        foreach (Transform child in transform)
        {
            SpriteRenderer icon = child.gameObject.GetComponent<SpriteRenderer>();
            if(icon != null)
            {
                icon.enabled = false;
            }
            foreach(Transform grandchild in child.transform)
            {
                grandchild.gameObject.SetActive(false);
            }
        }
        _spriteRenderer.enabled = false;
        _ps.Play();
        StartCoroutine(DestroySelfAfter(0.99f));
    }

    IEnumerator DestroySelfAfter(float time)
    {
        yield return new WaitForSeconds(time);
        Destroy(gameObject);
    }

    public void InitializeObstacle(bool isBreakable, IceInfo iceInfo)
    {
        _isBreakableIce = isBreakable;

        // DifficultyBonus is what scoring later passes to LevelManager with ScoreIceType.
        this.DifficultyBonus = iceInfo.Points;
        this.ScoreIceType = iceInfo.ScoreIceType;

        if (_spriteRenderer == null)
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }

        _spriteRenderer.sprite = iceInfo.IceSprite;

        // Each child sprite becomes SecondarySprite. With AnimEventId 0 or more, children with an
        // Animator are enabled and given it as AnimalIndex, and research-team ice shows "+points"
        // on grandchild TextMeshes, e.g. "+25" for 25 points; below 0 (default -1) every child is
        // activated.
        if (ScoreIceType == ScoreIceType.Animal || ScoreIceType == ScoreIceType.ResearchTeam)
        {
            foreach (Transform child in transform)
            {
                SpriteRenderer childSpriteRenderer = child.gameObject.GetComponent<SpriteRenderer>();
                if (childSpriteRenderer != null)
                {
                    childSpriteRenderer.sprite = iceInfo.SecondarySprite;
                }

                if (iceInfo.AnimEventId >= 0)
                {
                    Animator animController = child.GetComponent<Animator>();
                    if (animController != null)
                    {
                        child.gameObject.SetActive(true);
                        animController.enabled = true;
                        animController.SetInteger("AnimalIndex", iceInfo.AnimEventId);
                        if (ScoreIceType == ScoreIceType.ResearchTeam)
                        {
                            foreach (Transform grandchild in child.transform)
                            {
                                TextMesh excavatorScore = grandchild.gameObject.GetComponent<TextMesh>();
                                if (excavatorScore != null)
                                {
                                    excavatorScore.text = String.Format("+{0}", DifficultyBonus);
                                    grandchild.gameObject.SetActive(true);
                                }
                            }
                        }
                    }
                } else
                {
                    child.gameObject.SetActive(true);
                }
            }
        }
    }

    void PlayBreakingIceAnim()
    {
        // The explosion is created unparented at the iceberg's position, so destroying the iceberg
        // does not remove it.
        if (_isBreakableIce)
        {
            GameObject explosion = Instantiate(ExplosionPrefab);
            explosion.transform.position = transform.position;
        }
    }
}
