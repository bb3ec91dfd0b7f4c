/*
 * Base positioner: integer codes for axes, speeds and status, plus virtual operations whose
 * defaults do nothing and report success, so a subclass overrides only what its hardware supports.
 * GetXY defaults to 0,0, and GetStatus defaults to 0, which equals IDLE. Subclasses set StatusCode
 * and ErrorDetailString, and their status methods read them; PositionerReal appends the detail to
 * its error strings.
 */
using System;

namespace OpticalMFP.Hardware
{
    public class PositionerBase
    {
        public const int AXIS_X = 1;
        public const int AXIS_Y = 2;
        public const int AXIS_Z = 3;

        public const int SPEED_SLOW = 1;
        public const int SPEED_MED = 2;
        public const int SPEED_FAST = 3;

        public const int IDLE = 0;
        public const int MOVING = 1;
        public const int DRIVER_ERROR = 2;
        public const int NO_POSITIONER = 3;
        public const int POSITIONER_ERROR = 4;

        protected int StatusCode;
        protected string ErrorDetailString;

        public virtual Boolean Init() { return true; }
        public virtual Boolean DeInit() { return true; }
        public virtual Boolean GetStatus(out int status) { status = 0; return true; }
        public virtual Boolean GetStatusString(out string statusString) { statusString = ""; return true; }
        public virtual Boolean MoveX(Boolean forward, int speed) { return true; }
        public virtual Boolean MoveY(Boolean forward, int speed) { return true; }
        public virtual Boolean MoveZ(Boolean forward, int speed) { return true; }
        public virtual Boolean GetXY(out int x, out int y) { x = 0; y = 0; return true; }
        public virtual void ReadWaveformConfig() { }
        public virtual Boolean Scan(BRIRIREX.Piezo.Axis axis, int ticks, int maxInc) { return true; }
    }
}
