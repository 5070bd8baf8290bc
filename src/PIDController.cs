/*
 * Proportional-derivative-integral controller that turns the gap between a state and a target into
 * a correction. The scalar and vector forms read and write the same stored error fields.
 */
using System;
using Microsoft.Xna.Framework;

namespace Kumquat
{
    class PIDController
    {
        public float kP, kD, kI;
        private Vector2 deltaError;
        private Vector2 lastError;
        private Vector2 sumError;
        private Vector2 error;
        public float threshold;

        public PIDController()
        {
        }

        public PIDController(float P, float D, float I,float threshold)
        {
            kP = P; kD = D; kI = I;
            deltaError = Vector2.Zero;
            sumError = Vector2.Zero;
            error = Vector2.Zero;
            this.threshold = threshold;
        }

        public float getNextOutput(GameTime t, float state, float target)
        {
            // Only the X component carries the scalar error.
            error.X = target-state;
            // Inside the dead zone the output is 0, and the stored error history is not updated.
            if (Math.Abs(error.X) < threshold)
            {
                return 0;
            }
            deltaError = error - lastError;
            sumError = sumError + error;
            lastError = error;

            // With kI at 0, as CameraController builds both of its controllers, the summed error
            // has no effect.
            return kP * error.X + kD * deltaError.X + kI * sumError.X;
        }

        public Vector2 getNextVectorOutput(GameTime t,Vector2 state, Vector2 target)
        {
            error = target - state;
            if (error.Length() < threshold)
            {
                return Vector2.Zero;
            }
            deltaError = error - lastError;
            sumError = sumError + error;
            lastError = error;

            return kP*error + kD*deltaError + kI*sumError;
        }

        public void reset()
        {
            deltaError = Vector2.Zero;
            lastError = Vector2.Zero;
            sumError = Vector2.Zero;
            error = Vector2.Zero;
        }
    }
}
