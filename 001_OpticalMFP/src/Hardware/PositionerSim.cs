/*
 * Simulates a positioner as an X,Y pair in memory that moves by 1, 10 or 100 units for slow,
 * medium or fast, clamped to -400..400 on X and -300..300 on Y. Init only waits two seconds.
 * GetStatus is inherited and returns 0, equal to IDLE, while Z moves and Scan fall back to the
 * base's do-nothing versions.
 */
using System;
using System.Threading;

namespace OpticalMFP.Hardware
{
    public class PositionerSim : PositionerBase
    {
        private const int X_MAX = 400;
        private const int Y_MAX = 300;

        private int _x;
        private int _y;

        // Constructor.
        public PositionerSim()
        {
        }

        public override Boolean Init()
        {
            System.Threading.Thread.Sleep(2000);
            return true;
        }

        public override Boolean GetStatusString(out string statusString)
        {
            statusString = "Positioner = Simulated.";
            return true;
        }

        public override Boolean MoveX(Boolean forward, int speed)
        {
            // An unknown speed leaves inc at 0, so the call changes nothing and still returns
            // true.
            int inc = 0;
            if (speed == SPEED_SLOW)
                inc = 1;
            if (speed == SPEED_MED)
                inc = 10;
            if (speed == SPEED_FAST)
                inc = 100;

            if (forward)
                _x += inc;
            else
                _x -= inc;
            // For example, _x at 350 moved forward fast becomes 450 and is clamped to 400.
            _x = Math.Min(Math.Max(_x, -400), X_MAX);
            return true;
        }

        public override Boolean MoveY(Boolean forward, int speed)
        {
            int inc = 0;
            if (speed == SPEED_SLOW)
                inc = 1;
            if (speed == SPEED_MED)
                inc = 10;
            if (speed == SPEED_FAST)
                inc = 100;
            if (forward)
                _y += inc;
            else
                _y -= inc;
            _y = Math.Min(Math.Max(_y, -300), Y_MAX);
            return true;
        }

        public override Boolean GetXY(out int x, out int y)
        {
            x = _x;
            y = _y;
            return true;
        }
    }
}
