/*
 * Length unit choice; UNKNOWN is 0, so an unset field defaults to it.
 */
using UnityEngine;

public enum LengthUnit : int {
    UNKNOWN = 0,
    METRIC = 1,
    IMPERIAL = 2
}
