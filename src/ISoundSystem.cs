/*
 * Sound contract that plays effects chosen by SoundFX value, with an Initialize step.
 */
namespace Kumquat {
    public enum SoundFX {
        PlayerWhack,
        PlayerWall,
        PlayerTransition,
        RobotHit,
        RobotExplosion,
        Laser
    }
    public interface ISoundSystem {
        void Initialize();

        void PlaySFX(SoundFX id);
    }
}
