/*
 * Each late frame, moves this object to the entity's world center, taking z from the main camera
 * or the entity, and destroys itself once the entity is gone.
 */
using BravoNo;
using UnityEngine;

public class EntityFollower : MonoBehaviour
{
    public LevelEntity entity;

    public bool useCameraZ;

    private void LateUpdate()
    {
        if (entity == null)
        {
            DestroyImmediate(gameObject);
            return;
        }

        float z = useCameraZ ? Camera.main.transform.position.z : entity.transform.position.z;

        gameObject.transform.position = entity.WorldCenter().With(z: z);
    }
}
