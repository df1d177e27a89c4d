/*
 * Pure rules for target memory, range checks, attack cooldown and movement speed, working on plain
 * numbers so the reflective runtime hooks can apply them.
 */
using System;

namespace FiendGetConfigured {
    internal static class Policy {
        internal static bool CanRemember(float now,float lastSeen,float duration){return duration>0f&&now>=lastSeen&&now-lastSeen<=duration;}
        internal static bool IsInRange(float squaredDistance,float range){return !float.IsNaN(squaredDistance)&&squaredDistance>=0f&&squaredDistance<=range*range;}
        /// <summary>
        /// Moves nextAttack forward only when the attack is allowed, so a refused call leaves the
        /// cooldown as it was; with cooldown 2, a start at 10 blocks until 12.
        /// </summary>
        internal static bool CanStartAttack(float now,ref float nextAttack,float cooldown){if(now<nextAttack)return false;nextAttack=now+cooldown;return true;}
        internal static float Speed(Settings s,float requested,int state,bool stalking,bool rage,int factor){
            // Non-positive requests pass through unchanged; stalking outranks state, and state 2
            // picks rage or chase speed.
            if(requested<=0f)return requested;float selected=stalking?s.StalkSpeed:state==2?(rage?s.RageSpeed:s.ChaseSpeed):s.WalkSpeed;
            return selected*(s.LateGameBoostEnabled?Math.Max(1,factor):1);
        }
    }
}
