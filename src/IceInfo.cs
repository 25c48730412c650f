/*
 * Holds one ice obstacle's sprites, score type, points and animation index.
 */
using UnityEngine;

public class IceInfo
{
    public Sprite IceSprite;
    public ScoreIceType ScoreIceType;
    public int Points;
    public Sprite SecondarySprite;
    public int AnimEventId = -1;
}
