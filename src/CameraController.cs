/*
 * Moves a 2D camera to follow one entity of a tile world and eases its zoom and rotation each
 * frame. update calls trackTarget, which sets a velocity toward where the target will shortly be
 * and drives rotation through one PID controller. update then copies the position to the camera,
 * integrates position and zoom, clamps zoom and feeds a second PID controller. setZoomVelocity
 * nudges zoom between updates, and on the next update the PID output replaces that velocity,
 * pulling zoom back toward targetZoom.
 */
using System;
using Microsoft.Xna.Framework;

namespace Kumquat
{
    public class CameraController
    {
        
        private XNA2dCamera camera;
        public Matrix transform;
        public Vector2 velocity;
        public Vector2 pos;

       
        // rotation
        private float rotateP=0.05f;
        private float rotateD=0.025f;
        
        private ITileWorld world; // the world the camera will be tracking a target in
        private float targetRotation;
        private int target; // the id of the target

        private void pidToZoom(GameTime t)
        {
            zoomVelocity = zoomController.getNextOutput(t, currentZoom, targetZoom);
        }
        private void pidToRotate(GameTime t)
        {
            // Rotation moves by the PID output directly on each call; with rotation 1 and target
            // 0, the first call gives 0.05*-1 + 0.025*-1 = -0.075, leaving 0.925.
            float output = rotationController.getNextOutput(t,camera.Rotation,targetRotation);
            camera.Rotation = camera.Rotation + output;
        }


        // zoom
        public float minZoom=0.1f;
        public float maxZoom=1.25f;
        public float currentZoom=1f;
        public float zoomVelocity;
        public float targetZoom=1f;
        private PIDController rotationController;
        private PIDController zoomController;
        private float threshold = 0.5f;
        private float elasticity;
        public CameraController(XNA2dCamera c, float elasticity, Vector2 pos, int target, ITileWorld world)
        {
            camera = c;
            this.elasticity=elasticity;
            this.pos = pos;
            rotationController = new PIDController(rotateP, rotateD, 0, 0.001f);
            zoomController = new PIDController(0.03f, 0.01f, 0, 0.001f);
            this.world = world;
            this.target = target;
        }

        public void setElasticity(float e)
        {
            elasticity = e;
        }
        
        public void setTarget(int t)
        {
            this.target = t;
        }

        public XNA2dCamera getCamera()
        {
            return this.camera;
        }

        public int getTarget()
        {
            return target;
        }

        public void setZoomVelocity(float mousewheel)
        {
            // A positive wheel delta lowers zoom: wheel 120 at zoom 1 from rest adds -0.036, and
            // damping by 0.6 then gives -0.0216.
            zoomVelocity+=currentZoom * mousewheel * 0.0003f*-1;
            zoomVelocity *= 0.6f;
        }
        public void update(GameTime delta)
        {
            trackTarget(delta);
            // The camera receives the position from before this frame's velocity is added, floored
            // to whole units.
            camera.Position = new Vector2((float)Math.Floor(pos.X), (float)Math.Floor(pos.Y));

            pos += velocity;
            currentZoom += zoomVelocity;
            if (currentZoom < minZoom)
            {
                currentZoom = minZoom;
            }
            if (currentZoom > maxZoom)
            {
                currentZoom = maxZoom;
            }
            // Resets the zoom target and stops zoom motion when these values are not finite.
            if (Single.IsInfinity(targetZoom) || Single.IsNaN(currentZoom))
            {
                targetZoom = 1;
                zoomVelocity = 0;
            }
            pidToZoom(delta);
            camera.Zoom = new Vector2(currentZoom);
            transform = camera.ViewTransformationMatrix();
        }

        public void render(GameTime delta)
        {
        }

        public void trackTarget(GameTime delta)
        {
            Vector2 target = world.GetPosition(this.target) * 32;
            // Leads the target by its velocity scaled by 32/1000, on top of the position scaled by
            // 32.
            Vector2 targetFuturePos = target + (world.GetVelocity(this.target) * 32 / 1000);

            Vector2 distToTarget = targetFuturePos - pos;

            float dist = distToTarget.Length();
            Vector2 direction = Vector2.Normalize(distToTarget);
            float angle = 0;
            if (dist > threshold)
            {
                // Speed grows with distance past the threshold: 10.5 units away with elasticity
                // 0.1 gives 1 unit per update.
                float scale = (dist - threshold) * elasticity;
                direction = direction * scale;
                velocity = direction;
            }

            // angle stays 0, so the rotation controller always steers the camera back to no
            // rotation.
            targetRotation = angle;
            pidToRotate(delta);

        }
    }
}
