/*
 * Axis flags for tween constraints that combine bitwise, e.g. X|Y gives 6.
 */
using System;

namespace BraroNia.Services.Accounts.Sdk.UI.Tween
{
    [Flags]
    public enum AxisConstraint
    {
        /// <summary>
        /// None is 0, so it means no axis constrained and combines with nothing.
        /// </summary>
        None = 0,
        X = 2,
        Y = 4,
        Z = 8,
        W = 16
    }
}
