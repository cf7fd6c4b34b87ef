/*
 * Internal struct with four public unsigned 32-bit fields, A to D.
 */
using UnityEngine;

internal struct SwrveABCDStruct {
    public uint A;
    public uint B;
    public uint C;
    public uint D;
}
