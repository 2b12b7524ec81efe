/*
 * Eases the camera toward the player each frame, keeping the offset measured in Init; Update does
 * nothing until Init has run.
 */
using UnityEngine;

/// <summary>
/// 摄像机跟随玩家的脚本
/// </summary>
public class CameraFollow : MonoBehaviour {

	/// <summary>
	/// 摄像机和玩家之间的偏移量
	/// </summary>
	private Vector3 offset;

	private Transform _player;

	private bool _init = false;

	public void Init(Transform player){
		_player = player;
		offset = _player.position - transform.position;
		_init = true;
	}

	void Update(){
		if(!_init){return;}

		transform.position = Vector3.Lerp(transform.position, _player.position - offset, Time.deltaTime * 5f);
	}

}
