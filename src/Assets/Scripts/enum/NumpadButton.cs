/*
 * Numpad keys; each digit key's int value equals its digit, control keys use 10 to 14.
 */
using UnityEngine;

public enum NumpadButton : int {
    ZERO = 0,
    ONE = 1,
    TWO = 2,
    THREE = 3,
    FOUR = 4,
    FIVE = 5,
    SIX = 6,
    SEVEN = 7,
    EIGHT = 8,
    NINE = 9,
    C = 10,
    BACKSPACE = 11,
    POINT = 12,
    POSITIVE_NEGATIVE = 13,
    OK = 14
}
