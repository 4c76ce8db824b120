/*
 * Registers the mod with BepInEx. On load it binds eleven settings under the Zap section of the
 * plug-in's config file, then applies every Harmony patch in this assembly. The settings sit in
 * public static fields, so any class can read them without a plug-in instance. They stay null
 * until Awake has run, so reading .Value any earlier throws.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;

namespace ZapGun
{
    // The mod loader adds this to its manager object; Awake binds the settings and patches the game.
    [BepInPlugin(Guid, "ZapGun", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// One string serves as both the loader id in the attribute and the Harmony instance id.
        /// </summary>
        public const string Guid = "zapgun";

        public static ConfigEntry<float> ScanSeconds;
        public static ConfigEntry<float> LockAngle;
        public static ConfigEntry<bool> ZapPlayers;
        public static ConfigEntry<float> Range;
        public static ConfigEntry<float> BreakAngle;
        public static ConfigEntry<float> Wobble;
        public static ConfigEntry<float> Shake;
        public static ConfigEntry<float> BatterySeconds;
        public static ConfigEntry<float> DamagePerSecond;
        public static ConfigEntry<bool> StunHeavyEnemies;
        public static ConfigEntry<float> OverheatSeconds;

        private void Awake()
        {
            // Each Bind takes a section, key, default and description; a value already saved in
            // the config file takes precedence over the default.
            ScanSeconds = Config.Bind("Zap", "ScanSeconds", 1.5f, "Seconds Grab must be held to lock on.");
            LockAngle = Config.Bind("Zap", "LockAngle", 15f, "Widest angle in degrees from the aim at which a target locks.");
            ZapPlayers = Config.Bind("Zap", "ZapPlayers", false, "Other players can be locked and zapped.");
            Range = Config.Bind("Zap", "Range", 15f, "Farthest lock in meters; a held beam breaks past Range + 3.");
            BreakAngle = Config.Bind("Zap", "BreakAngle", 35f, "Angle in degrees from the aim at which a held beam breaks.");
            Wobble = Config.Bind("Zap", "Wobble", 1f, "Strength of the aim wobble while zapping; 0 turns it off.");
            Shake = Config.Bind("Zap", "Shake", 1f, "Strength of the camera shake while zapping; 0 turns it off.");
            BatterySeconds = Config.Bind("Zap", "BatterySeconds", 12f, "Seconds of zapping that a full battery lasts.");
            DamagePerSecond = Config.Bind("Zap", "DamagePerSecond", 6f, "Damage a zapped enemy takes each second.");
            StunHeavyEnemies = Config.Bind("Zap", "StunHeavyEnemies", false, "Heavy enemies are stunned too (very heavy ones never).");
            OverheatSeconds = Config.Bind("Zap", "OverheatSeconds", 4f, "Seconds the gun can't fire after a lock breaks.");

            // Patching runs last, so every setting is bound before any patched code can read it.
            new Harmony(Guid).PatchAll();
        }
    }
}
