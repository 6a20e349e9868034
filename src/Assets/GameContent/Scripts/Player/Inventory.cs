/*
 * Keeps a server-side inventory that maps item prefabs to durability, capped at maxInventorySlots
 * entries. Picking up a world object maps its SmallItem identifier to a prefab, stores the item's
 * durability and destroys the world object. The getters and the removal act on the dictionary's
 * first entry.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Mirror;
using UnityEngine;

public class Inventory : NetworkBehaviour
{
    [Header("Small Item Prefabs")]
    [SerializeField] private GameObject testItemPrefab;
    
    [Header("Inventory Information")]
    public Dictionary<GameObject, int> inventory = new Dictionary<GameObject, int>();

    [SerializeField] private int maxInventorySlots = 4;

    
    /// <summary>
    /// Runs on the server for any caller, since authority is not required.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdAddItem(GameObject worldItem)
    {
        if (inventory.Count >= maxInventorySlots)
        {
            Debug.Log("Inventory is full");
            return;
        }
        
        var smallItem = worldItem.GetComponent<SmallItem>();
        if (smallItem != null)
        {
            var itemPrefab = CompareWorldItemToPrefabs(smallItem);
            if (itemPrefab)
            {
                // TryAdd fails when the same prefab is already held, and the world item then stays
                // in the scene.
                if (!inventory.TryAdd(itemPrefab, smallItem.durability)) return;
                NetworkServer.Destroy(worldItem);
                Destroy(worldItem);
            }
            else
            {
                Debug.LogError($"inventory prefabs cannot identify name from {worldItem.name}");
            }
        }
    }

    [Command(requiresAuthority = false)]
    public void CmdRemoveFirstItem()
    {
        if (inventory.Count > 0)
        {
            inventory.Remove(inventory.First().Key);
        }
        else
        {
            Debug.Log("RemoveFirstItem called but there is no items in inventory.");
        }
    }
    
    public GameObject GetFirstGameObjectInInventory()
    {
        if (inventory.Count == 0) return null;
        return inventory.First().Key; // Return first item in list.
    }

    public int GetDurabilityOfFirstInventoryObject()
    {
        // An empty inventory returns 0, the same value as an item with zero durability.
        if (inventory.Count == 0) return 0;
        return inventory.First().Value;
    }

    private GameObject CompareWorldItemToPrefabs(SmallItem smallObject)
    {
        // Only the "TestItem" identifier is recognized; any other returns null and the caller logs
        // an error.
        if (smallObject.IdentifierName == "TestItem")
        {
            return testItemPrefab;
        }

        return null; // inventory prefabs cannot identify name from worldItem
    }
}
