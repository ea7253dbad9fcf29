using System.Collections.Generic;
using UnityEngine;
using CombatHelicopters.Photon;

using ExitGames.Client.Photon;

public abstract class NetworkEntityBehaviour : MonoBehaviour
{
    /// <summary>
    /// Код Entity Id для Hashtable
    /// </summary>
    public static int CODE_ENTITY_ID = 322;

    /// <summary>
    /// Id сущности создаваемый на одном клиенте
    /// </summary>
    int entityId = -1;

    /// <summary>
    /// Факт создания объект на удаленном клиенте
    /// </summary>
    bool created = false;

    /// <summary>
    /// Локальный счетчик для генерации идентификаторов объектов
    /// </summary>
    static int localEntityIdCounter = 1;

    /// <summary>
    /// Список созданных объектов на клиенте
    /// </summary>
    static Dictionary<int, NetworkEntityBehaviour> knownEntities = new Dictionary<int, NetworkEntityBehaviour>();

    /// <summary>
    /// Метод для обработки полученных сообщений на клиентах
    /// </summary>
    protected abstract void ReceiveNetworkMessage(Hashtable mes);

    protected void CreateNetworkEntity()
    {
        // Only an entity with no id may create one; created marks the local owner so
        // RegisterNetworkEntity refuses it later.
        if (entityId < 0)
        {
            created = true;
            entityId = GenerateEntityId();
            AcknowledgeEntity(entityId, this);
        }
        else
        {
            Debug.LogError("NetworkEntityBehaviour on " + name + " trying to CreateNetworkEntity when there's already entityId = " + entityId);
        }
    }

    protected int GetNetworkEntityId()
    {
        return entityId;
    }

    protected void RegisterNetworkEntity(int newEntityId)
    {
        if (created)
        {
            Debug.LogError("NetworkEntityBehaviour on " + name + " RegisterNetworkEntity when entityId = " + entityId + " was already created here");
        }
        else if (entityId >= 0)
        {
            Debug.LogError("NetworkEntityBehaviour on " + name + " RegisterNetworkEntity when entityId = " + entityId + " was already registered");
        }
        else
        {
            // Remote copies take the id sent by the creating client instead of generating one.
            entityId = newEntityId;
            AcknowledgeEntity(entityId, this);
        }
    }

    protected void DiscardEntity()
    {
        RemoveEntity();
    }

    protected void RemoveEntity()
    {
        if (entityId >= 0)
        {
            RemoveEntity(entityId);
            entityId = -1;
            created = false;
        }
        else
        {
            Debug.Log("RemoveEntity we are trying to remove what hasnt been created or registered");
        }
    }

    protected void SendNetworkMessage(Hashtable mes)
    {
        // Hashtable.Add throws if the caller already put CODE_ENTITY_ID in the message.
        mes.Add(CODE_ENTITY_ID, entityId);
        PhotonStarter.Ref.SendEntityMessage(mes);
    }

    protected static int GenerateEntityId()
    {
        int actorPart = Battlefield.ActorId();
        // Ids carry ActorId in the upper 16 bits and a per-client counter in the lower 16 bits, so
        // they are unique across clients while no client creates more than 65535 entities.
        int ret = (actorPart << 16) + localEntityIdCounter;
        localEntityIdCounter += 1;
        return ret;
    }
    
    private static void AcknowledgeEntity(int entityId, NetworkEntityBehaviour entityBeh)
    {
        if (knownEntities.ContainsKey(entityId))
        {
            Debug.LogError("NetworkEntityBehaviour AcknowledgeEntity already has entityId = " + entityId);
        }
        else
        {
            knownEntities.Add(entityId, entityBeh);
        }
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

    public static void RouteNetworkMessage(Hashtable mes)
    {
        if (!mes.ContainsKey(CODE_ENTITY_ID))
        {
            Debug.LogError("RouteNetworkMessage message does not have entity code");
            return;
        }

        // An unknown id makes GetEntity return null; such messages are skipped.
        NetworkEntityBehaviour entity = GetEntity((int)(mes[CODE_ENTITY_ID]));
        if (entity == null)
        {
            Debug.Log("RouteNetworkMessage no entity with entityId = " + mes[CODE_ENTITY_ID]);
            return;
        }
        entity.ReceiveNetworkMessage(mes);
    }
}
