// Stand-in for The Fiend 1.1.6, the mod that src/ reconfigures: its plug-in and its enemy,
// TheFiendAI, written from the members that Runtime.Initialize looks up and from the patterns
// that the transpilers in Patches count, each occurring as often as counted.
using System.Collections;
using BepInEx;
using Game;
using Netcode;
using UnityEngine;
using UnityEngine.AI;

namespace TheFiend
{
    [BepInPlugin("com.TheFiend", "The Fiend", "1.1.6")]
    public sealed class FiendPlugin : BaseUnityPlugin { }

    /// <summary>Roams, stalks (Seeking) a player it sees, chases it (StateOfMind 2) once near, and rages.</summary>
    public class TheFiendAI : EnemyAI
    {
        public static bool EnableLegacyBehaviourConfig;
        public static bool WillRageAfterApparatusConfig = true;
        public bool enableLegacy, inGrab, apparatusTaken;
        public int doorsBroken;
        public float fearedUntil;
        public NetworkVariable<int> StateOfMind = new NetworkVariable<int>(), Funky = new NetworkVariable<int>(1);
        public NetworkVariable<bool> Seeking = new NetworkVariable<bool>(), RageMode = new NetworkVariable<bool>(), LungApparatusWillRage = new NetworkVariable<bool>();
        public Transform TargetLook;
        public BreakerBox breakerBox;

        void Awake()
        {
            agent = GetComponent<NavMeshAgent>();
            // The legacy AI is not stood in; the modern one watches the breaker box.
            enableLegacy = EnableLegacyBehaviourConfig;
            if (!enableLegacy) breakerBox = Round.BreakerBox;
        }

        public override void OnNetworkSpawn() { enableLegacy = EnableLegacyBehaviourConfig; }

        public override void DoAIInterval()
        {
            if (enableLegacy) return;
            if (inGrab) { agent.speed = 0f; return; }
            if (apparatusTaken && WillRageAfterApparatusConfig) RageMode.Value = true;
            if (RageMode.Value) { Seeking.Value = false; StateOfMind.Value = 2; }
            if (StateOfMind.Value == 2)
            {
                if (TimeOfDay.Instance.hour >= 15) Funky.Value = 2;
                if (RageMode.Value ? TargetClosestPlayer(1.5f, false, 180f, false, false, false) : TargetClosestPlayer(1.5f, true, 70f, false, false, false))
                {
                    if (RageMode.Value) agent.speed = 7f;
                    else agent.speed = 5.5f;
                    SetDestinationToPosition(targetPlayer.transform.position, false);
                }
                else
                {
                    // A chase that loses its player ends, and its rage too unless the apparatus caused it.
                    StateOfMind.Value = 0;
                    RageMode.Value = apparatusTaken && WillRageAfterApparatusConfig;
                    agent.speed = 3f;
                    SetDestinationToPosition(transform.position + transform.forward * 5f, false);
                }
            }
            else if (Seeking.Value)
            {
                if (TargetClosestPlayer(1.5f, true, 70f, false, false, false))
                {
                    if (Vector3.Distance(transform.position, targetPlayer.transform.position) < 10f) { Seeking.Value = false; StateOfMind.Value = 2; agent.speed = 5.5f; }
                    else agent.speed = 1f;
                    SetDestinationToPosition(targetPlayer.transform.position, false);
                }
                else
                {
                    Seeking.Value = false;
                    agent.speed = 3f;
                    SetDestinationToPosition(transform.position + transform.forward * 5f, false);
                }
            }
            else
            {
                // Late in the day it also senses players it cannot see.
                if (TimeOfDay.Instance.hour >= 15) Funky.Value = 2;
                if (TargetClosestPlayer(1.5f, true, 70f, false, false, false) || (Funky.Value > 1 && TargetClosestPlayer(1.5f, false, 180f, false, false, false)))
                {
                    Seeking.Value = true;
                    agent.speed = 1f;
                    SetDestinationToPosition(targetPlayer.transform.position, false);
                }
                else
                {
                    agent.speed = 3f;
                    SetDestinationToPosition(transform.position + transform.forward * 5f, false);
                }
            }
            TargetLook = targetPlayer == null ? null : targetPlayer.transform;
        }

        void OnTriggerStay(Collider other)
        {
            if (enableLegacy || inGrab || Time.time < cooldownUntil) return;
            Player player = other.GetComponent<Player>();
            if (player != null && Vector3.Distance(transform.position, player.transform.position) < 4f) GrabServerRpc(new NetworkObjectReference(player.NetworkObject));
        }

        public void GrabServerRpc(NetworkObjectReference playerReference) { GrabClientRpc(playerReference); }

        public void GrabClientRpc(NetworkObjectReference playerReference)
        {
            NetworkObject networkObject;
            if (playerReference.TryGet(out networkObject)) StartCoroutine(Grabbing(networkObject.GetComponent<Player>()));
        }

        /// <summary>Executes a weak player, else hits and knocks it back, then cools down.</summary>
        IEnumerator Grabbing(Player player)
        {
            inGrab = true;
            yield return null;
            if (player.health <= 50) player.KillPlayer();
            else
            {
                player.DamagePlayer(50);
                Vector3 direction = (player.transform.position - transform.position).normalized;
                player.externalForces += direction * 30f;
                StartCooldown(1f);
            }
            inGrab = false;
        }

        public void TeleportServerRpc()
        {
            Player player = Round.Players.Find(candidate => !candidate.isPlayerDead);
            if (player != null) transform.position = player.transform.position;
        }

        public void SetLungLightServerRpc()
        {
            apparatusTaken = true;
            if (LungApparatusWillRage.Value) RageMode.Value = true;
        }

        public void BreakDoorServerRpc() { doorsBroken++; }

        public void BreakerBoxBreakServerRpc() { if (breakerBox != null) breakerBox.isPowerOn = false; }

        public void FearedServerRpc(bool rage, float seconds)
        {
            fearedUntil = Time.time + seconds;
            if (rage) RageMode.Value = true;
        }
    }
}
