/*
 * Caps how many limited objects exist, both per parent entity and in total. Tracked objects sit in
 * one insertion-ordered list, plus lookups by parent entity id and by group id. Cleanup removes
 * from the front of those lists, oldest first, and removing an object that has a group removes
 * every member of that group. Cleanup for one entity runs immediately. A global cleanup is
 * deferred to end of frame and coalesced, so several requests in one frame run it once.
 */
using System.Collections.Generic;
using BravoNo;
using UnityEngine;
using UnityEngine.Events;

public class LimitedObjectDestroyer : MonoBehaviour
{
    private Dictionary<string, List<ILimitedObject>> _objectsByParentEntityId = new Dictionary<string, List<ILimitedObject>>();

    private Dictionary<string, List<ILimitedObject>> _objectsByGroupId = new Dictionary<string, List<ILimitedObject>>();

    private List<ILimitedObject> _objects = new List<ILimitedObject>();

    public bool logTracking;

    private void Log(string message)
    {
        if (logTracking)
            BravoNo.Logger.Log(message);
    }

    public void TrackLimitedObject(ILimitedObject limitedObject)
    {
        Log("Adding limited object on: " + limitedObject.parentEntityId + " in group: " + limitedObject.groupId);

        _objects.Add(limitedObject);

        var id = limitedObject.parentEntityId;
        // parentEntityId is a dictionary key, so a null id throws here.
        if (_objectsByParentEntityId.ContainsKey(id))
        {
            _objectsByParentEntityId[id].Add(limitedObject);
        }
        else
        {
            _objectsByParentEntityId[id] = new List<ILimitedObject>() { limitedObject };
        }

        var groupId = limitedObject.groupId;
        // Objects without a group id are tracked only per entity and globally.
        if (groupId != null)
        {
            if (_objectsByGroupId.ContainsKey(groupId))
            {
                _objectsByGroupId[groupId].Add(limitedObject);
            }
            else
            {
                _objectsByGroupId[groupId] = new List<ILimitedObject>() { limitedObject };
            }
        }
    }

    private Coroutine _queuedCleanExcessObjectsOperation;

    public int maxObjectsPerEntity;

    public int maxObjectsGlobal;

    public void CleanExcessLimitedObjects(string parentEntityId = null)
    {
        if (parentEntityId == null)
        {
            QueueCleanExcessLimitedObjects();
        }
        else
        {
            _CleanExcessLimitedObjects(parentEntityId);
        }
    }

    private void QueueCleanExcessLimitedObjects()
    {
        // A pending end-of-frame cleanup already covers this request.
        if (_queuedCleanExcessObjectsOperation != null)
            return;

        _queuedCleanExcessObjectsOperation = this.OnEndOfFrame(() =>
        {
            _CleanExcessLimitedObjects();

            // Cleared after the run so that the next request can queue a fresh one.
            _queuedCleanExcessObjectsOperation = null;
        });
    }

    private void _CleanExcessLimitedObjects(string parentEntityId = null)
    {
        if (parentEntityId == null)
        {
            foreach (KeyValuePair<string, List<ILimitedObject>> pair in _objectsByParentEntityId)
            {
                // Only the list contents change inside this loop, never the dictionary's keys, so
                // enumerating the dictionary here is allowed.
                DestroyLimitedObjectOverLimit(pair.Key);
            }
        }
        else
        {
            DestroyLimitedObjectOverLimit(parentEntityId);
        }

        // Example: with maxObjectsGlobal 10 and 12 objects tracked, the two oldest are removed, or
        // more if a removed object takes its group with it.
        while (_objects.Count > maxObjectsGlobal)
        {
            Log("There are too many limited objects globally");
            DestroyOldestLimitedObject();
        }

    }

    private void DestroyLimitedObjectOverLimit(string parentEntityId)
    {
        // The indexer throws KeyNotFoundException for an entity id that was never tracked.
        var objects = _objectsByParentEntityId[parentEntityId];

        // objects[0] is this entity's oldest object. Each pass shrinks this same list, because the
        // removal below untracks the object from it.
        while (objects.Count > maxObjectsPerEntity)
        {
            Log("Entity has too many limited objects: " + parentEntityId);
            DestroyLimitedObject(objects[0], true);
        }
    }

    private void DestroyOldestLimitedObject()
    {
        if (_objects.Count > 0)
        {
            var limitedObject = _objects[0];
            DestroyLimitedObject(limitedObject, true);
        }
    }

    /// <summary>
    /// With destroyGroup set, this recurses once per group member with destroyGroup false, so each
    /// member is untracked and faded on its own. The group's dictionary entry stays in place,
    /// possibly as an empty list.
    /// </summary>
    public void DestroyLimitedObject(ILimitedObject limitedObject, bool destroyGroup)
    {
        Log("Destroying limited object on: " + limitedObject.parentEntityId + " in group: " + limitedObject.groupId);

        if (destroyGroup && limitedObject.groupId != null)
        {
            var objectsInGroup = _objectsByGroupId[limitedObject.groupId];

            foreach (var obj in objectsInGroup.ToArray()) // clone array to avoid modification errors
            {
                DestroyLimitedObject(obj, false);
            }
        }
        else
        {
            _objects.Remove(limitedObject);
            _objectsByParentEntityId[limitedObject.parentEntityId].Remove(limitedObject);

            if (limitedObject.groupId != null)
            {
                _objectsByGroupId[limitedObject.groupId].Remove(limitedObject);
            }

            // Objects are untracked before fading, so the counts drop at once while the object is
            // still fading out.
            limitedObject.FadeAndDestroy();
        }
    }
}
