/*
 * Copies one component's state onto another by reflection. CopyTo adds a new component of the
 * source's runtime type to a target GameObject, then GetCopyOf copies its writable properties and
 * all its fields.
 */
using System;
using UnityEngine;
using System.Reflection;

public static class ComponentExtensions
{
    public static T GetCopyOf<T>(this Component destination, T original) where T : Component
    {
        var type = destination.GetType();
        return destination.GetCopyOf<T>(original, type);
    }

    public static T GetCopyOf<T>(this Component destination, T original, Type type) where T : Component
    {
        // Returns null when the destination's runtime type differs from the original's, so
        // mismatched types fail silently.
        if (type != original.GetType()) return null;
        // DeclaredOnly skips inherited members, so state declared on base classes is not copied.
        var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        foreach (var pi in type.GetProperties(flags))
        {
            if (pi.CanWrite)
            {
                // Property setters that throw are ignored, so one failing property does not stop
                // the rest from copying.
                try
                {
                    pi.SetValue(destination, pi.GetValue(original, null), null);
                }
                catch { } // In case of NotImplementedException being thrown. For some reason specifying that exception didn't seem to catch it, so I didn't catch anything specific.
            }
        }
        foreach (var fi in type.GetFields(flags))
        {
            // Field copies have no try/catch, so a failing field set throws out of the method.
            fi.SetValue(destination, fi.GetValue(original));
        }
        return destination as T;
    }

    public static T CopyTo<T>(this Component original, GameObject destination) where T : Component
    {
        var type = original.GetType();
        var added = destination.AddComponent(type);
        var copy = added.GetCopyOf(original, type);
        return copy as T;
    }

}
