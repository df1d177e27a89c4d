using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using FiendGetConfigured;
using Game;
using Netcode;
using TheFiend;
using UnityEngine;
using UnityEngine.AI;

/// <summary>The host's part, as BepInEx and the game do it; the tests load the plug-in through it too.</summary>
public static class Host
{
    public static readonly BepInPlugin Fiend = typeof(FiendPlugin).GetCustomAttribute<BepInPlugin>();

    /// <summary>Registers the given Fiend plug-in (none for null) with the chainloader, then adds Plugin, whose Awake runs.</summary>
    public static Plugin Load(BepInPlugin fiend)
    {
        Chainloader.PluginInfos.Clear();
        if (fiend != null) Chainloader.PluginInfos[fiend.GUID] = new PluginInfo { Metadata = fiend };
        return new GameObject().AddComponent<Plugin>();
    }

    public static Player Player(Vector3 position)
    {
        var body = new GameObject();
        body.transform.position = position;
        body.AddComponent<NetworkObject>();
        body.AddComponent<Collider>();
        var player = body.AddComponent<Player>();
        player.gameplayCamera = body.AddComponent<Camera>();
        Round.Players.Add(player);
        return player;
    }

    /// <summary>Spawns a Fiend on the server, facing +z.</summary>
    public static TheFiendAI Spawn(Vector3 position)
    {
        var body = new GameObject();
        body.transform.position = position;
        body.AddComponent<NavMeshAgent>();
        var fiend = body.AddComponent<TheFiendAI>();
        fiend.IsServer = true;
        fiend.OnNetworkSpawn();
        return fiend;
    }
}
