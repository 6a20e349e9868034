/*
 * Item data carried by a pickup: an identifier name and a durability count.
 */
using Mirror;

public class SmallItem : NetworkBehaviour
{
    public string IdentifierName;
    public int durability;
}
