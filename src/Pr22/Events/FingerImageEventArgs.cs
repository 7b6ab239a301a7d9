/*
 * Event data that carries the FingerPosition of a finger image to event handlers.
 */
namespace Pr22
{
    using System;
    using Pr22.Imaging;

    namespace Events
    {
        public class FingerImageEventArgs : System.EventArgs
        {
            public FingerPosition position;

            public FingerImageEventArgs(FingerPosition position)
            {
                this.position = position;
            }
        }
    }
}
