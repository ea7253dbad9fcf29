using System;
using System.Collections;
using System.Linq;
using CombatHelicopters.Common;
using CombatHelicopters.Enhanced;
using CombatHelicopters.Enhanced.GUI.Lobby;
using CombatHelicopters.Photon;
using UnityEngine;

namespace CombatHelicopters.Player
{
    /// <summary>
    /// The infantry weapon: HelicopterLoader's mortar crew (two soldiers who sit down where they are sent), and
    /// DynamicTurretsManager's mortar turret, whose shells burst where the strike is called.
    /// </summary>
    public static partial class BootScenes
    {
        static partial void AddMortarParts(EnhancedPreparing core, EnhancedLobby lobby, GameObject screens)
        {
            // Everything below changes prefabs and lists in place, so running it twice would add a
            // second set of components and a second turret entry.
            if (KeptCore) return;
            var loader = core.GetComponentsInChildren<HelicopterLoader>(true).First();
            // The field is read by reflection, so renaming it makes GetField return null and this
            // line throw. The array is indexed by WarriorTypes_Deprecated.Mortar, so its order
            // must follow that enum.
            var troops = (Array)typeof(HelicopterLoader).GetField("TroopPrefabs", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(loader);
            var crew = troops.GetValue((int)WarriorTypes_Deprecated.Mortar);
            crew.GetType().GetField("Amount").SetValue(crew, 2);
            var soldier = (WarriorController)crew.GetType().GetField("Prefab").GetValue(crew);
            // The component goes on the prefab, so every crew soldier spawned from it carries a
            // MortarHandler.
            soldier.gameObject.AddComponent<MortarHandler>();
            // The soldier's animator controller: arrived, he goes from running to sitting.
            var controller = new RuntimeAnimatorController();
            controller.exits["Run-to-Sit"] = ("Base Layer.Sit", 1f);
            // The true argument also reaches animators on inactive children.
            foreach (var animator in soldier.GetComponentsInChildren<Animator>(true)) animator.runtimeAnimatorController = controller;

            var turret = Prefab("Mortar");
            var position = turret.AddComponent<DynamicTurret>();
            Fill(position, 0, turret);
            SetPrivate(position, "SoldierObjects", _ => new[] { Node("Soldier1", turret.transform), Node("Soldier2", turret.transform) });
            // The mortar's health, on its body, which gives way to its wreck.
            var wreck = Node("Wreck", turret.transform);
            // The wreck starts inactive so only the intact mortar shows.
            wreck.SetActive(false);
            var health = Node("Body", turret.transform).AddComponent<DamagableObject>();
            SetPrivate(health, "DeadObject", _ => wreck);
            SetPrivate(position, "Health", _ => health);
            position.TurretType = DynamicTurretsManager.TurretType.Mortar;
            var mortar = turret.AddComponent<MortarController>();
            SetPrivate(mortar, "ShootEffectPrefab", _ => Prefab("MortarShot"));
            SetPrivate(mortar, "ShootEffectRoot", _ => Node("Barrel", turret.transform).transform);
            var shell = Prefab("MortarExplosion");
            var blast = shell.AddComponent<ProjectileExplosion>();
            SetPrivate(blast, "landExlosion", _ => Prefab("MortarBlast"));
            SetPrivate(blast, "waterExplosion", _ => Prefab("MortarSplash"));
            SetPrivate(blast, "blastRadius", _ => 20f);
            SetPrivate(blast, "blastDamage", _ => 10f);
            // -1 sets every bit, so the blast considers all 32 layers.
            SetPrivate(blast, "blastLayers", _ => (LayerMask)(-1));
            SetPrivate(blast, "ExplosionType", _ => ExplosionData.ExplosionSource.Mortar);
            mortar.ExplosionPrefab = blast;

            var launcher = core.photonRoot.GetComponent<PhotonLauncher>();
            // Single() throws unless exactly one DynamicTurretsManager exists under the prefab,
            // inactive ones included. First() above likewise throws when there is no
            // HelicopterLoader.
            var turrets = launcher.matchLogicPrefab.GetComponentsInChildren<DynamicTurretsManager>(true).Single();
            var list = (IList)typeof(DynamicTurretsManager).GetField("TurretPrefabsList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(turrets);
            // The entry type comes from the list's generic argument, and the true argument allows
            // a non-public parameterless constructor.
            var entry = Activator.CreateInstance(list.GetType().GetGenericArguments()[0], true);
            entry.GetType().GetField("Data").SetValue(entry, turret);
            // The entry is appended, so existing entries keep their indices.
            list.Add(entry);
        }
    }
}
