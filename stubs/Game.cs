// Stand-in for the game's own classes that src/ and The Fiend use: a player, the enemy AI base, the
// time of day, the breaker box and the round's players. Sight is distance and view cone from the
// enemy's position and facing, with no obstacles.
using System;
using System.Collections.Generic;
using Netcode;
using UnityEngine;
using UnityEngine.AI;

namespace Game
{
    public class Player : NetworkBehaviour
    {
        public bool isPlayerDead;
        public bool isPlayerControlled = true;
        public int health = 100;
        public Camera gameplayCamera;
        public Vector3 externalForces;

        public void DamagePlayer(int damageNumber)
        {
            health -= damageNumber;
            if (health <= 0) KillPlayer();
        }

        public void KillPlayer()
        {
            health = 0;
            isPlayerDead = true;
        }
    }

    public class EnemyAI : NetworkBehaviour
    {
        public Player targetPlayer;
        public NavMeshAgent agent;
        public float cooldownUntil;

        public virtual void DoAIInterval() { }

        /// <summary>Targets the closest targetable player, in sight if asked; the current target stays unless another is closer by more than the buffer.</summary>
        public bool TargetClosestPlayer(float bufferDistance, bool requireLineOfSight, float viewWidth, bool ground, bool path, bool mineshaft)
        {
            Player previous = targetPlayer;
            targetPlayer = null;
            float best = float.MaxValue, kept = -1f;
            foreach (Player player in Round.Players)
            {
                if (!PlayerIsTargetable(player, false, false, true) || (requireLineOfSight && !CheckLineOfSightForPosition(player.transform.position, viewWidth, 40, -1f, false))) continue;
                float distance = Vector3.Distance(transform.position, player.transform.position);
                if (player == previous) kept = distance;
                if (distance < best) { best = distance; targetPlayer = player; }
            }
            if (kept >= 0f && kept <= best + bufferDistance) targetPlayer = previous;
            return targetPlayer != null;
        }

        /// <summary>True within range and within width degrees of the facing direction.</summary>
        public bool CheckLineOfSightForPosition(Vector3 position, float width, int range, float proximityAwareness, bool option)
        {
            Vector3 toward = position - transform.position;
            return toward.magnitude <= range && Vector3.Dot(toward.normalized, transform.forward) >= (float)Math.Cos(width * Math.PI / 180.0) - 1E-05f;
        }

        public bool PlayerIsTargetable(Player player, bool cannotBeInShip, bool overrideInsideCheck, bool option) { return !player.isPlayerDead; }

        public bool SetDestinationToPosition(Vector3 position, bool checkForPath)
        {
            agent.destination = position;
            return true;
        }

        public void StartCooldown(float seconds) { cooldownUntil = Time.time + seconds; }
    }

    public sealed class TimeOfDay
    {
        public static readonly TimeOfDay Instance = new TimeOfDay();
        public int hour;
    }

    public sealed class BreakerBox
    {
        public bool isPowerOn = true;
    }

    public static class Round
    {
        public static readonly List<Player> Players = new List<Player>();
        public static BreakerBox BreakerBox;
    }
}
