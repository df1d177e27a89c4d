// Loads the plug-in as BepInEx would, spawns one Fiend as server with two players, runs a few AI
// intervals and one contact, and prints what happened. Settings: BepInEx/config/TelriVan.FiendGetConfigured.cfg.
using System;
using Game;
using UnityEngine;

Round.BreakerBox = new BreakerBox();
Host.Load(Host.Fiend);
Player near = Host.Player(new Vector3(2f, 0f, 14f)), far = Host.Player(new Vector3(-3f, 0f, 35f));
var fiend = Host.Spawn(new Vector3());
string Name(Player player) { return player == null ? "none" : player == near ? "near player" : "far player"; }
// The near player is seen, comes closer, slips behind the Fiend, and stays out of sight.
float[] times = { 0f, 0.5f, 1f, 10f };
Vector3[] places = { near.transform.position, new Vector3(1f, 0f, 8f), new Vector3(0f, 0f, -6f), new Vector3(0f, 0f, -6f) };
for (int interval = 0; interval < times.Length; interval++)
{
    Time.time = times[interval];
    near.transform.position = places[interval];
    fiend.DoAIInterval();
    Console.WriteLine("t=" + Time.time + ": target " + Name(fiend.targetPlayer) + ", state " + fiend.StateOfMind.Value + (fiend.Seeking.Value ? " (stalking)" : "") + ", speed " + fiend.agent.speed + ", heading to " + fiend.agent.destination);
}
Time.time = 11f;
near.transform.position = new Vector3(0f, 0f, 1.5f);
fiend.SendMessage("OnTriggerStay", near.GetComponent<Collider>());
Console.WriteLine("contact: near player health " + near.health + (near.isPlayerDead ? " (dead)" : "") + ", pushed " + near.externalForces + "; far player health " + far.health);
