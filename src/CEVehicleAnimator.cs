/*
 * Plays legacy Animation clips chosen by index into m_animationsName. It remembers the last index
 * played so that callers can skip repeats, resume from a mirrored point or run a clip backwards.
 * Every method acts only when m_animationType is LEGACY; GENERIC leaves everything untouched.
 */
using UnityEngine;

public class CEVehicleAnimator : FlashReadyMonoBehaviour
{
    public enum AnimationType {GENERIC, LEGACY}

    public AnimationType m_animationType = AnimationType.LEGACY;

    [SerializeField] Animation m_animation      = null;
    [SerializeField] Animator  m_animator       = null;
    [SerializeField] string[]  m_animationsName = null;

    /// <summary>
    /// Starts at 0, so TryPlayAnimation with id 0 is skipped until another clip has played, unless
    /// tryRestartAnim is set.
    /// </summary>
    public int m_lastAnimationPlayed            = 0;

    public override void InitializeComponent()
    {
       
    }

    void OnDestroy()
    {
        m_animation = null;
        m_animator = null;
        m_animationsName = null;
    }

    public void PlayAnimation( int animID, AnimationPlayMode playMode = AnimationPlayMode.Stop )
    {
        if( m_animationType == AnimationType.LEGACY )
        {
            // An id outside m_animationsName throws.
            string animName = m_animationsName[ animID ];
            // Speed is reset to 1, so a clip last played reversed runs forward again.
            m_animation[ animName ].speed = 1;
            m_animation.Play( animName, playMode );
            m_lastAnimationPlayed = animID;
        }
    }

    public void TryPlayAnimation( int animID, bool tryRestartAnim = false, bool playOnlyIfNotPlaying = false, AnimationPlayMode playMode = AnimationPlayMode.Stop )
    {
        if( m_animationType == AnimationType.LEGACY )
        {
            bool validation = true;
            // Either check alone can block the play; both must pass.
            if( m_animation.isPlaying )
            {
                // If playing and need to play only if not playing -> not validate
                if( playOnlyIfNotPlaying )
                    validation = false;
            }
            // Not tryRestartanim but anim requested is the anim played last -> not validate
            if( !tryRestartAnim && (m_lastAnimationPlayed == animID) )
                validation = false;

            if( validation )
            {
                m_animation[ m_animationsName[ animID ] ].speed = 1;
                m_animation.Play( m_animationsName[ animID ], playMode );
                m_lastAnimationPlayed = animID;
            }
        }
    }

    public void TryPlayAnimationWithLastAnimCompletion( int animID, bool tryRestartAnim = false, bool playOnlyIfNotPlaying = false, AnimationPlayMode playMode = AnimationPlayMode.Stop )
    {
        if( m_animationType == AnimationType.LEGACY )
        {
            bool validation = true;
            if( m_animation.isPlaying )
            {
                // If playing and need to play only if not playing -> not validate
                if( playOnlyIfNotPlaying )
                    validation = false;
            }
            // Not tryRestartanim but anim requested is the anim played last -> not validate
            if( !tryRestartAnim && (m_lastAnimationPlayed == animID) )
                validation = false;

            if( validation )
            {
                // Reads how far the last clip got, e.g. 0.3.
                float LastAnimCompletion = m_animation[ m_animationsName[ m_lastAnimationPlayed ] ].normalizedTime;
                // A stopped animation counts as complete (1), so the next clip starts at 0.
                if( !m_animation.isPlaying )
                    LastAnimCompletion = 1;

                // The new clip starts at the mirrored point: 0.3 done on the last clip gives a
                // start of 0.7.
                m_animation[ m_animationsName[ animID ] ].normalizedTime = 1 - LastAnimCompletion;
                m_animation[ m_animationsName[ animID ] ].speed = 1;
                m_animation.Play( m_animationsName[ animID ], playMode );

                m_lastAnimationPlayed = animID;
            }
        }
    }

    public void PlayAnimationReversed( int animID, AnimationPlayMode playMode = AnimationPlayMode.Stop )
    {
        if( m_animationType == AnimationType.LEGACY )
        {
            string animName = m_animationsName[ animID ];
            // A negative speed starting from normalized time 1 plays the clip from its end back to
            // its start.
            m_animation[ animName ].speed = -1;
            m_animation[ animName ].normalizedTime = 1;
            m_animation.Play( animName, playMode );
            m_lastAnimationPlayed = animID;
        }
    }
}
