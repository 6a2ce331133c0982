/*
 * Integer ids for display screens; members after Start = 0 count up in declared order.
 */
using UnityEngine;

public enum DisplayScreenId : int {
    Start = 0,
	S2M,
    C2M,
    M2F,
    F2F,
	MachineName,
    Review,
    Dials9oclock,
    Dials12oclock,
    Dials3oclock,
    Result,
	Shims,
    Alignment,
	Softfoot,
}
