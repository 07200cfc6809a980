/*
 * Integer package delivery modes, RELIABLE zero and UNRELIABLE one.
 */
using UnityEngine;

public enum GP_RTM_PackageType : int {
    RELIABLE = 0, 
    UNRELIABLE = 1
};
