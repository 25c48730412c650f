/*
 * Moves its object down at 2.2 units per second, but only while LevelManager reports play.
 */
using MoreMountains.Tools;
using UnityEngine;

public class IceBreakingController : MonoBehaviour {

    float _speed = 2.2f;

    void Start () {
		
	}
	
	void Update () {
		if(!Singleton<LevelManager>.Instance.IsPlaying)
            return;

        transform.position += Vector3.down * _speed * Time.deltaTime;
    }
}
