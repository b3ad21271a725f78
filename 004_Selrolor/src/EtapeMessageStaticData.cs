/*
 * Data record that places a localized message on a stage at a tile position.
 */
using UnityEngine;

public class EtapeMessageStaticData
{
    public string Name;
    public string LocalizationTag;
    public int TilePosition;
}
