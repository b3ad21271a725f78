/*
 * Non-player cyclist that uses the base Cyclist behaviour unchanged.
 */
using UnityEngine;

public class CyclistNPC : Cyclist {
}
