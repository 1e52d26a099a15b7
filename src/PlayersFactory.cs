/*
 * Keeps the list of players and drives their updates. SpawnMyPlayer creates the local player once,
 * mounts the main camera on its camera holder, locks the cursor and raises LocalPlayerSpawned.
 * Network spawns register through OnPlayerSpawned. Per-frame updates reach only the local player,
 * while fixed updates go to every listed player.
 */
using System;
using System.Collections.Generic;
using PurrNet;
using UnityEngine;

public class PlayersFactory : MonoBehaviour
{
    Boot _boot;

    public SpawnChannel spawnChannel;
    public List<Player> players;

    public Player playerPrefab;
    public Player myPlayer;

    public event Action LocalPlayerSpawned;

    public void Init(Boot boot)
    {
        _boot = boot;
        players = new();
        spawnChannel.boot = boot;
    }

    public void OnPlayerSpawned(Player player)
    {
        // The Contains check stops a player being added twice, for instance the local player
        // already added by SpawnMyPlayer.
        if (!players.Contains(player))
            players.Add(player);

        // The local player is set up by Init in SpawnMyPlayer, so only other players get
        // OtherPlayerInit.
        if (player != myPlayer)
            player.OtherPlayerInit(_boot, this);
    }

    public void SpawnMyPlayer()
    {
        if (myPlayer)
            return;

        myPlayer = UnityProxy.Instantiate(playerPrefab);
        myPlayer.Init(_boot, this);
        players.Add(myPlayer);
        _boot.mainCameraTransform.SetParent(myPlayer.movement.cameraHolderTransform);
        _boot.mainCameraTransform.localPosition = Vector3.zero;
        _boot.mainCameraTransform.localRotation = Quaternion.identity;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        LocalPlayerSpawned?.Invoke();
    }

    public void ManualUpdate(float deltaTime)
    {
        myPlayer?.ManualUpdate(deltaTime);
    }

    public void ManualFixedUpdate(float fixedDeltaTime)
    {
        foreach(var player in players)
        {
            // The null-conditional skips empty entries in the list.
            player?.ManualFixedUpdate(fixedDeltaTime);
        }
    }
}
