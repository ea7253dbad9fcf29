/*
 * Builds a collider-only copy of a GameObject hierarchy. It makes a new root object, then adds a
 * child for each descendant whose subtree holds a collider, parented and posed like the source,
 * and gives each copy the source's colliders. The public overloads all funnel into the list-taking
 * one. That method makes the copies in one pass, links them to their parents in a second, and adds
 * colliders in a third. Copies are matched to their sources through the source's instance ID,
 * stored as the copy's name. Box, sphere and capsule colliders keep their shape; any other
 * collider type is added with default settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace CombatHelicopters.Enhanced.Experimental
{
    public static class HelicopterStateHelper
    {
        public static GameObject ExtractColliders(GameObject extractTarget, LayerMask layerMask)
        {
            // Discards the collider list, so only the new root comes back to the caller.
            return ExtractColliders(extractTarget, out _, layerMask);
        }

        public static GameObject ExtractColliders(GameObject extractTarget, out List<Collider> colliders, LayerMask layerMask)
        {
            // A fresh list, so the caller receives only the colliders made by this call.
            colliders = new List<Collider>();
            return ExtractColliders(extractTarget, colliders, layerMask);
        }

        /// <summary>
        /// Appends to colliders without clearing it, so entries already in the list stay ahead of
        /// the new ones. The returned root has no parent and keeps its default transform; only the
        /// copies below it take the source's local position, rotation and scale.
        /// </summary>
        public static GameObject ExtractColliders([NotNull] GameObject extractTarget, [NotNull] List<Collider> colliders, LayerMask layerMask)
        {
            if (extractTarget == null)
                throw new ArgumentNullException(nameof(extractTarget));

            if (colliders == null)
                throw new ArgumentNullException(nameof(colliders));

            // Create parent object.
            var colliderRoot = new GameObject($"{extractTarget.name}_extractedColliders");

            // Parent object is going to be the hidden parent of every childObjects, which don't have any child objects.
            var parentObjects = new List<GameObject>();

            // Cache all transforms.
            var transforms = extractTarget.GetComponentsInChildren<Transform>();

            // Cache all colliders.
            var allColliders = extractTarget.GetComponentsInChildren<Collider>();

            // Maps each copy's key (its source object's instance ID as a string) to the source
            // parent's ID. Instance IDs are unique among live objects, so Add cannot meet a
            // duplicate key.
            var copyDictionary = new Dictionary<string, string>();
            
            // First create child objects...
            foreach (var t in transforms)
            {
                // Check if it's the pivot object itself.
                if (t == extractTarget.transform)
                    continue;

                // Check if child has any colliders.
                if (t.GetComponentsInChildren<Collider>().Length == 0)
                    continue;

                // Cache parent instance id.
                var parentId = t.parent == null ? null : t.parent.gameObject.GetInstanceID().ToString();
                // The root and branches with no collider get no copy. For a direct child of the
                // target, parentId is the target's own ID, which never becomes a copy name, so the
                // parent lookup below falls back to colliderRoot.
                var id = t.gameObject.GetInstanceID().ToString();

                var childCopy = new GameObject(id) {gameObject = {layer = (int) layerMask}};

                parentObjects.Add(childCopy);

                copyDictionary.Add(id, parentId);
            }

            // Runs only after every copy exists, so each lookup by name can find its parent copy
            // whatever order the transforms came in.
            foreach (var entry in copyDictionary)
            {
                var childToRename = parentObjects.FirstOrDefault(f => f.gameObject.name == entry.Key);

                if (childToRename == null)
                    continue;

                var copyBase = transforms.FirstOrDefault(f => f.gameObject.GetInstanceID().ToString() == entry.Key);
                
                if (copyBase == null)
                    continue;

                // Register parent!
                var parentObject = parentObjects.FirstOrDefault(f => f.gameObject.name == entry.Value) ?? colliderRoot;
                
                // Local values are set after SetParent so they are read relative to the new
                // parent. Each copy then sits under its parent copy exactly as its source sits
                // under the source parent.
                childToRename.transform.SetParent(parentObject.transform);
                childToRename.transform.localPosition = copyBase.transform.localPosition;
                childToRename.transform.localRotation = copyBase.transform.localRotation;
                childToRename.transform.localScale = copyBase.transform.localScale;
            }

            // NOW we can copy colliders...
            foreach (var sourceCollider in allColliders)
            {
                var objName = sourceCollider.gameObject.GetInstanceID().ToString();

                // A collider on the target itself goes straight onto colliderRoot. Any other
                // collider's object has itself in its own subtree, so the first pass gave it a
                // copy; the throw fires only if that lookup finds nothing.
                var colliderHolder = sourceCollider.transform == extractTarget.transform
                    ? colliderRoot
                    : parentObjects.FirstOrDefault(o => o.name == objName);

                if (colliderHolder == null)
                    throw new NullReferenceException();

                // Add component instance.
                var colliderInstance = colliderHolder.AddComponent(sourceCollider.GetType()) as Collider;

                // AddComponent with the source's runtime type yields the same collider kind, so
                // CopyColliderProperties can match both sides.
                if (colliderInstance == null)
                    throw new NullReferenceException(nameof(colliderInstance));

                // NOW copy collider detail info.
                CopyColliderProperties(sourceCollider, colliderInstance);

                // Register collider.
                colliders.Add(colliderInstance);
            }

            return colliderRoot;
        }

        /// <summary>
        /// Copies shape data only when both colliders are the same one of the three handled kinds;
        /// for any other pair it does nothing. Settings such as isTrigger or material are never
        /// copied.
        /// </summary>
        private static void CopyColliderProperties(Collider from, Collider to)
        {
            if (from is BoxCollider boxFrom && to is BoxCollider boxTo)
            {
                boxTo.center = boxFrom.center;
                boxTo.size = boxFrom.size;
            }
            else if (from is SphereCollider sphereFrom && to is SphereCollider sphereTo)
            {
                sphereTo.center = sphereFrom.center;
                sphereTo.radius = sphereFrom.radius;
            }
            else if (from is CapsuleCollider capsuleFrom && to is CapsuleCollider capsuleTo)
            {
                capsuleTo.radius = capsuleFrom.radius;
                capsuleTo.center = capsuleFrom.center;
                capsuleTo.direction = capsuleFrom.direction;
            }
        }
    }
}
