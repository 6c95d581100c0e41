/*
 * Declares a delegate type mapping one float interpolation parameter to a float.
 */
using UnityEngine;

public delegate float InterpolationFn(float intp);
