/*
 * Plays sound effects with volume and stereo pan derived from their tile position relative to the
 * camera. One-shot effects play once through PlaySFX. Looped ones are registered with LoopSFX, and
 * Update resets their volume and pan and restarts them each frame until Stop clears them.
 * Initialize must run before the SoundFX overloads, which look effects up in sound_map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Kumquat
{
	public class SoundSystem
	{

        private struct Looping
        {
            public SoundEffectInstance sfx;
            public Vector2 position;
            public float volume;
            public Looping(SoundEffectInstance s, Vector2 p, float v)
            {
                sfx = s;
                position = p;
                volume = v;
            }
        }

        /// <summary>
        /// PlayerWhack and PlayerWall share one asset, as do RobotHit and RobotExplosion.
        /// </summary>
        private Dictionary<SoundFX, SoundEffect> sound_map;


        public void Initialize()
        {
            sound_map = new Dictionary<SoundFX, SoundEffect>();
            sound_map[SoundFX.PlayerWhack]      = Game1.contentManager.Load<SoundEffect>("SFX/paperTubeWhack");
            sound_map[SoundFX.PlayerWall]       = Game1.contentManager.Load<SoundEffect>("SFX/paperTubeWhack");
            sound_map[SoundFX.PlayerTransition] = Game1.contentManager.Load<SoundEffect>("SFX/laser");
            sound_map[SoundFX.RobotHit]         = Game1.contentManager.Load<SoundEffect>("SFX/robotHitSound");
            sound_map[SoundFX.RobotExplosion]   = Game1.contentManager.Load<SoundEffect>("SFX/robotHitSound");
            sound_map[SoundFX.Laser]            = Game1.contentManager.Load<SoundEffect>("SFX/laser");
        }

        public void Update(GameTime time)
        {

            foreach (Looping l in looping)
            {
                // The camera position is in pixels; dividing by 32 gives tiles, matching the
                // stored positions.
                Vector2 distVec = Vector2.Subtract(l.position, Game1.camera.pos / 32);
                float dist = distVec.LengthSquared();
   
                // Uses the same attenuation as the one-shot PlaySFX, but the pan spreads over 10
                // tiles instead of 4.
                float volume = Math.Min(l.volume, 1f/(dist+.1f));
                volume *= l.volume;
                float panning = distVec.X / 10;

                if (panning > 1)
                    panning = 1;
                if (panning < -1)
                    panning = -1;

                if (volume > 1)
                    volume = 1;
                if (volume < 0)
                    volume = 0;

                // Looping is a struct copied by foreach, but sfx is a reference, so these writes
                // reach the playing instance.
                l.sfx.Volume = volume;
                l.sfx.Pan = panning;

      

                // Restarts any instance that is not playing, so a looped sound stopped other than
                // by Stop comes back on the next Update.
                if(l.sfx.State != Microsoft.Xna.Framework.Audio.SoundState.Playing)
                    l.sfx.Play();

            }
        }

        public void Stop()
        {
            foreach (Looping l in looping)
            {
                l.sfx.Stop();
            }
            // Cleared after stopping, so later Updates do not restart them.
            looping.Clear();
        }

        public void PlaySFX(SoundFX id)
        {
            sound_map[id].Play();
        }

        public void PlaySFX(SoundFX id, float volumeModifier, Vector2 position)
        {
            PlaySFX(sound_map[id], volumeModifier, position);
        }

        public void PlaySFX(SoundEffect s, float volumeModifier, Vector2 position)
        {
            // .1f to prevent dividing by zero :P
            Vector2 distVec = Vector2.Subtract(position, Game1.camera.pos / 32);
            float dist = distVec.LengthSquared();
            // Volume is min(modifier, 1 / (d² + 0.1)) times modifier, clamped to 0..1. Modifier 1
            // at 3 tiles gives 1 / 9.1 ≈ 0.11. Modifier 10 at 2 tiles gives 0.244 × 10 ≈ 2.4,
            // clamped to 1.
            float volume = Math.Min(volumeModifier, 1f / (dist + .1f));
            volume *= volumeModifier;

            // A source 2 tiles to the right pans 0.5; at 4 or more tiles it pans fully.
            float panning = distVec.X / 4;
            if (panning > 1)
                panning = 1;
            if (panning < -1)
                panning = -1;

            if (volume > 1)
                volume = 1;
            if (volume < 0)
                volume = 0;

            s.Play(volume, 0.0f, panning);
        }

        private IList<Looping> looping = new List<Looping>();
        public void LoopSFX(SoundEffect s, float volumeModifier, Vector2 position)
        {
            // Not played here; the first Update after registration starts it. Its position stays
            // fixed at the value given.
            SoundEffectInstance eff = s.CreateInstance();
            eff.IsLooped = true;
            looping.Add(new Looping(eff, position, volumeModifier));
        }

	}
}
