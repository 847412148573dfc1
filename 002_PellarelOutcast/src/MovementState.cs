/*
 * Bit flags, one per bit of a uint, so several movement states can be combined; None means no bit
 * is set.
 */
using System;

namespace Pellarel.Outcast
{
    [FlagsAttribute]
    public enum MovementState:uint
    {
        None = 0,
        Accelerating = 1 << 0,
        Breaking = 1 << 1,
        RotatingLeft = 1 << 2,
        RotatingRight = 1 << 3,
        BoostRotatingLeft = 1 << 4,
        BoostRotatingRight = 1 << 5,
        BoostAccelerating = 1 << 6,
        BoostReversingDirection = 1 << 7,
    }
}
