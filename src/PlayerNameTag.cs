/*
 * Shows a player's name above them, facing the camera; the local player's own tag stays empty.
 */
using UnityEngine;


using TMPro;
public class PlayerNameTag : MonoBehaviour
{
    private Boot _boot;
    private Player _player;


    public void Init(Boot boot, Player player)
    {
        _boot = boot;
        _player = player;
    }
    public TextMeshPro nameText;
    public void SetLocalName(string playerName)
    {
        _player.netIdentity.SetNameRPC(playerName);
        nameText.text = "";
    }
    public void SetObserverName(string playerName)
    {
        if(_boot.playersFactory.myPlayer == _player)
        {
            return;
        }
        nameText.text = playerName;
    }
    public void ManualFixedUpdate()
    {
        transform.LookAt(_boot.mainCameraTransform.position);
        // LookAt points local +Z at the camera, and the half-turn about Y makes the text face it
        // instead.
        transform.Rotate(0, 180, 0);
    }
}
