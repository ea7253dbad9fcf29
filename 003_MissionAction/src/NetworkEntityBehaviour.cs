/*
 * Keeps a static registry from integer entity ids to behaviours so that network messages can be
 * routed to the object they concern. A subclass takes an id in one of two ways: it creates one
 * locally with CreateNetworkEntity, or it adopts one supplied by the caller with
 * RegisterNetworkEntity. Both paths add the object to the registry, and each instance takes an id
 * at most once. Outgoing messages are stamped with the id and passed to the Photon sender.
 * Incoming ones go through RouteNetworkMessage to the subclass's ReceiveNetworkMessage.
 */
using System.Collections.Generic;
using unityserver;
using UnityEngine;

public abstract class NetworkEntityBehaviour : MonoBehaviour
{
    /// <summary>
    /// Hashtable key under which the entity id travels; RouteNetworkMessage reads it back with a
    /// cast to int.
    /// </summary>
    public static int CODE_ENTITY_ID = 322;
    private static int localEntityIdCounter = 1;
    private static Dictionary<int, NetworkEntityBehaviour> knownEntities = new Dictionary<int, NetworkEntityBehaviour>();

    /// <summary>
    /// -1 means no id yet; since it is serialized, any value of 0 or more set on the object makes
    /// both create and register log an error instead.
    /// </summary>
    [SerializeField]
    private int entityId = -1;
    /// <summary>
    /// Set only by local creation, so that a later RegisterNetworkEntity on the same object is
    /// refused.
    /// </summary>
    private bool created;

    protected abstract void ReceiveNetworkMessage(ExitGames.Client.Photon.Hashtable mes);

    protected void CreateNetworkEntity()
    {
        if(entityId < 0)
        {
            created = true;
            entityId = GenerateEntityId();
            AcknowledgeEntity (entityId, this);
        }
        else
        {
            Debug.LogError("NetworkEntityBehaviour on " + this.name + " trying to CreateNetworkEntity when there's already entityId = "+ entityId);
        }
    }

    protected int GetNetworkEntityId()
    {
        return entityId;
    }

    protected void RegisterNetworkEntity (int newEntityId) 
    {
        if (created) 
        {
            Debug.LogError("NetworkEntityBehaviour on " + this.name + " RegisterNetworkEntity when entityId = " + entityId + " was already created here");
            return;
        }
        if (entityId < 0)
        {
            entityId = newEntityId;
            AcknowledgeEntity(entityId, this);
        }
        else
        {
            Debug.LogError("NetworkEntityBehaviour on " + this.name + " RegisterNetworkEntity when entityId = " + entityId + " was already registered");
        }
    }


    protected void DiscardEntity()
    {
        RemoveEntity ();
    }

    /// <summary>
    /// entityId stays set after removal, so the object cannot create or register again, and later
    /// sends still carry the old id.
    /// </summary>
    protected void RemoveEntity()
    {
        
        if (entityId >= 0)
        {
            RemoveEntity(entityId);
        }
        else
        {
            Debug.Log("RemoveEntity we are trying to remove what hasnt been created or registered");
        }
    }

    protected void SendNetworkMessage (ExitGames.Client.Photon.Hashtable mes)
    {
        // Hashtable.Add throws if the key is already present, so the same table cannot be sent
        // through here twice.
        mes.Add(CODE_ENTITY_ID, entityId);
        PhotonStarter.Ref.SendEntityMessage(mes);
    }
    
    protected static int GenerateEntityId()
    {
        // Ids carry the actor id in the upper 16 bits and a per-process counter starting at 1 in
        // the lower 16 bits. They are unique while no actor creates more than 65535 entities.
        int result = (Battlefield.ActorId() << 16) + localEntityIdCounter;
        // Example: actor 3's first id is 3 * 65536 + 1 = 196609; the counter is static, so all
        // subclasses share it.
        localEntityIdCounter++;
        return result;
    }


    private static void AcknowledgeEntity(int entityId, NetworkEntityBehaviour entityBeh)
    {
        // On a duplicate the first behaviour stays registered, although the caller's entityId
        // remains set.
        if (knownEntities.ContainsKey(entityId)) 
        {
            Debug.LogError("NetworkEntityBehaviour AcknowledgeEntity already has entityId = " + entityId);
            return;
        }

        knownEntities.Add(entityId, entityBeh);
    }

    private static void RemoveEntity(int entityId)
    {
        if (knownEntities.ContainsKey(entityId))
        {
            knownEntities.Remove(entityId);
        }
    }

    protected static NetworkEntityBehaviour GetEntity(int entityId)
    {
        if (knownEntities.ContainsKey(entityId))
        {
            return knownEntities[entityId];
        }
        return null;
    }

    public static void RouteNetworkMessage(ExitGames.Client.Photon.Hashtable mes)
    {
        if (!mes.ContainsKey(CODE_ENTITY_ID))
        {
            Debug.LogError("RouteNetworkMessage message does not have entity code");
            return;
        }
        int entityId = (int)mes[CODE_ENTITY_ID];
        NetworkEntityBehaviour entity = GetEntity(entityId);
        // Ids that were removed or never registered are logged and the message is dropped.
        if (entity == null)
        {
            Debug.LogError("RouteNetworkMessage entity is not known, entityId = " + entityId);
            return;
        }
        entity.ReceiveNetworkMessage(mes);
    }
}
