using RALNOFEN.Audio;
using RALNOFEN.Utility;
using UnityEngine;

namespace Stimuli.Pipes
{
    /// <summary>
    /// The four sides a pipe opening can face. There is no count member, so code that loops over
    /// sides has to hard-code 4.
    /// </summary>
    public enum PipeDir
    {
        Left,
        Right,
        Top,
        Bottom,
    }

    /// <summary>
    /// Unrevealed is 0 and Correct is 4, with the three rotations between them.
    /// </summary>
    public enum PipeState
    {
        Unrevealed,
        Rotated90,
        Rotated180,
        Rotated270,
        Correct,
    }

    /// <summary>
    /// Each member names the two sides a pipe connects. Max is the number of types (6) and must
    /// stay last.
    /// </summary>
    public enum PipeType
    {
        LT,     // Left-Top
        RT,     // Right-Top
        RB,     // Right-Bottom
        LB,     // Left-Bottom
        LR,     // Left-Right
        TB,     // Top-Bottom
        Max,    // Number of different pipe orientation types
    };

    /// <summary>
    /// Has the same members in the same order as PipeDir. It is still a separate type, so moving
    /// values between the two needs a cast that maps by position.
    /// </summary>
    public enum SpaceRacePipeDir
    {
        Left,
        Right,
        Top,
        Bottom,
    }

    /// <summary>
    /// Same members and order as PipeState. Casts between the two map by position, so reordering
    /// either one breaks that mapping.
    /// </summary>
    public enum SpaceRacePipeState
    {
        Unrevealed,
        Rotated90,
        Rotated180,
        Rotated270,
        Correct,
    }

    /// <summary>
    /// Same members and order as PipeType, Max (6) included. Keep the two in step if casts between
    /// them are used.
    /// </summary>
    public enum SpaceRacePipeType
    {
        LT,     // Left-Top
        RT,     // Right-Top
        RB,     // Right-Bottom
        LB,     // Left-Bottom
        LR,     // Left-Right
        TB,     // Top-Bottom
        Max,    // Number of different pipe orientation types
    };
}
