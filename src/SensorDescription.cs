using System;
using UnityEngine;

/// <summary>
/// Inspector data of a sensor: shown by the pickup popup and the inventory item.
/// </summary>
[Serializable]
public class SensorDescription
{
    public string name;
    [TextArea] public string description;
    public Sprite icon;

    [Tooltip("Size in inventory grid cells: the item covers size.y cells across and size.x cells down")]
    public Vector2Int size = new Vector2Int(1, 1);
}
