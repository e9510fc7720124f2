/*
 * Fortune-wheel enums: the wheel segment outcomes and the possible states of a character cell.
 */
using UnityEngine;

namespace WELVARIO.Fortune
{
    public enum WheelType
    {
        LOST_TURN,
        SCORE,
        DOUBLE,
        LUCKY,
        DIVINE,
        MORE_TURN
    }

    public enum CharStatus
    {
        DEFAULT,
        SELECTING,
        SELECTED,
        RIGHT,
        WRONG
    }
}
