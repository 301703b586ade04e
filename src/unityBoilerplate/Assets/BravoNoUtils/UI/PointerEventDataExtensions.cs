/*
 * Raycasts a pointer event against one GraphicRaycaster and returns the distinct GameObjects hit.
 * The list is empty when either argument is null or nothing is hit.
 */
using System.Collections.Generic;
using BravoNo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;

public static class PointerEventDataExtensions
{
    public static List<GameObject> GameObjectHits(this PointerEventData self, GraphicRaycaster raycaster)
    {
        var hits = new List<RaycastResult>();
        
        // The HashSet removes duplicate objects, but its enumeration order is unspecified, so the
        // returned list does not keep the raycast order.
        var hitGameObjects = new HashSet<GameObject>();
        if (self == null || raycaster == null) return new List<GameObject>();
        
        raycaster.Raycast
        (
            self,
            hits
        );
        
        if (!hits.IsEmpty())
        {
            var hitsGameObjects = hits.Select(r => r.gameObject);
            foreach(var go in hitsGameObjects)
            {
                hitGameObjects.Add(go);
            }    
        }

        return hitGameObjects.ToList();
    }
}
