using System;
using System.IO;
using FiendGetConfigured;
using Game;
using TheFiend;
using UnityEngine;
using Xunit;

// Runtime, Harmony and the stand-ins' world are global.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FiendGetConfigured.Tests
{
    /// <summary>A fresh world per test, with the plug-in loaded through the example's host and destroyed after.</summary>
    public abstract class Hosted : IDisposable
    {
        protected const string ConfigPath = "BepInEx/config/" + Plugin.Id + ".cfg";
        protected readonly StringWriter Log = new StringWriter();
        Plugin plugin;

        protected Hosted()
        {
            Console.SetOut(Log);
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.Delete(ConfigPath);
            Round.Players.Clear();
            Round.BreakerBox = new BreakerBox();
            Time.time = 0f;
            TimeOfDay.Instance.hour = 0;
            TheFiendAI.EnableLegacyBehaviourConfig = false;
            TheFiendAI.WillRageAfterApparatusConfig = true;
        }

        /// <summary>Writes the config lines, if any, then (re)starts the plug-in with the given Fiend, by default 1.1.6.</summary>
        protected void Load(params string[] config) { Load(Host.Fiend, config); }

        protected void Load(BepInEx.BepInPlugin fiend, params string[] config)
        {
            Dispose();
            if (config.Length > 0) File.WriteAllLines(ConfigPath, config);
            plugin = Host.Load(fiend);
        }

        protected static void Touch(TheFiendAI fiend, Player player) { fiend.SendMessage("OnTriggerStay", player.GetComponent<Collider>()); }

        public void Dispose() { plugin?.SendMessage("OnDestroy"); plugin = null; }
    }
}
