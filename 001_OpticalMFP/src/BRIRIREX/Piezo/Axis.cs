using System;

namespace BRIRIREX.Piezo
{
    /// <summary>
    /// Piezo axes. The value is written to the execute register (5) to pick the axis, so axes
    /// can be combined.
    /// </summary>
    [Flags]
    public enum Axis
    {
        X = 1,
        Y = 2,
        Z = 4
    }
}
