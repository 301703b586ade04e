/*
 * Marks fields with an attribute, and an extension method on any object uses reflection over its
 * public and non-public instance members to return the names of those that carry the attribute.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

[AttributeUsageAttribute(AttributeTargets.Field)]
public class RemoteUpdatableAttribute : Attribute { }

public static class RemoteUpdatableAttributeExtensions {
    public static List<string> RemoteUpdatableProperties(this object self) {
        var allFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
        var properties = self.GetType().GetProperties(allFlags);
        var fields = self.GetType().GetFields(allFlags);
        var results = new List<string>();
        // Property names go into the result first, then field names, so callers get both kinds in
        // one list.
        foreach (var p in properties) {
            var attr = Attribute.GetCustomAttribute(p, typeof(RemoteUpdatableAttribute)) as RemoteUpdatableAttribute;
            if (attr != null) {
                results.Add(p.Name);
            }
        }
        foreach (var f in fields) {
            var attr = Attribute.GetCustomAttribute(f, typeof(RemoteUpdatableAttribute)) as RemoteUpdatableAttribute;
            if (attr != null) {
                results.Add(f.Name);
            }
        }
        return results;
    }
}
